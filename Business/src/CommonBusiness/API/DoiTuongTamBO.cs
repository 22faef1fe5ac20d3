/*
 * Holds the input fields for a doi_tuong and carries no id of its own. Only the tam_tru ids at
 * tinh, huyen and xa level are non-nullable, so they read as 0 when omitted.
 */
namespace Business.CommonBusiness.API
{
    public class DoiTuongTamBO
    {
        public string ho_ten { get; set; }

        public string ngay_sinh { get; set; }

        public short? gioi_tinh { get; set; }

        public short? dan_toc { get; set; }

        public string dien_thoai { get; set; }

   

        public int tam_tru_tinh_id { get; set; }

        public int tam_tru_huyen_id { get; set; }

       
        public int tam_tru_xa_id { get; set; }

        public int? tam_tru_thon_ap_id { get; set; }

        public string tam_tru_dia_chi { get; set; }

        public short? quan_he { get; set; }
    }
}
