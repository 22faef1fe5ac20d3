namespace Business.CommonBusiness
{
    /// <summary>
    /// One row of the plan-status report: plan counts of one administrative unit by plan type
    /// and form, and totals by deletion and completion state.
    /// </summary>
    public class BaoCaoTinhHinhKetQuaTiemChungBO
    {
        public decimal RowNo { get; set; }
        public string TEN_CO_SO { get; set; }
        public decimal TRE_EM_THUONG_XUYEN { get; set; }
        public decimal TRE_EM_CHIEN_DICH { get; set; }
        public decimal PHU_NU_THUONG_XUYEN { get; set; }
        public decimal PHU_NU_CHIEN_DICH { get; set; }
        public decimal PHAT_SINH_THUONG_XUYEN { get; set; }
        public decimal PHAT_SINH_CHIEN_DICH { get; set; }
        public decimal TONG_DA_XOA { get; set; }
        public decimal TONG_DA_KET_THUC { get; set; }
        public decimal TONG_CHUA_KET_THUC { get; set; }
    }

    /// <summary>
    /// One plan of the plan-status detail list, with its labels and times already formatted.
    /// </summary>
    public class BaoCaoTinhHinhKetQuaTiemChungChiTietBO
    {
        public decimal RowNo { get; set; }
        public string TEN_CO_SO { get; set; }
        public string DOT_TIEM { get; set; }
        public string LOAI_KE_HOACH { get; set; }
        public string HINH_THUC_TIEM { get; set; }
        public string TRANG_THAI { get; set; }
        public string THOI_GIAN_LAP_KE_HOACH { get; set; }
        public string THOI_GIAN_KET_THUC_KE_HOACH { get; set; }
        public string THOI_GIAN_XOA_KE_HOACH { get; set; }
    }
}
