/*
 * Describes one GiaoDichElasticBO record: a header that can name a KhoElasticBO on each side, an
 * NHA_CUNG_CAP entity, and lists of GiaoDichVatTuBO lines. Each nested object sits next to its own
 * id (KHO_XUAT_ID with KHO_XUAT, NHA_CUNG_CAP_ID with NHA_CUNG_CAP). Nothing here keeps such a
 * pair in step. Unlike DoiTuongCovidBO, ACTION_TYPE carries no JsonIgnore, so Newtonsoft.Json
 * writes it out.
 */
using Model.TCMR;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Business.CommonBusiness.Elasticsearch
{
    public class GiaoDichElasticBO
    {
        public int GIAO_DICH_ID { get; set; }

        public int LOAI_GIAO_DICH { get; set; }

        public string MA_GIAO_DICH { get; set; }

        /// <summary>
        /// The non-nullable DateTime fields default to DateTime.MinValue when never set. Check them
        /// against that value rather than null.
        /// </summary>
        public DateTime NGAY_GIAO_DICH { get; set; }

        public int NGUOI_XUAT { get; set; }

        /// <summary>
        /// The doubled G is part of the serialized key. Renaming the property changes the JSON
        /// field name.
        /// </summary>
        public int NGGUOI_NHAP { get; set; }

        public int? KHO_XUAT_ID { get; set; }

        /// <summary>
        /// Set this together with KHO_XUAT_ID. The class does not derive one from the other, and
        /// either may be null while the other is not.
        /// </summary>
        public KhoElasticBO KHO_XUAT { get; set; }

        public int? KHO_NHAP_ID { get; set; }

        public KhoElasticBO KHO_NHAP { get; set; }

        public int NGUON_GIAO_DICH_ID { get; set; }

        public int? NHA_CUNG_CAP_ID { get; set; }

        public NHA_CUNG_CAP NHA_CUNG_CAP { get; set; }

        public int TRANG_THAI_GIAO_DICH_ID { get; set; }

        public string GHI_CHU { get; set; }

        public int NGUOI_TAO { get; set; }

        public DateTime NGAY_TAO { get; set; }

        public int NGUOI_SUA { get; set; }

        public DateTime NGAY_SUA { get; set; }

        public int IS_ACTIVE { get; set; }

        public string CAN_BO_NHAP { get; set; }

        public string CAN_BO_XUAT { get; set; }

        public string MA_GIAO_DICH_EN { get; set; }

        /// <summary>
        /// Two line lists of the same type, this one and DANH_SACH_VAC_XIN_VAT_TU_SO. Both are null
        /// until assigned.
        /// </summary>
        public List<GiaoDichVatTuBO> DANH_SACH_GIAO_DICH_VAT_TU { get; set; }

        public int ACTION_TYPE { get; set; }
        public string type { get; set; }
        /// <summary>
        /// Start of the period the transaction counts in, and the request slip it answers.
        /// </summary>
        public DateTime NGAY_BAT_DAU { get; set; }
        public int PHIEU_YEU_CAU_ID { get; set; }
        /// <summary>
        /// Time the stock movement was entered, its month as yyyyMM (THOI_GIAN.convertMONTH_YEAR),
        /// and the vaccine and supply lines of a usage record.
        /// </summary>
        public DateTime THOI_GIAN_NHAP { get; set; }
        public long THANG_NAM { get; set; }
        public List<GiaoDichVatTuBO> DANH_SACH_VAC_XIN_VAT_TU_SO { get; set; }
    }

    /// <summary>
    /// One line of a transaction, linked back by GIAO_DICH_ID. SO_LUONG and DON_GIA are decimals,
    /// so fractional quantities are kept exactly.
    /// </summary>
    public class GiaoDichVatTuBO
    {
        public int GIAO_DICH_VAT_TU_ID { get; set; }

        public int GIAO_DICH_ID { get; set; }

        public int VAT_TU_ID { get; set; }

        public VAT_TU VAT_TU { get; set; }

        public string SO_LO { get; set; }

        public decimal SO_LUONG { get; set; }

        public decimal DON_GIA { get; set; }

        public int CHI_THI_DONG_BANG_ID { get; set; }

        public int CHI_THI_NHIET_DO_ID { get; set; }

        public DateTime NGAY_SAN_XUAT { get; set; }

        public DateTime HAN_DUNG { get; set; }

        public int NGUOI_TAO { get; set; }

        public DateTime NGAY_TAO { get; set; }

        public int NGUOI_SUA { get; set; }

        public DateTime NGAY_SUA { get; set; }

        public int IS_ACTIVE { get; set; }

        public int? NHA_SAN_XUAT_ID { get; set; }

        public NHA_SAN_XUAT NHA_SAN_XUAT { get; set; }

        public int? NHA_CUNG_CAP_ID { get; set; }

        public NHA_CUNG_CAP NHA_CUNG_CAP { get; set; }

        public int? NGUON_CUNG_CAP_ID { get; set; }

        public NGUON_CUNG_CAP NGUON_CUNG_CAP { get; set; }

        public string SO_DANG_KY { get; set; }

        public int SOLONHAP_ID { get; set; }
    }

    /// <summary>
    /// A store record with optional XA, HUYEN and TINH entities beside their nullable ids.
    /// </summary>
    public class KhoElasticBO
    {
        public int KHO_ID { get; set; }

        public string MA_KHO { get; set; }

        public string TEN_KHO { get; set; }

        public string DIA_DIEM { get; set; }

        public int? XA_ID { get; set; }

        public XA XA { get; set; }

        public int? HUYEN_ID { get; set; }

        public HUYEN HUYEN { get; set; }

        public int? TINH_ID { get; set; }

        public TINH TINH { get; set; }

        public int LOAI_KHO { get; set; }

        public int NGUOI_TAO { get; set; }

        public DateTime? NGAY_TAO { get; set; }

        public int NGUOI_SUA { get; set; }

        public DateTime? NGAY_SUA { get; set; }

        public int IS_ACTIVE { get; set; }
        /// <summary>
        /// NGAY_KHOA_SO and GIO_KHOA_SO are strings, not DateTime, so their format is not fixed by
        /// this class and they must be parsed before any comparison.
        /// </summary>
        public string NGAY_KHOA_SO { get; set; }
        public string GIO_KHOA_SO { get; set; }
    }
}
