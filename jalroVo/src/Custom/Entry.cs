/*
 * Declares two Entry subclasses that add no members to the base control.
 */
using Xamarin.Forms;

namespace _jalroVo.Custom
{
    public class Entry : Xamarin.Forms.Entry
    {
    }
    public class EntryBoxed : Xamarin.Forms.Entry
    {
    }
}
