/*
 * Defines two data shapes: a wide mutable record that joins one registration row with fields from
 * related rows, and a four-field summary. The wide record mixes nullable keys and dates with
 * non-nullable members such as NGAY_SINH, GIOI_TINH, GIA_BAN and TRANG_THAI_TIEM_ID. Those
 * non-nullable members read 0 or DateTime.MinValue when the source has no value. It also nests a
 * list of DichVuBO entries.
 */
using Model.TCMR;
using System;
using System.Collections.Generic;

namespace Business.CommonBusiness
{
    public class DichVuDangKyBO
    {
        public decimal DICH_VU_DANG_KY_ID { get; set; }
        public decimal? DICH_VU_ID { get; set; }
        public string DIEN_THOAI_NHAN_TIN { get; set; }
        public decimal? DOI_TUONG_ID { get; set; }
        public Int16? IS_ACTIVE { get; set; }
        public DateTime? NGAY_BAT_DAU { get; set; }
        public DateTime? NGAY_GIA_HAN { get; set; }
        public DateTime? NGAY_HET_HAN { get; set; }
        public Int32? SO_TIN_NHAN { get; set; }
        /// <summary>
        /// SO_TIN_NHAN_CON_LAI is stored separately from SO_TIN_NHAN, and nothing here decrements
        /// it or checks that it stays within the total.
        /// </summary>
        public Int32? SO_TIN_NHAN_CON_LAI { get; set; }
        public decimal? THUE_BAO_ID { get; set; }

        public string MA_DICH_VU { get; set; }
        public string TEN_DICH_VU { get; set; } 
        /// <summary>
        /// THOI_GIAN_NHAN is a non-nullable decimal here, but DichVuBO holds an int? under the same
        /// name, so copying needs a conversion and a default for null.
        /// </summary>
        public Decimal THOI_GIAN_NHAN { get; set; }
        
        public Decimal GIA_BAN { get; set; }
        public Decimal PHI_DICH_VU { get; set; }
        
        public string HO_TEN { get; set; }
        public string HO_TEN_EN { get; set; }
        public string MA_DOI_TUONG { get; set; } 
        public DateTime NGAY_SINH { get; set; }
        public Int16 GIOI_TINH { get; set; }

        public string TEN_NGUOI_DANG_KY { get; set; }
        public int? CO_SO_ID { get; set; }
        public string TEN_CO_SO { get; set; }
        public string TEN_DANG_NHAP { get; set; }
        /// <summary>
        /// NGAY_SINH_STR is independent of NGAY_SINH, and nothing keeps the text and the DateTime
        /// in sync.
        /// </summary>
        public string NGAY_SINH_STR { get; set; }

        //nguoi cham soc cua tre
        public Int16? NGUOI_CHAM_SOC { get; set; }
        public string TEN_NGUOI_CHAM_SOC { get; set; }
        public string SO_DIEN_THOAI { get; set; }
        public Int16 TRANG_THAI_TIEM_ID { get; set; }
        public string DIA_CHI { get; set; }

        /// <summary>
        /// The list is null until assigned.
        /// </summary>
        public List<DichVuBO> DS_GOI_DICH_VU { get; set; }
        public decimal DAI_LY_ID { get; set; }
        /// <summary>
        /// LOAI_DICH_VU is a non-nullable Int16 here but a nullable decimal in DichVuBO, so moving
        /// it across needs a cast and a null default.
        /// </summary>
        public Int16 LOAI_DICH_VU { get; set; }
        // Cớ sở đăng ký có bắt buộc phải đăng ký 9 mũi tiêm hay không
        // = 0 nếu không bắt buộc phải có, Dịch vụ mất mũi sổ thì không bắt buộc
        // = 1 nếu bắt buộc phải có
        public int KHOA { get; set; }
    }

    /// <summary>
    /// Small summary shape whose NgayHetHan is a string, unlike the DateTime? NGAY_HET_HAN above,
    /// so it carries text rather than a date value.
    /// </summary>
    public class ThongTinGoiDichVu
    {
        public string HoTen { get; set; }
        public string MaDichVu { get; set; }
        public string NgayHetHan { get; set; }
        public decimal DaiLyId { get; set; }
    }
}
