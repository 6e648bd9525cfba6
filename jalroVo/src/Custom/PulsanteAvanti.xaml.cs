/*
 * Image whose taps raise an awaitable Click event, wired up by the constructor once the XAML is
 * loaded.
 */
namespace _jalroVo.Custom
{
    using System;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    using System.Threading.Tasks;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PulsanteAvanti : Image
    {
        public event Func<object, EventArgs, Task> Click;
        public PulsanteAvanti()
        {
            InitializeComponent();
            this.OnTap(PulsanteAvanti_OnTap);
        }
        private async Task PulsanteAvanti_OnTap()
        {
            // Local copy keeps a concurrent unsubscribe from nulling the delegate between check
            // and call.
            var handler = Click;
            if (handler != null)
                await handler(this, EventArgs.Empty);
        }
    }
}
