/*
 * Plain data classes with no behaviour beyond constructors and ToString. Anagrafiche bundles one
 * list per lookup type together with the current Utente; the other classes are request, response
 * and filter payloads, plus map and monitoring results. DataGrid, made of rows of DataCell, is the
 * shared table shape, used as Statistiche by IntornoameLivelli, MonitoraggioRilievo and
 * MonitoraggioVigneti. Classes that override ToString return a name or label, so anything that
 * formats the object as text shows that value. No constructor here creates a list, so every List
 * property is null until a caller assigns it.
 */
using SQLite;
using System;
using System.Collections.Generic;
using _jalroVo;

namespace _jalroVo
{
    /// <summary>
    /// Each property has the same name as its element type, apart from Utente. Code reading a list
    /// must allow for it never having been filled.
    /// </summary>
    public class Anagrafiche
    {
        public List<AvversitaCarenza> AvversitaCarenza { get; set; }
        public List<BBCH> BBCH { get; set; }
        public List<DistribuzioneVigneto> DistribuzioneVigneto { get; set; }
        public List<DistribuzioneVite> DistribuzioneVite { get; set; }
        public List<Ente> Ente { get; set; }
        public List<BiodiversitaMicrobiomaSuolo> BiodiversitaMicrobiomaSuolo { get; set; }
        public List<ColoreSuolo> ColoreSuolo { get; set; }
        public List<CoperturaVegetaleSuolo> CoperturaVegetaleSuolo { get; set; }
        public List<FertilitaComplessivaSuolo> FertilitaComplessivaSuolo { get; set; }
        public List<PietrositaSuolo> PietrositaSuolo { get; set; }
        public List<ProfonditaSuolo> ProfonditaSuolo { get; set; }
        public List<RistagnoIdricoSuolo> RistagnoIdricoSuolo { get; set; }
        public List<SpecieIndicatriciSuolo> SpecieIndicatriciSuolo { get; set; }
        public List<StrutturaSuolo> StrutturaSuolo { get; set; }
        public List<TessituraSuolo> TessituraSuolo { get; set; }
        public List<SpeciePresenti> SpeciePresenti { get; set; }
        public List<TipoGestioneSuolo> TipoGestioneSuolo { get; set; }
        public List<MotivoLavorazione> MotivoLavorazione { get; set; }
        public List<OrigineInerbimento> OrigineInerbimento { get; set; }
        public List<UltimaOperazioneEseguita> UltimaOperazioneEseguita { get; set; }
        public List<DiversitaDiSpecie> DiversitaDiSpecie { get; set; }
        public List<ZollositaPercentuale> ZollositaPercentuale { get; set; }
        public List<EfficaciaDellaLavorazione> EfficaciaDellaLavorazione { get; set; }
        public List<MaturitaTecnologicaDellaBacca> MaturitaTecnologicaDellaBacca { get; set; }
        public List<MaturitaAromaticaDellaPolpa> MaturitaAromaticaDellaPolpa { get; set; }
        public List<MaturitaDellaBuccia> MaturitaDellaBuccia { get; set; }
        public List<MaturitaDeiVinaccioli> MaturitaDeiVinaccioli { get; set; }
        public List<FaseDiSviluppo> FaseDiSviluppo { get; set; }
        public List<ValutazioneStatoIdrico> ValutazioneStatoIdrico { get; set; }
        public List<Sensore> Sensore { get; set; }
        public List<TipoOrganismoUtile> TipoOrganismoUtile { get; set; }
        public List<MorfologiaGrappolo> MorfologiaGrappolo { get; set; }
        public List<OperazioneEseguita> OperazioneEseguita { get; set; }
        public List<TipoFeromone> TipoFeromone { get; set; }
        public List<EtaEpocaGenerazione> EtaEpocaGenerazione { get; set; }
        public List<MotivoCampione> MotivoCampione { get; set; }
        public List<Organo> Organo { get; set; }
        public List<Sporulazione> Sporulazione { get; set; }
        public List<StatoVegetativo> StatoVegetativo { get; set; }
        public List<TipoCampione> TipoCampione { get; set; }
        public List<TipoRilievo> TipoRilievo { get; set; }
        public List<CategoriaRilievo> CategoriaRilievo { get; set; }
        public List<Trappola> Trappola { get; set; }
        public List<Vigna> Vigna { get; set; }
        public List<Vigneto> Vigneto { get; set; }
        public List<SubVigneto> SubVigneto { get; set; }
        public List<Vitigno> Vitigno { get; set; }
        public List<ClasseFunghi> ClasseFunghi { get; set; }
        public List<Conduzione> Conduzione { get; set; }
        public List<UnitaDiMisura> UnitaDiMisura { get; set; }
        public List<Area> Area { get; set; }
        public List<SistemaMetrico> SistemaMetrico { get; set; }
        public List<Link> Link { get; set; }
        public List<Condivisione> Condivisione { get; set; }
        public List<Denominazione> Denominazione { get; set; }
        public List<Clone> Clone { get; set; }
        public List<Portainnesto> Portainnesto { get; set; }
        public List<FormaAllevamento> FormaAllevamento { get; set; }
        public List<Giacitura> Giacitura { get; set; }
        public List<Irrigazione> Irrigazione { get; set; }
        public List<Gruppo> Gruppo { get; set; }
        public List<MalDellEsca> MalDellEsca { get; set; }
        /// <summary>
        /// Utente is the only property here that holds a single object rather than a list.
        /// </summary>
        public User Utente { get; set; }
    }

