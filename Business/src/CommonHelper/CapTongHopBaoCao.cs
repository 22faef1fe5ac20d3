namespace Business.CommonBusiness
{
    /// <summary>
    /// Level a province-level facility sums a report at, on the CAP_ID scale.
    /// </summary>
    public enum CapTongHopBaoCao
    {
        CẤP_TOÀN_QUỐC = 0,
        CẤP_VIỆN_VỆ_SINH_DỊCH_TỄ = 1,
        CẤP_TỈNH = 2,
        CẤP_HUYỆN = 3,
        CẤP_XÃ = 4
    }

    /// <summary>
    /// Level of a vaccination facility (COSOTIEMCHUNG.HINHTHUC): 2 is a province-level one.
    /// </summary>
    public enum CoSoTiemChung
    {
        TINH = 2
    }
}
