/*
 * Count holders for a rate report. TyLeTiemKhangNguyen holds the total SO_TRE_DUOI_1_TUOI plus one
 * nullable counter per code and dose number, each repeated with a _DV suffix.
 * ThongTinTiemKhangNguyen holds detail for one entry. Only SO_TRE_DUOI_1_TUOI and TONG_SO_TRE are
 * non-nullable; every other numeric field is int? and stays null when unset, so arithmetic on them
 * gives null unless a default is supplied.
 */
using System;

namespace Business.CommonBusiness
{
    public class TyLeTiemKhangNguyen
    {
        public int SO_TRE_DUOI_1_TUOI { get; set; }
        /// <summary>
        /// Counters VGBSS through SOI1 form one block of 21 names, and the _DV block repeats the
        /// same 21 names in the same order.
        /// </summary>
        public int? VGBSS { get; set; }
        public int? VGB1 { get; set; }
        public int? VGB2 { get; set; }
        public int? VGB3 { get; set; }
        public int? BCG { get; set; }
        public int? BH1 { get; set; }
        public int? BH2 { get; set; }
        public int? BH3 { get; set; }
        public int? HG1 { get; set; }
        public int? HG2 { get; set; }
        public int? HG3 { get; set; }
        public int? UV1 { get; set; }
        public int? UV2 { get; set; }
        public int? UV3 { get; set; }
        public int? Hib1 { get; set; }
        public int? Hib2 { get; set; }
        public int? Hib3 { get; set; }
        public int? BL1 { get; set; }
        public int? BL2 { get; set; }
        public int? BL3 { get; set; }
        public int? SOI1 { get; set; }
        public int? VGBSS_DV { get; set; }
        public int? VGB1_DV { get; set; }
        public int? VGB2_DV { get; set; }
        public int? VGB3_DV { get; set; }
        public int? BCG_DV { get; set; }
        public int? BH1_DV { get; set; }
        public int? BH2_DV { get; set; }
        public int? BH3_DV { get; set; }
        public int? HG1_DV { get; set; }
        public int? HG2_DV { get; set; }
        public int? HG3_DV { get; set; }
        public int? UV1_DV { get; set; }
        public int? UV2_DV { get; set; }
        public int? UV3_DV { get; set; }
        public int? Hib1_DV { get; set; }
        public int? Hib2_DV { get; set; }
        public int? Hib3_DV { get; set; }
        public int? BL1_DV { get; set; }
        public int? BL2_DV { get; set; }
        public int? BL3_DV { get; set; }
        public int? SOI1_DV { get; set; }
        /// <summary>
        /// TEMP is a nullable int outside both blocks and is not tied to any code.
        /// </summary>
        public int? TEMP { get; set; }

    }

    /// <summary>
    /// LOAI_TC, KHANG_NGUYEN_ID, STT and VGBSS_24H are nullable ints, so any filter over them must
    /// decide how to treat null.
    /// </summary>
    public class ThongTinTiemKhangNguyen
    {
        public int TONG_SO_TRE { get; set; }
        public int? LOAI_TC { get; set; }
        public int? KHANG_NGUYEN_ID { get; set; }
        public int? STT { get; set; }
        public int? VGBSS_24H { get; set; }
        public int? KHOANG_CACH_TIEM { get; set; }
        /// <summary>
        /// NGAY_SINH_DOI_TUONG and NGAY_SINH_2 are separate nullable dates, and this class does not
        /// relate them.
        /// </summary>
        public DateTime? NGAY_SINH_DOI_TUONG { get; set; }
        public DateTime? NGAY_SINH_2 { get; set; }
    }
}
