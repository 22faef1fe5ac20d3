namespace Business.CommonBusiness
{
    /// <summary>
    /// One place row of the usage report for a single vaccine or supply item, filled by Dapper
    /// from the report SQL's column aliases. The expiry dates come as dd/mm/yyyy text.
    /// </summary>
    public class BaoCaoSuDungVacXinVatTuTungLoai
    {
        public decimal id { get; set; }
        public string ten_co_so { get; set; }
        public long doi_tuong_tiem { get; set; }
        public long ton_cu_don_vi { get; set; }
        public long ton_cu_tuyen_duoi { get; set; }
        public long so_moi_nhan { get; set; }
        public long so_moi_xuat { get; set; }
        public long so_su_dung { get; set; }
        public long huy_don_vi { get; set; }
        public long huy_tuyen_duoi { get; set; }
        public long ton_don_vi { get; set; }
        public string hsd_don_vi { get; set; }
        public long ton_tuyen_duoi { get; set; }
        public string hsd_tuyen_duoi { get; set; }
    }
}
