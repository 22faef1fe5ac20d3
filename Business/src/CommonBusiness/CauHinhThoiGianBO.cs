/*
 * One serializable row per CAUHINH_THOIGIAN_ID. THOIGIAN_BATDAU and THOIGIAN_KETTHUC are strings,
 * so comparing them needs parsing.
 */
using System;

namespace Business.CommonBusiness
{
    [Serializable]
    public class CauHinhThoiGianBO
    {
        public Int32 CAUHINH_THOIGIAN_ID { get; set; }
        public String MA_BUOC { get; set; }
        public String THOIGIAN_BATDAU { get; set; }
        public String THOIGIAN_KETTHUC { get; set; }
        public Int16 DM_VAITRO_ID { get; set; }
        public Int16 HIEU_LUC { get; set; }
        public String TEN_CAU_HINH { get; set; }
        public String TEN_VAI_TRO { get; set; }
        /// <summary>
        /// CheckXoa is a plain Int32 flag or count. Nothing in this class sets it.
        /// </summary>
        public Int32 CheckXoa { get; set; }
    }
}
