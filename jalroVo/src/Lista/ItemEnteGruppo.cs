/*
 * Wraps an optional Ente and an optional Gruppo as one list row, such as an entry in a filter
 * list. Nome picks the most specific label available, and the OnDelete command raises OnDeleteItem
 * through OnDelete_Tap so the subscriber decides what removal means.
 */
using System.Windows.Input;
using System.ComponentModel;
using Xamarin.Forms;

namespace _jalroVo.Lista
{
    public class ItemEnteGruppo : INotifyPropertyChanged
    {

        #region Properties
        public Ente Ente { get; set; }
        public Gruppo Gruppo { get; set; }

        /// <summary>
        /// Gruppo takes precedence: with both set the group's Descrizione shows, with only Ente set
        /// its RagioneSociale shows, and with both null the row reads "- TUTTI -".
        /// </summary>
        public string Nome => Gruppo == null ? ((Ente == null) ? "- TUTTI -" : Ente.RagioneSociale) : Gruppo.Descrizione;
        #endregion

        #region Costructor

        public ItemEnteGruppo(Ente ente, Gruppo gruppo)
        {
            this.Ente = ente;
            this.Gruppo = gruppo;
        }

        #endregion

        #region OnDelete
        private ICommand _OnDelete { get; set; }
        public ICommand OnDelete
        {
            get
            {
                // A new Command is created on every read of OnDelete.
                return _OnDelete = new Command(this.OnDelete_Tap);
            }
        }
        public delegate void OnDeleteItemHandler(ItemEnteGruppo item);
        public event OnDeleteItemHandler OnDeleteItem;
        public void OnDelete_Tap()
        {
            OnDeleteItem?.Invoke(this);
        }
        #endregion

        #region INotifyPropertyChanged
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;


        #endregion

    }
}
