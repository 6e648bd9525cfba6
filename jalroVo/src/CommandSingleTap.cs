using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace _jalroVo
{
    /// <summary>
    /// Command behind OnTap: while the action of a tap runs, further taps on the view are ignored.
    /// </summary>
    public class CommandSingleTap : CommandSingleTapWithParam
    {
        public CommandSingleTap(View view, Func<Task> action)
            : base(view, _ => action(), null)
        {
        }
    }

    /// <summary>
    /// Like CommandSingleTap, passing the parameter given to OnTap to the action.
    /// </summary>
    public class CommandSingleTapWithParam : ICommand
    {
        readonly View View;
        readonly Func<object, Task> Action;
        readonly object Parametro;
        bool InEsecuzione;

        public CommandSingleTapWithParam(View view, Func<object, Task> action, object parameter)
        {
            View = view;
            Action = action;
            Parametro = parameter;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => !InEsecuzione;

        public async void Execute(object parameter)
        {
            if (!CanExecute(parameter))
                return;
            InEsecuzione = true;
            try
            {
                await Action(Parametro);
            }
            finally
            {
                InEsecuzione = false;
            }
        }
    }
}
