using Xamarin.Forms;

namespace _jalroVo.Custom
{
	/// <summary>
	/// Custom class base scrollview che serve ad applicare particolari effetti sullo scroll
	/// </summary>
	public class ScrollView : Xamarin.Forms.ScrollView
	{
		View ViewToFade;
		Label TitleToFade;
		double StatusBarHeight = 0d;
		bool FadeTitleOnScroll;
		/// <summary>
		/// Scroll distance in units past StatusBarHeight over which opacity rises from 0 to 1.
		/// </summary>
		double FadeUntilHeight = 50; // La view si anima nel fade fino ad arrivare a un livello di scroll di 50

		public ScrollView()
		{

		}

		/// <summary>
		/// Chiamando questo metodo si attiva un comportamento della navigation bar title che può nascondersi nascondendosi dalla parte superiore dello schermo
		/// </summary>
		public void SetNavigationTop(View viewToFade, Label titleToFade = null)
		{
			ViewToFade = viewToFade;
			TitleToFade = titleToFade;

			// Keeps the view's RGB colour and sets alpha to 0, so the bar starts fully
			// transparent.
			ViewToFade.BackgroundColor = Color.FromRgba(ViewToFade.BackgroundColor.R, ViewToFade.BackgroundColor.G, ViewToFade.BackgroundColor.B, 0);
			if (TitleToFade != null)
				TitleToFade.TextColor = Color.FromRgba(TitleToFade.TextColor.R, TitleToFade.TextColor.G, TitleToFade.TextColor.B, 0);
			// Removing first means repeated calls never attach the handler twice.
			Scrolled -= ScrollView_Scrolled;
			Scrolled += ScrollView_Scrolled;
			StatusBarHeight = DependencyService.Get<Dependency.IPlatform>().GetStatusBarHeight();
			if (Device.RuntimePlatform == Device.iOS)
			{
				ScrollToAsync(0, StatusBarHeight, false);
			}
		}

		/// <summary>
		/// Imposta la distanza di scrolling in cui la title view raggiunge il fade massimo
		/// </summary>
		/// <param name="fadeUntilHeight"></param>
		public void SetFadeUntilHeight(double fadeUntilHeight)
		{
			FadeUntilHeight = fadeUntilHeight;
		}

		private void ScrollView_Scrolled(object sender, ScrolledEventArgs e)
		{
			// su iOS Se lo scrolly fosse 0, ovvero lo scroll fosse in ogni caso fermo, voglio che ScrolY sia pari a StatusBarHeight. Oppure negherei, la possibilità di abbassare la barra a scrolly 0
			if (Device.RuntimePlatform == Device.iOS && StatusBarHeight > 0 && e.ScrollY < StatusBarHeight-1)
			{
				ScrollToAsync(0, StatusBarHeight, false);
			}

			// With StatusBarHeight 20 and FadeUntilHeight 50, ScrollY 45 gives 0.5; values outside
			// 0 to 1 are clamped below.
			double opacity = (e.ScrollY - StatusBarHeight) / FadeUntilHeight;
			if (opacity < 0)
				opacity = 0;
			if (opacity > 1)
				opacity = 1;

			// Requires SetNavigationTop to have been called first, since ViewToFade is used
			// without a null check.
			ViewToFade.BackgroundColor = Color.FromRgba(ViewToFade.BackgroundColor.R, ViewToFade.BackgroundColor.G, ViewToFade.BackgroundColor.B, opacity);
			if (TitleToFade != null)
				TitleToFade.TextColor = Color.FromRgba(TitleToFade.TextColor.R, TitleToFade.TextColor.G, TitleToFade.TextColor.B, opacity);
		}
	}
}
