using System;
using System.ComponentModel.DataAnnotations;

/// <summary>
/// Model phan anh Bang Lich_su_tiem
/// </summary>
namespace Model.TCMR
{
    /// <summary>
    /// Full dose history row; the numbered trailing comments give each column's position in the
    /// table.
    /// </summary>
    public class LICH_SU_TIEM_2
    {

        [Key]
        public decimal LICH_SU_TIEM_ID { get; set; } //1 - LICH_SU_TIEM_ID

        public Nullable<DateTime> NGAY_TIEM { get; set; } //2 - NGAY_TIEM

        public Nullable<int> MUI_TIEM_ID { get; set; } //3 - MUI_TIEM_ID

        public Nullable<decimal> CAN_BO_TIEM { get; set; } //4 - CAN_BO_TIEM

        public Nullable<short> DUONG_TIEM { get; set; } //5 - DUONG_TIEM

        public Nullable<decimal> VAT_TU_VACXIN_ID { get; set; } //6 - VAT_TU_VACXIN_ID

        public Nullable<decimal> VAT_TU_DUNG_MOI_ID { get; set; } //7 - VAT_TU_DUNG_MOI_ID

        /// <summary>
        /// The record that received the dose.
        /// </summary>
        public Nullable<decimal> DOI_TUONG_ID { get; set; } //8 - DOI_TUONG_ID

        public Nullable<short> SEO { get; set; } //9 - SEO
        /**
         * Trang thái phan ung sau tiem trong 72h
         * 0: Mac dinh
         * 1: Thanh cong
         * 2: That bai
         * 3:khac
         * 4: Co phan ung
         */
        public Nullable<short> TRANG_THAI_MUI_TIEM { get; set; } //10 - TRANG_THAI_MUI_TIEM

        /// <summary>
        /// Marks whether the birth dose of hepatitis B was given within 24 hours.
        /// </summary>
        public Nullable<short> VGBSS_24H { get; set; } //11 - VGBSS_24H

        /// <summary>
        /// Free-text place, used when the dose was given outside a listed facility.
        /// </summary>
        public string DIA_DIEM_TIEM_KHAC { get; set; } //12 - DIA_DIEM_TIEM_KHAC

        /// <summary>
        /// Place where the dose was given, kept apart from the permanent residence IDs further
        /// down.
        /// </summary>
        public Nullable<int> XA_ID { get; set; } //13 - XA_ID

        public Nullable<int> HUYEN_ID { get; set; } //14 - HUYEN_ID

        public Nullable<int> TINH_ID { get; set; } //15 - TINH_ID

        public Nullable<decimal> CO_SO_ID { get; set; } //16 - CO_SO_ID

        public string LO_VACXIN { get; set; } //17 - LO_VACXIN

        public string DONG_VACXIN { get; set; }

        public Nullable<decimal> KE_HOACH_TIEM_ID { get; set; } //18 - KE_HOACH_TIEM_ID

        public Nullable<decimal> LOAI_DICH_VU { get; set; } //19 - LOAI_DICH_VU

        /// <summary>
        /// Permanent residence at the time of the dose, stored so reports keep the address as it
        /// was then.
        /// </summary>
        public Nullable<int> XA_THUONG_TRU_ID { get; set; } //20 - XA_THUONG_TRU_ID

        public Nullable<int> HUYEN_THUONG_TRU_ID { get; set; } //21 - HUYEN_THUONG_TRU_ID

        public Nullable<int> TINH_THUONG_TRU_ID { get; set; } //22 - TINH_THUONG_TRU_ID

        public Nullable<decimal> VI_TRI_TIEM { get; set; } //23 - VI_TRI_TIEM

        public Nullable<short> IS_ACTIVE { get; set; } //30 - IS_ACTIVE

        public string LO_DUNG_MOI { get; set; } //32 - LO_DUNG_MOI

        public Nullable<int> VACXIN_ID { get; set; } //33 - VACXIN_ID

        /// <summary>
        /// Actual dose order, which may differ from the planned order stored in the schedule
        /// fields.
        /// </summary>
        public Nullable<short> THU_TU_MUI_TIEM { get; set; } //34 - THU_TU_MUI_TIEM

        /// <summary>
        /// Set only for doses given during a pregnancy.
        /// </summary>
        public Nullable<decimal> LICH_SU_MANG_THAI_ID { get; set; } //35 - LICH_SU_MANG_THAI_ID

        /// <summary>
        /// The planned dose, vaccine and order are stored beside the actual ones so that mismatches
        /// can be found.
        /// </summary>
        public Nullable<int> MUI_TIEM_THEO_KE_HOACH { get; set; } //36 - MUI_TIEM_THEO_KE_HOACH

        /*2: dánh dấu là tiêm ngoài chương trình*/
        public Nullable<short> LOAI_CO_SO_TIEM { get; set; } //37 - LOAI_CO_SO_TIEM

        public Nullable<int> VACXIN_THEO_KE_HOACH { get; set; } //38 - VACXIN_THEO_KE_HOACH

        public Nullable<short> THU_TU_MUI_TIEM_KE_HOACH { get; set; } //39 - THU_TU_MUI_TIEM_KE_HOACH

        public Nullable<decimal> NGUOI_TAO { get; set; } //40 - NGUOI_TAO

        public Nullable<decimal> NGUOI_SUA { get; set; } //41 - NGUOI_SUA

        public Nullable<DateTime> NGAY_TAO { get; set; } //42 - NGAY_TAO

        public Nullable<DateTime> NGAY_SUA { get; set; } //43 - NGAY_SUA

        public Nullable<decimal> THEO_DOI_SAU_TIEM_ID { get; set; } //44 - THEO_DOI_SAU_TIEM_ID

        /// <summary>
        /// Number of tetanus doses counted for this entry.
        /// </summary>
        public Nullable<short> SO_MUI_UV { get; set; } //45 - SO_MUI_UV

        /// <summary>
        /// Registered area, kept apart from both the place of the dose and the residence.
        /// </summary>
        public Nullable<decimal> TINH_DANG_KY_ID { get; set; } //46 - TINH_DANG_KY_ID

        /// <summary>
        /// vungan_qlnn
        /// </summary>
        public Nullable<decimal> HUYEN_DANG_KY_ID { get; set; } //47 - HUYEN_DANG_KY_ID
        /// <summary>
        /// vungan_qlnn
        /// </summary>
        public Nullable<decimal> XA_DANG_KY_ID { get; set; } //48 - XA_DANG_KY_ID

        /**
         * 0: Vung an
         * 1: Ca nhan
         */
        public Nullable<short> HINH_THUC_TIEM_CHUNG { get; set; } //52 - HINH_THUC_TIEM_CHUNG

        /// <summary>
        /// Order within the combined diphtheria, pertussis and tetanus series; it has no numbered
        /// column comment.
        /// </summary>
        public Nullable<short> STT_DPT { get; set; }

    }
}
