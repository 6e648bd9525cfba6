/*
 * Subclasses the Forms carousel page without adding any behavior of its own.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace _jalroVo.Custom
{
    public class CarouselPage : Xamarin.Forms.CarouselPage
    {
        public CarouselPage() : base()
        {
        }

    }

}
