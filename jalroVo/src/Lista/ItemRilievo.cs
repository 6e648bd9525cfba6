/*
 * Wraps a Rilievo as a list row with a type name, a location-style description, an icon from its
 * category and an Info line. Info starts as the bare end time and is upgraded in the background to
 * include the size from Common.SizeRilievo. When that finishes it raises PropertyChanged for Info,
 * so bound views reread it and get the cached text. Deletion is delegated to OnDeleteItem
 * subscribers via the OnDelete command.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.ComponentModel;
using Xamarin.Forms;

namespace _jalroVo.Lista
{
    public class ItemRilievo : INotifyPropertyChanged
    {

        #region Properties
        public Rilievo Model { get; set; }
        public string Nome
        {
            get
            {
                // A missing TipoRilievo falls back to the localized tipo_rilievo_sconosciuto text.
                if (Model.TipoRilievo != null)
                    return Model.TipoRilievo.Descrizione;

                return _jalroVo.Properties.Testo.tipo_rilievo_sconosciuto;
            }
        }
        public string Descrizione
        {
            get
            {
                // Spot points show only the punto_rilievo_spot text and skip the location parts.
                if (Model.PuntoRilievoSpot)
                    return _jalroVo.Properties.Testo.punto_rilievo_spot;

                // Only non-null parts are joined, in the order Ente, Vigna, Vigneto, so Ente X and
                // Vigneto Z alone give "X - Z" and no parts give an empty string.
                var lista = new List<string>();
                if (Model.Ente != null)
                    lista.Add(Model.Ente.RagioneSociale);
                if (Model.Vigna != null)
                    lista.Add(Model.Vigna.Nome);
                if (Model.Vigneto != null)
                    lista.Add(Model.Vigneto.Nome);
                return string.Join(" - ", lista);
            }
        }
        private ListaRilievi Lista;
        private string _Info;
        public string Info
        {
            get
            {
                // _Info stays null until the background task succeeds, so reads before then take
                // this branch.
                if (_Info == null)
                {
                    // The size is computed off the calling thread so the getter returns at once;
                    // any exception from the size or formatting is swallowed, leaving _Info null.
                    System.Threading.Tasks.Task.Run(() => {
                        try
                        {
                            int bytes = Common.SizeRilievo(Model);
                            // Integer division truncates: 3,500,000 bytes gives 3MB, while exactly
                            // 1,048,576 is not above the limit and shows as 1024KB.
                            _Info = Model.FineRilievo.ToString("g") + " - " + ((bytes > 1048576) ? ((bytes / 1024 / 1024).ToString() + "MB") : ((bytes / 1024).ToString() + "KB"));
                            // Raised from the background thread so the view rereads Info and gets
                            // the cached text.
                            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Info)));
                        }
                        catch { }
                    });
                    // Interim value: the end time in general short format without the size.
                    return Model.FineRilievo.ToString("g");
                }

                return _Info;
            }
        }
        /// <summary>
        /// Null when the type or its category is missing.
        /// </summary>
        public string Icona => Model.TipoRilievo?.CategoriaRilievo?.Icona;
        #endregion

        #region Costructor

        public ItemRilievo(Rilievo model)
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
        public delegate void OnDeleteItemHandler(ItemRilievo item);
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
