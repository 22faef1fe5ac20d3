using Model.TCMR;
using System;

namespace Business.CommonBusiness
{
    /// <summary>
    /// Issue row for one supply item. It keeps the numeric indicator ids and their _STR text forms
    /// side by side.
    /// </summary>
    public class DanhSachVatTuXuatBO
    {
        public Nullable<short> DON_VI_TINH_ID { get; set; }

        public Nullable<short> DON_VI_TINH_QUY_DOI { get; set; }

        public Nullable<short> IS_ACTIVE { get; set; }

        public decimal LOAI_VAT_TU_ID { get; set; }

        public Nullable<decimal> NHA_SAN_XUAT_ID { get; set; }

        public string QUY_CACH_DONG_GOI { get; set; }

        public Nullable<decimal> SO_LUONG_QUY_DOI { get; set; }

        public string TEN_VAT_TU { get; set; }

        public decimal VAT_TU_ID { get; set; }
        //Cap nhat gia tri so luong gui ve chi cuc so luong trong kho thi se lay gia tri khac de luu vao database va gia tri cu vao neu co can thiet
        public Nullable<decimal> SO_LUONG_XUAT { get; set; }
        /// <summary>
        /// This is nullable, so a row with no earlier quantity reads as null, not zero.
        /// </summary>
        public Nullable<decimal> SO_LUONG_XUAT_GOC { get; set; }
        public string SO_LO { get; set; }
        public string TEN_NHA_SAN_XUAT { get; set; }
        public Nullable<System.DateTime> NGAY_SAN_XUAT { get; set; }
        public Nullable<System.DateTime> HAN_SU_DUNG { get; set; }
        public Nullable<decimal> GIA_DON_VI { get; set; }
        //dong bang/nhiet do
        public Nullable<long> CHI_THI_DONG_BANG { get; set; }
        public Nullable<long> CHI_THI_NHIET_DO { get; set; }
        public string CHI_THI_NHIET_DO_STR { get; set; }
        public string CHI_THI_DONG_BANG_STR { get; set; }
        public Nullable<decimal> SO_LIEU_XUAT { get; set; }
        public Nullable<decimal> SO_LUONG_DA_NHAP { get; set; }
        public string DON_VI_TINH { get; set; }
        /// <summary>
        /// These are int? here but decimal? on DanhSachVatTuNhapTuNCCBO, so copying across needs an
        /// explicit narrowing cast.
        /// </summary>
        public Nullable<int> NHA_CUNG_CAP_ID { get; set; }
        public Nullable<int> NGUON_CUNG_CAP_ID { get; set; }
    }
}
