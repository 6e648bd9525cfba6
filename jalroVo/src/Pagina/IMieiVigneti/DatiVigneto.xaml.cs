/*
 * Shows one vineyard's details, loaded by id, as a label/value table, with buttons to start a
 * survey, open its sub-vineyards, edit it, rename its parent vigna, edit its geometry and open
 * driving directions. The constructor only stores the id and wires the buttons. The Vigneto field
 * is filled by RicaricaDati, which OnAppearing calls, so every button handler relies on the page
 * having appeared first. RicaricaDati runs on every appearance, so changes saved on the pages this
 * one pushes show up on return. GetGridDatiVigneto turns the loaded record into a DataGrid, and
 * RicaricaDati places that grid in ViewDati.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using _jalroVo.Pagina.Rilievo;

namespace _jalroVo.Pagina.IMieiVigneti
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DatiVigneto : ContentPage
	{
		/// <summary>
		/// Only the id is kept between appearances; RicaricaDati uses it to load the record again
		/// each time.
		/// </summary>
		private int IdVigneto;
        /// <summary>
        /// Stays null until the first RicaricaDati and is replaced by a fresh load on each reload,
        /// so handlers always see the latest loaded copy.
        /// </summary>
        private Vigneto Vigneto;

		public DatiVigneto(int idVigneto)
		{
			InitializeComponent();
			ToolbarMid.Text = _jalroVo.Properties.Testo.i_miei_vigneti;
			BtnNuovoRilievo.Text = _jalroVo.Properties.Testo.vai_al_rilievo;
			BtnSubVigneti.Text = _jalroVo.Properties.Testo.vai_ai_subvigneti;
			BtnModificaVigneto.Text = _jalroVo.Properties.Testo.modifica_vigneto;
			BtnModificaVigna.Text = _jalroVo.Properties.Testo.modifica_nome_vigna;
			BtnApriIndicazioniVigneto.Text = _jalroVo.Properties.Testo.apri_indicazioni_per_vigneto;
			// This first label is temporary: RicaricaDati replaces it with the create or modify
			// text, depending on whether a polygon exists.
			BtnModificaGeometria.Text = _jalroVo.Properties.Testo.modifica_geometria.ToUpper();
			this.IdVigneto = idVigneto;
			// The handlers return Task, so the Click events here take Task-returning delegates
			// rather than plain EventHandler.
			BtnNuovoRilievo.Click += BtnNuovoRilievo_Click;
			BtnSubVigneti.Click += BtnSubVigneti_Click ;
			BtnModificaVigneto.Click += BtnModificaVigneto_Click;
			BtnModificaVigna.Click += BtnModificaVigna_Click;
			BtnApriIndicazioniVigneto.Click += BtnApriIndicazioniVigneto_Click;
			// Guest users never see the two edit buttons for vigna and vigneto; the geometry
			// button is not hidden for them.
			BtnModificaVigna.IsVisible = !App.User.IsGuest;
			BtnModificaVigneto.IsVisible = !App.User.IsGuest;
			BtnModificaGeometria.Click += BtnModificaGeometria_Click;

			ToolbarMid.Click += ToolbarMid_Click;
		}

		private async Task BtnSubVigneti_Click(object arg1, EventArgs arg2)
		{
			// Reads Vigneto.Vigna.Ente, so it depends on the full load in RicaricaDati having
			// filled the Vigna and its Ente.
			var pagina = new SelezionaSubVigneto(Vigneto.Vigna.Ente, Vigneto.Vigna,Vigneto);
			await Navigation.PushAsync(pagina);
		}

		private async Task BtnApriIndicazioniVigneto_Click(object arg1, EventArgs arg2)
		{
			try
			{
				// The .Value reads throw when either coordinate is null; RicaricaDati hides this
				// button in that case. Any exception here, including one from opening the map, is
				// caught and ignored with no message.
				var location = new Location(Vigneto.Latitudine.Value, Vigneto.Longitudine.Value);
				var options = new MapLaunchOptions { Name = Vigneto.Nome, NavigationMode = Xamarin.Essentials.NavigationMode.Driving };
				await Map.OpenAsync(location, options);
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Renames the parent vigna: it reads the local row, asks for a name, saves it through the
		/// server, stores the server's copy locally, then redraws the page.
		/// </summary>
		private async Task BtnModificaVigna_Click(object arg1, EventArgs arg2)
		{
			try
			{
				using (var db = App.DBConnect())
				{
					var vigna = db.Find<Vigna>(Vigneto.IdVigna);

					// The current name is only a placeholder, so the field starts empty and the
					// user has to type the whole name again.
					string result = await DisplayPromptAsync(_jalroVo.Properties.Testo.modifica_nome_vigna, _jalroVo.Properties.Testo.dialog_inserisci_nome_vigna, _jalroVo.Properties.Testo.conferma.ToUpper(), _jalroVo.Properties.Testo.annulla, placeholder: vigna.Nome);

                    // A cancelled prompt returns null and leaves everything unchanged; an empty
                    // string passes this check and is saved as the new name.
                    if (result == null)
						return;

					vigna.Nome = result;

					// The HUD is dismissed only on the success path; any failure below goes to the
					// catch, which shows the exception message through ShowError.
					CrossHud.Current.Show(_jalroVo.Properties.Testo.loading_);

					// The server returns the saved vigna; a null reply is turned into a
					// communication error, so nothing is written locally.
					vigna = await WebApi.SalvaVigna(vigna);
					if (vigna == null)
						throw new Exception(_jalroVo.Properties.Testo.Errore_ErroreComunicazioneServer);

					// The local row is replaced with the server's version before the reload, so
					// RicaricaDati reads the new name from the database.
					db.InsertOrReplace(vigna);

					RicaricaDati();

					CrossHud.Current.Dismiss();
				}
			}
			catch (Exception ex)
			{
				CrossHud.Current.ShowError(ex.Message);
			}
		}

		private async Task BtnModificaGeometria_Click(object arg1, EventArgs arg2)
		{
			var pagina = new GeometriaVigneto(Vigneto);
			await Navigation.PushAsync(pagina);
		}

		private async Task BtnNuovoRilievo_Click(object arg1, EventArgs arg2)
		{
			// The vineyard id is registered on App.Luogo before the category page opens, so the
			// survey flow starts from this vineyard.
			App.Luogo.SelezionaVigneto(Vigneto.Id);
			var pagina = new SelezionaCategoria();
			await Navigation.PushAsync(pagina);
		}

		private async Task BtnModificaVigneto_Click(object arg1, EventArgs arg2)
		{
			try
			{

				// Both the record and its IdVigna are passed; once the edit page pops, OnAppearing
				// reloads the data here.
				var pagina = new ModificaVigneto(Vigneto, Vigneto.IdVigna);
				await Navigation.PushAsync(pagina);
			}
			catch (Exception ex)
			{
				CrossHud.Current.ShowError(ex.Message);
			}
		}

		/// <summary>
		/// Rebuilds the page from a fresh full load: the geometry button reads create when Poligono
		/// is null and modify otherwise. The directions button shows only when both coordinates are
		/// set. A new grid replaces ViewDati.Content each time.
		/// </summary>
		private void RicaricaDati()
		{
			Vigneto = Vigneto.CaricaVignetoCompleto(IdVigneto);
			BtnModificaGeometria.Text = Vigneto.Poligono == null ? _jalroVo.Properties.Testo.crea_geometria : _jalroVo.Properties.Testo.modifica_geometria;
			BtnApriIndicazioniVigneto.IsVisible = Vigneto.Latitudine != null && Vigneto.Longitudine != null;
			var grigliaDati = Utils.GetViewGriglia();
			grigliaDati.Margin = new Thickness(0, 0, 0, 0);
			grigliaDati.BackgroundColor = Colore.GrigioScuroScuro;
			Utils.PopolaGriglia(grigliaDati, GetGridDatiVigneto());
			ViewDati.Content = grigliaDati;
			
		}

		/// <summary>
		/// The middle toolbar item acts as a back button by popping this page.
		/// </summary>
		private async Task ToolbarMid_Click(object arg1, EventArgs arg2)
		{
			await Navigation.PopAsync();
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			// Reloading here rather than in the constructor is what refreshes the data after
			// returning from the edit, geometry or survey pages.
			RicaricaDati();
		}

		/// <summary>
		/// Needs Vigneto to be loaded. It builds 31 fixed rows, then rows that depend on flags,
		/// then 6 area and plant rows. For example, Estirpo false and Carico true gives 31 + 1 + 2
		/// + 6 = 40 rows. Optional lookups use ?., so a missing value leaves an empty cell, but
		/// Vigna.Ente is read without a null guard.
		/// </summary>
		public DataGrid GetGridDatiVigneto()
		{
			DataGrid grid = new DataGrid();
			grid.Rows = new List<List<DataCell>>();

			// This list replaces the empty one made just above. Measured values are shown through
			// ConvertBack in the unit named by AddUM in the label.
			grid.Rows = new List<List<DataCell>>()
			{
				new List<DataCell>{ new DataCell(_jalroVo.Properties.Testo.id_vigneto + ":"), new DataCell(""+Vigneto.Id) },
				new List<DataCell>{ new DataCell(_jalroVo.Properties.Testo.codice_vigneto + ":"), new DataCell(Vigneto.Codice) },
				new List<DataCell>{ new DataCell(_jalroVo.Properties.Testo.nome + ":"), new DataCell(Vigneto.Nome) },
				new List<DataCell>{ new DataCell(_jalroVo.Properties.Testo.denominazione + ":"), new DataCell(Vigneto.Denominazione?.Descrizione) }, //Denominazione
				new List<DataCell>{ new DataCell(_jalroVo.Properties.Testo.azienda + ":"), new DataCell(Vigneto.Vigna.Ente.RagioneSociale)  }, //Azienda
				new List<DataCell>{ new DataCell(_jalroVo.Properties.Testo.vigna + ":"), new DataCell(Vigneto.Vigna?.Nome)  }, //Vigna
				new List<DataCell>{ new DataCell(_jalroVo.Properties.Testo.irrigazione + ":"), new DataCell( Vigneto.Irrigazione?.Descrizione)  }, //Tipo irrigazione
				new List<DataCell>{ new DataCell(_jalroVo.Properties.Testo.giacitura + ":"), new DataCell(Vigneto.Giacitura?.Descrizione)  }, //Giacitura
				new List<DataCell>{ new DataCell(_jalroVo.Properties.Testo.forma_allevamento + ":"), new DataCell(Vigneto.FormaAllevamento?.Descrizione)  }, //Forma allevamento
				new List<DataCell>{ new DataCell(_jalroVo.Properties.Testo.portainnesto + ":"), new DataCell(Vigneto.Portainnesto?.Descrizione)  }, //Portainnesto
				new List<DataCell>{ new DataCell(_jalroVo.Properties.Testo.clone + ":"), new DataCell(Vigneto.Clone?.Descrizione)  }, //Clone
				new List<DataCell>{ new DataCell(_jalroVo.Properties.Testo.vitigno + ":"), new DataCell(Vigneto.Vitigno?.Nome)  }, //Vitigno
				new List<DataCell>{ new DataCell(_jalroVo.Properties.Testo.tipo_conduzione + ":"), new DataCell(Vigneto.Conduzione?.Descrizione)  }, //Conduzione
				new List<DataCell>{ new DataCell(_jalroVo.Properties.Testo.sottozona + ":"), new DataCell(Vigneto.Sottozona) },
				new List<DataCell>{ new DataCell(_jalroVo.Properties.Testo.cru + ":"), new DataCell(Vigneto.Cru) },
				new List<DataCell>{ new DataCell(_jalroVo.Properties.Testo.anno_impianto + ":"), new DataCell(Vigneto.AnnoImpianto?.ToString()) },
				new List<DataCell>{ new DataCell(_jalroVo.Properties.Testo.tra_fila.AddUM(UnitaDiMisuraBase.CENTIMETRI) + ":"), new DataCell( Vigneto.TraFila.ConvertBack(UnitaDiMisuraBase.CENTIMETRI)?.ToString())},
				new List<DataCell>{ new DataCell(_jalroVo.Properties.Testo.sulla_fila.AddUM(UnitaDiMisuraBase.CENTIMETRI) + ":"), new DataCell( Vigneto.SullaFila.ConvertBack(UnitaDiMisuraBase.CENTIMETRI)?.ToString()) },
				new List<DataCell>{ new DataCell(_jalroVo.Properties.Testo.filari_n + ":"), new DataCell( Vigneto.Filari?.ToString()) },
				new List<DataCell>{ new DataCell(_jalroVo.Properties.Testo.esposizione + ":"), new DataCell(Vigneto.Esposizione )},
				new List<DataCell>{ new DataCell(_jalroVo.Properties.Testo.quota_slm.AddUM(UnitaDiMisuraBase.METRI) + ":"), new DataCell( Vigneto.QuotaSLM.ConvertBack(UnitaDiMisuraBase.METRI)?.ToString()) },
				new List<DataCell>{ new DataCell(_jalroVo.Properties.Testo.pendenza_perc + ":"), new DataCell(Vigneto.Pendenza?.ToString()) },
				new List<DataCell>{ new DataCell(_jalroVo.Properties.Testo.note + ":"), new DataCell(Vigneto.Note ) },
				new List<DataCell>{ new DataCell(_jalroVo.Properties.Testo.stato_entita + ":"), new DataCell(""+Vigneto.StatoEntita) },
				new List<DataCell>{ new DataCell(_jalroVo.Properties.Testo.data_aggiornamento_stato + ":"), new DataCell(Vigneto.DataAggiornamentoStato.ToString("dd/MM/yyyy HH:mm"))},
				new List<DataCell>{ new DataCell(_jalroVo.Properties.Testo.peso_medio_grappolo.AddUM(UnitaDiMisuraBase.GRAMMI) + ":"),
					new DataCell( Vigneto.PesoMedioGrappolo.ConvertBack(UnitaDiMisuraBase.GRAMMI)?.ToString())},
				new List<DataCell>{ new DataCell(_jalroVo.Properties.Testo.fertilita_caratteristica + ":"), new DataCell(Vigneto.FertilitaCaratteristica?.ToString())  },
				new List<DataCell>{ new DataCell(_jalroVo.Properties.Testo.latitudine_centroide + ":"), new DataCell(Vigneto.Latitudine?.ToString()) },
				new List<DataCell>{ new DataCell(_jalroVo.Properties.Testo.longitudine_centroide + ":"), new DataCell(Vigneto.Longitudine?.ToString()) },
				new List<DataCell>{ new DataCell(_jalroVo.Properties.Testo.precisione_gps.AddUM(UnitaDiMisuraBase.METRI) + ":"),
					new DataCell(Vigneto.PrecisioneGPS.ConvertBack(UnitaDiMisuraBase.METRI)?.ToString()) },
				new List<DataCell>
				{
					new DataCell(_jalroVo.Properties.Testo.estirpo + ":"), new DataCell(Vigneto.Estirpo ? _jalroVo.Properties.Testo.SI : _jalroVo.Properties.Testo.NO)
				}
				
			};
			// The uproot date row is added only when Estirpo is true; a null DataEstirpo still
			// adds the row, with an empty value.
			if (Vigneto.Estirpo)
			{
				grid.Rows.Add(new List<DataCell>
				{
					new DataCell(_jalroVo.Properties.Testo.data_estirpo + ":"), new DataCell(Vigneto.DataEstirpo?.ToString("dd/MM/yyyy"))
				});
			};
			// The load flag row is always present, while its start and end dates are added only
			// when Carico is true.
			grid.Rows.Add(new List<DataCell>{ new DataCell(_jalroVo.Properties.Testo.carico + ":"), new DataCell(Vigneto.Carico ? _jalroVo.Properties.Testo.SI : _jalroVo.Properties.Testo.NO) });
			if (Vigneto.Carico) {
				grid.Rows.Add(new List<DataCell>
				{
					new DataCell(_jalroVo.Properties.Testo.data_inizio_carico + ":"), new DataCell(Vigneto.DataInizioCarico?.ToString("dd/MM/yyyy"))
				});
				grid.Rows.Add(new List<DataCell>
				{
					new DataCell(_jalroVo.Properties.Testo.data_fine_carico + ":"), new DataCell(Vigneto.DataFineCarico?.ToString("dd/MM/yyyy"))
				});
			};
			// Areas are shown in the user's unit; the "0" format rounds to whole units, so 1234.6
			// is shown as "1235". A null area leaves the cell empty.
			grid.Rows.Add(new List<DataCell>{ new DataCell(_jalroVo.Properties.Testo.superficie_calcolata_gis.AddUM(UnitaDiMisuraBase.M2) + ":"), new DataCell(Vigneto.SuperficieCalcolataDaGis.ConvertBack(UnitaDiMisuraBase.M2)?.ToString("0")) } );
			// The database area uses the same whole-unit rounding as the GIS area above it.
			grid.Rows.Add(new List<DataCell>{ new DataCell(_jalroVo.Properties.Testo.superficie_calcolata_db.AddUM(UnitaDiMisuraBase.M2) + ":"), new DataCell(Vigneto.SuperficieCalcolataDaDB.ConvertBack(UnitaDiMisuraBase.M2)?.ToString("0")) });
			grid.Rows.Add(new List<DataCell>{ new DataCell(_jalroVo.Properties.Testo.superficie_dichiarata.AddUM(UnitaDiMisuraBase.M2) + ":"), new DataCell( Vigneto.SuperficieDichiarata.ConvertBack(UnitaDiMisuraBase.M2)?.ToString("0"))  });
			grid.Rows.Add(new List<DataCell>{ new DataCell(_jalroVo.Properties.Testo.superficie_misurata.AddUM(UnitaDiMisuraBase.M2) + ":"), new DataCell( Vigneto.SuperficieMisurata.ConvertBack(UnitaDiMisuraBase.M2)?.ToString("0"))  });
			// The calculated plant count comes from a method on Vigneto, run each time the grid is
			// built, while the next row shows the stored counted value.
			grid.Rows.Add(new List<DataCell>{ new DataCell(_jalroVo.Properties.Testo.numero_piante_calcolate + ":"), new DataCell( Vigneto.NumeroPianteCalcolate()?.ToString()) });
			grid.Rows.Add(new List<DataCell>{ new DataCell(_jalroVo.Properties.Testo.numero_piante_contate + ":"), new DataCell( Vigneto.NumeroPianteContate?.ToString()) });
			// Colours are set after every row has been added, so the optional rows added above
			// also get white backgrounds and black text.
			foreach(var riga in grid.Rows)
				foreach(var cella in riga)
				{
					cella.BgColor = "#FFFFFF";
					cella.TextColor = "#000000";
				}
				
			return grid;
		}
	}
}
