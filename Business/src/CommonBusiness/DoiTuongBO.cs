/*
 * Plain data carriers for person, vaccination, reaction, stock-ledger and report rows, used by the
 * business layer; almost every member is a get/set property with no checks. The only logic sits in
 * five computed read-only properties: a label picked from an enum value, a price formatted with
 * comma decimals, an address shortened for display, an epoch millisecond timestamp and a reaction
 * id with a fallback. Dates appear both as DateTime and as preformatted strings, and nothing here
 * parses or checks the strings, so their format is set by whoever fills the objects. Unset
 * non-nullable members keep their defaults (0, false, DateTime.MinValue), and unset strings,
 * arrays and lists stay null.
 */
using System;
using System.Collections.Generic;

namespace Business.CommonBusiness
{  
    /// <summary>
    /// Represents a DoiTuong object.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class DoiTuongBO
    {
        /// <summary>
        /// DoiTuongBO is the widest person record here, covering ids and names for residence and
        /// registration address, parent and guardian contacts, pregnancy history and Covid status
        /// in one object; some properties use explicit backing fields and others are
        /// auto-properties, but all behave as plain get/set with no validation.
        /// </summary>
        private short? _loaiDoiTuong;
        public short? LoaiDoiTuong { get => _loaiDoiTuong; set => _loaiDoiTuong = value;}

        private int _tinhId;
        /// <summary>
        /// TinhId, HuyenId and XaId are non-nullable, so an object built without them reports 0
        /// rather than null, while ThonApId and the registration-address ids below are nullable and
        /// can tell an absent value apart from a real one.
        /// </summary>
        public int TinhId {
            get => _tinhId;
            set
            {
                _tinhId = value;
            }
        }

        
        public int HuyenId
        {
            get; set;
        }

        
        public int XaId {
            get;set;
        }
        
        
        public int? ThonApId {
            get; set;
        }
        

        private short? _danTocId;
        public short? DanTocId
        {
            get => _danTocId;
            set => _danTocId = value;
        }
        

        public string DiaChiChiTiet { 
            get; set; }

        /// <summary>
        /// The id is a nullable decimal here, while LichSuMangThaiBO uses decimal and
        /// DoiTuongTiemBO and DoiTuongLichSuTiemBO use long for their person ids, so moving an id
        /// between these classes needs an explicit conversion.
        /// </summary>
        private decimal? _doiTuongId;
        public decimal? DoiTuongId { get => _doiTuongId; set => _doiTuongId = value;}
        private string _tenDoiTuong;
        public string TenDoiTuong { get => _tenDoiTuong; set => _tenDoiTuong = value; }
        private string _maDoiTuong;
        public string MaDoiTuong { get => _maDoiTuong; set => _maDoiTuong = value; }
        /// <summary>
        /// The birth date is held as a string and never parsed here, whereas DoiTuongCovidBO and
        /// DoiTuongTiemBO hold it as DateTime, so copying between them needs a parse or format step
        /// whose pattern the copying code chooses.
        /// </summary>
        private string _ngaySinh;
        public string NgaySinh { get => _ngaySinh; set => _ngaySinh = value; }
        private string _dienThoai;
        public string DienThoai { get => _dienThoai; set => _dienThoai = value; }
        public string CMT { get; set; }
        /// <summary>
        /// GioiTinh is non-nullable, so an unset value reads as 0.
        /// </summary>
        public Int16 GioiTinh { get; set; }
        public int?  TinhDangKyId { get; set; }
        public int? HuyenDangKyId { get; set; }
        public int? XaDangKyId { get; set; }
        public int? ThonApDangKyId { get; set; }
        public string DiaChiDangKyChiTiet { get; set; }
        public Int16? SoMuiUVSS { get; set; }
        public Int16? BVUVSS { get; set; }
        public Int16? NguoiChamSoc { get; set; }

        /// <summary>
        /// The mother, father and guardian groups each hold a name, phone, birth year (nullable
        /// Int16) and CMT as independent values; none is required and nothing links them to
        /// NguoiChamSoc.
        /// </summary>
        public string TenMe { get; set; }
        public string DienThoaiMe { get; set; }
        public Int16? NamSinhMe { get; set; }
        public string CmtMe { get; set; }

        public string TenBo { get; set; }
        public string DienThoaiBo { get; set; }
        public Int16? NamSinhBo { get; set; }
        public string CmtBo { get; set; }

        public string TenNguoiGiamHo { get; set; }
        public string DienThoaiNguoiGiamHo { get; set; }
        public Int16? NamSinhNguoiGiamHo { get; set; }
        public string CmtNguoiGiamHo { get; set; }
        public Int16? SoMuiUVDaTiem { get; set; }

        //TT mang thai
        public int[] LanMangThai { get; set; }
        /// <summary>
        /// NgayMangThai, TrangThai and NgaySinhEmBe, together with LanMangThai above, carry as
        /// arrays the same items that LichSuMangThaiBO holds as single values; nothing here ties
        /// the arrays together or checks their lengths, so code that reads them by a shared index
        /// must guard against null or mismatched arrays.
        /// </summary>
        public string[] NgayMangThai { get; set; }
        public int[] TrangThai { get; set; }
        public string[] NgaySinhEmBe { get; set; }
        public Int16? NgungTheoDoi { get; set; }

        /// <summary>
        /// These names sit beside the ids above as separate strings; setting an id does not update
        /// its name, so both have to be filled together.
        /// </summary>
        public string TenThonAp { get; set; }
        public string TenXa { get; set; }
        public string TenHuyen { get; set; }
        public string TenTinh { get; set; }

        public string TenNguoiLienHe { get; set; }
        public string SDTNguoiLienHe { get; set; }

        public string DiaChi { get; set; }

        public string TenDanToc { get; set; }

        public string GhiChu { get; set; }
        public int? tiem_chung_day_du { get; set; }
        public string ngay_tiem_chung_day_du { get; set; }
        public string NgayBvuvss { get; set; }

        public string TheBHYT { get; set; }

        public int? DtTCovid { get; set; }

        public string DonViCongTac { get; set; }

        public string NoiCongTac { get; set; }
        public string NgheNghiep { get; set; }

        public int? NoiQuanLyId { get; set; }

        public string Email { get; set; }

        public int? QuocGiaId { get; set; }

        public short? DuMuiCovid { get; set; }

        public DateTime? NgayDuMuiCovid { get; set; }

        public string MaCosoDuyet { get; set; }

        public short? HenTiem { get; set; }
    }
    public class DoiTuongNBSBO
    {
        public string DIA_CHI_DANG_KY { get; set; }
        public string DIEN_THOAI_ME { get; set; }
        public string SO_DIEN_THOAI { get; set; }
        public decimal DOI_TUONG_2_ID { get; set; }
        public string HO_TEN { get; set; }
        public string MA_DOI_TUONG { get; set; }
        public string NGAY_SINH { get; set; }
        public string TEN_ME { get; set; }
    }

