/*
 * Holds one selected stock line: the decimal quantities default to 0, while the dates and optional
 * ids are nullable and stay null when unset.
 */
using Business;
using Newtonsoft.Json;
using System;
using System.Web;

namespace Business.CommonBusiness
{
    public class VatTuDaChonBO
    {
        public string SO_LO { get; set; }
        public decimal SO_LUONG_DA_XUAT { get; set; }
        public decimal SO_LUONG_XUAT { get; set; }
        public decimal VAT_TU_ID { get; set; }

        public decimal KHO_VAT_TU_ID { get; set; }
        public int NHA_SAN_XUAT_ID { get; set; }
        public DateTime? NGAY_SAN_XUAT { get; set; }
        public DateTime? HAN_SU_DUNG { get; set; }
        public short? CHI_THI_DONG_BANG_ID { get; set; }
        public short? CHI_THI_NHIET_DO_ID { get; set; }
        public decimal? GIA_DON_VI { get; set; }
        public decimal? NHA_CUNG_CAP_ID { get; set; }
        public short? NGUON_CUNG_CAP_ID { get; set; }
        public decimal SO_LUONG_DA_NHAP { get; set; }

        public decimal SO_LUONG_NHAP { get; set; }
        public decimal SO_LUONG_NHAN_TU_DON_VI_TREN { get; set; }

        /// <summary>
        /// The class computes none of these quantities from the others; each one,
        /// SO_LUONG_GOI_Y_XUAT included, is stored exactly as set.
        /// </summary>
        public decimal SO_LUONG_GOI_Y_XUAT { get; set; }
        /// <summary>
        /// Nullable short, so null stays distinct from 0.
        /// </summary>
        public short? IS_EDIT { get; set; }
    }
}
