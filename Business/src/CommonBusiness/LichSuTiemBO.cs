/*
 * Defines LichSuTiemBO, a record of ids, audit dates, names and status codes, and
 * LichSuTiemSearchModelBO, a flat search row. Two members compute text when they are read.
 * DIACHISHOWING joins DIADIEMTIEM with the three area names, and GIOITIEM formats the time part of
 * NGAYTIEM. Neither stores anything, so each reflects whatever the other properties hold at that
 * moment.
 */
using System;

namespace Business.CommonBusiness
{
    /// <summary>
    /// Marked serializable so .NET runtime serialization can copy the auto-property backing fields.
    /// DIACHISHOWING has no field of its own and is rebuilt from the name properties after a copy.
    /// </summary>
    [Serializable]
    public class LichSuTiemBO
    {
        public string CHONGCHIDINH { get; set; }
        public string TENCOSO { get; set; }
        public int COSO_ID { get; set; }
        public long DOITUONG_ID { get; set; }
        public int? HUYEN_ID { get; set; }
        public Int16? IS_ACTIVE { get; set; }
        public DateTime? LAST_MODIFIED_DATE { get; set; }
        public long LICHSUTIEM_ID { get; set; }
        public string MALO { get; set; }
        /// <summary>
        /// LO_ID is a non-nullable int here, while HenTiemChiTietBO keeps it as Int32?, so copying
        /// from there needs a value to use for the null case.
        /// </summary>
        public int LO_ID { get; set; }
        public Int16 MUITIEM_CHITIET_ID { get; set; }
        public DateTime? NGAYSUA { get; set; }
        public DateTime NGAYTAO { get; set; }
        public DateTime NGAYTIEM { get; set; }
        public Int16 NGUOIDUNGKHAIBAO { get; set; }
        public string NGUOISUA { get; set; }
        public string NGUOITAO { get; set; }
        public long NGUOITIEM_ID { get; set; }
        public string PHAMUNGTIEM { get; set; }
        public Int16? PHANUNGTIEM_ID { get; set; }
        public string PHANUNGKHAC { get; set; }
        public string TENTINH { get; set; }
        public Int16? TINH_ID { get; set; }
        public Int16? TRANGTHAI { get; set; }
        public int? VACXIN_ID { get; set; }
        public int? XA_ID { get; set; }
        public string DIADIEMTIEM { get; set; }
        public string TENMUITIEMCHITIET { get; set; }
        public string TENMUITIEM { get; set; }
        public Int16? THANGTIEMMIN { get; set; }
        public Int16? THANGTIEMMAX { get; set; }
        public Int16? IS_ACTIVE_PU { get; set; }
        public string KHANGNGUYEN { get; set; }
        public string KHANGNGUYEN_ID { get; set; }
        public string TENVACXIN { get; set; }
        public Int16? HINHTHUCTIEM { get; set; }
        public string TENXA { get; set; }
        public string TENHUYEN { get; set; }
        /// <summary>
        /// Appends each non-empty part followed by " - ", except TENTINH, which is appended without
        /// a separator. For example, "P", "X", "H", "T" gives "P - X - H - T". An empty TENTINH
        /// leaves a trailing separator, as in "P - X - H - ", and all parts empty give "".
        /// </summary>
        public string DIACHISHOWING
        {
            get
            {
                string result = "";
                if (!string.IsNullOrEmpty(DIADIEMTIEM))
                {
                    result += DIADIEMTIEM + " - ";
                }
                if (!string.IsNullOrEmpty(TENXA))
                {
                    result += TENXA + " - ";
                }
                if (!string.IsNullOrEmpty(TENHUYEN))
                {
                    result += TENHUYEN + " - ";
                }
                if (!string.IsNullOrEmpty(TENTINH))
                {
                    result += TENTINH;
                }
                // Drops the first three characters only when the text starts with the separator.
                // That can only happen when the first non-empty part itself begins with " - ";
                // separators elsewhere, including a trailing one, are kept.
                if (result.IndexOf(" - ") == 0)
                {
                    result = result.Substring(3);
                }
                return result;
            }
        }
        public string LYDO { get; set; }
        public Int64? HENTIEM_ID { get; set; }
        public Int64? KQ_KHAMSANGLOC_ID { get; set; }
        public string CHUTHICH { get; set; }
        public Int16 THUTUMUITIEM { get; set; }
    }
    public class LichSuTiemSearchModelBO
    {
        public long DOITUONG_ID { get; set; }
        public long LICHSUTIEM_ID { get; set; }
        public Int64? PHANUNGTIEN_ID { get; set; }
        public Int64? LST_PHANUNGTIEN_ID { get; set; }
        public Int16? PHANUNGTIEN_IS_ACTIVE { get; set; }
        public String MASO { get; set; }
        public String HOTEN { get; set; }
        public DateTime NGAYSINH { get; set; }
        public Int16 GIOITINH { get; set; }
        public String MUITIEM { get; set; }
        public String LO { get; set; }
        public String GIOTIEM { get; set; }
        public Int64? HENTIEM_ID { get; set; }
        public String PHANUNGKHAC { get; set; }
        public String NGUOITIEM { get; set; }
        public String PHANUNG { get; set; }
        public String DIACHI { get; set; }
        public String NGUOILIENHE { get; set; }
        public String DIENTHOAI { get; set; }
        public DateTime NGAYTIEM { get; set; }
        public Int32? HUYENID { get; set; }
        public Int16? TINHID { get; set; }
        public Int32? XAID { get; set; }
        /// <summary>
        /// GIOITIEM is computed from NGAYTIEM in 24-hour form, so 2:05 PM gives "14:05". It is
        /// separate from the settable GIOTIEM, which nothing here fills.
        /// </summary>
        public String GIOITIEM
        {
            get
            {
                return NGAYTIEM.ToString("HH:mm");
            }
        }
        public Int16 MUITIEMID { get; set; }
        public Int32? COSO_ID { get; set; }
        public Int64 DA_TIEM { get; set; }
    }
}