    /// <summary>
    /// NGAY_TIEM, GIO_TIEM and THOI_GIAN_MOI_TIEM are stored strings, not derived from
    /// NGAY_GIO_HEN_TIEM here, so the code that fills a row keeps them consistent.
    /// </summary>
    public class DoiTuongMoiTiemBO
    {
        public decimal DANH_SACH_TRE_TIEM_ID { get; set; }
        public decimal DOI_TUONG_ID { get; set; }
        public string MA_DOI_TUONG { get; set; }
        public string HO_TEN { get; set; }
        public DateTime? NGAY_SINH { get; set; }
        public string DIEN_THOAI_NHAN_TIN { get; set; }
        /// <summary>
        /// Non-nullable, so an unset count reads as 0.
        /// </summary>
        public int SO_TIN_NHAN_CON_LAI { get; set; }
        public string NGAY_TIEM { get; set; }
        public string GIO_TIEM { get; set; }
        public string THOI_GIAN_MOI_TIEM { get; set; }
        public DateTime? NGAY_GIO_HEN_TIEM { get; set; }
        public Int16? THOI_GIAN_TIEM { get; set; }
        public Int16? LOAI_GIO_HEN_TIEM { get; set; }
        public decimal? THON_AP_ID { get; set; }
        /// <summary>
        /// DS_VACXIN_ID is one string here, unlike the List&lt;int&gt; of the same name in
        /// DoiTuongVacxinBO; nothing here splits it, so its separator is whatever the builder used.
        /// </summary>
        public string DS_VACXIN_ID { get; set; }
        public string DS_VACXIN { get; set; }
        public string NOI_CONG_TAC { get; set; }

    }

