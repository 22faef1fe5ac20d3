/*
 * Flat report row that identifies an item by VACXIN_ID, LOAI_VAT_TU and VAT_TU_ID. It carries
 * quantities in paired TaiKhoDonVi and TaiTuyenDuoi columns, plus previous-month and current
 * in/out totals.
 */
using System;

namespace Business.CommonBusiness
{
    public class TinhHinhSuDungVacxinDungCuTiemChung
    {
        public string LoaiVacXinVatTu { get; set; }
        public int VACXIN_ID { get; set; }
        public int LOAI_VAT_TU { get; set; }
        public int VAT_TU_ID { get; set; }
        public int STT_TCMR { get; set; }
        public int SoDoiTuongDuocTiem { get; set; }
        /// <summary>
        /// Quantities are decimal, while the count SoDoiTuongDuocTiem and the month and factor
        /// fields are int.
        /// </summary>
        public decimal SoTonCuTaiKhoDonVi { get; set; }
        public decimal SoTonCuTaiTuyenDuoi { get; set; }
        public decimal SoMoiNhap { get; set; }
        public decimal SoCapPhat { get; set; }
        public decimal SoSuDung { get; set; }
        public decimal SoHuyTaiKhoDonVi { get; set; }
        public decimal SoHuyTaiTuyenDuoi { get; set; }
        public decimal SoHienConTaiKhoDonVi { get; set; }
        /// <summary>
        /// Each nearest-expiry value has both a nullable DateTime and a separate _STR string.
        /// Nothing here keeps the two in step, so whoever fills the row must set both.
        /// </summary>
        public DateTime? HanDungGanNhatTaiKhoDonVi { get; set; }
        public string HanDungGanNhatTaiKhoDonVi_STR { get; set; }
        public decimal SoHienConTaiTuyenDuoi { get; set; }
        public DateTime? HanDungGanNhatTaiTuyenDuoi { get; set; }
        public string HanDungGanNhatTaiTuyenDuoi_STR { get; set; }
        public int HienConSuDungTrongMayThang { get; set; }
        public int HeSoSuDung { get; set; }
        /// <summary>
        /// The upper-case SO_* fields sit beside the mixed-case ones. SO_CAP_PHAT and SoCapPhat are
        /// distinct, unlinked properties.
        /// </summary>
        public decimal SO_NHAP_THANG_TRUOC { get; set; }
        public decimal SO_XUAT_THANG_TRUOC { get; set; }
        public decimal SO_NHAP_HIEN_TAI { get; set; }
        public decimal SO_XUAT_HIEN_TAI { get; set; }
        public decimal SO_CAP_PHAT { get; set; }
    }
}
