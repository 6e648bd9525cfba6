/*
 * Holds one cart's transit record. It is stored as a row of the SQLite table Nfc and packed into a
 * fixed 120-byte block for an NFC tag. ToBytes and FromBytes use the same offsets, so a block
 * written by one is read back field by field by the other. The numbered groups follow the stages
 * from the vigneto through check-in and unloading to check-out. GenerateUniqueId gives locally
 * created rows a negative key, and Delete removes the row together with its attached DocumentoNfc
 * and that document's file.
 */
using SQLite;

using System;
using System.IO;
using System.Linq;

namespace _jalroVo
{
    [Table("Nfc")]
    public class Nfc
    {
        /// <summary>
        /// Attached document record; Delete removes it from the database and its file from disk,
        /// but only when this is set.
        /// </summary>
        public DocumentoNfc DocumentoNfc;
        /// <summary>
        /// Row key; rows created locally get negative values from GenerateUniqueId.
        /// </summary>
        [PrimaryKey]
        public int IdRiga { get; set; }
        public string MatricolaCarro { get; set; } = "";
        /// <summary>
        /// This and CodiceUtenteUpload live only in the database row; neither ToBytes nor FromBytes
        /// carries them.
        /// </summary>
        public DateTime DataOraUpload { get; set; }
        public int CodiceUtenteUpload { get; set; }
        /// <summary>
        /// Hex form of the tag id passed to FromBytes; it is not part of the 120-byte block.
        /// </summary>
        public string IdNFC { get; set; }

        // #01
        // 6 bytes: MatricolaCarro [string]
        public string TipoMovimentoUltimoAggiornamento { get; set; } = "";  // 1 byte char      [string]
        public int CodiceUtenteUltimoAggiornamento { get; set; }            // 4 bytes int      [uint]
        public DateTime DataOraUltimoAggiornamentoNFC { get; set; }         // 8 bytes datetime [ulong]
        public DateTime DataOraSpedizioneCarroDaVigneto { get; set; }       // 8 bytes datetime [ulong]
        public int IdVigneto { get; set; }                                  // 4 bytes int      [uint]

        // #02
        public int? IdVitigno { get; set; }
        public bool VendemmiaMeccanica { get; set; }                        // 1 byte bool      [sbyte]
        public bool ScattataFotoInVigneto { get; set; }                     // 1 byte bool      [sbyte]
        public bool InseriteNoteInVigneto { get; set; }                     // 1 byte bool      [sbyte]
        public double LatitudinePartenzaCarro { get; set; }                 // 8 bytes double   [double]
        public double LongitudinePartenzaCarro { get; set; }                // 8 bytes double   [double]

        // #03
        public float PesoRilevatoCheckIn { get; set; }                      // 4 bytes float    [float]
        public double LatitudineCheckIn { get; set; }                       // 8 bytes double   [double]
        public double LongitudineCheckIn { get; set; }                      // 8 bytes double   [double]
        public DateTime DataOraPesoCheckIn { get; set; }                    // 8 bytes datetime [ulong]
        public int BarcodeCampione { get; set; }                            // 4 bytes int      [uint]
        public DateTime DataOraRilevazioneBarcode { get; set; }             // 8 bytes datetime [ulong]
        public bool ScattataFotoUvaCheckIn { get; set; }                    // 1 byte bool      [sbyte]
        public bool InseriteNoteCheckIn { get; set; }                       // 1 byte bool      [sbyte]

        // #04
        public string MatricolaTramoggia { get; set; } = "";                // 6 bytes string   [string]
        public DateTime DataOraScarico { get; set; }                        // 8 bytes datetime [ulong]
        public bool ScattataFotoUvaScarico { get; set; }                    // 1 byte bool      [sbyte]
        public bool InseriteNoteScarico { get; set; }                       // 1 byte bool      [sbyte]

