using System;

namespace DAL.Mongo.TinNhan
{
    /// <summary>
    /// Bundles one person's reminder details for a vaccine dose: person, service and detail ids,
    /// vaccine name, dose order, target age and unit, reminder time, phone and numeric id. It has
    /// no id property, and its value fields are non-nullable, so unset ones read as 0 or
    /// DateTime.MinValue and unset strings as null.
    /// </summary>
    public class ThongTinNhacLich
    {
        public decimal DOI_TUONG_ID { get; set; }
        public string HO_TEN { get; set; }
        public DateTime NGAY_SINH { get; set; }
        public decimal DICH_VU_ID { get; set; }
        public decimal DICH_VU_CHI_TIET_ID { get; set; }
        public string TEN_DICH_VU { get; set; }
        public int VACXIN_ID { get; set; }
        public string TEN_VACXIN { get; set; }
        public string KHANG_NGUYEN { get; set; }
        public short THU_TU_MUI_TIEM { get; set; }
        public DateTime THOI_GIAN_NHAC { get; set; }
        public string SO_DIEN_THOAI { get; set; }
        public int TUOI_TIEM { get; set; }
        public short DON_VI_TUOI_TIEM { get; set; }
        public decimal DAI_LY_ID { get; set; }
    }
}
