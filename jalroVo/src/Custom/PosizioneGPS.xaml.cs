using System;
using System.Threading.Tasks;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace _jalroVo.Custom
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PosizioneGPS : Grid
	{
		/// <summary>
		/// Guards against overlapping requests; every exit path of OttieniPosizione resets it so a
		/// later tap can start a new fix.
		/// </summary>
		bool RecuperoPoiszioneInCorso = false;
		public Location Posizione;
		public event EventHandler<Location> PosizioneRilevata;
		public PosizioneGPS()
		{
			InitializeComponent();
			BtnRilevaPosizione.Text = Properties.Testo.rileva_posizione;
			LblTitolo.Text = Properties.Testo.posizione_gps;
			BtnRilevaPosizione.Click += BtnRilevaPosizione_Click;
		}

		/// <summary>
		/// The button's Click handler returns Task, so this method's signature must keep matching
		/// that delegate type.
		/// </summary>
		async Task BtnRilevaPosizione_Click(object sender, EventArgs e)
		{
			await OttieniPosizione();
		}

		/// <summary>
		/// Recupera la posizione del dispositivo
		/// </summary>
		public async Task<Location> OttieniPosizione()
		{
			try
			{
				// A second call while one is running returns null at once, leaving the label and
				// Posizione untouched.
				if (RecuperoPoiszioneInCorso)
					return null;

				RecuperoPoiszioneInCorso = true;
				LblInfo.Text = Properties.Testo.rilevamento_posizione;
				DateTime ora_inizio = DateTime.Now;
				Location location;
				if (Device.RuntimePlatform == Device.iOS)
				{
					location = await OttieniPosizioneiOS();
				}
				else
				{
					// Non-iOS platforms ask for high accuracy with a 15 second timeout; a null
					// result is handled below as "not found".
					location = await Geolocation.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.High, TimeSpan.FromSeconds(15)));
				}

				// Lascia un po' di tempo all'utente per leggere il testo, se il tempo è troppo breve
				TimeSpan durata = DateTime.Now - ora_inizio;
				// The pause is a fixed second, so a fix taking 0.4 s ends after about 1.4 s in
				// total.
				if (durata.TotalSeconds < 1)
					await Task.Delay(1000);

				if (location == null)
				{
					LblInfo.Text = Properties.Testo.posizione_non_rilevata;
					RecuperoPoiszioneInCorso = false;
					return null;
				}

				Posizione = location;
				// Posizione is assigned before listeners run, so a handler reading it sees the new
				// fix.
				PosizioneRilevata?.Invoke(this, location);
				// Accuracy is rounded to whole metres, e.g. 12.6 becomes "13m"; when Accuracy is
				// null only "m" follows the prefix.
				LblInfo.Text = Properties.Testo.posizione_rilevata_precisione + location.Accuracy?.ToString("0") + "m";
				RecuperoPoiszioneInCorso = false;
				return location;
			}
			catch (Exception)
			{
				LblInfo.Text = Properties.Testo.errore_recupero_posizione;
				RecuperoPoiszioneInCorso = false;
				return null;
			}
		}

		async Task<Location> OttieniPosizioneiOS()
		{
			var permissionstat = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
			// A permission request is made only when the check does not already report Granted.
			if (permissionstat != PermissionStatus.Granted)
			{
				permissionstat = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
			}

			if (permissionstat == PermissionStatus.Granted)
			{

				// DOPO MOLTE PROVE, BETTERGEOLOCATOR SEMBRA ESSERE QUELLO CHE FUNZIONA MEGLIO IN ASSOLUTO SU IPHONE
				BetterGeolocator.Geolocation geoloc = await new BetterGeolocator.Geolocator().GetLocation(TimeSpan.FromSeconds(3), doNotUseLaterThanMeters: 20);
				if (geoloc.Status != BetterGeolocator.GeolocationStatus.Success)
				{
					// Se non riesco a recuperare una posizione precisione valutato 3 secondi, lascio passare qualche secondo in più per
					// recuperare una posizione meno precisa
					geoloc = await new BetterGeolocator.Geolocator().GetLocation(TimeSpan.FromSeconds(10), doNotUseLaterThanMeters: 65);
				}

				if (geoloc.Status == BetterGeolocator.GeolocationStatus.Success)
				{
					// A missing update time is replaced with the current time so the Location
					// always carries a timestamp.
					return new Location(geoloc.Coordinate.Latitude, geoloc.Coordinate.Longitude, geoloc.UpdateDateTime ?? DateTimeOffset.Now)
					{ Accuracy = geoloc.Coordinate.Accuracy, Altitude = geoloc.Coordinate.Altitude };
				}
				else if (geoloc.Status == BetterGeolocator.GeolocationStatus.ProviderNotAvailable && geoloc.IsLocationAvailable())
				{
					// Sembra che su iOS viene restituita una posizione non allineata con providerstatus = 1, quindi dobbiamo verificare se la posizione è valida
					return new Location(geoloc.Coordinate.Latitude, geoloc.Coordinate.Longitude, geoloc.UpdateDateTime ?? DateTimeOffset.Now)
					{ Accuracy = geoloc.Coordinate.Accuracy, Altitude = geoloc.Coordinate.Altitude };
				}
			}

			// Denied permission or two failed attempts both end here with null.
			return null;
		}
	}
}
