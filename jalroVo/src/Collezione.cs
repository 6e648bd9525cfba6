/*
 * A row of Collezione whose Id SQLite assigns on insert. It records a decimal ValoreConteggiato
 * with its DataOraConteggio and a Stima flag, tied to IdRow, IdRilievo and IdTipoCollezione.
 */
using System;
using SQLite;

namespace _jalroVo
{
    [Table("Collezione")]
    public class Collezione
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int IdRow { get; set; }
		public int IdRilievo { get; set; }
		public int IdTipoCollezione { get; set; }
		public decimal ValoreConteggiato { get; set; }
		public DateTime DataOraConteggio { get; set; }
		public Boolean Stima { get; set; }
	}
}
