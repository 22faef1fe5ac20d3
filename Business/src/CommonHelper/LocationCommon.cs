namespace Business.CommonBusiness
{
    /// <summary>
    /// IS_ACTIVE of a live province, district or commune row.
    /// </summary>
    public class LocationCommon
    {
        public const int IS_ACTIVE = 0;
    }
}
