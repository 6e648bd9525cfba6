using _jalroVo.Properties;
using System;

namespace _jalroVo
{
    /// <summary>
    /// Errore di rete non gestito
    /// </summary>
    public class ConnectionException : Exception
    {
        /// <summary>
        /// The message always comes from the localised network-error text.
        /// </summary>
        public ConnectionException() : base(Testo.errore_di_rete)
        {
        }
    }
}
