/*
 * Holds paging values, three nullable location filters and an array of criterion codes.
 */
namespace Business.CommonBusiness.LocTrung
{
    public class LocTrungInput
    {

        /// <summary>
        /// PageNumber and PageSize are plain ints that read 0 when unset. Nothing here checks their
        /// range.
        /// </summary>
        public int PageNumber { get; set; }
        public int PageSize { get; set; }
        public decimal? TinhId { get; set; }
        public decimal? HuyenId { get; set; }
        public decimal? XaId { get; set; }
        /// <summary>
        /// This array stays null when not set, so code using it must check before reading it.
        /// </summary>
        public int[] TieuChiLocTrung { get; set; }
       
    }
}