    /// <summary>
    /// One pregnancy entry with the owner id and NgayDuDinhTiem added; LanMangThai is Int16 here
    /// but int in the DoiTuongBO array, so copying from there needs a narrowing cast.
    /// </summary>
    public class LichSuMangThaiBO
    {
        public decimal DoiTuongID { get; set; }
        public Int16 LanMangThai { get; set; }
        public string NgayMangThai { get; set; }
        public int TrangThai { get; set; }
        public string NgaySinhEmBe { get; set; }
        public string NgayDuDinhTiem { get; set; }
    }
    /// <summary>
    /// Unlike DoiTuongBO, the birth date, gender and address ids are non-nullable, so a missing
    /// value arrives as 0 or DateTime.MinValue; among the value-type members only NoiQuanLyId can
    /// hold null.
    /// </summary>
    public class DoiTuongCovidBO
    {

        public string HoTen { get; set; }
        public string MaDoiTuong { get; set; }
        public DateTime NgaySinh { get; set; }
        public Int16 GioiTinh { get; set; }
        public Int16 MaNhomDoiTuongUuTien { get; set; }
        public string NgheNghiep { get; set; }
        public string NoiCongTac { get; set; }
        public string SoDienThoai { get; set; }
        public string CMND { get; set; }
        public string TheBHYT { get; set; }
        public string DiaChiChiTiet { get; set; }
        public Int32 TinhId { get; set; }
        public Int32 HuyenId { get; set; }
        public Int32 XaId { get; set; }
        public string DiaChiDangKyChiTiet { get; set; }
        public Int32 TinhDangKyId { get; set; }
        public Int32 HuyenDangKyId { get; set; }
        public Int32 XaDangKyId { get; set; }
        public Int32? NoiQuanLyId { get; set; }
        public string MaCosoDuyet { get; set; }
        public string GhiChu { get; set; }
    }

    public class DoiTuongNhacLichBO
    {
        public decimal DOI_TUONG_2_ID { get; set; }
        public string HO_TEN { get; set; }
        public string SO_DIEN_THOAI { get; set; }
        public string NGAY_DANG_KY { get; set; }
        public string NGAY_HET_HAN { get; set; }
        public string DIA_CHI { get; set; }

        public string HO_TEN_NHAN_HOADON { get; set; }
        public int XUAT_HOADON { get; set; }
    }

    public class DoiTuongChuaTiemBO
    {
        public string HO_TEN { get; set; }
        public string HO_TEN_NGUOI_CHAM_SOC { get; set; }
        public string DIEN_THOAI_NGUOI_CHAM_SOC { get; set; }
    }

    /// <summary>
    /// The person id is a string here, while the other classes hold it as decimal or long.
    /// </summary>
    public class DoiTuongCovid_ChuyenDoiTuongCovid
    {
        public string DOI_TUONG_ID { get; set; }
        public string MA_DOI_TUONG { get; set; }
        public string HO_TEN { get; set; }
        public int GIOI_TINH { get; set; }
        public string NGAY_SINH { get; set; }
        public string SO_DIEN_THOAI { get; set; }
        public string DIA_CHI { get; set; }
        public int? TRANG_THAI { get; set; }
        public string CO_SO_QUAN_LY { get; set; }
    }

    public class DoiTuongHenTiemBO
    {
    }

