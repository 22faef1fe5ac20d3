/*
 * Holds the editable fields of one doi_tuong. It has no JSON attributes, so Newtonsoft.Json maps
 * each key to the property of the same name.
 */
namespace Business.CommonBusiness.API
{
    public class DoiTuongSuaBO
    {
        public decimal doi_tuong_id { get; set; }

        public string ma_doi_tuong { get; set; }

        public string ho_ten { get; set; }

        public string ngay_sinh { get; set; }

        /// <summary>
        /// Non-nullable short, so an omitted gioi_tinh reads as 0, while dan_toc below stays null.
        /// </summary>
        public short gioi_tinh { get; set; }

        public short? dan_toc { get; set; }

        public string dien_thoai { get; set; }

        public string ho_khau_tinh { get; set; }

        /// <summary>
        /// The ho_khau ids are non-nullable int. The tam_tru ids are decimal?, except
        /// tam_tru_thon_ap_id, which is int?. Filling these from the decimal ids of
        /// DoiTuongChiTiet_TheoDoi therefore needs explicit conversion.
        /// </summary>
        public int ho_khau_tinh_id { get; set; }

        public string ho_khau_huyen { get; set; }

        public int ho_khau_huyen_id { get; set; }

        public string ho_khau_xa { get; set; }

        public int ho_khau_xa_id { get; set; }

        public string ho_khau_thon_ap { get; set; }

        public int? ho_khau_thon_ap_id { get; set; }

        public string ho_khau_dia_chi { get; set; }


        public string tam_tru_tinh { get; set; }

        public decimal? tam_tru_tinh_id { get; set; }

        public string tam_tru_huyen { get; set; }

        public decimal? tam_tru_huyen_id { get; set; }


        public string tam_tru_xa { get; set; }

        public decimal?  tam_tru_xa_id { get; set; }

        public string tam_tru_thon_ap { get; set; }

        public int? tam_tru_thon_ap_id { get; set; }

        public string tam_tru_dia_chi { get; set; }

        public short? theo_doi { get; set; }

        public decimal? hien_thi_mac_dinh { get; set; }

        public string avatar { get; set; }
    }
}
