/*
 * Plain data shapes with auto-properties only: a record of string fields, a generic result
 * envelope, and a result type fixed to that record. No validation or conversion happens here.
 */
using System.Collections.Generic;

namespace Webview
{
    /// <summary>
    /// Every field is a string, coordinates included, so any numeric parsing is left to the code
    /// that reads them.
    /// </summary>
    public class KurumUrlVer
    {
        public string KURUM_URL_DECODED { get; set; }

        public string MBL_UYGULAMA_URL_LINK_ID { get; set; }

        public string KURUM_URL { get; set; }

        public string PROGRAM_ADI { get; set; }

        public string TELEFON { get; set; }

        public string FAX { get; set; }

        public string ADRES { get; set; }

        public string LATTITUDE { get; set; }

        public string LONGITUDE { get; set; }

        public string KURUM_ADI { get; set; }

        public string HAKKINDA { get; set; }

        public string SKRS_KURUM_KODU { get; set; }

        public string BIRLIK_KODU { get; set; }

        public string RANDEVU_ADRESI { get; set; }

        public string ACIL_ARAMA_NO { get; set; }

        public string UYELIK_SOZLESMESI { get; set; }
    }

    public class ApiResponse<T>
    {
        public string SONUC_KODU { get; set; }
        public string SONUC_MESAJI { get; set; }
        public List<T> SONUC_LISTE { get; set; }
    }

    /// <summary>
    /// Carries the same three parts as ApiResponse&lt;KurumUrlVer&gt;, but under different property
    /// names, so the two do not bind to the same keys by name.
    /// </summary>
    public class KurumUrlVerSonuc
    {
        public string SonucKod { get; set; }
        public string SonucMsg { get; set; }
        public List<KurumUrlVer> SonucListe { get; set; }
    }
}
