/*
 * Holds one chosen stock line as flat settable values, pairing each issue and receipt quantity
 * with an earlier one; nothing here validates or computes anything.
 */
using Business;
using Newtonsoft.Json;
using System.Web;

namespace Business.CommonBusiness
{
    public class LuuVatTuDaChonBO
    {
        public decimal pVAT_TU_ID { get; set; }
        public decimal pSO_LUONG_XUAT { get; set; }
        public string pSO_LO { get; set; }
        public decimal pSO_LUONG_XUAT_CU { get; set; }
        /// <summary>
        /// Kept as a string, unlike the nullable DateTime HAN_SU_DUNG of VatTuDaChonBO, so this
        /// class parses nothing.
        /// </summary>
        public string pHAN_SU_DUNG { get; set; }
        public int pNHA_SAN_XUAT_ID { get; set; }
        public string pSESSION_KEY { get; set; }
        public short? pCHI_THI_NHIET_DO { get; set; }
        public short? pCHI_THI_DONG_BANG { get; set; }
        public decimal? pGIA_DON_VI { get; set; }
        public decimal? pNHA_CUNG_CAP_ID { get; set; }
        public short? pNGUON_CUNG_CAP_ID { get; set; }
        public decimal pSO_LUONG_NHAP { get; set; }
        public decimal pSO_LUONG_NHAP_CU { get; set; }
    }
}
