/*
 * Holds one VAT_TU row with its type, packaging and conversion fields, one flattened producer and
 * supplier, and lists of VatTuNhaSanXuatBO and NhaCungCapVatTuBO that start null.
 */
using System.Collections.Generic;

namespace Business.CommonBusiness
{
    /// <summary>
    /// Danh sách quản lý kho vaccin và vật tư
    /// </summary>
    public class QuanLyVatTuBO
    {
        public decimal? VAT_TU_ID { get; set; }
        public string TEN_VAT_TU { get; set; }
        public int? LOAI_VAT_TU_ID { get; set; }
        public string TEN_LOAI_TU { get; set; }
        public int? TCMR { get; set; }
        public short? DON_VI_TINH_QUY_DOI { get; set; }
        public short? DON_VI_TINH { get; set; }
        public string QUY_CACH_DONG_GOI { get; set; }
        public string MO_TA { get; set; }
        public string MO_TA_DON_VI_QUY_DOI { get; set; }
        public int? SO_LUONG_QUY_DOI { get; set; }
        public string TEN_NHA_SAN_XUAT { get; set; }
        public decimal? NHA_SAN_XUAT_ID { get; set; }
        /// <summary>
        /// Every VatTuNhaSanXuatBO property has a counterpart here with the same name and type, so
        /// an entry maps across field by field.
        /// </summary>
        public List<VatTuNhaSanXuatBO> LIST_VAT_TU_NHA_SAN_XUAT { get; set; }
        public decimal? VAT_TU_NHA_SAN_XUAT_ID { get; set; }
        public decimal? VAT_TU_NHA_CUNG_CAP_ID { get; set; }
        public string TEN_NHA_CUNG_CAP { get; set; }
        /// <summary>
        /// NHA_CUNG_CAP_ID is int? here but int in NhaCungCapVatTuBO, so copying it into that class
        /// needs .Value, which throws when the value is null.
        /// </summary>
        public int? NHA_CUNG_CAP_ID { get; set; }
        public List<NhaCungCapVatTuBO> LIST_VAT_TU_NHA_CUNG_CAP { get; set; }
    }
}
