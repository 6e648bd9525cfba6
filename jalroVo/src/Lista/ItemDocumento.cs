/*
 * Wraps a Documento as a deletable list row showing short file names. Nome and Info strip
 * directory parts from the model's paths, while Icona passes the full Filename on. Deleting goes
 * through the OnDelete command to OnDelete_Tap, which raises OnDeleteItem so the subscriber can
 * remove the document.
 */
using System.IO;
using System.Windows.Input;
using System.ComponentModel;
using Xamarin.Forms;

namespace _jalroVo.Lista
{
    public class ItemDocumento : INotifyPropertyChanged
    {

        #region Properties
        public Documento Model { get; set; }
        /// <summary>
        /// Path.GetFileName keeps only the text after the last directory separator, so "a/b/c.pdf"
        /// shows as "c.pdf"; a null Filename gives null.
        /// </summary>
        public string Nome => Path.GetFileName(Model.Filename);
        /// <summary>
        /// Info is treated as a path too, so any directory prefix in it is dropped.
        /// </summary>
        public string Info => Path.GetFileName(Model.Info);
        /// <summary>
        /// Unlike Nome, the full Filename is exposed unchanged.
        /// </summary>
        public string Icona => Model.Filename;
        #endregion

        #region Costructor

        public ItemDocumento(Documento model)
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
                // A fresh Command is built on each read, always bound to this item's OnDelete_Tap.
                return _OnDelete = new Command(this.OnDelete_Tap);
            }
        }
        public delegate void OnDeleteItemHandler(ItemDocumento item);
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
