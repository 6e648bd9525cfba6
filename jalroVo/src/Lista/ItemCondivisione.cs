/*
 * Wraps a Condivisione as a list row that shows a combined name and can ask its owner to remove
 * it. Binding OnDelete yields a command that runs OnDelete_Tap, which raises OnDeleteItem with
 * this item. The row itself never changes any data; whoever subscribed to OnDeleteItem performs
 * the removal.
 */
using System.Windows.Input;
using System.ComponentModel;
using Xamarin.Forms;

namespace _jalroVo.Lista
{
    public class ItemCondivisione : INotifyPropertyChanged
    {

        #region Properties
        public Condivisione Model { get; set; }
        /// <summary>
        /// Puts NomeCompletoUtente first and RagioneSocialeEnte in parentheses, so values A and B
        /// read as "A (B)".
        /// </summary>
        public string Nome
            =>
                "{0} ({1})".FormatWith(Model.NomeCompletoUtente, Model.RagioneSocialeEnte);

        #endregion

        #region Costructor

        public ItemCondivisione(Condivisione model)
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
             // Every read creates a new Command and overwrites _OnDelete, so each binding gets its
             // own instance tied to this item.
             return _OnDelete = new Command(this.OnDelete_Tap); 
        }
            }
            public delegate void OnDeleteItemHandler(ItemCondivisione item);
            public event OnDeleteItemHandler OnDeleteItem;
            public void OnDelete_Tap()
            {
                // With no subscriber, tapping delete does nothing.
                OnDeleteItem?.Invoke(this);
            }
        #endregion

        #region INotifyPropertyChanged
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    #endregion
}
}
