/*
 * A row of Documenti with an AutoIncrement Id, tied to IdRow and IdRilievo.
 */
using System;
using SQLite;
using Newtonsoft.Json;

namespace _jalroVo
{
    [Table("Documenti")]
    public class Documento
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int IdRow { get; set; }
        public int IdRilievo { get; set; }
        public string Filename { get; set; }
        public string Info { get; set; }
        /// <summary>
        /// Contenuto is a public field, not a property. sqlite-net maps only properties, so it is
        /// not stored in the table, while Json.NET serializes public fields by default.
        /// </summary>
        public string Contenuto;
        public DateTime DataOraInserimento { get; set; }
    }
}