    /// <summary>
    /// The three values travel together as one payload, and nothing checks that they are present,
    /// so unset ones stay null.
    /// </summary>
    public class CambioPassword
    {
        public string Email { get; set; }
        public string Password { get; set; }
        public string Codice { get; set; }
    }

    /// <summary>
    /// Rows is a list of rows, each a list of cells. Nothing requires the rows to have the same
    /// length, so code drawing the grid must cope with ragged rows and with Rows itself being null.
    /// </summary>
    public class DataGrid
    {
        public List<List<DataCell>> Rows { get; set; }
    }

    /// <summary>
    /// Colours are plain strings and FontSize is nullable, so null in any of them means that value
    /// was not set for the cell.
    /// </summary>
    public class DataCell
    {
        public string Text { get; set; }
        public Xamarin.Forms.TextAlignment Align { get; set; }
        public string TextColor { get; set; }
        public string BgColor { get; set; }
        public double? FontSize { get; set; }
        public DataCell() { }
        /// <summary>
        /// new DataCell("x") binds here rather than to the overloads with optional parameters,
        /// because C# prefers the candidate that needs no default values filled in. Align keeps its
        /// default enum value.
        /// </summary>
        public DataCell(string text) { this.Text = text; }
        /// <summary>
        /// A call with text and an alignment, passed by position or named as align:, binds here
        /// because it needs no defaults. new DataCell("x", "red") binds to the next overload
        /// instead, because there the second parameter is a string.
        /// </summary>
        public DataCell(string text, Xamarin.Forms.TextAlignment align = Xamarin.Forms.TextAlignment.Start) { this.Text = text; Align = align; }
        /// <summary>
        /// Every style argument is optional, so new DataCell("5", bgColor: "#EEEEEE") sets only
        /// Text and BgColor, leaving TextColor and FontSize null and Align at Start.
        /// </summary>
        public DataCell(string text, string textColor = null, string bgColor = null, Xamarin.Forms.TextAlignment align = Xamarin.Forms.TextAlignment.Start, double? fontSize = null) { this.Text = text; this.TextColor = textColor; this.BgColor = bgColor; this.Align = align; FontSize = fontSize; }
    }

    public class DatiDevice
    {
        public string Modello { get; set; }
        public string Produttore { get; set; }
        public string Nome { get; set; }
        public string Versione { get; set; }
        public string Piattaforma { get; set; }
        public string VersioneApp { get; set; }
        public string BuildApp { get; set; }
    }
    /// <summary>
    /// Valore is a non-nullable decimal, so an unset result reads 0 and cannot be told apart from a
    /// real zero, while IdTipoRilievo may be null.
    /// </summary>
    public class EsitoFotoIA
    {
        public int? IdTipoRilievo { get; set; }
        public string Risultato { get; set; }
        public decimal Valore { get; set; }
    }

    /// <summary>
    /// The Id criteria and Giorni are nullable and can be left unset, while Anno and the four flags
    /// always carry a value, 0 or false when never assigned.
    /// </summary>
    public class FiltriMonitoraggio
    {
        public int? IdTipoRilievo { get; set; }
        public int? IdCategoriaRilievo { get; set; }
        public int Anno { get; set; }
        public int? Giorni { get; set; }
        public bool RilieviConFoto { get; set; }
        public bool RilieviConNote { get; set; }
        public int? IdOrgano { get; set; }
        public int? IdVitigno { get; set; }
        public int? IdEnte { get; set; }
        public int? IdGruppo { get; set; }
        public bool SoloNonTrattato { get; set; }
        public bool MostraSubvigneti { get; set; }
    }

    public class FiltroDataItem
    {
        public int? Giorni { get; set; }
        public int Anno { get; set; }
        public string Text { get; set; }
        /// <summary>
        /// days and year fill Giorni and Anno, the same pair FiltriMonitoraggio holds, and Giorni
        /// may be null.
        /// </summary>
        public FiltroDataItem(int? days, int year, string text) { this.Giorni = days; this.Anno = year; this.Text = text; }
        /// <summary>
        /// Returning Text means a list that shows items as strings shows the label, and a null Text
        /// yields null.
        /// </summary>
        public override string ToString()
        {
            return Text;
        }
    }

    public class Immagine
    {
        public string Url { get; set; }
        public string UrlThumbnail { get; set; }
        public string UrlOriginal { get; set; }
    }

