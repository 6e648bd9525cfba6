/*
 * Wraps any model object as an autocomplete entry whose text is the wrapped model's own ToString
 * result, so the entry shows exactly what the model prints.
 */
using System.ComponentModel;

namespace _jalroVo.Lista
{
    public class ItemAutocomplete<T> : INotifyPropertyChanged
    {

        #region Properties

        public T Model { get; set; }

        #endregion

        #region Costructor

        public ItemAutocomplete(T model)
        {
            this.Model = model;
        }
        #endregion

        #region Method

        /// <summary>
        /// Calls ToString on Model directly, so a null Model makes this throw instead of returning
        /// empty text.
        /// </summary>
        public override string ToString()
        {
            return Model.ToString();
        }

        #endregion

        #region INotifyPropertyChanged
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        #endregion

    }
}
