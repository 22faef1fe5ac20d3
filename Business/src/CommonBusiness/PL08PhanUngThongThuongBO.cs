/*
 * Shapes report rows. BaoCaoPhanUngThongThuong is flat, with three int count columns and a
 * nullable TCMR. PL08PhanUngThongThuongBO adds one PHAN_UNG_ID with its name and count plus an
 * int-to-int dictionary. PL08PhanUngThongThuongBOGroup collects the latter under a group id and
 * name.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Business.CommonBusiness
{
    /// <summary>
    /// Thông tin người ứng thông thường
    /// </summary>
    public class BaoCaoPhanUngThongThuong
    {
        public int VAT_TU_ID { get; set; }
        public int VACXIN_ID { get; set; }
        public string LOAI_VACXIN_SU_DUNG { get; set; }
        public string TEN_THUONG_MAI { get; set; }
        public string SO_LO { get; set; }
        public DateTime? HAN_DUNG { get; set; }
        public string SO_DANG_KY { get; set; }
        public string NHA_SAN_XUAT { get; set; }
        public int SOT_DUOI_39 { get; set; }
        public int SUNG_DAU { get; set; }
        public int TRIEU_CHUNG_KHAC { get; set; }
        /// <summary>
        /// TCMR is nullable, so an absent value stays null.
        /// </summary>
        public Int16? TCMR { get; set; }
    }

    public class PL08PhanUngThongThuongBO
    {
        public int VAT_TU_ID { get; set; }
        public int VACXIN_ID { get; set; }
        /// <summary>
        /// As in the PL07 extended row, this is a deferred query that runs again on each
        /// enumeration.
        /// </summary>
        public IQueryable<string> LOAI_VACXIN_SU_DUNG { get; set; }
        public string TEN_THUONG_MAI { get; set; }
        public string SO_LO { get; set; }
        public DateTime? HAN_DUNG { get; set; }
        public string SO_DANG_KY { get; set; }
        public string NHA_SAN_XUAT { get; set; }
        public int PHAN_UNG_ID { get; set; }
        public string TEN_PHAN_UNG { get; set; }
        public int SO_LUONG_PHAN_UNG { get; set; }
        /// <summary>
        /// Both key and value are int, matching PHAN_UNG_ID and SO_LUONG_PHAN_UNG. It is null until
        /// assigned.
        /// </summary>
        public Dictionary<int, int> PHAN_UNG_DICTIONARY { get; set; }
        public int SOT_DUOI_39 { get; set; }
        public int SUNG_DAU { get; set; }
        public int TRIEU_CHUNG_KHAC { get; set; }
    }

    public class PL08PhanUngThongThuongBOGroup
    {
        public int GROUP_ID { get; set; }
        public string GROUP_NAME { get; set; }
        public List<PL08PhanUngThongThuongBO> DS_PHAN_UNG { get; set; }
    }
}
