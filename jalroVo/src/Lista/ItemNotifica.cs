/*
 * Wraps a Notifica as a list row with a shortened body, a formatted creation date and a background
 * that tells read from unread. Values are recomputed from Model on each read. Deletion is handed
 * to OnDeleteItem subscribers through the OnDelete command and OnDelete_Tap.
 */
using System;
using System.Windows.Input;
using System.ComponentModel;
using Xamarin.Forms;

namespace _jalroVo.Lista
{
    public class ItemNotifica : INotifyPropertyChanged
    {

        #region Properties
        public Notifica Model { get; set; }
        public string Testata => Model.Testata;
        public string Corpo { get {

                // Corpo must be non-null here, or IndexOf throws. IndexOf gives -1 when there is
                // no newline, which falls through to Truncate.
                var posizione = Model.Corpo.IndexOf('\n');
                // A first line longer than 50 characters stands alone: a newline at index 60 gives
                // the first 60 characters. A newline at index 10 or earlier does not qualify, so
                // the body is cut by Truncate(100) instead and may still contain the newline.
                if (posizione > 50)
                    return Model.Corpo.Substring(0, posizione);

                return Model.Corpo.Truncate(100);

            } }
        public string Icona => Model.Icona;
        /// <summary>
        /// Format gives day without padding, full month name, four-digit year, two spaces, then
        /// 24-hour time; the month name follows the current culture, and a null DataCreazione gives
        /// null.
        /// </summary>
        public string Data => Model.DataCreazione?.ToString("d MMMM yyyy  HH:mm");

        /// <summary>
        /// Any DataLettura value counts as read and gets the light gray background; unread rows
        /// stay transparent.
        /// </summary>
        public Color ColoreSfondo => Model.DataLettura != null ? Colore.GrigioChiaro : Color.Transparent;

        
        #endregion

        #region Costructor

        public ItemNotifica(Notifica model)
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
                return _OnDelete = new Command(this.OnDelete_Tap);
            }
        }
        public delegate void OnDeleteItemHandler(ItemNotifica item);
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
