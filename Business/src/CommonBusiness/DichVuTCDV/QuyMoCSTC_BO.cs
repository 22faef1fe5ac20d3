namespace Business.CommonBusiness.DichVuTCDV
{
    /// <summary>
    /// Filter of the facility-scale search: a province, optionally a district and part of a
    /// facility name, with 1-based paging.
    /// </summary>
    public class QuyMoCSTC_BO
    {
        public int TinhId { get; set; }
        public int? HuyenId { get; set; }
        public string TenCoSo { get; set; }
        public int PageNumber { get; set; }
        public int PageSize { get; set; }
    }

    /// <summary>
    /// One facility with its average monthly doses and its software plan.
    /// </summary>
    public class GetQuyMoCSTCOutput
    {
        public string TENTINH { get; set; }
        public string TENHUYEN { get; set; }
        public string TENCOSO { get; set; }
        public int COSO_ID { get; set; }
        public decimal SOMUITIEMTRUNGBINH { get; set; }
        public string GOICUOC { get; set; }
        public decimal? PHI_DICH_VU { get; set; }
        public int? SO_MUI_TIEM_MAX { get; set; }
        public string HAN_SU_DUNG { get; set; }
    }
}