        // #05
        public float PesoRilevatoCheckOut { get; set; }                     // 4 bytes float    [float]
        /// <summary>
        /// Check-out coordinates are kept only in the database; for check-out the block holds just
        /// the weight and the time.
        /// </summary>
        public double LatitudineCheckOut { get; set; }
        public double LongitudineCheckOut { get; set; }
        public DateTime DataOraCheckOut { get; set; }                       // 8 bytes datetime [ulong]

        /// <summary>
        /// Free text stored only in the row, outside the byte layout.
        /// </summary>
        public string Note { get; set; }

        public void GenerateUniqueId(SQLiteConnection db)
        {
            // Ascending order puts the most negative key first. With existing keys -1 and -3 the
            // new row gets -4. Positive keys are ignored, so when no key is below zero the row
            // gets -1.
            Nfc last = db.Table<Nfc>().Where(x => x.IdRiga < 0).OrderBy(x => x.IdRiga).FirstOrDefault();
            this.IdRiga = last != null ? last.IdRiga - 1 : -1;
        }

        /// <summary>
        /// Packs the serialized fields back to back with no gaps. The last one, DataOraCheckOut,
        /// spans bytes 112 to 119, which fills the 120 exactly. Widening any field shifts every
        /// later offset, and the change must be made here and in FromBytes alike.
        /// </summary>
        public byte[] ToBytes() // 120
        {
            byte[] result = new byte[120];
            // Each copy takes a fixed count of bytes at a fixed offset, so every field keeps its
            // slot whatever its value; strings get a width of 6, or 1 for the movement type.
            Buffer.BlockCopy(Utils.ToBytes(this.MatricolaCarro, 6), 0, result, 0, 6);
            Buffer.BlockCopy(Utils.ToBytes(this.TipoMovimentoUltimoAggiornamento, 1), 0, result, 6, 1);
            Buffer.BlockCopy(Utils.ToBytes(this.CodiceUtenteUltimoAggiornamento), 0, result, 7, 4);
            Buffer.BlockCopy(Utils.ToBytes(this.DataOraUltimoAggiornamentoNFC), 0, result, 11, 8);
            Buffer.BlockCopy(Utils.ToBytes(this.DataOraSpedizioneCarroDaVigneto), 0, result, 19, 8);
            Buffer.BlockCopy(Utils.ToBytes(this.IdVigneto), 0, result, 27, 4);
            Buffer.BlockCopy(Utils.ToBytes(this.VendemmiaMeccanica), 0, result, 31, 1);
            Buffer.BlockCopy(Utils.ToBytes(this.ScattataFotoInVigneto), 0, result, 32, 1);
            Buffer.BlockCopy(Utils.ToBytes(this.InseriteNoteInVigneto), 0, result, 33, 1);
            Buffer.BlockCopy(Utils.ToBytes(this.LatitudinePartenzaCarro), 0, result, 34, 8);
            Buffer.BlockCopy(Utils.ToBytes(this.LongitudinePartenzaCarro), 0, result, 42, 8);
            Buffer.BlockCopy(Utils.ToBytes(this.PesoRilevatoCheckIn), 0, result, 50, 4);
            Buffer.BlockCopy(Utils.ToBytes(this.LatitudineCheckIn), 0, result, 54, 8);
            Buffer.BlockCopy(Utils.ToBytes(this.LongitudineCheckIn), 0, result, 62, 8);
            Buffer.BlockCopy(Utils.ToBytes(this.DataOraPesoCheckIn), 0, result, 70, 8);
            Buffer.BlockCopy(Utils.ToBytes(this.BarcodeCampione), 0, result, 78, 4);
            Buffer.BlockCopy(Utils.ToBytes(this.DataOraRilevazioneBarcode), 0, result, 82, 8);
            Buffer.BlockCopy(Utils.ToBytes(this.ScattataFotoUvaCheckIn), 0, result, 90, 1);
            Buffer.BlockCopy(Utils.ToBytes(this.InseriteNoteCheckIn), 0, result, 91, 1);
            Buffer.BlockCopy(Utils.ToBytes(this.MatricolaTramoggia, 6), 0, result, 92, 6);
            Buffer.BlockCopy(Utils.ToBytes(this.DataOraScarico), 0, result, 98, 8);
            Buffer.BlockCopy(Utils.ToBytes(this.ScattataFotoUvaScarico), 0, result, 106, 1);
            Buffer.BlockCopy(Utils.ToBytes(this.InseriteNoteScarico), 0, result, 107, 1);
            Buffer.BlockCopy(Utils.ToBytes(this.PesoRilevatoCheckOut), 0, result, 108, 4);
            Buffer.BlockCopy(Utils.ToBytes(this.DataOraCheckOut), 0, result, 112, 8);
            return result;
        }

