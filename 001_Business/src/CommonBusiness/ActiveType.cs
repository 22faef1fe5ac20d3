namespace Business.CommonBusiness
{
    /// <summary>
    /// Values of the IS_ACTIVE column under the names the business and report classes use: 0 marks
    /// a live row, 1 a retired one.
    /// </summary>
    public enum ActiveType : short
    {
        ACTIVE = 0,
        HOAT_DONG = 0,
        Hoatdong = 0,
        Active = 0,
        Deactive = 1
    }
}
