/*
 * Row and container types for report data, none of which holds logic. Leaf row classes carry
 * strings and int, decimal or double values. BC_COVID_TUYENTINH, BC_COVID_COSOTIEMCHUNG and
 * BC_COVID_KETQUATIEMTHEONGAY bundle several row lists. GetBC_COVID_BOInputView<T> pairs a list of
 * any row type with two standalone rows of that type. The bundle classes expose their lists as
 * public fields, not properties: Newtonsoft.Json includes public fields by default, but tools that
 * bind only properties skip them.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Net.Http.Headers;

namespace Business.CommonBusiness.BaoCaoCovid
{
    /// <summary>
    /// TONG_LIEU_SD and SO_VACXIN_CONLAI are decimal while the person counts are int. Adding an int
    /// count to them yields a decimal, and assigning the result back to an int needs a cast.
    /// </summary>
    public class BC_COVID_VACXIN
    {
        public string TEN_DIA_PHUONG { get; set; }
        public string TEN_VAC_XIN { get; set; }
        public string NHA_SAN_XUAT { get; set; }
        public string SO_LO { get; set; }
        /// <summary>
        /// HAN_DUNG is a string, so its ordering depends on the text format.
        /// </summary>
        public string HAN_DUNG { get; set; }
        public int SO_DOI_TUONG { get; set; }
        public int SO_CHONG_CHI_DINH { get; set; }
        public int SO_PU_THUONG { get; set; }
        public int SO_TB_NANG { get; set; }
        public decimal TONG_LIEU_SD { get; set; }
        public decimal SO_VACXIN_CONLAI { get; set; }
    }

    /// <summary>
    /// SO_DT1 to SO_DT6 are six separate int columns, not a list, so changing how many there are
    /// means changing the class.
    /// </summary>
    public class BC_COVID_HANGNGAY
    {
        public string TEN_DIA_PHUONG { get; set; }
        public int SO_DT { get; set; }
        public int SO_HOAN { get; set; }
        public int SO_CHONGCD { get; set; }
        public int SO_KHONGDY { get; set; }
        public int SO_VANGMAT { get; set; }
        public int SO_TIEMDUOC { get; set; }
        public int SO_DT1 { get; set; }
        public int SO_DT2 { get; set; }
        public int SO_DT3 { get; set; }
        public int SO_DT4 { get; set; }
        public int SO_DT5 { get; set; }
        public int SO_DT6 { get; set; }
        /// <summary>
        /// SO_NHAN through TONG_NHAN are decimal, while the other counts in this row are int.
        /// </summary>
        public decimal SO_NHAN { get; set; }
        public decimal SO_SD { get; set; }
        public decimal SO_HUY { get; set; }
        public decimal SO_TON { get; set; }
        public decimal TONG_XUAT { get; set; }
        public decimal TONG_NHAN { get; set; }
        public int SO_PU_TT { get; set; }
        public int SO_PU_TB { get; set; }
        public string GHI_CHU { get; set; }
    }

    /// <summary>
    /// TOTAL_ROW sits on each row rather than in a wrapper, so an empty result list carries no
    /// total.
    /// </summary>
    public class BC_COVID_DOITUONG
	{
        public string HO_TEN { get; set; }
        /// <summary>
        /// NGAY_SINH and NGAY_TIEM are strings, and no date parsing happens in this type.
        /// </summary>
        public string NGAY_SINH { get; set; }
        public string GIOI_TINH { get; set; }
        public string DAN_TOC { get; set; }
        public string DIEN_THOAI { get; set; }
        public string CMT { get; set; }
        public string BHYT { get; set; }
        public string TENXA { get; set; }
        public string TENHUYEN { get; set; }
        public string TENTINH { get; set; }
        public string DIACHI { get; set; }
        public string TEN_VACXIN { get; set; }
        public string NGAY_TIEM { get; set; }
        public string SO_LO { get; set; }
        public string HAN_DUNG { get; set; }
        public int TRANG_THAI { get; set; }
        public decimal TOTAL_ROW { get; set; }
	}
    
	/// <summary>
	/// One int column per listed item plus KHAC, each defaulting to 0 when unset.
	/// </summary>
	public class BC_COVID_PUSTC
	{
        public string TENCOSO { get; set; }
        public int DOI_TUONG { get; set; }
        public int PUSTC { get; set; }
        public int DAU_SUNG { get; set; }
        public int NON { get; set; }
        public int TIEU_CHAY { get; set; }
        public int SOT { get; set; }
        public int DAU_HONG { get; set; }
        public int CHAY_MUI { get; set; }
        public int ON_LANH { get; set; }
        public int CHONG_MAT { get; set; }
        public int NOI_HACH { get; set; }
        public int PHAT_BAN_NGUA { get; set; }
        public int KHO_THO { get; set; }
        public int DAU_DAU { get; set; }
        public int DAU_CO { get; set; }
        public int DAU_KHOP { get; set; }
        public int BON_CHON { get; set; }
        public int KHAC { get; set; }
    }

    /// <summary>
    /// Same counts as BC_COVID_CS_CHITIET, which adds a DON_VI string and names its first column
    /// TENCOSO instead of TEN_CO_SO.
    /// </summary>
    public class BC_COVID_TT_CHITIET
	{
        public string TEN_CO_SO { get; set; }
        public int SO_DOITUONG { get; set; }
        public int SO_NHAN { get; set; }
        public int SO_SUDUNG { get; set; }
        public int SO_HUY { get; set; }
        public int SO_CONLAI { get; set; }
        public int SO_HOAN { get; set; }
        public int SO_TT { get; set; }
        public int SO_TB { get; set; }
    }

    public class BC_COVID_CS_CHITIET
    {
        public string TENCOSO { get; set; }
        public string DON_VI { get; set; }
        public int SO_DOITUONG { get; set; }
        public int SO_NHAN { get; set; }
        public int SO_SUDUNG { get; set; }
        public int SO_HUY { get; set; }
        public int SO_CONLAI { get; set; }
        public int SO_HOAN { get; set; }
        public int SO_TT { get; set; }
        public int SO_TB { get; set; }
    }

    /// <summary>
    /// Serves as the BaoCaoPUTT row type in both bundle classes below, so a change here affects
    /// both.
    /// </summary>
    public class BC_COVID_TT
	{
        public string DON_VI { get; set; }
        public int SOT { get; set; }
        public int SUNG { get; set; }
        public int KHAC { get; set; }
    }

    public class BC_COVID_TB
	{
        public string DON_VI { get; set; }
        public string HO_TEN { get; set; }
        public string NGAY_SINH { get; set; }
        public string MO_TA { get; set; }
    }

    /// <summary>
    /// Differs from BC_COVID_COSOTIEMCHUNG only in the row type of BaoCaoChiTiet; the other two
    /// lists share their row types.
    /// </summary>
    public class BC_COVID_TUYENTINH
    {
        /// <summary>
        /// These public fields have no initializer, so each list is null until it is assigned.
        /// </summary>
        public List<BC_COVID_TT_CHITIET> BaoCaoChiTiet;
        public List<BC_COVID_TT> BaoCaoPUTT;
        public List<BC_COVID_TB> BaoCaoTaiBien;
    }

    public class BC_COVID_COSOTIEMCHUNG
    {
        public List<BC_COVID_CS_CHITIET> BaoCaoChiTiet;
        public List<BC_COVID_TT> BaoCaoPUTT;
        public List<BC_COVID_TB> BaoCaoTaiBien;
    }


    /// <summary>
    /// Generic form of the list-plus-two-rows shape. For a class T the two single rows are null
    /// until set; for a struct T they hold default values.
    /// </summary>
    public class GetBC_COVID_BOInputView<T>
    {
        public List<T> DataDiaPhuong { get; set; }
        public T DataCong { get; set; }
        public T DataCongDon { get; set; }
    }

    public class BC_COVID_THEODOITIENDOPHANHOI
    {
        public string TEN_CO_SO_Y_TE { get; set; }
        public int TONG_SO_NGUOI_TIEM { get; set; }
        public int TONG_SO_NGUOI_TIEM_NAM { get; set; }
        public int TONG_SO_NGUOI_TIEM_NU { get; set; }
        public int TONG_SO_NGUOI_PHAN_HOI { get; set; }
        public int TONG_SO_NGUOI_PHAN_HOI_NAM { get; set; }
        public int TONG_SO_NGUOI_PHAN_HOI_NU { get; set; }
        public int TONG_SO_PHAN_UNG { get; set; }
        /// <summary>
        /// The ratios are stored doubles, and nothing here derives them from the TONG_ counts.
        /// </summary>
        public double TI_LE_PHAN_HOI_NAM { get; set; }
        public double TI_LE_PHAN_HOI_NU { get; set; }
    }

    public class BC_COVID_KETQUATRIENKHAI
    {
        public string DIA_DIEM { get; set; }
        public string TEN_VACXIN { get; set; }
        public string NHA_SAN_XUAT { get; set; }
        /// <summary>
        /// Both counts are independent ints, and no relation between them is enforced here.
        /// </summary>
        public int SO_DOI_TUONG_DA_TIEM_CHUNG { get; set; }
        public int LUY_KE_SO_DT_DA_TIEM_CHUNG { get; set; }
    }


    /// <summary>
    /// Three lists of separate row types, each carrying its own TENCOSO, so rows for the same
    /// TENCOSO can be matched only by that string. NGAY_XEM is a property while the lists are
    /// fields.
    /// </summary>
    public class BC_COVID_KETQUATIEMTHEONGAY
    {
        public List<BC_COVID_KETQUATIEMTHEONGAY_DT> so_DT;
        public List<BC_COVID_KETQUATIEMTHEONGAY_MT> so_Mui_Tiem;
        public List<BC_COVID_KETQUATIEMTHEONGAY_BD> so_BackDate;
        public string NGAY_XEM { get; set; }
    }

    public class BC_COVID_KETQUATIEMTHEONGAY_DT
    {
        public string TENCOSO { get; set; }
        public int SO_DOI_TUONG { get; set; }
    }

    public class BC_COVID_KETQUATIEMTHEONGAY_MT
    {
        public string TENCOSO { get; set; }
        public int SO_MUI_TIEM_NHAP_MOI { get; set; }
    }

    public class BC_COVID_KETQUATIEMTHEONGAY_BD
    {
        public string TENCOSO { get; set; }
        public int BACK_DATE { get; set; }
    }
    
    /// <summary>
    /// Every category has an int _SL and double _TL pair. TONG_CONG is a separate int, and no sum
    /// of the _SL values is checked against it.
    /// </summary>
    public class BC_COVID_TIEMCHUNGTHEODIABAN
    {
        public string DIA_PHUONG { get; set; }
        public int TONG_CONG { get; set; }
        public int LUC_LUONG_TUYEN_DAU_SL { get; set; }
        public double LUC_LUONG_TUYEN_DAU_TL { get; set; }
        public int CAN_BO_NGOAI_GIAO_SL { get; set; }
        public double CAN_BO_NGOAI_GIAO_TL { get; set; }
        public int CUNG_CAP_DICH_VU_SL { get; set; }
        public double CUNG_CAP_DICH_VU_TL { get; set; }
        public int LAM_TAI_COSO_GIAODUC_SL { get; set; }
        public double LAM_TAI_COSO_GIAODUC_TL { get; set; }
        public int MAC_BENH_MAN_TINH_SL { get; set; }
        public double MAC_BENH_MAN_TINH_TL { get; set; }
        public int SONG_TAI_VUNG_DICH_SL { get; set; }
        public double SONG_TAI_VUNG_DICH_TL { get; set; }
        public int DOI_TUONG_CHINH_SACH_SL { get; set; }
        public double DOI_TUONG_CHINH_SACH_TL { get; set; }
        public int LAM_VIEC_O_NUOC_NGOAI_SL { get; set; }
        public double LAM_VIEC_O_NUOC_NGOAI_TL { get; set; }
        public int BO_YTE_QUYET_DINH_SL { get; set; }
        public double BO_YTE_QUYET_DINH_TL { get; set; }
        public int KHAC_SL { get; set; }
        public double KHAC_TL { get; set; }
    }

}
