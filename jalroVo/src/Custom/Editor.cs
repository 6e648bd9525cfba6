/*
 * Declares two Editor subclasses that add no members to the base control.
 */
using Xamarin.Forms;

namespace _jalroVo.Custom
{
    public class Editor : Xamarin.Forms.Editor
    {
    }
    public class EditorBoxed : Xamarin.Forms.Editor
    {
    }
}
