/*
 * Image that turns a tap into an awaitable Click event; with no subscribers the tap does nothing.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace _jalroVo.Custom
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PulsanteFoto : Image
    {
        public event Func<object, EventArgs, Task> Click;
        public PulsanteFoto()
        {
            InitializeComponent();
            this.OnTap(BtnFoto_OnTap);
        }
        private async Task BtnFoto_OnTap()
        {
            // Read once so the null check and the invocation see the same delegate.
            var handler = Click;
            if (handler != null)
                await handler(this, EventArgs.Empty);
        }
    }
}