        public bool FromBytes(byte[] bytes, byte[] id, bool exception = true)
        {
            // IdNFC is set before the length check, so it is updated even when the block is
            // rejected.
            this.IdNFC = Utils.ToHexString(id);
            // A block of any other length is rejected. With exception true, the default, it
            // throws; otherwise it returns false and leaves every field except IdNFC as it was.
            if (bytes.Length != 120)
            {
                if (exception) throw new Exception("ERRORE: lunghezza bytes errata: " + bytes.Length);
                return false;
            }
            // Reads at the same offsets and widths that ToBytes writes, offset for offset, so the
            // two methods must change together.
            this.MatricolaCarro = Utils.ToString(bytes, 0, 6);
            this.TipoMovimentoUltimoAggiornamento = Utils.ToString(bytes, 6, 1);
            this.CodiceUtenteUltimoAggiornamento = Utils.ToInt(bytes, 7);
            this.DataOraUltimoAggiornamentoNFC = Utils.ToDateTime(bytes, 11);
            this.DataOraSpedizioneCarroDaVigneto = Utils.ToDateTime(bytes, 19);
            this.IdVigneto = Utils.ToInt(bytes, 27);
            this.VendemmiaMeccanica = Utils.ToBool(bytes, 31);
            this.ScattataFotoInVigneto = Utils.ToBool(bytes, 32);
            this.InseriteNoteInVigneto = Utils.ToBool(bytes, 33);
            this.LatitudinePartenzaCarro = Utils.ToDouble(bytes, 34);
            this.LongitudinePartenzaCarro = Utils.ToDouble(bytes, 42);
            this.PesoRilevatoCheckIn = Utils.ToFloat(bytes, 50);
            this.LatitudineCheckIn = Utils.ToDouble(bytes, 54);
            this.LongitudineCheckIn = Utils.ToDouble(bytes, 62);
            this.DataOraPesoCheckIn = Utils.ToDateTime(bytes, 70);
            this.BarcodeCampione = Utils.ToInt(bytes, 78);
            this.DataOraRilevazioneBarcode = Utils.ToDateTime(bytes, 82);
            this.ScattataFotoUvaCheckIn = Utils.ToBool(bytes, 90);
            this.InseriteNoteCheckIn = Utils.ToBool(bytes, 91);
            this.MatricolaTramoggia = Utils.ToString(bytes, 92, 6);
            this.DataOraScarico = Utils.ToDateTime(bytes, 98);
            this.ScattataFotoUvaScarico = Utils.ToBool(bytes, 106);
            this.InseriteNoteScarico = Utils.ToBool(bytes, 107);
            this.PesoRilevatoCheckOut = Utils.ToFloat(bytes, 108);
            this.DataOraCheckOut = Utils.ToDateTime(bytes, 112);
            return true;
        }

        public void Delete(SQLiteConnection db)
        {
            // The row is removed by its key first, before any document handling, and nothing below
            // undoes this.
            db.Delete<Nfc>(this.IdRiga);
            if (this.DocumentoNfc != null)
            {
                // Any failure while deleting the document row or its file is swallowed. If the row
                // delete throws, File.Delete is skipped and the file stays on disk.
                try
                {
                    db.Delete(this.DocumentoNfc);
                    File.Delete(this.DocumentoNfc.Filename);
                }
                catch (Exception)
                {
                }
            }
        }

    }


}
