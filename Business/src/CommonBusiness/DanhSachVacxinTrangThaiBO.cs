/*
 * Mutable row holding int and long keys, an int count, a short status code, audit dates and names,
 * and two display strings, with no logic.
 */
using System;

namespace Business.CommonBusiness
{
    public class DanhSachVacxinTrangThaiBO
    {
        public Nullable<short> IS_ACTIVE { get; set; }

        public Nullable<System.DateTime> LAST_MODIFIED_DATE { get; set; }
        public int LO_ID { get; set; }
        /// <summary>
        /// NGAYCAPNHAT and NGAYTAO are non-nullable, so when unset they read DateTime.MinValue,
        /// while NGAYSUA and LAST_MODIFIED_DATE can be null.
        /// </summary>
        public System.DateTime NGAYCAPNHAT { get; set; }
        public Nullable<System.DateTime> NGAYSUA { get; set; }
        public System.DateTime NGAYTAO { get; set; }
        public string NGUOISUA { get; set; }
        public string NGUOITAO { get; set; }
        public int SOLUONG { get; set; }
        public short TRANGTHAIVACXIN { get; set; }
        public int VACXIN_ID { get; set; }
        /// <summary>
        /// This key is long while VACXIN_ID and LO_ID are int, so it cannot be assigned to them
        /// without a cast.
        /// </summary>
        public long VACXIN_TRANGTHAI_ID { get; set; }
        public string TENVACXIN{ get; set; }
        public string MALO { get; set; }

    }
}
