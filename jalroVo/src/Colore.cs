using Xamarin.Forms;

namespace _jalroVo
{
    /// <summary>
    /// The app's palette for code; App.xaml holds the same values as resources for the XAML.
    /// </summary>
    public static class Colore
    {
        public static readonly Color Bianco = Color.White;
        public static readonly Color Verde = Color.FromHex("#7AB648");
        public static readonly Color Giallo = Color.FromHex("#F5C400");
        public static readonly Color GrigioScuro = Color.FromHex("#4A4A4A");
        public static readonly Color GrigioScuroScuro = Color.FromHex("#2E2E2E");
        public static readonly Color GrigioChiaro = Color.FromHex("#D8D8D8");
    }
}
