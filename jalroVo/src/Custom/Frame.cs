/*
 * A Frame subclass that adds no members to the base control.
 */
using Xamarin.Forms;

namespace _jalroVo.Custom
{
    public class Frame : Xamarin.Forms.Frame
    {
    }
}
