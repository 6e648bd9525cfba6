/*
 * ListView with element recycling that replaces ItemTapped with an awaitable event. It disables
 * itself while the handler runs, so taps that arrive in that time are ignored.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace _jalroVo.Custom
{
    public class ListView : Xamarin.Forms.ListView
    {
        public ListView() : base(ListViewCachingStrategy.RecycleElement)
        {
            base.ItemTapped += ListView_ItemTapped;
        }

        private async void ListView_ItemTapped(object sender, Xamarin.Forms.ItemTappedEventArgs e)
        {
            // IsEnabled serves as a busy flag, and the view is enabled again only after the
            // awaited handler finishes.
            if (!this.IsEnabled) return;
            this.IsEnabled = false;

            if (this.ItemTapped != null)
                await this.ItemTapped(this, e);

            this.IsEnabled = true;
        }

        /// <summary>
        /// The new declaration hides the base ItemTapped, so subscribers through this type receive
        /// an awaitable callback.
        /// </summary>
        public new event Func<object, ItemTappedEventArgs, Task> ItemTapped;
    }
}
