/*
 * Plain data containers for a report on stock and use of items, with no logic of their own.
 * BaoCaoSuDungBomKimTiemModel is the outer object: it carries a list of per-store rows
 * (SoLieuBomKimTiemBO), the VAT_TU items shown as columns, a level number CAP, and a flat list of
 * SuDungBomKimTiemBO rows. SoLieuBomKimTiemBO nests the per-item figures under one KHO_ID, while
 * SuDungBomKimTiemBO repeats KHO_ID and locality on every item row. Any relation between the
 * figures, such as a balance, is set by whatever code fills them.
 */
using Model.TCMR;
using System.Collections.Generic;

namespace Business.CommonBusiness
{
    /// <summary>
    /// Outer model for the report; every member is a nullable reference or a plain int, so an
    /// unfilled list stays null rather than empty.
    /// </summary>
    public class BaoCaoSuDungBomKimTiemModel
    {
        public List<SoLieuBomKimTiemBO> DS_DIA_PHUONG { get; set; }
        public List<VAT_TU> DS_VAT_TU { get; set; }
        public int CAP { get; set; }
        /// <summary>
        /// Uses the flat row shape, unlike DS_DIA_PHUONG, which uses the nested shape.
        /// </summary>
        public List<SuDungBomKimTiemBO> TON_KHO_TAI_KHOAN_DANG_NHAP { get; set; }
    }
    /// <summary>
    /// One row per store and item; decimal amounts default to 0 when the filler leaves them unset.
    /// </summary>
    public class SuDungBomKimTiemBO
    {
        public decimal KHO_ID { get; set; }
        public string DIA_PHUONG_ID { get; set; }
        public string TEN_DIA_PHUONG { get; set; }

        //từng vật tư
        public string TEN_VAT_TU { get; set; }
        public decimal VAT_TU_ID { get; set; }
        public decimal SO_TON { get; set; }
        public decimal SO_NHAN { get; set; }
        public decimal SO_CAP { get; set; }
        public decimal SO_DUNG { get; set; }
        public decimal SO_HUY { get; set; }
        public decimal SO_HIEN_CON { get; set; }

        //so liệu từng kho, từng vật tư
        public decimal TON_CO_SO { get; set; }
        public decimal TON_TUYEN_DUOI { get; set; }

        public decimal SO_HIEN_CON_TUYEN_DUOI { get; set; }
        public decimal SO_DUNG_TUYEN_DUOI { get; set; }
        public decimal SO_HUY_TUYEN_DUOI { get; set; }
    }
    /// <summary>
    /// Groups one store's item figures under a single KHO_ID and name.
    /// </summary>
    public class SoLieuBomKimTiemBO
    {
        public decimal KHO_ID { get; set; }
        public string TEN_DIA_PHUONG { get; set; }
        public List<DsVatTuBO> DS_VAT_TU { get; set; }
    }
    /// <summary>
    /// Same figure set as SuDungBomKimTiemBO, minus the store and locality keys and plus HAN_DUNG.
    /// </summary>
    public class DsVatTuBO
    {
        //từng vật tư
        public string TEN_VAT_TU { get; set; }
        public decimal VAT_TU_ID { get; set; }
        public decimal SO_TON { get; set; }
        public decimal SO_NHAN { get; set; }
        public decimal SO_CAP { get; set; }
        public decimal SO_DUNG { get; set; }
        public decimal SO_HUY { get; set; }
        public decimal SO_HIEN_CON { get; set; }

        //so liệu từng kho, từng vật tư
        public decimal TON_CO_SO { get; set; }
        public decimal TON_TUYEN_DUOI { get; set; }

        public decimal SO_HIEN_CON_TUYEN_DUOI { get; set; }
        public decimal SO_DUNG_TUYEN_DUOI { get; set; }
        public decimal SO_HUY_TUYEN_DUOI { get; set; }
        /// <summary>
        /// Held as a string, so no date checks or ordering apply here.
        /// </summary>
        public string HAN_DUNG { get; set; }
    }
}
