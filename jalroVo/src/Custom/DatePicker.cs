/*
 * A subclass adding nothing; it only gives the control its own type.
 */
namespace _jalroVo.Custom
{
    public class DatePicker : Xamarin.Forms.DatePicker
    {
    }
}
