namespace Business.DTO.WebForm
{
    /// <summary>
    /// One item row of the vaccine and supply usage report, filled by Dapper from the report SQL's
    /// column aliases; the counts are then adjusted with the figures from the search index.
    /// </summary>
    public class BaoCaoSuDungVacXinVatTu
    {
        public string ten_vat_tu { get; set; }
        public long doi_tuong_tiem { get; set; }
        public long ton_thang_truoc { get; set; }
        public long so_moi_nhan { get; set; }
        public long so_moi_xuat { get; set; }
        public long so_su_dung { get; set; }
        public long huy_kho_don_vi { get; set; }
        public long huy_kho_tuyen_duoi { get; set; }
        public long ton_khu_vuc { get; set; }
        public string HSD_khu_vuc { get; set; }
        public long ton_tuyen_tinh { get; set; }
        public string HSD_tuyen_tinh { get; set; }
        public long ton_tuyen_huyen { get; set; }
        public string HSD_tuyen_huyen { get; set; }
        public decimal? loai_vat_tu_id { get; set; }
        public decimal? stt_tcmr { get; set; }
    }
}
