using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Business.CommonBusiness.EHealth
{
    /// <summary>
    /// XmlSerializer writes each property below as an element named after the property, so renaming
    /// a property changes the XML that is exchanged. Serializable has no effect on XmlSerializer.
    /// </summary>
    [Serializable, XmlRoot("HO_SO_SUC_KHOE")]
    public class HO_SO_SUC_KHOE
    {
        /// <summary>
        /// XmlSerializer leaves out a null reference member like this one, and a missing element
        /// reads back as null.
        /// </summary>
        public ThongTinBenhNhan THONG_TIN_BENH_NHAN { get; set; }
        /// <summary>
        /// With no attribute, the list is written inside a TIEN_SU_TIEM_CHUNG wrapper element. Each
        /// dose inside it is a CHI_TIET_TIEN_SU_TIEM_CHUNG element, named after the class.
        /// </summary>
        public List<CHI_TIET_TIEN_SU_TIEM_CHUNG> TIEN_SU_TIEM_CHUNG { get; set; }
        public SoDoCoThe SO_DO_CO_THE { get; set; }
        public ThongTinTheBHYT THONG_TIN_THE_BHYT { get; set; }
    }
    /// <summary>
    /// The attributes fix the element names, so renaming a property leaves the XML names unchanged.
    /// </summary>
    public class ThongTinCaNhan
    {
        [XmlElement("hoVaTen")]
        public string hoVaTen { get; set; }
        [XmlElement("ngaySinh")]
        public string ngaySinh { get; set; }
        [XmlElement("gioiTinh")]
        public string gioiTinh { get; set; }
        [XmlElement("soCmtnd")]
        public string soCmtnd { get; set; }
        [XmlElement("diaChi")]
        public string diaChi { get; set; }
        [XmlElement("soDienThoai")]
        public string soDienThoai { get; set; }
    }
    //Thông tin bệnh nhân
    public class ThongTinBenhNhan
    {
        /// <summary>
        /// Every value is a string, dates and codes included, so the serializer passes them through
        /// without parsing or checking their format.
        /// </summary>
        public string MA_DINH_DANH_Y_TE { get; set; }
        //Mã hộ gia đình
        public string MA_HO_GIA_DINH { get; set; }
        //Mã quan hệ với chủ hộ
        public string MA_QUANHE_VOI_CHUHO { get; set; }
        public string HO_TEN { get; set; }
        public string NGAY_SINH { get; set; }
        public string MA_GIOI_TINH { get; set; }
        public string GIOI_TINH { get; set; }
        public string MA_TINH_NOI_SINH { get; set; }
        public string MA_HUYEN_NOI_SINH { get; set; }
        public string MA_XA_NOI_SINH { get; set; }
        public string SO_CMND { get; set; }
        public string NGAY_CAP { get; set; }
        public string NOI_CAP { get; set; }
        public string DIEN_THOAI_DD { get; set; }
        public string DIEN_THOAI_NR { get; set; }
        public string EMAIL { get; set; }
        //Mã tỉnh nơi thường trú
        public string DIA_CHI_THUONG_TRU { get; set; }
        public string MA_TINH_THUONG_TRU { get; set; }
        public string TINH_THUONG_TRU { get; set; }
        //Mã huyện nơi thường trú
        public string MA_HUYEN_THUONG_TRU { get; set; }
        public string HUYEN_THUONG_TRU { get; set; }
        //Mã xã nơi thường trú
        public string MA_XA_THUONG_TRU { get; set; }
        public string XA_THUONG_TRU { get; set; }
        public string DIA_CHI_HIEN_TAI { get; set; }
        public string MA_TINH_HIEN_TAI { get; set; }
        public string TINH_HIEN_TAI { get; set; }
        public string MA_HUYEN_HIEN_TAI { get; set; }
        public string HUYEN_HIEN_TAI { get; set; }
        public string MA_XA_HIEN_TAI { get; set; }
        public string XA_HIEN_TAI { get; set; }
        public string THON_HIEN_TAI { get; set; }
        public string MA_NGHE_NGHIEP { get; set; }
        public string NGHE_NGHIEP { get; set; }
        public string NOI_LAM_VIEC { get; set; }
        public string MA_DAN_TOC { get; set; }
        public string DAN_TOC { get; set; }
        public string MA_QUOC_TICH { get; set; }
        public string QUOC_TICH { get; set; }
        public string MA_TON_GIAO { get; set; }
        public string TON_GIAO { get; set; }
        public string MA_TRINH_DO_HOCVAN { get; set; }
        public string TRINH_DO_HOCVAN { get; set; }
        public string MA_NHOM_MAU_ABO { get; set; }
        public string NHOM_MAU_ABO { get; set; }
        public string MA_NHOM_MAU_RH { get; set; }
        public string NHOM_MAU_RH { get; set; }
        public string HO_TEN_BO { get; set; }
        public string MA_DINH_DANH_Y_TE_BO { get; set; }
        public string HO_TEN_ME { get; set; }
        public string MA_DINH_DANH_Y_TE_ME { get; set; }
        public string HO_TEN_NGUOI_BAO_HO { get; set; }
        /// <summary>
        /// Quan hệ của người bảo hộ với người được tiêm
        /// </summary>
        public string MA_QUANHE_NGUOI_BAO_HO { get; set; }
        public string TEN_QUANHE_NGUOI_BAO_HO { get; set; }
        public string SO_CMND_NGUOI_BAO_HO { get; set; }
        public string DIEN_THOAI_NGUOI_BAO_HO { get; set; }
        //Trạng thái liên thông
        public string TRANG_THAI_LIEN_THONG { get; set; }
        //Số mũi uốn ván mẹ tiêm
        public string SO_MUI_UV { get; set; }
        //Trẻ được bảo vẹ uốn ván sơ sinh
        public string TRE_DUOC_BAO_VE_UVSS { get; set; }
        public string NGAY_BVUVSS { get; set; }
        //Tiêm chủng đầy đủ
        public string TIEM_CHUNG_DAY_DU { get; set; }
        public string NGAY_TIEM_CHUNG_DAY_DU { get; set; }
        //Đủ mũi bại liệt
        public string DU_MUI_BAI_LIET { get; set; }
        public string NGAY_DU_MUI_BAI_LIET { get; set; }
    }
    //Thông tin tiền sử tiêm chủng
    public class TienSuTiemChung
    {
        /// <summary>
        /// This list would be written under a DS_CHI_TIET_TIEN_SU_TIEM_CHUNG wrapper, which is a
        /// different shape from the list on HO_SO_SUC_KHOE.
        /// </summary>
        public List<CHI_TIET_TIEN_SU_TIEM_CHUNG> DS_CHI_TIET_TIEN_SU_TIEM_CHUNG { get; set; }
    }
    //Thông tin tiền sử tiêm chủng
    public class CHI_TIET_TIEN_SU_TIEM_CHUNG
    {
        public string MUI_TIEM_ID { get; set; }
        /// <summary>
        /// Sửa kiểu int thành kiểu string để lưu trữ dạng text
        /// </summary>
        public string MA_VAC_XIN { get; set; }
        public string TEN_VAC_XIN { get; set; }
        /// <summary>
        /// XmlElement on a list drops the wrapper, so each antigen is a KHANG_NGUYEN element placed
        /// directly inside the dose element.
        /// </summary>
        [XmlElement("KHANG_NGUYEN", typeof(KHANG_NGUYEN))]
        public List<KHANG_NGUYEN> DS_KHANG_NGUYEN { get; set; }
        /// <summary>
        /// A null nullable value type is written as an element marked xsi:nil rather than left out.
        /// </summary>
        public Int16? SO_THU_TU_MUI { get; set; }
        public Int16? CO_SEO { get; set; }
        public Int16? VGBSS_24H { get; set; }
        //Tình trạng thai
        public string THANG_THAI { get; set; }
        //Lần mang thai
        public string LAN_MANG_THAI { get; set; }
        
        /// <summary>
        /// A non-nullable int is always written, as 0 when never set, so 0 cannot mean absent here
        /// or in LOAI_VAC_XIN and XU_TRI_PHAN_UNG_SAU_TIEM.
        /// </summary>
        public int MA_TRANG_THAI { get; set; }
        public string TRANG_THAI { get; set; }
        //1.Tiêm động vật, tiêm vaccin tiêm; 2. Uống vac xin
        public int LOAI_VAC_XIN { get; set; }
        public int? HINH_THUC_TIEM { get; set; }
        public int? PHUONG_PHAP_TIEM { get; set; }
        public int? VI_TRI_TIEM { get; set; }
        public string LO_VAC_XIN { get; set; }
        public string HAN_SU_DUNG { get; set; }
        public string NGAY_CHUNG_NGUA { get; set; }
        public int? LOAI_CO_SO_TIEM { get; set; }
        public string MA_NOI_TIEM { get; set; }
        public string NOI_TIEM { get; set; }
        public string NGAY_HEN_TIEM { get; set; }
        public int? MA_PHAN_UNG_SAU_TIEM { get; set; }
        public string PHAN_UNG_SAU_TIEM { get; set; }
        public string THOI_GIAN_PHAN_UNG { get; set; }
        /// <summary>
        /// Like the antigens, results are inline: repeated KET_QUA elements sit directly inside the
        /// dose, and each has its own nested KET_QUA text.
        /// </summary>
        [XmlElement("KET_QUA", typeof(KET_QUA))]
        public List<KET_QUA> KET_QUA { get; set; }
        public string MO_TA_KET_QUA { get; set; }
        //Tiền sử bệnh tật
        public string TIEN_SU_BENH_TAT { get; set; }
        public int XU_TRI_PHAN_UNG_SAU_TIEM { get; set; }
        public string NOI_XU_TRI { get; set; }
        public string CACH_XU_TRI { get; set; }
        public string NGUOI_XU_TRI { get; set; }
        //Tình trạng tổng hợp
        public Int16? TINH_TRANG_HIEN_TAI { get; set; }
        //Mô tả tình trạng tổng hợp
        public string MO_TA_TINH_TRANG { get; set; }
        public string NGUOI_BAO_CAO { get; set; }
        //ngày tử vong
        public string NGAY_TU_VONG { get; set; }
        public string MO_TA { get; set; }
    }

    public class KHANG_NGUYEN
    {
        public string MA { get; set; }
        public string TEN { get; set; }
        //Giai đoạn VGB tiêm phòng 0,1,2
        public string STT_VGB { get; set; }
        //Tiêm vắng gan B sơ sinh trong 24h
        public string VGBSS_24H { get; set; } 
    }
    //Sơ đồ cơ thể
    public class SoDoCoThe
    {
        public ChiTietSoDoCoThe CHI_TIET_SO_DO_CO_THE { get; set; }
    }
    /// <summary>
    /// Read weight and height together with their unit fields. CAN_NANG 3.2 with unit 1 is the same
    /// as 3200 with unit 2, and CHIEU_CAO 50 with unit 1 is the same as 500 with unit 2.
    /// </summary>
    public class ChiTietSoDoCoThe
    {
        public string NGAY_DO { get; set; }
        public string THANG_TUOI { get; set; }
        /// <summary>
        /// Đơn vị kg
        /// </summary>
        public decimal? CAN_NANG { get; set; }
        /// <summary>
        /// Đơn vị cân nặng
        /// 1. Kg 
        /// 2. g
        /// </summary>
        public Int16? DON_VI_CAN_NANG { get; set; }
        /// <summary>
        /// Đơn vị cm
        /// </summary>
        public decimal? CHIEU_CAO { get; set; }
        /// <summary>
        /// Đơn vị chiều cao
        /// 1. cm 
        /// 2. mm
        /// </summary>
        public Int16? DON_VI_CHIEU_CAO { get; set; }
        public Byte? BU_SUA_ME { get; set; }
        public Byte? UONG_VITAMIN_A { get; set; }
        public string MO_TA { get; set; }
    }
    //Thông tin thẻ BHYT
    public class ThongTinTheBHYT
    {
        public string MA_THE { get; set; }
        public string MA_DKBD { get; set; }
        public string MA_KHU_VUC { get; set; }
        /// <summary>
        /// The card validity bounds are strings, so any date range check must parse them first.
        /// </summary>
        public string GT_THE_TU { get; set; }
        public string GT_THE_DEN { get; set; }
        public string DIA_CHI_BHYT { get; set; }
        public string GT_5NAM_LIENTUC { get; set; }
        public string MIEN_CUNG_CT { get; set; }
    }
    public class KET_QUA
    {
        public string MA_KET_QUA { get; set; }
        /// <summary>
        /// The text is written as a KET_QUA element, so the XML nests KET_QUA inside KET_QUA.
        /// Renaming TEN_KET_QUA does not change that name.
        /// </summary>
        [XmlElement("KET_QUA")]
        public string TEN_KET_QUA { get; set; }
    }
}
