namespace _jalroVo.Custom
{
    /// <summary>
    /// The page type the Android head's ContentPageRenderer draws.
    /// </summary>
    public class ContentPage : Xamarin.Forms.ContentPage
    {
    }
}
