/*
 * A search filter of int ids and codes with a string date range. Unset ints read as 0 and unset
 * strings as null.
 */
namespace Business.CommonBusiness
{
    public class TinhHinhQLDoiTuongTheoCSSearchBO
    {
        public int CAP_ID { get; set; }
        public int VUNG_MIEN_ID { get; set; }
        public int TINH_ID { get; set; }
        public int HUYEN_ID { get; set; }
        public int CO_SO_ID { get; set; }
        public string TU_NGAY { get; set; }
        public string TOI_NGAY { get; set; }
        public string LOAI_DOI_TUONG { get; set; }
        public int LOAI_CO_SO { get; set; }
        public int HINHTHUC { get; set; }
    }
}
