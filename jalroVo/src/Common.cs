/*
 * Static helpers that link the app's pages, its local SQLite database, the per-user folders on the
 * device and the web API. Most readers open a connection through App.DBConnect, run one table
 * query and dispose the connection. The unit-of-measure table is instead cached in a static field
 * for the life of the process. A survey (Rilievo) is completed and stored by SalvaNuovoRilievo.
 * The upload methods later attach file contents as Base64 and remove the local rows once the API
 * returns a non-null reply. Paths are built from App.User, so a user must be set before any of
 * them is read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using _jalroVo.Dependency;
using _jalroVo.Lista;
using _jalroVo.Properties;
using Newtonsoft.Json;
using Plugin.Media.Abstractions;
using SQLite;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace _jalroVo
{
	public static class Common
	{
		/// <summary>
		/// Sorted by Ordinamento, with Descrizione breaking ties.
		/// </summary>
		public static List<TipoRilievo> GetTipiRilievo()
		{
			using (var conn = App.DBConnect())
				return conn.Table<TipoRilievo>().OrderBy(x => x.Ordinamento).ThenBy(x => x.Descrizione).ToList();
		}

		/// <summary>
		/// Same ordering as GetTipiRilievo, limited to the types flagged DaMonitorare.
		/// </summary>
		public static List<TipoRilievo> GetTipiRilievoDaMonitorare()
		{
			using (var conn = App.DBConnect())
				return conn.Table<TipoRilievo>().Where(x => x.DaMonitorare).OrderBy(x => x.Ordinamento).ThenBy(x => x.Descrizione).ToList();
		}

		public static List<Ente> GetEnti()
		{
			using (var conn = App.DBConnect())
				return conn.Table<Ente>().OrderBy(x => x.RagioneSociale).ToList();
		}

		public static List<Area> GetAree()
		{
			using (var conn = App.DBConnect())
				return conn.Table<Area>().ToList();
		}

		/// <summary>
		/// Loads the vineyards that have both coordinates and links each one to its Vigna and to
		/// that Vigna's Ente. The matching is done in memory against full table reads, so there are
		/// three queries whatever the number of rows. An IdVigna or IdEnte of 0 is taken as no link
		/// and leaves the reference unset.
		/// </summary>
		internal static List<Vigneto> GetVignetiConCoordinate()
		{
			using (var conn = App.DBConnect())
			{
				List<Ente> enti = conn.Table<Ente>().ToList();
				List<Vigna> vigne = conn.Table<Vigna>().ToList();
				List<Vigneto> vigneti = conn.Table<Vigneto>().Where(x => x.Latitudine != null && x.Longitudine != null).ToList();
				foreach (Vigneto vigneto in vigneti)
				{ 
				    if(vigneto.IdVigna != 0)
					{
						vigneto.Vigna = vigne.Find(x => x.Id == vigneto.IdVigna);
						if (vigneto.Vigna.IdEnte != 0)
						{
							vigneto.Vigna.Ente = enti.Find(x => x.Id == vigneto.Vigna.IdEnte);
						}
					}
				}	
				return vigneti;   
			} 
		}

		public static List<SistemaMetrico> GetSistemiMetrici()
		{
			using (var conn = App.DBConnect())
				return conn.Table<SistemaMetrico>().ToList();
		}

		/// <summary>
		/// Filled on the first read and kept for the life of the process, so rows added to the
		/// table afterwards are not seen through this list.
		/// </summary>
		static List<UnitaDiMisura> _UnitaDiMisura;
		static List<UnitaDiMisura> UnitaDiMisura
		{
			get
			{
				if (_UnitaDiMisura == null)
				{
					using (var conn = App.DBConnect())
						_UnitaDiMisura = conn.Table<UnitaDiMisura>().ToList();
				}
				return _UnitaDiMisura;
			}
		}

		/// <summary>
		/// Looks up the unit for the base quantity in the user's metric system. When none exists
		/// and the user is not on system 1, it falls back to the system-1 row, and it returns null
		/// if neither matches. Example: a user on system 2 with no GRAMMI row for system 2 gets the
		/// system-1 GRAMMI unit.
		/// </summary>
		public static UnitaDiMisura GetUnitaDiMisura(UnitaDiMisuraBase um_base)
		{
			UnitaDiMisura um = UnitaDiMisura.Find(x => x.IdUnitaDiMisuraBase == (int)um_base && x.SistemaMetrico == App.User.SistemaMetrico);
			if (um == null && App.User.SistemaMetrico != 1)
				um = UnitaDiMisura.Find(x => x.IdUnitaDiMisuraBase == (int)um_base && x.SistemaMetrico == 1);
			return um;
		}

		/// <summary>
		/// Types 0 and 1 form the general list; types 2 and 3 are served by GetLinksComeFunziona
		/// and GetLinksStudia.
		/// </summary>
		public static List<Link> GetLinks()
		{
			using (var conn = App.DBConnect())
				return conn.Table<Link>().Where(x=>x.IdTipo == 0 || x.IdTipo == 1).OrderBy(x => x.Ordinamento).ToList();
		}

		public static List<Link> GetLinksComeFunziona()
		{
			using (var conn = App.DBConnect())
				return conn.Table<Link>().Where(x => x.IdTipo == 2).OrderBy(x => x.Ordinamento).ToList();
		}

		public static List<Link> GetLinksStudia()
		{
			using (var conn = App.DBConnect())
				return conn.Table<Link>().Where(x => x.IdTipo == 3).OrderBy(x => x.Ordinamento).ToList();
		}


		/// <summary>
		/// Completes and stores a new survey. An Ente that is null or has Id -1 marks a spot survey
		/// with no place references. Otherwise the Vigna and Vigneto of App.Luogo are read as well,
		/// so they must be set alongside the Ente.
		/// </summary>
		public static void SalvaNuovoRilievo(Rilievo rilievo)
		{
			if (App.Luogo.Ente == null || App.Luogo.Ente.Id == -1)
			{
				rilievo.IdEnte = null;
				rilievo.IdVigna = null;
				rilievo.IdVigneto = null;
				rilievo.PuntoRilievoSpot = true;
			}
			else
			{
				rilievo.IdEnte = App.Luogo.Ente.Id;
				rilievo.IdVigna = App.Luogo.Vigna.Id;
				rilievo.IdVigneto = App.Luogo.Vigneto.Id;
				rilievo.PuntoRilievoSpot = false;
			}

			rilievo.IdVitigno = App.Luogo.Vitigno?.Id;
			rilievo.IdSubVigneto = App.Luogo.SubVigneto?.Id;
			// FineRilievo records the moment of saving, not the moment the survey started.
			rilievo.FineRilievo = DateTime.Now;
			rilievo.SistemaMetrico = App.User.SistemaMetrico;
			
			// Each measure goes through the Convert extension together with the base unit it
			// belongs to before it is stored.
			rilievo.LungMediaGermogliPerVite = rilievo.LungMediaGermogliPerVite.Convert(UnitaDiMisuraBase.CENTIMETRI);
			rilievo.PesoLegnoPotaturaPerVite = rilievo.PesoLegnoPotaturaPerVite.Convert(UnitaDiMisuraBase.GRAMMI);
			rilievo.SFEPerVite = rilievo.SFEPerVite.Convert(UnitaDiMisuraBase.M2);
			rilievo.PesoMedioGrappolo = rilievo.PesoMedioGrappolo.Convert(UnitaDiMisuraBase.GRAMMI);
			rilievo.PesoMedioGrappoloPesato = rilievo.PesoMedioGrappoloPesato.Convert(UnitaDiMisuraBase.GRAMMI);
			rilievo.AltezzaChioma = rilievo.AltezzaChioma.Convert(UnitaDiMisuraBase.CENTIMETRI);
			rilievo.LarghezzaChioma = rilievo.LarghezzaChioma.Convert(UnitaDiMisuraBase.CENTIMETRI);
			rilievo.DistanzaPianteSullaFila = rilievo.DistanzaPianteSullaFila.Convert(UnitaDiMisuraBase.CENTIMETRI);
			rilievo.SpaziVuoti = rilievo.SpaziVuoti.Convert(UnitaDiMisuraBase.Kv);
			rilievo.FormaAllevamento = rilievo.FormaAllevamento.Convert(UnitaDiMisuraBase.Ki);
			rilievo.AltezzaCoticoErboso = rilievo.AltezzaCoticoErboso.Convert(UnitaDiMisuraBase.CENTIMETRI);
			rilievo.ProfonditaDellaLavorazione =  rilievo.ProfonditaDellaLavorazione.Convert(UnitaDiMisuraBase.CENTIMETRI);
			rilievo.ProduzioneTotaleDelVigneto =  rilievo.ProduzioneTotaleDelVigneto.Convert(UnitaDiMisuraBase.CHILI);

			// Flagged as offline when the device had no internet access at save time.
			rilievo.Offline = !(Connectivity.NetworkAccess == NetworkAccess.Internet);

			using (var conn = App.DBConnect())
			{
				// The insert runs first so that rilievo.Id holds the new key before the
				// collections and documents are given their IdRilievo.
				conn.Insert(rilievo);

				foreach (Collezione collezione in rilievo.Collezione)
					collezione.IdRilievo = rilievo.Id;

				foreach (Documento documento in rilievo.Documenti)
				{
					// Documents are numbered from 1 in list order; for example, the third document
					// gets IdRow 3.
					documento.IdRow = rilievo.Documenti.IndexOf(documento) + 1;
					documento.IdRilievo = rilievo.Id;
				}

				// The true argument runs each batch of inserts inside one transaction.
				conn.InsertAll(rilievo.Collezione, true);
				// The documents were stored as they were added (Rilievo.AddDocumento), so their rows
				// are replaced rather than inserted a second time.
				conn.InsertAll(rilievo.Documenti, "OR REPLACE", true);

				// A spot survey has no vineyard to keep its trap on.
				if (!string.IsNullOrWhiteSpace(rilievo.CodTrappolaStrumento) && rilievo.IdVigneto != null)
				{
					// A trap code is registered only once per vineyard; later surveys with the
					// same code and vineyard find the existing row and add nothing.
					if(conn.Find<Trappola>(x => x.CodiceTrappola == rilievo.CodTrappolaStrumento && x.IdVigneto == rilievo.IdVigneto) == null)
					{
						var trappola = new Trappola
						{
							IdVigneto = rilievo.IdVigneto.Value,
							CodiceTrappola = rilievo.CodTrappolaStrumento.Trim()
						};
						conn.InsertOrReplace(trappola);
					}
				}
			}
		}

		/// <summary>
		/// A null phase returns an empty list without opening the database.
		/// </summary>
		public static List<BBCH> GetBBCH(FaseDiSviluppo faseDiSviluppo)
		{
			if (faseDiSviluppo == null)
				return new List<BBCH>();

			using (var conn = App.DBConnect())
				return conn.Table<BBCH>().Where(x => x.IdFaseDiSviluppo == faseDiSviluppo.Id).ToList();
		}

		public static List<Organo> GetOrgani()
		{
			using (var conn = App.DBConnect())
				return conn.Table<Organo>().ToList();
		}

		/// <summary>
		/// Returns only the organs referenced by at least one BBCH row; both tables are read whole
		/// and filtered in memory.
		/// </summary>
		public static List<Organo> GetOrganiBBCH()
		{
			using (var conn = App.DBConnect())
			{
				List<BBCH> bbch = conn.Table<BBCH>().ToList();
				return conn.Table<Organo>().ToList().Where(x => bbch.Any(y => y.IdOrgano == x.Id)).ToList();
			}
		}

		/// <summary>
		/// Reads each document file into Contenuto as Base64 before sending, and a read failure
		/// leaves that document's Contenuto as it was. On a non-null reply the survey is removed
		/// locally through DeleteRilievo. On a null reply the method returns false and the survey
		/// is kept.
		/// </summary>
		public static async Task<bool> UploadRilievo(Rilievo rilievo)
		{
			foreach(Documento documento in rilievo.Documenti)
			{
				try
				{
					documento.Contenuto = Convert.ToBase64String(File.ReadAllBytes(documento.Filename));
				}
				catch (Exception)
				{
				}
			}

			if (await WebApi.UploadRilievo(rilievo, false, WebApi.TIMEOUT_UPLOAD) == null)
				return false;

			DeleteRilievo(rilievo);
			return true;
		}

		/// <summary>
		/// Sends the survey with the partial flag, then marks it RilievoParzialmenteCaricato and
		/// rewrites its row, so it stays in the database. A survey with no documents goes through
		/// the full UploadRilievo instead, which deletes the local copy on success.
		/// </summary>
		public static async Task<bool> UploadRilievoParziale(Rilievo rilievo, int timeout=WebApi.TIMEOUT_UPLOAD)
		{
			if(rilievo.Documenti == null || rilievo.Documenti.Count==0)
				return await UploadRilievo(rilievo);

			if (await WebApi.UploadRilievo(rilievo, true, timeout) == null)
				return false;

			rilievo.RilievoParzialmenteCaricato = true;
			using (var conn = App.DBConnect())
			{
				conn.InsertOrReplace(rilievo);
			}
			return true;

		}

		/// <summary>
		/// Measures upload size as the character length of the indented JSON, with document
		/// contents loaded as Base64. Contenuto is then reset to null so the contents do not stay
		/// attached. Unlike UploadRilievo, a file that cannot be read throws here.
		/// </summary>
		public static int SizeRilievo(this Rilievo rilievo)
		{
			foreach (Documento documento in rilievo.Documenti)
			{
				documento.Contenuto = Convert.ToBase64String (File.ReadAllBytes (documento.Filename));
			}
			string json_rilievo = Newtonsoft.Json.Linq.JObject.FromObject(rilievo).ToString(Newtonsoft.Json.Formatting.Indented);

			foreach (Documento documento in rilievo.Documenti)
			{
				documento.Contenuto = null;
			}

			return json_rilievo.Length;
		}

		/// <summary>
		/// Same measure for an Nfc and its single optional document.
		/// </summary>
		public static int SizeNfc(Nfc nfc)
		{
			if (nfc.DocumentoNfc != null)
			{
				nfc.DocumentoNfc.Contenuto = Convert.ToBase64String(File.ReadAllBytes(nfc.DocumentoNfc.Filename));
			}
			string json_nfc = Newtonsoft.Json.Linq.JObject.FromObject(nfc).ToString(Newtonsoft.Json.Formatting.Indented);

			if (nfc.DocumentoNfc != null)
			{
				nfc.DocumentoNfc.Contenuto = null;
			}

			return json_nfc.Length;
		}


		/// <summary>
		/// Removal is delegated to Rilievo.Delete on an open connection; the method returns true
		/// whenever no exception is thrown.
		/// </summary>
		public static bool DeleteRilievo(Rilievo rilievo)
		{
			using (var conn = App.DBConnect())
			{
				rilievo.Delete(conn);
			}
			return true;
		}

		/// <summary>
		/// The local record is deleted only after the API returns a non-null reply.
		/// </summary>
		public static async Task<bool> UploadNfc(Nfc nfc)
		{
			if(nfc.DocumentoNfc != null)
			{
				nfc.DocumentoNfc.Contenuto = Convert.ToBase64String(File.ReadAllBytes(nfc.DocumentoNfc.Filename));
			}
			if (await WebApi.UploadNfc(nfc) == null)
				return false;

			DeleteNfc(nfc);
			return true;
		}

		public static bool DeleteNfc(Nfc nfc)
		{
			using (var conn = App.DBConnect())
			{
				nfc.Delete(conn);
			}
			return true;
		}

		/// <summary>
		/// Per-user folders sit under MyDocuments/&lt;user id&gt;/, so App.User must be set
		/// whenever these paths are read.
		/// </summary>
		public static string DocumentiPath
		{
			get { return Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), App.User.Id.ToString(), Const.DOCUMENTI_DIRECTORY); }
		}

		public static string DocumentiNfcPath
		{
			get { return Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), App.User.Id.ToString(), Const.DOCUMENTI_NFC_DIRECTORY); }
		}

		public static string RilievoInCorsoFilePath
		{
			get { return Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), App.User.Id.ToString(), Const.RILIEVO_CORRENTE_FILE); }
		}


		/// <summary>
		/// Directory.CreateDirectory does nothing for a folder that already exists, so repeated
		/// calls are harmless.
		/// </summary>
		public static void CreaCartelleUtente()
		{
			Directory.CreateDirectory (DocumentiPath);
			Directory.CreateDirectory(DocumentiNfcPath);
		}

		/// <summary>
		/// A null result from Verify counts as a valid login; only an explicit false makes the
		/// check fail.
		/// </summary>
		public static async Task<bool> CheckLoginInfo()
		{
			bool? success = await WebApi.Verify();
			if (success == null)
				return true;
			else
				return (bool)success;
		}

		/// <summary>
		/// In sqlite-net, CreateTable creates missing tables and adds missing columns to existing
		/// ones, so this can run at every start. Any exception is turned into false.
		/// </summary>
		public static bool CheckDatabase()
		{
			try
			{
				using (SQLiteConnection conn = App.DBConnect())
				{
					conn.CreateTable<User>();
					conn.CreateTable<Vitigno>();
					conn.CreateTable<Rilievo>();
					conn.CreateTable<ClasseFunghi>();
					conn.CreateTable<Collezione>();
					conn.CreateTable<Documento>();
					conn.CreateTable<Area>();
					conn.CreateTable<SistemaMetrico>();
					conn.CreateTable<Nfc>();
					conn.CreateTable<DocumentoNfc>();
					conn.CreateTable<Notifica>();
					conn.CreateTable<Link>();
					conn.CreateTable<TipoRilievo>();
					conn.CreateTable<CategoriaRilievo>();
					conn.CreateTable<MalDellEsca>();
					conn.CreateTable<Organo>();
					conn.CreateTable<Conduzione>();
					conn.CreateTable<Denominazione>();
					conn.CreateTable<FormaAllevamento>();
					conn.CreateTable<Giacitura>();
					conn.CreateTable<Irrigazione>();
					conn.CreateTable<MorfologiaGrappolo>();
					conn.CreateTable<DistribuzioneVigneto>();
					conn.CreateTable<DistribuzioneVite>();
					conn.CreateTable<BiodiversitaMicrobiomaSuolo>();
					conn.CreateTable<ColoreSuolo>();
					conn.CreateTable<CoperturaVegetaleSuolo>();
					conn.CreateTable<FertilitaComplessivaSuolo>();
					conn.CreateTable<PietrositaSuolo>();
					conn.CreateTable<ProfonditaSuolo>();
					conn.CreateTable<MotivoLavorazione>();
					conn.CreateTable<OrigineInerbimento>();
					conn.CreateTable<DiversitaDiSpecie>();
					conn.CreateTable<EfficaciaDellaLavorazione>();
					conn.CreateTable<MaturitaTecnologicaDellaBacca>();
					conn.CreateTable<MaturitaAromaticaDellaPolpa>();
					conn.CreateTable<MaturitaDellaBuccia>();
					conn.CreateTable<MaturitaDeiVinaccioli>();
					conn.CreateTable<MotivoCampione>();
					conn.CreateTable<AvversitaCarenzaArea>();
				}
			}
			catch (Exception)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Removes the database file from MyDocuments and ignores errors; if the file still exists
		/// afterwards, only a debug line is written.
		/// </summary>
		public static void DeleteDB()
		{
			var path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
			try
			{
				File.Delete (Path.Combine (path, Const.DB_FILE));
			}
			catch(Exception)
			{
			}

			if (File.Exists(Path.Combine(path, Const.DB_FILE)))
				System.Diagnostics.Debug.WriteLine("Proooobleemiiii");

		}

		/// <summary>
		/// Deletes Collezione rows whose IdRilievo matches no stored survey.
		/// </summary>
		public static void CleanData()
		{
			using (SQLiteConnection conn = App.DBConnect())
			{
				List<Rilievo> rilievi = conn.Table<Rilievo>().ToList();

				foreach (Collezione collezione in conn.Table<Collezione>())
				{
					if (!rilievi.Any(x => x.Id == collezione.IdRilievo))
						conn.Delete<Collezione>(collezione.Id);
				}
			}
		}

		/// <summary>
		/// Sigla is the language code and Descrizione is the localized label.
		/// </summary>
		public static List<Lingua> GetLingue()
		{
			return new List<Lingua>
			{
				new Lingua { Sigla = "IT", Descrizione = Testo.lang_IT },
				new Lingua { Sigla = "EN", Descrizione = Testo.lang_EN  },
				new Lingua { Sigla = "RO", Descrizione = Testo.lang_RO  },
				new Lingua { Sigla = "ES", Descrizione = Testo.lang_ES  },
				new Lingua { Sigla = "FR", Descrizione = Testo.lang_FR  },
                new Lingua { Sigla = "RU", Descrizione = Testo.lang_RU },
				new Lingua { Sigla = "SL", Descrizione = Testo.lang_SL }
			};
		}

		/// <summary>
		/// Codice stays the same in every language, while Descrizione is the localized label.
		/// </summary>
		public static List<TipoAzienda> GetTipiAzienda()
		{
			return new List<TipoAzienda>
			{
				new TipoAzienda { Codice = "Azienda vitivinicola", Descrizione = Testo.tipoente_1 },
				new TipoAzienda { Codice = "Servizi per la viticoltura", Descrizione = Testo.tipoente_2 },
				new TipoAzienda { Codice = "Servizio fitosanitario", Descrizione = Testo.tipoente_3 },
				new TipoAzienda { Codice = "Venditore", Descrizione = Testo.tipoente_4 },
				new TipoAzienda { Codice = "Altro", Descrizione = Testo.tipoente_altro }
			};
		}

		public static List<Ruolo> GetRuoli()
		{
			return new List<Ruolo>
			{
				new Ruolo { Codice = "Titolare", Descrizione = Testo.ruolo_1 },
				new Ruolo { Codice = "Dipendente", Descrizione = Testo.ruolo_2 },
				new Ruolo { Codice = "Consulente", Descrizione = Testo.ruolo_3 },
				new Ruolo { Codice = "Enologo", Descrizione = Testo.ruolo_4 },
				new Ruolo { Codice = "Agronomo", Descrizione = Testo.ruolo_5 },
				new Ruolo { Codice = "Resoponsabile dei vigneti", Descrizione = Testo.ruolo_6 },
				new Ruolo { Codice = "Agente", Descrizione = Testo.ruolo_7 },
				new Ruolo { Codice = "Servizio pubblico", Descrizione = Testo.ruolo_8 },
				new Ruolo { Codice = "Altro", Descrizione = Testo.ruolo_altro },
			};
		}

		/// <summary>
		/// Sizes above 1 MiB are shown in whole MB and the rest in whole KB, both truncated by
		/// integer division. Example: 1,572,864 bytes gives "1MB", while exactly 1,048,576 bytes
		/// gives "1024KB".
		/// </summary>
		public static string GetInfoDocumento(string path)
		{
			FileInfo fileInfo = new FileInfo(path);

			if (fileInfo.Length > 1024 * 1024)
				return (fileInfo.Length / 1024 / 1024).ToString() + "MB";
			else
				return (fileInfo.Length / 1024).ToString() + "KB";
		}

		/// <summary>
		/// Moves the picked file into the documents folder under a new GUID name, keeping its
		/// extension, so the original path no longer exists afterwards.
		/// </summary>
		public static string CopiaFileDocumento(MediaFile mediafile)
		{
			string new_filename = Path.Combine(Common.DocumentiPath, Guid.NewGuid().ToString() + new FileInfo(mediafile.Path).Extension);
			File.Move(mediafile.Path, new_filename);
			return new_filename;
		}

		public static string CopiaFileDocumentoNfc(MediaFile mediafile)
		{
			string new_filename = Path.Combine(Common.DocumentiNfcPath, Guid.NewGuid().ToString() + new FileInfo(mediafile.Path).Extension);
			File.Move(mediafile.Path, new_filename);
			return new_filename;
		}

		/// <summary>
		/// Returns the adversities for a survey type, narrowed by the user's area when that area is
		/// non-zero. An item with no area rows stays available everywhere, while one with area rows
		/// stays only if one of those rows is the user's area. Example: an item with rows for areas
		/// 2 and 3 is shown for area 3 but not for area 4.
		/// </summary>
		public static List<AvversitaCarenza> GetAvversitaCarenze(int idTipoRilievo)
		{
			SQLiteConnection conn = App.DBConnect();
			List<AvversitaCarenza> avversitaCarenze = conn.Table<AvversitaCarenza>().Where(x => x.IdTipoRilievo == idTipoRilievo).ToList();

			var idArea = App.User.IdArea;
			if (idArea!=0)
			{
				var avversita_carenze_aree = conn.Table<AvversitaCarenzaArea>().Where(x => x.IdArea != 0).ToList();
				avversitaCarenze = avversitaCarenze.Where(x => !avversita_carenze_aree.Any(y => y.IdAvversitaCarenza == x.Id) || avversita_carenze_aree.Any(y => y.IdAvversitaCarenza == x.Id && y.IdArea == idArea)).ToList();
			}
			return avversitaCarenze;
		}

        /// <summary>
        /// Maps the stored codes 0, 1 and 2 to their labels; any other value gives an empty string.
        /// </summary>
        public static string GetTestoFallanzeDaValore(decimal valore)
        {
            if (valore == 0m)
				return Testo.assente;
			else if (valore == 1m)
				return Testo.presente_in_produzione;
			else if (valore == 2m)
				return Testo.presente_in_allevamento;
            return "";
        }

        /// <summary>
        /// Builds five relative filters of 1, 3, 7, 15 and 30 days, passed as the first argument.
        /// These are followed by one entry per year, from the current year down to 2000, each with
        /// null days.
        /// </summary>
        public static Righe<FiltroDataItem> GetRigheFiltroData()
		{
			var righe = new Righe<FiltroDataItem>();
			var oggi = DateTime.Now;

			righe.Add(new Riga<FiltroDataItem>(new FiltroDataItem(1, oggi.Year, Testo.x_gg.FormatWith(1))));
			righe.Add(new Riga<FiltroDataItem>(new FiltroDataItem(3, oggi.Year, Testo.x_gg.FormatWith(3))));
			righe.Add(new Riga<FiltroDataItem>(new FiltroDataItem(7, oggi.Year, Testo.x_gg.FormatWith(7))));
			righe.Add(new Riga<FiltroDataItem>(new FiltroDataItem(15, oggi.Year, Testo.x_gg.FormatWith(15))));
			righe.Add(new Riga<FiltroDataItem>(new FiltroDataItem(30, oggi.Year, Testo.x_gg.FormatWith(30))));

			for (int anno = oggi.Year; anno >= 2000; anno--)
			{
				righe.Add(new Riga<FiltroDataItem>(new FiltroDataItem(null, anno, Testo.anno_x.FormatWith(anno))));
			}
			return righe;
		}

		public static Righe<Organo> GetRigheFiltroOrgani()
		{
			Righe<Organo> righe = new Righe<Organo>();

			using (SQLiteConnection conn = App.DBConnect())
			{
				List<Organo> organi = conn.Table<Organo>().ToList();

                // Id 0 marks the "all" entry placed at the top of the list.
                organi.Insert(0, new Organo { Id = 0, Descrizione = Testo._tutti_ });

				righe.Reload(organi);
			}
			return righe;
		}

		public static Righe<Vitigno> GetRigheFiltroVitigni(bool vitigni_da_vigneti)
		{
			Righe<Vitigno> righe = new Righe<Vitigno>();

			using (SQLiteConnection conn = App.DBConnect())
			{
				List<Vitigno> vitigni = conn.Table<Vitigno>().OrderBy(x=>x.Nome).ToList();

				if (vitigni_da_vigneti)
				{
					// When restricted, keeps only the varieties used by at least one vineyard.
					List<int> id_vitigni = conn.Table<Vigneto>().Select(x => x.IdVitigno).Distinct().ToList();
					vitigni = vitigni.Where(x => id_vitigni.Contains(x.Id)).ToList();
				}
				vitigni.Insert(0, new Vitigno { Id = 0, Nome = Testo._tutti_ });

				righe.Reload(vitigni);
			}
			return righe;
		}

		/// <summary>
		/// Writes App.RilievoInCorso as JSON to the per-user file, overwriting any earlier copy.
		/// </summary>
		public static void SalvaRilievoInCorso()
		{
			File.WriteAllText(RilievoInCorsoFilePath, JsonConvert.SerializeObject(App.RilievoInCorso));
		}

		public static bool EsisteRilievoInCorso()
		{
			return File.Exists(RilievoInCorsoFilePath);
		}

		/// <summary>
		/// Restores the survey and, when it has a vineyard, reselects that vineyard and
		/// sub-vineyard in App.Luogo so later saves use the same place. It throws if the file is
		/// missing, so check EsisteRilievoInCorso first.
		/// </summary>
		public static void CaricaRilievoInCorso()
		{
			App.RilievoInCorso = JsonConvert.DeserializeObject<Rilievo>(File.ReadAllText(RilievoInCorsoFilePath));
			if(App.RilievoInCorso.IdVigneto!=null)
				App.Luogo.SelezionaVigneto((int)App.RilievoInCorso.IdVigneto,App.RilievoInCorso.IdSubVigneto);
		}

		public static void CancellaRilievoInCorso()
		{
			// File.Delete does not throw when the file is already absent.
			File.Delete(RilievoInCorsoFilePath);
		}

	}
}