    /// <summary>
    /// DOITUONG_ID is non-nullable while LICHSUTIEM_ID and HENTIEM_ID are nullable, so a row can
    /// carry a person without either id being set.
    /// </summary>
    public class DoiTuongLichSuTiemBO
    {
        public string MASO { get; set; }
        public string HOTEN { get; set; }
        public DateTime NGAYSINH { get; set; }
        public Int16 GIOITINH { get; set; }
        public DateTime? NGAYTIEM { get; set; }
        public Int16? MUITIEM_CHITIET_ID { get; set; }
        public int? MUITIEM_ID { get; set; }
        public Int64 DOITUONG_ID { get; set; }
        public Int64? LICHSUTIEM_ID { get; set; }

        public Int32? COSO_ID { get; set; }
        public Int16? MUITIEM_IS_ACTIVE { get; set; }
        public Int16? MUITIEM_HINHTHUCTIEM { get; set; }
        public int? LO_ID { get; set; }
        public Int16? TRANGTHAI { get; set; }
        public string HOTENNGUOIBAOHO { get; set; }
        public string CMTNGUOIBAOHO { get; set; }
        public string SDTNGUOIBAOHO { get; set; }
        public Int64? HENTIEM_ID { get; set; }
        public string DIACHI { get; set; }
    }

    public class DoiTuongPhanUngSauTiemBO
    {
        public decimal LICH_SU_PHAN_UNG_SAU_TIEM_ID { get; set; }
        public decimal? THEO_DOI_SAU_TIEM_ID { get; set; }
        public int? PHAN_UNG_ID { get; set; }
        public string GHI_CHU { get; set; }
        public DateTime? NGAY_PHAN_UNG { get; set; }
        public DateTime? NGAY_KET_THUC { get; set; }
        public DateTime? NGAY_PHAN_UNG_24H { get; set; }
        public string PHAN_UNG_KHAC { get; set; }
        public int? PHAN_UNG_CHA_ID { get; set; }
        public string MO_TA { get; set; }
    }

    /// <summary>
    /// Dates are strings here, whereas DoiTuongPhanUngSauTiemBO holds the same-named dates as
    /// DateTime?; KET_QUA stays null until assigned, and IS_KET_QUA_KHAC is a separate flag that
    /// nothing here links to KET_QUA_KHAC.
    /// </summary>
    public class PhanUngThongThuongBO
    {
        public string NGAY_PHAN_UNG { get; set; }
        public string NGAY_KET_THUC { get; set; }
        public List<KetQuaPhanUngSauTiem> KET_QUA { get; set; }
        public bool IS_KET_QUA_KHAC { get; set; }
        public string KET_QUA_KHAC { get; set; }
    }

    /// <summary>
    /// Same date and result fields as PhanUngThongThuongBO with treatment details added; both lists
    /// stay null until assigned.
    /// </summary>
    public class PhanUngNangBO
    {
        public string NGAY_PHAN_UNG { get; set; }
        public string NGAY_KET_THUC { get; set; }
        public List<KetQuaPhanUngSauTiem> KET_QUA { get; set; }
        public string KET_QUA_KHAC { get; set; }
        public string TIEN_SU_BENH_TAT { get; set; }
        public short? XU_TRI_SAU_TIEM { get; set; }
        public List<NoiXuTriSauTiemBO> NOI_XU_TRI { get; set; }
        public string NOI_XU_TRI_KHAC { get; set; }
        public short? TINH_TRANG_HIEN_TAI { get; set; }
        public string GHI_CHU_TINH_TRANG_HIEN_TAI { get; set; }
        public string NGUOI_XU_TRI { get; set; }
        public string NGUOI_BAO_CAO { get; set; }
        public bool IS_KET_QUA_KHAC { get; set; }
        public string NGAY_TU_VONG { get; set; }
    }
    

    public class PhanUngKhacBO {
        public string NGAY_PHAN_UNG { get; set; }
        public string GHI_CHU { get; set; }
    }
    /// <summary>
    /// Each entry pairs a code with its label and a selection flag, so one list can hold both the
    /// available choices and which of them were picked.
    /// </summary>
    public class KetQuaPhanUngSauTiem
    {
        public short MA_KET_QUA { get; set; }
        public string TEN_KET_QUA { get; set; }
        public bool IS_SELECTED { get; set; }
    }

