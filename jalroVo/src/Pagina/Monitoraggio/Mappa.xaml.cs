/*
 * Shows vineyards on a map, filtered by the monitoring filters taken from App. The filters are
 * changed through popups, selection pages and checkboxes, and each change calls RicaricaDati,
 * which gets vineyards, subvineyards and overall statistics from the web API and reloads the map.
 * Tapping a vineyard or subvineyard fades in a panel and loads that item's statistics. The last
 * request task is kept, so an answer that arrives late for an earlier tap is dropped. The toolbar
 * title lists the active filters, and the back button and the toolbar close an open statistics
 * panel before the page is left.
 */
using _jalroVo.Custom;
using _jalroVo.Dependency;
using _jalroVo.Lista;
using _jalroVo.Popup;
using Rg.Plugins.Popup.Extensions;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.Xaml;

namespace _jalroVo.Pagina.Monitoraggio
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Mappa : Xamarin.Forms.ContentPage
	{
		// filtri
		Righe<FiltroDataItem> FiltroData;
		/// <summary>
		/// Rows for the organ and vine variety popups, built once in the constructor; a row whose
		/// model has Id 0 means no filter (see the selection handlers).
		/// </summary>
		Righe<Organo> FiltroOrgano;
		Righe<Vitigno> FiltroVitigno;

		// statistiche totali
		Grid GridStatistiche;
		/// <summary>
		/// Overall statistics from the last successful RicaricaDati; null until then, and while
		/// null BtnStatistiche_Tap never shows the overall panel.
		/// </summary>
		DataGrid Statistiche;
		/// <summary>
		/// Set true by every successful reload so the next opening of the overall panel rebuilds
		/// its grid; cleared once built, so reopening reuses the same grid.
		/// </summary>
		bool RicaricaGridStatistiche;

		// statistiche vigneto
		FiltriMonitoraggio FiltriMonitoraggio;
		/// <summary>
		/// Kept so the previous vineyard grid can be removed from StackStatisticheVigneto before a
		/// new one is added.
		/// </summary>
		Grid GridStatisticheVignetoSelezionato;
		DataGrid StatisticheVignetoSelezionato;
		/// <summary>
		/// Most recent vineyard statistics request; Map_VignetoClicked compares its own task with
		/// this after awaiting and discards the result if a newer request has replaced it.
		/// </summary>
		Task<DataGrid> TaskStatisticheVigneto;

		// statistiche subvigneto
		Grid GridStatisticheSubVignetoSelezionato;
		DataGrid StatisticheSubVignetoSelezionato;
		/// <summary>
		/// Same role as TaskStatisticheVigneto, for the subvineyard panel.
		/// </summary>
		Task<DataGrid> TaskStatisticheSubVigneto;

		// gestione interfaccia
		VignetoMap VignetoSelezionato;
		/// <summary>
		/// Set on each tap that opens a panel and read by the "see single observations" buttons; it
		/// stays set after the panel closes.
		/// </summary>
		SubVignetoMap SubVignetoSelezionato;
		/// <summary>
		/// Views shown or hidden together by MostraNascondiFiltri.
		/// </summary>
		List<View> PulsantiFiltri = new List<View>();
		Dictionary<string, BitmapDescriptor> PinIcons = new Dictionary<string, BitmapDescriptor>();
		bool FirstSize = true;
		/// <summary>
		/// OnAppearing loads data only while this is true, so returning from pushed pages does not
		/// reload.
		/// </summary>
		bool FirstAppearing = true;
		bool PrimoCaricamentoPin = true;
		/// <summary>
		/// Starts true, matching the filters being visible; MostraNascondiFiltri flips it on every
		/// tap.
		/// </summary>
		bool FiltriVisualizzati = true;


		public Mappa()
		{
			// Must run first: every named control used below is created here.
			InitializeComponent();
			// Every filter handler writes into this object and RicaricaDati and
			// GetTitoloToolbarFiltri read from it.
			this.FiltriMonitoraggio = App.FiltriMonitoraggio;

			// testo
			BtnObsWithNotes.Text = Properties.Testo.obs_with_notes;
			BtnObsWithPhotos.Text = Properties.Testo.obs_with_photos;
			LblTestoFiltri.Text = Properties.Testo.filters;
			LblStatistiche.Text = Properties.Testo.statistiche;
			LblStatisticheVigneto.Text = Properties.Testo.statistiche;
			LblStatisticheSubVigneto.Text = Properties.Testo.statistiche;
			BtnVisualizzaRilieviVigneto.Text = Properties.Testo.vedi_singoli_rilievi;
			BtnVisualizzaRilieviSubVigneto.Text = Properties.Testo.vedi_singoli_rilievi;

			// lista di elementi da mostrare/nascondere
			PulsantiFiltri.Add(BtnFiltroOrgano);
			PulsantiFiltri.Add(BtnFiltroVitigno);
			PulsantiFiltri.Add(BtnFiltroTipiRilievo);
			PulsantiFiltri.Add(BtnFiltroEnteGruppo);
			PulsantiFiltri.Add(BtnFiltroData);
			PulsantiFiltri.Add(BtnObsWithNotes);
			PulsantiFiltri.Add(BtnObsWithPhotos);
			PulsantiFiltri.Add(BtnMostraSubvigneti);

			// stati checkbox rilievi con foto e note -> per visualizzare o meno i pin
			BtnObsWithNotes.IsChecked = FiltriMonitoraggio.RilieviConNote;
			BtnObsWithPhotos.IsChecked = FiltriMonitoraggio.RilieviConFoto;
			BtnMostraSubvigneti.IsChecked = FiltriMonitoraggio.MostraSubvigneti;

			// eventi su cambiamento dello stato dei bottoni checkbox rilievi con foto e note
			BtnObsWithNotes.CheckedChanged += BtnObsWithNotes_CheckedChanged;
			// The handlers are attached only after the IsChecked values above are restored, so
			// restoring saved states does not start a reload while the page is still being built.
			BtnObsWithPhotos.CheckedChanged += BtnObsWithPhotos_CheckedChanged;
			BtnMostraSubvigneti.CheckedChanged += BtnMostraSubvigneti_CheckedChanged;

			// eventi bottoni filtri
			BtnFiltroOrgano.OnTap(BtnFiltroOrgano_OnTap);
			BtnFiltroVitigno.OnTap(BtnFiltroVitigno_OnTap);
			BtnFiltroTipiRilievo.OnTap(BtnFiltroTipiRilievo_OnTap);
			BtnFiltroEnteGruppo.OnTap(BtnFiltroEnteGruppo_OnTap);
			BtnFiltroData.OnTap(BtnFiltroData_OnTap);

			// eventi bottoni statistiche
			BtnStatistiche.OnTap(BtnStatistiche_Tap);

			// eventi per mostrare o meno i filtri
			ViewFrecciaFiltri.OnTap(MostraNascondiFiltri);
			LblTestoFiltri.OnTap(MostraNascondiFiltri);

			// eventi al click sul vigneto o subvigneto
			BtnVisualizzaRilieviVigneto.Click += BtnVisualizzaRilieviVigneto_Click;
			BtnVisualizzaRilieviSubVigneto.Click += BtnVisualizzaRilieviSubVigneto_Click;
			this.ToolbarMid.Click += ToolbarMid_Clicked;
			this.Map.VignetoClicked += Map_VignetoClicked;
			this.Map.SubVignetoClicked += Map_SubVignetoClicked;

			// mostro la mappa
			Map.UiSettings.ZoomControlsEnabled = false;
			// Starts from a zero-zoom view at the default Position; RicaricaDati later moves the
			// camera to the loaded pins.
			Map.InitialCameraUpdate = CameraUpdateFactory.NewPositionZoom(new Position(), 0);

			// The row lists must exist before GetTitoloToolbarFiltri, which searches FiltroData
			// for the current period.
			FiltroData = Common.GetRigheFiltroData();
			FiltroOrgano = Common.GetRigheFiltroOrgani();
			FiltroVitigno = Common.GetRigheFiltroVitigni(true);
			ToolbarMid.Text = GetTitoloToolbarFiltri();

			// se non è stato effettuato il login, il filtro dell'ente di default è quello dell'ente
			if (!FiltriMonitoraggio.IdEnte.HasValue)
			{
				// With neither an ente nor a group chosen, the ente of App.Luogo is used as
				// default. The title set above does not include it yet; RicaricaDati refreshes the
				// title on the first load.
				if (!FiltriMonitoraggio.IdGruppo.HasValue && App.Luogo.Ente != null)
					FiltriMonitoraggio.IdEnte = App.Luogo.Ente.Id;
			}
		}

		// ritorna il titolo e la descrizione del filtro da mettere sulla toolbar
		string GetTitoloToolbarFiltri()
		{
			// Builds the title parts in a fixed order: period, ente or group, observation category
			// or type, organ, vine variety, joined with " > ".
			List<string> filtri = new List<string>();
			// The period is found by matching both Giorni and Anno; with no matching row the
			// period part is left out entirely.
			Riga<FiltroDataItem> itemData = FiltroData.FirstOrDefault(x => x.Model.Giorni == FiltriMonitoraggio.Giorni && x.Model.Anno == FiltriMonitoraggio.Anno);
			if (itemData != null)
				filtri.Add(itemData.Text);

			using (SQLiteConnection conn = App.DBConnect())
			{
				// An ente takes precedence over a group, and below a category over a type; with
				// neither set, the localized "all" text is used. A record missing from the
				// database adds null, which string.Join writes as an empty part.
				if (FiltriMonitoraggio.IdEnte.HasValue)
					filtri.Add(conn.Find<Ente>(FiltriMonitoraggio.IdEnte)?.RagioneSociale);
				else if (FiltriMonitoraggio.IdGruppo.HasValue)
					filtri.Add(conn.Find<Gruppo>(FiltriMonitoraggio.IdGruppo)?.Descrizione);
				else
					filtri.Add(Properties.Testo.tutti_gli_enti);

				if (FiltriMonitoraggio.IdCategoriaRilievo.HasValue)
					filtri.Add(conn.Find<CategoriaRilievo>(FiltriMonitoraggio.IdCategoriaRilievo)?.Descrizione);
				else if (FiltriMonitoraggio.IdTipoRilievo.HasValue)
					filtri.Add(conn.Find<TipoRilievo>(FiltriMonitoraggio.IdTipoRilievo)?.Descrizione);
				else
					filtri.Add(Properties.Testo.tutti_i_tipi_rilievo);

				if (FiltriMonitoraggio.IdOrgano.HasValue)
					filtri.Add(conn.Find<Organo>(FiltriMonitoraggio.IdOrgano)?.Descrizione);
				else
					filtri.Add(Properties.Testo.tutti_gli_organi);

				if (FiltriMonitoraggio.IdVitigno.HasValue)
					filtri.Add(conn.Find<Vitigno>(FiltriMonitoraggio.IdVitigno)?.Nome);
				else
					filtri.Add(Properties.Testo.tutti_i_vitigni);
			}

			return string.Join(" > ", filtri);
		}

		#region ------------------- Eventi filtri -------------------
		async Task BtnFiltroOrgano_OnTap()
		{
			// The current organ row is passed so the popup can mark it; null when no organ filter
			// is set.
			var item = FiltriMonitoraggio.IdOrgano.HasValue ? FiltroOrgano.FirstOrDefault(x => x.Model?.Id == FiltriMonitoraggio.IdOrgano) : null;
			ListaSelezioneSingola popup = new ListaSelezioneSingola(Properties.Testo.seleziona_organo, FiltroOrgano, item);
			await Navigation.PushPopupAsync(popup);
			popup.ItemSelected += PopupFiltroOrgano_ItemSelected;
		}
		async Task PopupFiltroOrgano_ItemSelected(object sender, RigaSelezionataEventArgs e)
		{
			Organo organo = (e.SelectedItem as Riga<Organo>)?.Model;
			// An Id of 0 clears the organ filter; any other Id filters on that organ, then the map
			// is reloaded.
			this.FiltriMonitoraggio.IdOrgano = organo.Id == 0 ? (int?)null : organo.Id;
			await this.RicaricaDati();
		}

		async Task BtnFiltroVitigno_OnTap()
		{
			var item = FiltriMonitoraggio.IdVitigno.HasValue ? FiltroVitigno.FirstOrDefault(x => x.Model?.Id == FiltriMonitoraggio.IdVitigno) : null;
			// Same flow as the organ filter, using the vine variety rows.
			ListaSelezioneSingola popup = new ListaSelezioneSingola("Seleziona un vitigno", FiltroVitigno, item);
			await Navigation.PushPopupAsync(popup);
			popup.ItemSelected += PopupFiltroVitigno_ItemSelected;
		}
		async Task PopupFiltroVitigno_ItemSelected(object sender, RigaSelezionataEventArgs e)
		{
			Vitigno vitigno = (e.SelectedItem as Riga<Vitigno>)?.Model;
			// An Id of 0 clears the vine variety filter.
			this.FiltriMonitoraggio.IdVitigno = vitigno.Id == 0 ? (int?)null : vitigno.Id;
			await this.RicaricaDati();
		}

		async Task BtnFiltroTipiRilievo_OnTap()
		{
			// Category and type are chosen on a full page; the two handlers below return to this
			// page before reloading.
			var page = new SelezionaCategoria();
			await Navigation.PushAsync(page);
			page.TipoRilievoSelezionato += Pagina_TipoRilievoSelezionato;
			page.CategoriaRilievoSelezionata += Pagina_CategoriaRilievoSelezionata;
		}
		async void Pagina_CategoriaRilievoSelezionata(object sender, CategoriaRilievo e)
		{
			// Pops back to this page first, so the reload runs with the map visible.
			await Utils.PopUntil(Navigation, typeof(Mappa));
			this.FiltriMonitoraggio.IdCategoriaRilievo = e?.Id;
			// Choosing a category clears the type, so at most one of the two is set.
			this.FiltriMonitoraggio.IdTipoRilievo = null;
			await this.RicaricaDati();
		}
		async void Pagina_TipoRilievoSelezionato(object sender, TipoRilievo e)
		{
			await Utils.PopUntil(Navigation, typeof(Mappa));
			// Choosing a type clears the category.
			this.FiltriMonitoraggio.IdCategoriaRilievo = null;
			this.FiltriMonitoraggio.IdTipoRilievo = e.Id;
			await this.RicaricaDati();
		}

		async Task BtnFiltroEnteGruppo_OnTap()
		{
			var page = new SelezionaEnte();
			await Navigation.PushAsync(page);
			page.EnteGruppoSelezionato += Pagina_EnteSelezionato;
		}
		async void Pagina_EnteSelezionato(object sender, ItemEnteGruppo e)
		{
			await Utils.PopUntil(Navigation, typeof(Mappa));
			// Group and ente are both taken from the selection, so choosing one clears the other;
			// with both null the title shows all entes.
			this.FiltriMonitoraggio.IdGruppo = e.Gruppo?.Id;
			this.FiltriMonitoraggio.IdEnte = e.Ente?.Id;
			await this.RicaricaDati();
		}

		async void BtnObsWithPhotos_CheckedChanged(object sender, CheckedChangedEventArgs e)
		{
			// Each checkbox writes its flag and reloads immediately.
			this.FiltriMonitoraggio.RilieviConFoto = e.Value;
			await this.RicaricaDati();
		}
		async void BtnObsWithNotes_CheckedChanged(object sender, CheckedChangedEventArgs e)
		{
			this.FiltriMonitoraggio.RilieviConNote = e.Value;
			await this.RicaricaDati();
		}
		async void BtnMostraSubvigneti_CheckedChanged(object sender, CheckedChangedEventArgs e)
		{
			this.FiltriMonitoraggio.MostraSubvigneti = e.Value;
			await this.RicaricaDati();
		}

		async Task BtnFiltroData_OnTap()
		{
			// Preselects the row whose Giorni and Anno both match the current filter.
			var item = FiltroData.FirstOrDefault(x => x.Model.Giorni == FiltriMonitoraggio.Giorni && x.Model.Anno == FiltriMonitoraggio.Anno);
			ListaSelezioneSingola popup = new ListaSelezioneSingola("Seleziona periodo", FiltroData, item);
			await Navigation.PushPopupAsync(popup);
			popup.ItemSelected += PopupFiltroData_ItemSelected;
		}
		async Task PopupFiltroData_ItemSelected(object sender, RigaSelezionataEventArgs e)
		{
			FiltroDataItem itemData = (e.SelectedItem as Riga<FiltroDataItem>)?.Model;
			// Both period values are copied from the chosen row before the reload.
			FiltriMonitoraggio.Giorni = itemData.Giorni;
			FiltriMonitoraggio.Anno = itemData.Anno;
			this.RicaricaDati();
		}
		#endregion
		#region ------------------- Click bottoni -------------------
		/// <summary>
		/// Closes the first open panel in the order overall, vineyard, subvineyard; with none open
		/// it leaves the page.
		/// </summary>
		async Task ToolbarMid_Clicked(object sender, EventArgs e)
		{
			if (ViewStatistiche.IsVisible)
				await NascondiStatistiche();
			else if (ViewStatisticheVigneto.IsVisible)
				await NascondiStatisticheVigneto();
			else if (ViewStatisticheSubVigneto.IsVisible)
				await NascondiStatisticheSubVigneto();
			else
				await Navigation.PopAsync();
		}

		async Task BtnVisualizzaRilieviVigneto_Click(object sender, EventArgs e)
		{
			if (VignetoSelezionato == null) return;
			// Passes the vineyard statistics already loaded, which may still be null if the
			// request has not finished.
			var pagina = new MappaVigneto(VignetoSelezionato, StatisticheVignetoSelezionato);
			await this.Navigation.PushAsync(pagina);
		}
		async Task BtnVisualizzaRilieviSubVigneto_Click(object sender, EventArgs e)
		{
			if (SubVignetoSelezionato == null) return;
			// Same as the vineyard button, for the selected subvineyard.
			var pagina = new MappaSubVigneto(SubVignetoSelezionato, StatisticheSubVignetoSelezionato);
			await this.Navigation.PushAsync(pagina);
		}

		async void Map_VignetoClicked(object sender, VignetoMap vigneto)
		{
			// A tap while the vineyard panel is open closes it instead of loading another
			// vineyard.
			if (vigneto == null) return;
			if (!ViewStatisticheVigneto.IsVisible)
			{
				this.VignetoSelezionato = vigneto;
				// While a panel is open the statistics button shows the map icon; the Nascondi
				// methods restore statistiche_alt.png.
				this.BtnStatistiche.Source = "maps.png";
				ToolbarMid.Text = vigneto.Nome;

				// rimuove eventuali grafici delle statistiche precedenti
				if (GridStatisticheVignetoSelezionato != null && StackStatisticheVigneto.Children.Contains(GridStatisticheVignetoSelezionato))
					StackStatisticheVigneto.Children.Remove(GridStatisticheVignetoSelezionato);

				// mostra la view delle statistiche e il caricamento
				LoadingStatisticheVigneto.IsVisible = true;
				LoadingStatisticheVigneto.IsRunning = true;
				// The request starts before the fade-in, so the download runs during the
				// animation, and it is saved as the latest vineyard request.
				Task<DataGrid> task = WebApi.GetStatisticheVigneto(vigneto.Id, FiltriMonitoraggio);
				TaskStatisticheVigneto = task;
				ViewStatisticheVigneto.IsVisible = true;
				await ViewStatisticheVigneto.FadeTo(1);

				// aggiungo le statistiche ricevute dal server
				DataGrid statistiche = await task;
				// Example: vineyard A is tapped, its panel closed, then B tapped; when A's answer
				// arrives its task no longer equals TaskStatisticheVigneto, so it returns and B's
				// spinner and grid are left alone.
				if (task != TaskStatisticheVigneto) return;
				StatisticheVignetoSelezionato = statistiche;
				LoadingStatisticheVigneto.IsVisible = false;
				LoadingStatisticheVigneto.IsRunning = false;
				// A null answer leaves the panel open with no grid and the spinner hidden.
				if (StatisticheVignetoSelezionato == null) return;
				GridStatisticheVignetoSelezionato = Utils.GetViewGriglia();
				Utils.PopolaGriglia(GridStatisticheVignetoSelezionato, StatisticheVignetoSelezionato);
				StackStatisticheVigneto.Children.Add(GridStatisticheVignetoSelezionato);
			}
			else
			{
				await NascondiStatisticheVigneto();
			}
		}

		async void Map_SubVignetoClicked(object sender, SubVignetoMap subvigneto)
		{
			// Mirrors Map_VignetoClicked, using the subvineyard panel, task and grid fields.
			if (subvigneto == null) return;
			if (!ViewStatisticheSubVigneto.IsVisible)
			{
				this.SubVignetoSelezionato = subvigneto;
				this.BtnStatistiche.Source = "maps.png";
				ToolbarMid.Text = subvigneto.Nome;

				// rimuove eventuali grafici delle statistiche precedenti
				if (GridStatisticheSubVignetoSelezionato != null && StackStatisticheSubVigneto.Children.Contains(GridStatisticheSubVignetoSelezionato))
					StackStatisticheSubVigneto.Children.Remove(GridStatisticheSubVignetoSelezionato);

				// mostra la view delle statistiche e il caricamento
				LoadingStatisticheSubVigneto.IsVisible = true;
				LoadingStatisticheSubVigneto.IsRunning = true;
				Task<DataGrid> task = WebApi.GetStatisticheSubVigneto(subvigneto.Id, FiltriMonitoraggio);
				TaskStatisticheSubVigneto = task;
				ViewStatisticheSubVigneto.IsVisible = true;
				await ViewStatisticheSubVigneto.FadeTo(1);

				// aggiungo le statistiche ricevute dal server
				DataGrid statistiche = await task;
				// Drops an answer superseded by a newer subvineyard request.
				if (task != TaskStatisticheSubVigneto) return;
				StatisticheSubVignetoSelezionato = statistiche;
				LoadingStatisticheSubVigneto.IsVisible = false;
				LoadingStatisticheSubVigneto.IsRunning = false;
				if (StatisticheSubVignetoSelezionato == null) return;
				GridStatisticheSubVignetoSelezionato = Utils.GetViewGriglia();
				Utils.PopolaGriglia(GridStatisticheSubVignetoSelezionato, StatisticheSubVignetoSelezionato);
				StackStatisticheSubVigneto.Children.Add(GridStatisticheSubVignetoSelezionato);
			}
			else
			{
				await NascondiStatisticheSubVigneto();
			}
		}

		/// <summary>
		/// Mostra o nasconde il filtro per i vigneti, enti, ecc..
		/// </summary>
		async Task MostraNascondiFiltri()
		{
			// The filter buttons, the divider line and the arrow image follow the same flag.
			FiltriVisualizzati = !FiltriVisualizzati;
			foreach (View view in PulsantiFiltri)
				view.IsVisible = FiltriVisualizzati;

			ViewLineaFiltri.IsVisible = FiltriVisualizzati;
			BtnFrecciaFiltri.Source = FiltriVisualizzati ? "down_yellow.png" : "up_yellow.png";
		}

		/// <summary>
		/// Mostra o nasconde il grafico delle statistiche
		/// </summary>
		async Task BtnStatistiche_Tap()
		{
			// If any panel is open the tap only closes it, checking vineyard, subvineyard and
			// overall in that order.
			if (ViewStatisticheVigneto.IsVisible)
			{
				await NascondiStatisticheVigneto();
				return;
			}
			else if (ViewStatisticheSubVigneto.IsVisible)
			{
				await NascondiStatisticheSubVigneto();
				return;
			}
			else if (ViewStatistiche.IsVisible)
			{
				await NascondiStatistiche();
				return;
			}

			BtnStatistiche.Source = "maps.png";
			// Nothing is shown until a reload has provided overall statistics.
			if (Statistiche == null) return;
			// The grid is rebuilt only when a reload has set the flag since it was last built.
			if (RicaricaGridStatistiche)
			{
				// rimuove eventuali grafici precedenti
				if (GridStatistiche != null && StackStatistiche.Children.Contains(GridStatistiche))
					StackStatistiche.Children.Remove(GridStatistiche);

				// aggiunge il grafico alla pagina
				GridStatistiche = Utils.GetViewGriglia();
				Utils.PopolaGriglia(GridStatistiche, Statistiche);
				StackStatistiche.Children.Add(GridStatistiche);
				RicaricaGridStatistiche = false;    // si riutilizza lo stesso grafico
			}
			ViewStatistiche.IsVisible = true;
			await ViewStatistiche.FadeTo(1);
		}
		#endregion
		#region ------------------- Ricaricamento dei Pin -------------------

		protected async override void OnAppearing()
		{
			base.OnAppearing();
			// The first load waits for the tutorial popup to close, unless a preference says the
			// tutorial is hidden.
			if (FirstAppearing)
			{
				if (!Preferences.Get(Pref.NASCONDI_TUTORIAL_MONITORAGGIO, false))
				{
					TutorialMonitoraggio popup = new TutorialMonitoraggio();
					await Navigation.PushPopupAsync(popup);
					popup.OnClosed += async (object sender, EventArgs args) =>
					{
						await this.RicercaPosizioneIniziale();
						await this.RicaricaDati();
					};
				}
				else
				{
					await this.RicercaPosizioneIniziale();
					await this.RicaricaDati();
				}
				// Cleared right after the popup is pushed, so later appearances neither repeat the
				// tutorial nor reload.
				FirstAppearing = false;
			}
		}

		/// <summary>
		/// Ricarica vigneti e statistiche in base ai filtri impostati
		/// </summary>
		async Task RicaricaDati()
		{
			try
			{
				CrossHud.Current.Show("Loading..");
				// The title is refreshed before the request so it already reflects the filter just
				// changed.
				ToolbarMid.Text = GetTitoloToolbarFiltri();

				DateTime dataRicercaStart = DateTime.Now;
				MonitoraggioVigneti monitoraggio = await WebApi.GetMonitoraggioMappaVigneti(FiltriMonitoraggio);

				// se non è null significa che ho ricevuto risposta dal server
				// se la chiamata è andata a vuoto, null, vuol dire che si è in assenza di rete, in quel caso non cancello la
				// mappa ancora in memoria

				if (monitoraggio == null)
				{
					// A null result means no answer from the server; the map and statistics in
					// memory are kept.
					CrossHud.Current.ShowError(Properties.Testo.errore_di_rete, 2);
					return;
				}

				Statistiche = monitoraggio.Statistiche;
				// New statistics mark the overall grid for rebuilding on its next opening.
				RicaricaGridStatistiche = true;
				await Map.RicaricaVigneti(monitoraggio.Vigneti, monitoraggio.SubVigneti);
				CrossHud.Current.Dismiss();

				// The camera is fitted to the bounds of all pins with the configured padding; with
				// no pins it stays where it is.
				if (Map.Pins.Count > 0)
				{
					// zoom sui risultati di ricerca
					Bounds zoom = Xamarin.Forms.GoogleMaps.Bounds.FromPositions(Map.Pins.Select(x => x.Position));
					await Map.AnimateCamera(CameraUpdateFactory.NewBounds(zoom, Const.MAP_PADDING_BOUNDS));
					PrimoCaricamentoPin = false;
				}
			}
			catch (Exception ex)
			{
				// Any exception during the reload replaces the loading HUD with its message.
				CrossHud.Current.ShowError(ex.Message, 2);
				return;
			}
		}

		async Task RicercaPosizioneIniziale()
		{
			try
			{
				// Asks for location permission only when it is not already granted; once granted,
				// the map's own-location layer is turned on.
				PermissionStatus status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
				if (status != PermissionStatus.Granted)
					status = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();

				if (status == PermissionStatus.Granted)
				{
					Map.MyLocationEnabled = true;
					return;
				}
			}
			catch (Exception)
			{
			}
		}
		#endregion
		#region ---------------- Funzioni varie ----------------
		async Task NascondiStatistiche()
		{
			// Fades out before hiding, then restores the statistics icon and the filter title; the
			// two methods below do the same for their panels.
			await ViewStatistiche.FadeTo(0);
			this.ViewStatistiche.IsVisible = false;
			this.BtnStatistiche.Source = "statistiche_alt.png";
			this.ToolbarMid.Text = GetTitoloToolbarFiltri();
		}
		async Task NascondiStatisticheVigneto()
		{
			await ViewStatisticheVigneto.FadeTo(0);
			this.ViewStatisticheVigneto.IsVisible = false;
			this.BtnStatistiche.Source = "statistiche_alt.png";
			this.ToolbarMid.Text = GetTitoloToolbarFiltri();
		}
		async Task NascondiStatisticheSubVigneto()
		{
			await ViewStatisticheSubVigneto.FadeTo(0);
			this.ViewStatisticheSubVigneto.IsVisible = false;
			this.BtnStatistiche.Source = "statistiche_alt.png";
			this.ToolbarMid.Text = GetTitoloToolbarFiltri();
		}
		protected override bool OnBackButtonPressed()
		{
			// An open panel is closed and true is returned so the page stays; otherwise the
			// default back behaviour runs.
			if (ViewStatistiche.IsVisible)
			{
				NascondiStatistiche();
				return true;
			}
			else if (ViewStatisticheVigneto.IsVisible)
			{
				NascondiStatisticheVigneto();
				return true;
			}
			else if (ViewStatisticheSubVigneto.IsVisible)
			{
				NascondiStatisticheSubVigneto();
				return true;
			}
			return base.OnBackButtonPressed();
		}

		// utility
		BitmapDescriptor GetIconaPin(string icona)
		{
			if (!PinIcons.ContainsKey(icona))
			{
				string icon = icona;
				if (Device.RuntimePlatform == Device.Android)
					icon = icon + "_" + DependencyService.Get<IPlatform>().GetDensity();
				icon = icon + ".png";

				var bmp = BitmapDescriptorFactory.FromBundle(icon);
				PinIcons.Add(icona, bmp);
			}
			return PinIcons[icona];
		}
		#endregion
	}
}
