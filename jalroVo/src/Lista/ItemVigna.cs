/*
 * Wraps a Vigna as a list row named by its Nome. Running the OnDelete command calls OnDelete_Tap,
 * which raises OnDeleteItem with this row; removal is left to the subscriber.
 */
using System.Windows.Input;
using System.ComponentModel;
using Xamarin.Forms;

namespace _jalroVo.Lista
{
    public class ItemVigna : INotifyPropertyChanged
    {

        #region Properties
        public Vigna Model { get; set; }
        public string Nome => Model.Nome;
        #endregion

        #region Costructor

        public ItemVigna(Vigna model)
        {
            this.Model = model;
        }

        #endregion

        #region OnDelete
        private ICommand _OnDelete { get; set; }
        public ICommand OnDelete
        {
            get
            {
                // A new Command is built on each access and kept in _OnDelete.
                return _OnDelete = new Command(this.OnDelete_Tap);
            }
        }
        public delegate void OnDeleteItemHandler(ItemVigna item);
        public event OnDeleteItemHandler OnDeleteItem;
        public void OnDelete_Tap()
        {
            // Passes this row to the handler; with no handler the call is skipped.
            OnDeleteItem?.Invoke(this);
        }
        #endregion

        #region INotifyPropertyChanged
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;


        #endregion
    }
}
