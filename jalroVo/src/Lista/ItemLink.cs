/*
 * Wraps a Link as a list row titled by its Titolo. Executing the OnDelete command runs
 * OnDelete_Tap, which raises OnDeleteItem with this row; the subscriber performs the removal.
 */
using System.Windows.Input;
using System.ComponentModel;
using Xamarin.Forms;

namespace _jalroVo.Lista
{
    public class ItemLink : INotifyPropertyChanged
    {

        #region Properties

        public Link Model { get; set; }
        public string Titolo => Model.Titolo;

        #endregion

        #region Costructor

        public ItemLink(Link model)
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
                // Each access returns a newly built Command, which is also kept in _OnDelete.
                return _OnDelete = new Command(this.OnDelete_Tap);
            }
        }
        public delegate void OnDeleteItemHandler(ItemLink item);
        public event OnDeleteItemHandler OnDeleteItem;
        public void OnDelete_Tap()
        {
            // Sends this row to the subscriber; without one the tap is ignored.
            OnDeleteItem?.Invoke(this);
        }
        #endregion

        #region INotifyPropertyChanged
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;


        #endregion

    }
}
