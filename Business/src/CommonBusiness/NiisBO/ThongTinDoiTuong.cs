/*
 * Two plain classes with snake_case properties and no serializer attributes. ThongTinDoiTuong
 * holds one record and nests a list of NguoiChamSoc entries, which stays null until assigned.
 */
using System.Collections.Generic;

namespace Business.CommonBusiness.NiisBO
{
    public class ThongTinDoiTuong
    {
        public string ma_doi_tuong { get; set; }
        public string ho_ten { get; set; }
        /// <summary>
        /// ngay_sinh is a string, so this class does no date parsing or range check on it.
        /// </summary>
        public string ngay_sinh { get; set; }
        public short? gioi_tinh { get; set; }
        public short? dan_toc_id { get; set; }
        public string dien_thoai { get; set; }
        public string ma_dinh_danh { get; set; }
        /// <summary>
        /// There are two address groups, ho_khau_ and tam_tru_. Each has tinh, huyen, xa and
        /// thon_ap ids as nullable ints, plus a free-text dia_chi string.
        /// </summary>
        public int? ho_khau_tinh_id { get; set; }
        public int? ho_khau_huyen_id { get; set; }
        public int? ho_khau_xa_id { get; set; }
        public int? ho_khau_thon_ap_id { get; set; }
        public string ho_khau_dia_chi { get; set; }
        public int? tam_tru_tinh_id { get; set; }
        public int? tam_tru_huyen_id { get; set; }
        public int? tam_tru_xa_id { get; set; }
        public int? tam_tru_thon_ap_id { get; set; }
        public string tam_tru_dia_chi { get; set; }
        public short? so_mui_uvss_me_tiem { get; set; }
        public short? ngung_theo_doi { get; set; }
        public short? nguoi_cham_soc { get; set; }
        public string ghi_chu { get; set; }
        public List<NguoiChamSoc> danh_sach_nguoi_cham_soc { get; set; }
    }
    public class NguoiChamSoc
    {
        public string ho_ten { get; set; }
        public short? nam_sinh { get; set; }
        public string cmt { get; set; }
        public string dien_thoai { get; set; }
        public short? quan_he { get; set; }
        /// <summary>
        /// mac_dinh is a non-nullable int, unlike the short? fields beside it, so an unset value
        /// reads as 0.
        /// </summary>
        public int mac_dinh { get; set; }
    }
}
