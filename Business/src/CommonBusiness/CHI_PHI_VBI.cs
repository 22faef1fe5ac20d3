/*
 * Holds one record as eight string fields, from BILLCODE to AMOUNT.
 */
using DAL;
using DAL.Mongo;
using MongoDB.Driver;
using Newtonsoft.Json;

namespace Business.CommonBusiness
{
    public class CHI_PHI_VBI
    {
        public string BILLCODE { get; set; }
        public string NGAY_NAP { get; set; }
        public string MA_MAT_HANG { get; set; }
        public string MA_HE_THONG { get; set; }
        public string MA_CONG_TAC_VIEN { get; set; }
        public string MATINH { get; set; }
        public string MAHUYEN { get; set; }
        /// <summary>
        /// AMOUNT is text, so callers parse it before any arithmetic.
        /// </summary>
        public string AMOUNT { get; set; }
    }
}
