namespace Business
{
    /// <summary>
    /// Values of the IS_ACTIVE column: 0 marks a live row and 1 a soft-deleted one. Constants
    /// rather than an enum, since callers compare them with the entities' short columns directly.
    /// </summary>
    public static class IS_ACTIVE
    {
        public const short ACTIVE = 0;
        public const short ACTIVED = 0;
        public const short AVAILABLE = 0;
        public const short HOAT_DONG = 0;
        public const short INACTIVE = 1;
        public const short DA_XOA = 1;
    }
}