    public class NoiXuTriSauTiemBO
    {
        public short NOI_XU_TRI_ID { get; set; }
        /// <summary>
        /// Read-only label computed on each read by matching NOI_XU_TRI_ID against the six NoiXuTri
        /// enum values cast to short; there is no setter, so the label changes only through
        /// NOI_XU_TRI_ID, any id matching no case gives null, and a new enum member needs its own
        /// case here or its label comes back null.
        /// </summary>
        public string TEN_NOI_XU_TRI
        {
            get
            {
                switch (NOI_XU_TRI_ID)
                {
                    case (short)EnumBusiness.NoiXuTri.TaiNha: return "Tại nhà";                    
                    case (short)EnumBusiness.NoiXuTri.TramYTe: return "Trạm Y tế";                    
                    case (short)EnumBusiness.NoiXuTri.BenhVienTuyenHuyen: return "Bệnh viện tuyến huyện";                    
                    case (short)EnumBusiness.NoiXuTri.BenhVienTuyenTinhTrungUong: return "Bệnh viện tuyến tỉnh, trung ương";                    
                    case (short)EnumBusiness.NoiXuTri.YTeTuNhan: return "Y tế tư nhân";                    
                    case (short)EnumBusiness.NoiXuTri.Khac: return "Khác";                    
                    default: return null;
                }
            }
        }
        public bool IS_SELECTED { get; set; }
        public string CACH_XU_TRI { get; set; }
    }
    public class DM_XU_TRI {
        public short XU_TRI_ID { get; set; }
        public string NOI_XU_TRI { get; set; }
    }
    public class DoiTuongTheKhoBO
    {        
        public short LOAI_GIAO_DICH { get; set; }
        public string NGAY_GIAO_DICH { get; set; }
        public string MA_GIAO_DICH { get; set; }
        public string TEN_NHA_SAN_XUAT { get; set; }
        public decimal? DON_GIA { get; set; }
        /// <summary>
        /// Formats DON_GIA with the "N" pattern under the is-IS culture, which groups thousands
        /// with periods and shows two decimals, so 1234.5 becomes "1.234,50"; a null price returns
        /// the literal "0,00" in the same style. A new CultureInfo is built on every read.
        /// </summary>
        public string DON_GIA_FORMAT
        {
            get
            {
                if (DON_GIA == null)
                {
                    return "0,00";
                }
                return DON_GIA.Value.ToString("N", new System.Globalization.CultureInfo("is-IS"));//Dấu phẩy ngăn cách phần nguyên và phần thập phân
            }
        }
        public string SO_LO { get; set; }
        public string HAN_DUNG { get; set; }
        public string GHI_CHU { get; set; }
        /// <summary>
        /// These quantities are independent nullable values; nothing here computes SO_LUONG_TON
        /// from TON_DAU, SO_LUONG_NHAP and SO_LUONG_XUAT, so the filler keeps them consistent.
        /// </summary>
        public decimal? TON_DAU { get; set; }
        public decimal? SO_LUONG_XUAT { get; set; }
        public decimal? SO_LUONG_NHAP { get; set; }
        public decimal? SO_LUONG_TON { get; set; }
        public decimal? SO_LUONG { get; set; }
        public decimal NHA_SAN_XUAT_ID { get; set; }
        public string TEN_NHA_CUNG_CAP { get; set; }
    }

    /// <summary>
    /// Represents a DoiTuong object.
    /// </summary>
    public class DoiTuongTiemBO
    {

        /// <summary>
        /// DOITUONG_ID is a long here, while DoiTuongBO uses a nullable decimal for its id.
        /// </summary>
        public long DOITUONG_ID { get; set; }

