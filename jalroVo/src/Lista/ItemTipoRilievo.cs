/*
 * Wraps a TipoRilievo for list binding, showing its Descrizione in upper case.
 */
using System;
using System.ComponentModel;

namespace _jalroVo.Lista
{
    public class ItemTipoRilievo : INotifyPropertyChanged
    {
        #region Properties
        public TipoRilievo Model { get; set; }
        /// <summary>
        /// Null-conditional, so a null Descrizione yields null; casing follows the current culture.
        /// </summary>
        public string Descrizione => Model.Descrizione?.ToUpper();

        #endregion
        #region Costructor

        public ItemTipoRilievo(TipoRilievo model)
        {
            this.Model = model;
        }

        #endregion

        #region INotifyPropertyChanged
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;


        #endregion
    }
}
