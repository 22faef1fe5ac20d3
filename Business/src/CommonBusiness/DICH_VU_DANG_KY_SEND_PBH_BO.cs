/*
 * Holds one DICH_VU_DANG_KY_ID entry with its MA_DICH_VU, PHI_DICH_VU, KEY_VALUE and the name
 * fields.
 */
using DAL;
using DAL.Mongo;
using MongoDB.Driver;
using Newtonsoft.Json;
using Nest;
using System;

namespace Business.CommonBusiness
{
    public class DICH_VU_DANG_KY_SEND_PBH_BO
    {
        public string MA_DICH_VU { get; set; }
        public decimal PHI_DICH_VU { get; set; }
        public string MA_CONG_TAC_VIEN { get; set; }
        public string TEN_NGUOI_DANG_KY { get; set; }
        /// <summary>
        /// NGAY_DANG_KY is kept as text, not DateTime, while PHI_DICH_VU and the id are decimal.
        /// </summary>
        public String NGAY_DANG_KY { get; set; }
        public decimal DICH_VU_DANG_KY_ID { get; set; }
        public string KEY_VALUE { get; set; }
        public string HO_TEN { get; set; }
    }
}
