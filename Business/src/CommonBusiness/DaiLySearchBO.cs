/*
 * Eight settable values with no logic, including PAGE_NUMBER and PAGE_SIZE. Every numeric field is
 * non-nullable and reads zero when unset, and nothing here checks their ranges.
 */
namespace Business.CommonBusiness
{
    public class DaiLySearchBO
    {
        public int TINH_ID { get; set; }
        public int HUYEN_ID { get; set; }
        public int XA_ID { get; set; }
        public string TEN_CO_SO { get; set; }
        public short LOAI_CO_SO { get; set; }
        public short TRANG_THAI { get; set; }
        public int PAGE_NUMBER { get; set; }
        public int PAGE_SIZE { get; set; }
    }
}