        public string DIACHI { get; set; }
        /// <summary>
        /// Display form of DIACHI: null gives an empty string, text of up to 50 characters passes
        /// unchanged, and longer text is cut to its first 46 characters plus " ..." so the result
        /// is exactly 50; a 60-character address becomes 46 + 4 = 50 characters, while one of
        /// exactly 50 is returned whole.
        /// </summary>
        public string SUBDIACHI
        {
            get
            {
                if (DIACHI != null)
                {
                    if (DIACHI.Length > 50)
                    {
                        return DIACHI.Substring(0, 46) + " ...";
                    }
                    return DIACHI;
                }
                return "";
            }

        }

        public int MUITIEM_CHITIET_ID { get; set; }

        public string DIENTHOAIBO { get; set; }

        public string DIENTHOAIME { get; set; }

        public string DIENTHOAINGUOIBAOHO { get; set; }

        public string DIENTHOAINGUOILIENHE { get; set; }

        public Int16 GIOITINH { get; set; }

        public Int16 HOSOTIEMCHUNG { get; set; }

        public string HOTEN { get; set; }

        public string TEN_HUYEN { get; set; }

        public Int32? HUYEN_ID { get; set; }

        public Int16? IS_ACTIVE { get; set; }

        public DateTime? LAST_MODIFIED_DATE { get; set; }

        public Int16 LUATUOI { get; set; }

        public string MASO { get; set; }

        public Int16? NAMSINH { get; set; }

        public DateTime NGAYSINH { get; set; }

        public DateTime? NGAYSUA { get; set; }

        public DateTime? NGAYTAO { get; set; }

        public string NGUOISUA { get; set; }

        public string NGUOITAO { get; set; }

        public string SOCMTBO { get; set; }

        public string SOCMTME { get; set; }

        public string SOCMTNGUOIBAOHO { get; set; }

        public string SOCMTNGUOILIENHE { get; set; }

        public string TENBO { get; set; }

        public string TENME { get; set; }

        public string TENNGUOIBAOHO { get; set; }

        public string TENNGUOILIENHE { get; set; }

        public string TEN_TINH { get; set; }

        public Int16? TINH_ID { get; set; }

        public string TEN_XA { get; set; }

        public Int32 XA_ID { get; set; }
        /// <summary>
        /// TenGioiTinh is a stored string, not derived from GIOITINH here, so both must be set.
        /// </summary>
        public string TenGioiTinh { get; set; }


        public Int32 COSO_ID { get; set; }


        public DateTime THOIGIANTIEM { get; set; }

        /// <summary>
        /// Milliseconds since the Unix epoch: THOIGIANTIEM is converted to UTC (a Local or
        /// Unspecified Kind is treated as local time, a Utc Kind is left unchanged), the epoch
        /// ticks are subtracted and the 100-nanosecond difference is divided by 10000 with
        /// truncation. A UTC time 1.5 seconds after the epoch differs by 15,000,000 ticks and gives
        /// 1500; an unset THOIGIANTIEM (DateTime.MinValue) gives a large negative number.
        /// </summary>
        public Int64 THOIGIANTIEMMILLISECOND
        {
            get
            {
                System.DateTime yourDate = THOIGIANTIEM;
                DateTime dt1 = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                DateTime dt2 = yourDate.ToUniversalTime();
                return (dt2.Ticks - dt1.Ticks) / 10000;

            }
        }


        public Int16? PHANUNG_ID { get; set; }
        /// <summary>
        /// Non-nullable view of PHANUNG_ID: returns its value when set and -2 when null, so callers
        /// needing a plain Int16 read -2 for a missing reaction; a -2 stored in PHANUNG_ID reads
        /// the same.
        /// </summary>
        public Int16 PHANUNGTIEM_ID
        {
            get
            {
                if (PHANUNG_ID != null)
                    return (Int16)PHANUNG_ID;
                return -2;
            }

        }


        public Int16? HINHTHUC_ID { get; set; }

        public string TENPHANUNG { get; set; }

        public string PHANUNGKHAC { get; set; }

        public string CHONGCHIDINH { get; set; }


