/*
 * Wraps an Ente as a list row named by its RagioneSociale. Executing the OnDelete command calls
 * OnDelete_Tap, which raises OnDeleteItem with this row, leaving the actual deletion to whoever
 * listens.
 */
using System.Windows.Input;
using System.ComponentModel;
using Xamarin.Forms;

namespace _jalroVo.Lista
{
    public class ItemEnte : INotifyPropertyChanged
    {

        #region Properties
        public Ente Model { get; set; }
        public string Nome => Model.RagioneSociale;

        #endregion

        #region Costructor

        public ItemEnte(Ente model)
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
                // Each read builds a new Command and stores it in _OnDelete before returning it.
                return _OnDelete = new Command(this.OnDelete_Tap);
            }
        }
        public delegate void OnDeleteItemHandler(ItemEnte item);
        public event OnDeleteItemHandler OnDeleteItem;
        public void OnDelete_Tap()
        {
            // Passes this row, so the handler can reach the Ente through Model; with no handler
            // attached nothing happens.
            OnDeleteItem?.Invoke(this);
        }
        #endregion

        #region INotifyPropertyChanged
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;


        #endregion
    }
}
