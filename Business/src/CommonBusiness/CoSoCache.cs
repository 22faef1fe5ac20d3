/*
 * Compact record with no behavior. COSO_ID, PHANLOAI and HINHTHUC are plain ints that default to
 * zero, while TINH_ID, HUYEN_ID, XA_ID and VUNG_MIEN_ID are int? and stay null when unset.
 */
namespace Business.CommonBusiness
{
    public class CoSoCache
    {
        public int COSO_ID { get; set; }
        public string TENCOSO { get; set; }
        public int? TINH_ID { get; set; }
        public int? HUYEN_ID { get; set; }
        public int? XA_ID { get; set; }
        public int? VUNG_MIEN_ID { get; set; }
        public int PHANLOAI { get; set; }
        public int HINHTHUC { get; set; }
    }
}