        /// <summary>
        /// The five ...TIEPTHEO properties and the five ...HIENTAI properties have the same shape:
        /// an Int32 id, a nullable Int16 KHOANGCACH value, an Int16 THUTU value and nullable Int16
        /// THANGMIN and THANGMAX values; nothing here relates the two groups.
        /// </summary>
        public Int32 MUITIEMCHITIETIDTIEPTHEO { get; set; }


        public Int16? KHOANGCACHCUAMUITIEMTIEPTHEO { get; set; }

        public Int16 THUTUCUAMUITIEMCHITIETTIEPTHEO { get; set; }


        public Int16? THANGMINMUITIEMCHITIETTIEPTHEO { get; set; }


        public Int16? THANGMAXMUITIEMCHITIETTIEPTHEO { get; set; }


        public Int32 MUITIEMCHITIETIDHIENTAI { get; set; }


        public Int16? KHOANGCACHCUAMUITIEMHIENTAI { get; set; }

        public Int16 THUTUCUAMUITIEMCHITIETHIENTAI { get; set; }


        public Int16? THANGMINMUITIEMCHITIETHIENTAI { get; set; }


        public Int16? THANGMAXMUITIEMCHITIETHIENTAI { get; set; }

        public Int32 THANGTUOI { get; set; }

        public Int64 MUITIEMID { get; set; }
        public Int64 HEN_TIEM_ID { get; set; }

        public string TENMUITIEM { get; set; }

        public Int16 HENTIEM_IS_ACTIVE { get; set; }

        public Int16? PHANUNGTIEM_IS_ACTIVE { get; set; }

        public Int32 TRANGTHAI { get; set; }

        public bool KHONGDONGYTIEM { get; set; }

        public Int64 NGUOITIEM_ID { get; set; }
        public Int16? NGUOI_CHAM_SOC { get; set; }
        public Int32 CAN_NANG { get; set; }
    }

    /// <summary>
    /// Holds one vaccine's single values and four lists side by side; the lists are null until
    /// assigned and nothing here keeps them the same length.
    /// </summary>
    public class DoiTuongVacxinBO
    {
        public decimal DOI_TUONG_ID { get; set; }
        public int VACXIN_ID { get; set; }
        public string TEN_VACXIN { get; set; }
        public int LAN_TIEM { get; set; }
        public string DS_TEN_MUI_TIEM { get; set; }
        public List<int> DS_VACXIN_ID { get; set; }
        public List<int> DS_LAN_TIEM { get; set; }
        public List<string> DS_TEN_VACXIN { get; set; }
        public List<decimal> DS_DOI_TUONG_ID { get; set; }
    }

    public class DoiTuongVacxin {
        public decimal DOI_TUONG_2_ID { get; set; }
        public decimal KE_HOACH_TIEM_CHI_TIET_ID { get; set; }
        public string MA_DOI_TUONG { get; set; }
        public string HO_TEN { get; set; }
        public string HO_TEN_EN { get; set; }
        public Int16 GIOI_TINH { get; set; }
        public DateTime? NGAY_SINH { get; set; }
        public int VACXIN_ID { get; set; }
        public string TEN_VACXIN { get; set; }
        public Int16 THU_TU_MUI_TIEM { get; set; }
        public Int16 TRANG_THAI { get; set; }
        public Int16 THOI_GIAN_TIEM { get; set; }
        public Int16 LOAI_DOI_TUONG { get; set; }
        public Int16 THU_TU_NGAY_TIEM { get; set; }
        
    }

    public class MuiTiemTheoKeHoach { 
        public decimal KeHoachTiemChiTietId { get; set; }
        public string DinhDangMuiTiem { get; set; }
    }

    public class DoiTuong_ThongKeSLTiem
    {
        public decimal? DOI_TUONG_2_ID { get; set; }
        public string MA_DOI_TUONG { get; set; }
        public string HO_TEN { get; set; }
        public string NGAY_SINH { get; set; }
        public int GIOI_TINH { get; set; }
        public string DIA_CHI { get; set; }
        public string MUI_TIEM { get; set; }
        public string NGAY_TIEM { get; set; }
        public string KE_HOACH_TIEM { get; set; }
        public string TEN_CAN_BO { get; set; }


    }
    public class DoiTuong_TruyVanSoLieuTiem {
        public string MA_DOI_TUONG { get; set; }
        public string HO_TEN { get; set; }
        public int GIOI_TINH { get; set; }
        public string NGAY_SINH { get; set; }
        public string SO_DIEN_THOAI { get; set; }
        public string DIA_CHI { get; set; }
        public string TEN_VACXIN { get; set; }
        public int? TRANG_THAI { get; set; }
    }

