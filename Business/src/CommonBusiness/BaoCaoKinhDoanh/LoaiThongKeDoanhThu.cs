namespace Business.CommonBusiness.BaoCaoKinhDoanh
{
    /// <summary>
    /// Series of the growth chart; any other value gives the profit series.
    /// </summary>
    public enum LoaiThongKeDoanhThu
    {
        ThueBao = 1,
        DoanhThu = 2
    }
}
