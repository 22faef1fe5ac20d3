/*
 * Shapes report rows. PL07SuDungVacxinBO is a flat row of stock counts plus one LOAI_GIAO_DICH
 * code and its amount. PL07SuDungVacxinMoRongBO drops some of those counts and adds a dictionary
 * of amounts keyed by transaction type. PL07SuDungVacxinMoRongGroup gathers extended rows under a
 * GROUP_ID and GROUP_NAME. Nothing here computes totals; every count is whatever was assigned.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Business.CommonBusiness
{
    /// <summary>
    /// Lấy dữ liệu cho báo cáo Mẫu biểu theo vacxin
    /// </summary>
    public class PL07SuDungVacxinBO
    {
        public int VAT_TU_ID { get; set; }
        public int VACXIN_ID { get; set; }
        public string LOAI_VACXIN_SU_DUNG { get; set; }
        public string TEN_VACXIN { get; set; }
        public string TEN_THUONG_MAI { get; set; }
        public string NHA_SAN_XUAT { get; set; }
        public string SO_LO { get; set; }
        public DateTime HAN_DUNG { get; set; }
        public string TEN_NHA_CUNG_CAP { get; set; }
        public decimal SO_NHAP_THANG_TRUOC { get; set; }
        public decimal SO_XUAT_THANG_TRUOC { get; set; }
        public decimal TON_THANG_TRUOC { get; set; }
        public decimal SO_NHAP { get; set; }
        public decimal SO_SU_DUNG { get; set; }
        public decimal SO_HUY { get; set; }
        public decimal SO_TIEM { get; set; }
        public decimal SO_HIEN_CON { get; set; }
        public decimal SO_NHAP_HIEN_TAI { get; set; }
        public decimal SO_XUAT_HIEN_TAI { get; set; }
        public Int16 LOAI_GIAO_DICH { get; set; }
        /// <summary>
        /// SO_LUONG_GIAO_DICH is int here but decimal in the extended row. An int converts to
        /// decimal implicitly, while the reverse needs a cast that truncates, so 2.5 becomes 2.
        /// </summary>
        public int SO_LUONG_GIAO_DICH { get; set; }
        public decimal? DON_GIA { get; set; }
    }

    public class PL07SuDungVacxinMoRongBO
    {
        public int VAT_TU_ID { get; set; }
        public int VACXIN_ID { get; set; }
        /// <summary>
        /// Holds a query, not a list. Each enumeration runs it again against its source, so that
        /// source must still be usable when the row is read.
        /// </summary>
        public IQueryable<string> LOAI_VACXIN_SU_DUNG { get; set; }
        public string TEN_THUONG_MAI { get; set; }
        public string NHA_SAN_XUAT { get; set; }
        public string SO_LO { get; set; }
        public DateTime HAN_DUNG { get; set; }
        public string TEN_NHA_CUNG_CAP { get; set; }
        public decimal TON_THANG_TRUOC { get; set; }
        public decimal SO_NHAP { get; set; }
        public decimal SO_SU_DUNG { get; set; }
        public decimal SO_HUY { get; set; }
        public decimal SO_TIEM { get; set; }
        public decimal SO_HIEN_CON { get; set; }
        public Int16 LOAI_GIAO_DICH { get; set; }
        public Decimal SO_LUONG_GIAO_DICH { get; set; }
        /// <summary>
        /// Keyed by Int16 like LOAI_GIAO_DICH, with decimal values like SO_LUONG_GIAO_DICH. It
        /// starts null, and Add with a key that is already present throws ArgumentException.
        /// </summary>
        public Dictionary<Int16, decimal> GIAO_DICH_DICTIONARY { get; set; }
    }
    public class PL07SuDungVacxinMoRongGroup
    {
        public int GROUP_ID { get; set; }
        public string GROUP_NAME { get; set; }
        public List<PL07SuDungVacxinMoRongBO> DS_SU_DUNG_VACXIN { get; set; }
    }
}
