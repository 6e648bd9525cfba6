/*
 * A row of DocumentiNfc, tied to IdRigaNfc, with the same shape as Documento.
 */
using System;
using SQLite;
using Newtonsoft.Json;

namespace _jalroVo
{
    [Table("DocumentiNfc")]
    public class DocumentoNfc
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int IdRigaNfc { get; set; }
        public string Filename { get; set; }
        public string Info { get; set; }
        /// <summary>
        /// As in Documento, this field is left out of the table but included by Json.NET.
        /// </summary>
        public string Contenuto;
        public DateTime DataOraInserimento { get; set; }
    }
}
