/*
 * Holds filter values as public fields, not properties. The nullable ids and gender let a caller
 * leave a filter unset, while the two paging ints read zero until assigned.
 */
namespace Business.CommonBusiness.API_TB
{
    public class DieuKienTimKiemNhanhDoiTuong
    {
        public string tu_khoa;
        public string loai_dia_chi;

        public decimal? vung_mien_id;
        public decimal? tinh_id;
        public decimal? huyen_id;
        public decimal? xa_id;
        public decimal? thon_ap_id;
        public int? gioi_tinh;

        public string tungay;
        public string toingay;
        public string don_vi_tao;

        public int? dan_toc_id;
        public int value_page_size;
        public int value_page_number;
        public decimal? userId;


    }
}