    public class DoiTuong_TruyVanSoLieuTiemDayDu {
        public string MA_DOI_TUONG { get; set; }
        public string HO_TEN { get; set; }
        public int GIOI_TINH { get; set; }
        public string NGAY_SINH { get; set; }
        public string SO_DIEN_THOAI { get; set; }
        public string DIA_CHI { get; set; }
        public int? TIEM_CHUNG_DAY_DU { get; set; }

    }

    /// <summary>
    /// Every total is its own stored value: nothing here computes THUC_TIEM_TONG_SANG from the
    /// QUAN_LY and VANG_LAI morning counts, or the day totals from the SANG and CHIEU parts, so the
    /// code that fills a row keeps them consistent.
    /// </summary>
    public class DT_BaoCaoKHT_VacXin
    {
        public int? THU_TU_NGAY_TIEM { get; set; }
        public string TEN_VACXIN { get; set; }
        public decimal SO_DU_KIEN_SANG { get; set; }
        public decimal SO_DU_KIEN_CHIEU { get; set; }
        public decimal SO_DU_KIEN_TONG { get; set; }
        public decimal THUC_TIEM_QUAN_LY_SANG { get; set; }
        public decimal THUC_TIEM_VANG_LAI_SANG { get; set; }
        public decimal THUC_TIEM_TONG_SANG { get; set; }
        public decimal THUC_TIEM_QUAN_LY_CHIEU { get; set; }
        public decimal THUC_TIEM_VANG_LAI_CHIEU { get; set; }
        public decimal THUC_TIEM_TONG_CHIEU { get; set; }
        public decimal THUC_TIEM_QUAN_LY { get; set; }
        public decimal THUC_TIEM_VANG_LAI { get; set; }
        public decimal THUC_TIEM_TONG { get; set; }
    }
    /// <summary>
    /// The same report shape without the VANG_LAI columns, keyed by a nullable VACXIN_ID instead of
    /// THU_TU_NGAY_TIEM.
    /// </summary>
    public class DT_BaoCaoKHT_VacXin_DichVu
    {
        public decimal? VACXIN_ID { get; set; }
        public string TEN_VACXIN { get; set; }
        public decimal SO_DU_KIEN_SANG { get; set; }
        public decimal SO_DU_KIEN_CHIEU { get; set; }
        public decimal SO_DU_KIEN_TONG { get; set; }
        public decimal THUC_TIEM_QUAN_LY_SANG { get; set; }
        public decimal THUC_TIEM_QUAN_LY_CHIEU { get; set; }
        public decimal THUC_TIEM_QUAN_LY { get; set; }
    }
    /// <summary>
    /// Counts here are nullable, so a missing count reads as null rather than the 0 that the
    /// DT_BaoCaoKHT classes would show.
    /// </summary>
    public class DT_DuKien_InKHT_VacXin
    {
        public int? THU_TU_NGAY_TIEM { get; set; }
        public int? THOI_GIAN_TIEM { get; set; }
        public decimal? VACXIN_ID { get; set; }
        public string TEN_VACXIN { get; set; }
        public decimal? DOI_TUONG_DU_KIEN { get; set; }
    }
    public class DT_InKHT_VacXin {
        public decimal? VACXIN_ID { get; set; }
        public string TEN_VACXIN { get; set; }
        public decimal? DOI_TUONG_CAN_TIEM{ get; set; }
        public decimal? THUC_TIEM_QUAN_LY { get; set; }
        public decimal? THUC_TIEM_VANG_LAI { get; set; }
        public decimal? THUC_TIEM_TONG { get; set; }
    }
}
