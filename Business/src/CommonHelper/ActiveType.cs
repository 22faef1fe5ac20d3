namespace Business.CommonBusiness
{
    /// <summary>
    /// IS_ACTIVE values of a row, under the names the business classes use: 0 is a live row.
    /// </summary>
    public enum ActiveType
    {
        ACTIVE = 0,
        HOAT_DONG = 0,
        Hoatdong = 0,
        Active = 0,
        Deactive = 1
    }
}
