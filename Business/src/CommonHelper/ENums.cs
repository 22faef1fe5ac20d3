namespace Business.CommonBusiness
{
    public class ENums
    {
        /// <summary>
        /// IS_ACTIVE of a row: 0 is a live one.
        /// </summary>
        public enum TrangThai : short
        {
            Active = 0
        }
    }
}
