namespace DAL.Repository
{
    public static class EntityHelper
    {
        /// <summary>
        /// IS_ACTIVE 0 marks a live row (1 a deactivated one). It is compared with columns of
        /// several numeric types and written into raw SQL as text.
        /// </summary>
        public static class ActiveStatus
        {
            public const short ISACTIVE = 0;
        }
    }
}