    /// <summary>
    /// Holds four lists, one per level from nation down to the third administrative level, plus a
    /// statistics grid. Each list uses a subclass that only adds Pin to its base type.
    /// </summary>
    public class IntornoameLivelli
    {
        public List<IntornoameNazione> Nazioni { get; set; }
        public List<IntornoameLivello1> LivelliAmministrativi1 { get; set; }
        public List<IntornoameLivello2> LivelliAmministrativi2 { get; set; }
        public List<IntornoameLivello3> LivelliAmministrativi3 { get; set; }
        public DataGrid Statistiche { get; set; }
    }


    /// <summary>
    /// The base Nazione resolves at namespace level, not to the Nazione nested in
    /// DatiRegistrazione, which would need that prefix.
    /// </summary>
    public class IntornoameNazione : Nazione
    {
        public String Pin { get; set; }
    }
    /// <summary>
    /// Inherits Id, Nome, the coordinates and the Nome-returning ToString from its base; the next
    /// two subclasses follow the same pattern one level down.
    /// </summary>
    public class IntornoameLivello1 : AreaLivelloAmministrativo1
    {
        public String Pin { get; set; }
    }
    public class IntornoameLivello2 : AreaLivelloAmministrativo2
    {
        public String Pin { get; set; }
    }
    public class IntornoameLivello3 : AreaLivelloAmministrativo3
    {
        public String Pin { get; set; }
    }


    /// <summary>
    /// These snake_case names mirror the OAuth 2.0 token response fields exactly as spelled, and
    /// LoginErrorResponse below does the same for its error fields.
    /// </summary>
    public class LoginResponse
    {
        public string access_token { get; set; }
        public string token_type { get; set; }
    }
    public class LoginErrorResponse
    {
        public string error { get; set; }
        public string error_description { get; set; }
    }

    public class MapItem
    {
        public string Nome { get; set; }
        public double Lat { get; set; }
        public double Lon { get; set; }
        /// <summary>
        /// Parameter n becomes Nome. Lat and Lon are double, so decimal coordinates such as those
        /// in MonitoraggioRilievo need an explicit cast to be passed in.
        /// </summary>
        public MapItem(String n, double lat, double lon)
        {
            Nome = n;
            Lat = lat;
            Lon = lon;
        }
    }

    public class MonitoraggioRilievi
    {
        public List<MonitoraggioRilievo> Rilievi { get; set; }
    }

    public class MonitoraggioRilievo
    {
        /// <summary>
        /// IdRilievo is typed DateTime, so it holds a point in time rather than a numeric key.
        /// </summary>
        public DateTime IdRilievo { get; set; }
        public decimal Latitudine { get; set; }
        public decimal Longitudine { get; set; }
        public decimal PercDiffusione { get; set; }
        public decimal PercIntensita { get; set; }
        public string Descrizione { get; set; }
        public string Pin { get; set; }
        public DataGrid Statistiche { get; set; }
        public List<Immagine> Immagini { get; set; }
    }

    public class MonitoraggioVigneti
    {
        public List<VignetoMap> Vigneti { get; set; }
        public List<SubVignetoMap> SubVigneti { get; set; }
        public DataGrid Statistiche { get; set; }
    }

    /// <summary>
    /// Inside this class the nested Nazione, Regione, Provincia and Comune take precedence over any
    /// namespace-level types with the same names, so these lists hold the nested types.
    /// </summary>
    public class DatiRegistrazione
    {
        public List<Nazione> Nazioni { get; set; }
        public List<Regione> Regioni { get; set; }
        public List<Provincia> Province { get; set; }
        public List<Comune> Comuni { get; set; }

        /// <summary>
        /// Each nested type shows Nome through ToString. Regione, Provincia and Comune each carry
        /// one extra code field: Area1, Area2 and Area3 respectively.
        /// </summary>
        public class Nazione
        {
            public string Codice { get; set; }
            public string Nome { get; set; }

            public override string ToString()
            {
                return Nome;
            }
        }
        public class Regione
        {
            public string Area1 { get; set; }
            public string Codice { get; set; }
            public string Nome { get; set; }

            public override string ToString()
            {
                return Nome;
            }
        }
        public class Provincia
        {
            public string Area2 { get; set; }
            public string Codice { get; set; }
            public string Nome { get; set; }

            public override string ToString()
            {
                return Nome;
            }
        }
        public class Comune
        {
            public string Area3 { get; set; }
            public string Codice { get; set; }
            public string Nome { get; set; }

            public override string ToString()
            {
            return Nome;
            }
        }
    }


    public class RichiestaAbbinamentoAdAzienda
    {
        public string Email { get; set; }
        public string RagioneSociale { get; set; }
        public bool AggiuntaVigneti { get; set; }
    }
    public class RichiestaCondivisioneRilievi
    {
        public string Email { get; set; }
        public int IdEnte { get; set; }
        public string RagioneSociale { get; set; }
    }
}
