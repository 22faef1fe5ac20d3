/*
 * Lookup pair of a short LOAI_CO_SO_ID key and its TEN_LOAI_CO_SO text.
 */
namespace Business.CommonBusiness
{
    public class LoaiCoSoBO
    {
        public short LOAI_CO_SO_ID { get; set; }
        public string TEN_LOAI_CO_SO { get; set; }
    }
}
