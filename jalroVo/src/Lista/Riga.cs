/*
 * Wraps any model as a selectable row whose text comes from the model's ToString. Setting
 * IsSelected flips the row between two color pairs and notifies bindings of both colors, so a view
 * restyles the row without rebuilding it.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;

namespace _jalroVo.Lista
{
    public class Riga<T> : INotifyPropertyChanged, IRiga
    {
        #region Properties

        public T Model { get; set; }
        public string Text => Model.ToString();

        /// <summary>
        /// Selected rows use white text on light gray; unselected rows use yellow text on dark
        /// gray.
        /// </summary>
        public Color TextColor => IsSelected ? Colore.Bianco : Colore.Giallo;
        public Color BackgroundColor => IsSelected ? Colore.GrigioChiaro : Colore.GrigioScuro;

        /// <summary>
        /// Writing this field directly skips the color notifications; only the IsSelected setter
        /// raises them.
        /// </summary>
        public bool _IsSelected;
        public bool IsSelected
        {
            get { return _IsSelected; }
            set
            {
                // The field is set before notifying, so handlers that reread the colors see the
                // new state.
                _IsSelected = value;
                // Only the two color properties are announced, not IsSelected itself, and
                // exceptions thrown by handlers are swallowed so setting selection never fails.
                try
                {
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(BackgroundColor)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TextColor)));
                }
                catch (Exception) { }
            }
        }


        #endregion

        #region Costructor

        public Riga(T model)
        {
            this.Model = model;
        }

        /// <summary>
        /// Same text as Text, so the row prints the same whether it is bound or converted to a
        /// string.
        /// </summary>
        public override string ToString()
        {
            return Model.ToString();
        }
        #endregion

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}
