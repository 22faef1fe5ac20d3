namespace Business.CommonBusiness
{
    /// <summary>
    /// IS_ACTIVE of report rows: 0 is a live row.
    /// </summary>
    public enum isActive : short
    {
        Active = 0
    }

    /// <summary>
    /// TRANG_THAI of a report header: 1 once it is sent to the upper level.
    /// </summary>
    public enum BaoCaoStatus : short
    {
        SentToUpperLevel = 1
    }

    /// <summary>
    /// Level (CAP_ID) of a report area: 0 the whole country, 1 a region, 2 a province,
    /// 3 a district, 4 a commune.
    /// </summary>
    public enum DiaBanEnum
    {
        Tat_Ca = 0,
        Vung_Mien = 1,
        Tinh = 2,
        Huyen = 3,
        Xa_Phuong = 4
    }

    /// <summary>
    /// MUI_TIEM of the Covid reports: 0 every dose, 1 the first dose (its value is the dose
    /// number the SQL matches), 2 a full course.
    /// </summary>
    public enum MuiTiemEnum
    {
        TheoDoi = 0,
        TiemChung = 1,
        DuMui = 2
    }
}
