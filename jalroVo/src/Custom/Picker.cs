/*
 * A subclass adding nothing; it only gives the control its own type.
 */
namespace _jalroVo.Custom
{
    public class Picker : Xamarin.Forms.Picker
    {
    }
}
