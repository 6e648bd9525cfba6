/*
 * Wraps a CategoriaRilievo for list binding, exposing its description in upper case and its icon,
 * both read from the model at each access, so they follow later changes to Model.
 */
using System;
using System.ComponentModel;

namespace _jalroVo.Lista
{
    public class ItemCategoriaRilievo : INotifyPropertyChanged
    {
        #region Properties
        public CategoriaRilievo Model { get; set; }
        /// <summary>
        /// The null-conditional makes a null Descrizione give null instead of throwing; ToUpper
        /// uses the current culture's casing rules.
        /// </summary>
        public string Descrizione => Model.Descrizione?.ToUpper();
        public string Icona => Model.Icona;
        #endregion
        #region Costructor

        public ItemCategoriaRilievo(CategoriaRilievo model)
        {
            this.Model = model;
        }

        #endregion

        #region INotifyPropertyChanged
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;


        #endregion
    }
}
