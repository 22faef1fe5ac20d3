/*
 * Stock row for one item in one store, plus two read-only properties that derive integer status
 * codes from the stored dates and quantities on every read, with the expiry check using the local
 * clock.
 */
using System;

namespace Business.CommonBusiness
{
    public class KhoVatTuBO
    {
        public decimal GIAO_DICH_ID { get; set; }
        public decimal KHO_ID { get; set; }
        public decimal LOAI_VAT_TU_ID { get; set; }
        public decimal VAT_TU_ID { get; set; }
        public decimal KHO_VAT_TU_ID { get; set; }
        public decimal KHO_CHI_TIET_ID { get; set; }
        public string TEN_VAT_TU { get; set; }
        public string SO_LO { get; set; }
        public decimal? DON_GIA { get; set; }
        public decimal? SO_LIEU { get; set; }
        public decimal? SO_LIEU_HIEN_CON { get; set; }
        public string SO_LIEU_STRING { get; set; }
        public decimal? SO_LUONG_QUY_DOI { get; set; }
        public string SO_LUONG_LO { get; set; }
        public decimal? SO_LUONG { get; set; }
        public decimal? TON_THUC_TE { get; set; }
        public DateTime NGAY_NHAP { get; set; }
        public DateTime? NGAY_SAN_XUAT { get; set; }
        public DateTime? HAN_DUNG { get; set; }
        public short? HINH_THUC_GIAO_DICH { get; set; }
        public decimal? NGUON_GIAO_DICH_ID { get; set; }
        public short? DON_VI_TINH_ID { get; set; }
        public short? DON_VI_TINH_QUY_DOI { get; set; }
        public decimal? GIAO_DICH_VAT_TU_ID { get; set; }
        public decimal HAN_SU_DUNG { get; set; }
        public decimal MUC_TOI_THIEU { get; set; }
        public decimal MUC_TOI_DA { get; set; }
        public string GHI_CHU { get; set; }
        public short? CHI_THI_DONG_BANG_ID { get; set; }
        public short? CHI_THI_NHIET_DO_ID { get; set; }
        public string CHI_THI_DONG_BANG { get; set; }
        public string CHI_THI_NHIET_DO { get; set; }
        public short? NHA_SAN_XUAT_ID { get; set; }
        public short? NHA_CUNG_CAP_ID { get; set; }

        /// <summary>
        /// Expiry code: -1 when HAN_DUNG is null, 1 when today's date is past HAN_DUNG, 2 when
        /// HAN_DUNG is today or at most HAN_SU_DUNG days ahead, else 0. Only dates are compared.
        /// With HAN_SU_DUNG 30: HAN_DUNG 10 days ahead gives 2, 40 days ahead gives 0, yesterday
        /// gives 1.
        /// </summary>
        public int ISEXPIRED
        {
            get
            {
                if (this.HAN_DUNG == null) { return -1; }
                else if ((DateTime.Now.Date - this.HAN_DUNG.Value.Date).TotalDays > 0) { return 1; }
                else if ((this.HAN_DUNG.Value.Date - DateTime.Now.Date).TotalDays <= (double)this.HAN_SU_DUNG) { return 2; }
                return 0;
            }
        }
        /// <summary>
        /// Quantity code from SO_LIEU against the limits: -1 when null, 0 below MUC_TOI_THIEU, 1
        /// above MUC_TOI_DA, 2 otherwise, with both bounds inclusive. With limits 10 and 100, 5
        /// gives 0, 150 gives 1, and 10 or 100 give 2.
        /// </summary>
        public int MUC_SOLUONG
        {
            get
            {
                var SO_LIEU_TMP = this.SO_LIEU;
                if (SO_LIEU_TMP == null) { return -1; }
                else if (SO_LIEU_TMP < this.MUC_TOI_THIEU) { return 0; }
                else if (SO_LIEU_TMP > this.MUC_TOI_DA) { return 1; }
                return 2;
            }
        }
    }
}
