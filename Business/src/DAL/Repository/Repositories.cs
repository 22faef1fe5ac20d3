/*
 * Gives each entity set its own repository type over GenericRepository<T>, so a business class
 * builds a typed repository with one constructor call and no code of its own. Every constructor
 * hands its optional Entities straight to the base, which makes a fresh Entities when given null.
 * Repositories built on one Entities share one change tracker, so a single Save through any of
 * them writes what was staged through all of them. Repositories built without a context each track
 * and save only their own changes. NhaSanXuatNewRepository and NhaSanXuatRepository both work on
 * the NHA_SAN_XUAT set.
 */
using Model.TCMR;

namespace DAL.Repository
{
    // One repository per entity set that a business class builds by name; each is the generic
    // repository over its table and shares the context it is given.
    public class BaoCaoSoDoiTuongRepository : GenericRepository<BAO_CAO_SO_DOI_TUONG>
    {
        /// <summary>
        /// The base keeps the given Entities, or makes a new one when it is null.
        /// BAO_CAO_SO_DOI_TUONG rows staged here reach the database only when Save runs on this
        /// repository or on another one sharing the context.
        /// </summary>
        public BaoCaoSoDoiTuongRepository(Entities context = null) : base(context) { }
    }

    public class CanBoRepository : GenericRepository<CAN_BO>
    {
        /// <summary>
        /// Find first looks among the CAN_BO rows its context already tracks, matching the key
        /// values in key order. It queries the table only when no tracked row matches.
        /// </summary>
        public CanBoRepository(Entities context = null) : base(context) { }
    }

    public class CauHinhKhoRepository : GenericRepository<CAU_HINH_KHO>
    {
        public CauHinhKhoRepository(Entities context = null) : base(context) { }
    }

    public class CauhinhHethongRepository : GenericRepository<CAUHINH_HETHONG>
    {
        public CauhinhHethongRepository(Entities context = null) : base(context) { }
    }

    public class CauhinhThoigianRepository : GenericRepository<CAUHINH_THOIGIAN>
    {
        public CauhinhThoigianRepository(Entities context = null) : base(context) { }
    }

    public class ChucVuRepository : GenericRepository<CHUC_VU>
    {
        public ChucVuRepository(Entities context = null) : base(context) { }
    }

    public class DanTocRepository : GenericRepository<DAN_TOC>
    {
        public DanTocRepository(Entities context = null) : base(context) { }
    }

    public class DanhSachTreTiemRepository : GenericRepository<DANH_SACH_TRE_TIEM>
    {
        /// <summary>
        /// Insert adds the row through Set.Add, which also marks as Added any untracked related
        /// entities reachable from it, so a whole new graph is written by the next Save.
        /// </summary>
        public DanhSachTreTiemRepository(Entities context = null) : base(context) { }
    }

    public class DanhSachVacXinTiemRepository : GenericRepository<DANH_SACH_VACXIN_TIEM>
    {
        public DanhSachVacXinTiemRepository(Entities context = null) : base(context) { }
    }

    public class DichVuChiTietRepository : GenericRepository<DICH_VU_CHI_TIET>
    {
        public DichVuChiTietRepository(Entities context = null) : base(context) { }
    }

    public class DichVuDangKyRepository : GenericRepository<DICH_VU_DANG_KY>
    {
        public DichVuDangKyRepository(Entities context = null) : base(context) { }
    }

    public class DichVuLoaiDoiTuongRepository : GenericRepository<DICH_VU_LOAI_DOI_TUONG>
    {
        public DichVuLoaiDoiTuongRepository(Entities context = null) : base(context) { }
    }

    public class DichVuRepository : GenericRepository<DICH_VU>
    {
        public DichVuRepository(Entities context = null) : base(context) { }
    }

    public class DmNguoidungRepository : GenericRepository<DM_NGUOIDUNG>
    {
        public DmNguoidungRepository(Entities context = null) : base(context) { }
    }

    public class DmThaotacRepository : GenericRepository<DM_THAOTAC>
    {
        public DmThaotacRepository(Entities context = null) : base(context) { }
    }

    public class DmVaitroRepository : GenericRepository<DM_VAITRO>
    {
        public DmVaitroRepository(Entities context = null) : base(context) { }
    }

    public class DoiTuong2CovidRepository : GenericRepository<DOI_TUONG_2_COVID>
    {
        /// <summary>
        /// DOI_TUONG_2_COVID is a set of its own, apart from the DOI_TUONG_2 set of
        /// DoiTuong2Repository, so a query through one repository does not return the other's rows.
        /// </summary>
        public DoiTuong2CovidRepository(Entities context = null) : base(context) { }
    }

    public class DoiTuong2Repository : GenericRepository<DOI_TUONG_2>
    {
        /// <summary>
        /// Update marks a DOI_TUONG_2 entity Modified in this repository's context. An entity still
        /// tracked by a different Entities instance cannot be attached here, so update it through
        /// the repository whose context loaded it, or through one sharing that context.
        /// </summary>
        public DoiTuong2Repository(Entities context = null) : base(context) { }
    }

    public class DoiTuongNgungTheoDoiRepository : GenericRepository<DOI_TUONG_NGUNG_THEO_DOI>
    {
        public DoiTuongNgungTheoDoiRepository(Entities context = null) : base(context) { }
    }

    public class DoiTuongTheoDoiRepository : GenericRepository<DOI_TUONG_THEO_DOI>
    {
        public DoiTuongTheoDoiRepository(Entities context = null) : base(context) { }
    }

    public class GiaoDichRepository : GenericRepository<GIAO_DICH>
    {
        public GiaoDichRepository(Entities context = null) : base(context) { }
    }

    public class KhangnguyenRepository : GenericRepository<KHANGNGUYEN>
    {
        public KhangnguyenRepository(Entities context = null) : base(context) { }
    }

    public class KhoRepository : GenericRepository<KHO>
    {
        public KhoRepository(Entities context = null) : base(context) { }
    }

    public class KhoVatTuRepository : GenericRepository<KHO_VAT_TU>
    {
        public KhoVatTuRepository(Entities context = null) : base(context) { }
    }

    public class LichSuDangKyRepository : GenericRepository<LICH_SU_DANG_KY>
    {
        public LichSuDangKyRepository(Entities context = null) : base(context) { }
    }

    public class LichSuDangNhapRepository : GenericRepository<LICH_SU_DANG_NHAP>
    {
        /// <summary>
        /// All returns an IQueryable over LICH_SU_DANG_NHAP, so filters composed on it run in the
        /// database when the query is enumerated. The repository adds no IS_ACTIVE condition of its
        /// own; the caller has to filter live rows.
        /// </summary>
        public LichSuDangNhapRepository(Entities context = null) : base(context) { }
    }

    public class LichSuGopDoiTuongRepository : GenericRepository<LICH_SU_GOP_DOI_TUONG>
    {
        public LichSuGopDoiTuongRepository(Entities context = null) : base(context) { }
    }

    public class LichSuMangThaiRepository : GenericRepository<LICH_SU_MANG_THAI>
    {
        public LichSuMangThaiRepository(Entities context = null) : base(context) { }
    }

    public class LichSuPhanUngSauTiemRepository : GenericRepository<LICH_SU_PHAN_UNG_SAU_TIEM>
    {
        public LichSuPhanUngSauTiemRepository(Entities context = null) : base(context) { }
    }

    public class LichSuTiemKhangNguyenRepository : GenericRepository<LICH_SU_TIEM_KHANG_NGUYEN>
    {
        public LichSuTiemKhangNguyenRepository(Entities context = null) : base(context) { }
    }

    public class LoaiGiaoDichRepository : GenericRepository<LOAI_GIAO_DICH>
    {
        public LoaiGiaoDichRepository(Entities context = null) : base(context) { }
    }

    public class LoaiTinNhanRepository : GenericRepository<LOAI_TIN_NHAN>
    {
        public LoaiTinNhanRepository(Entities context = null) : base(context) { }
    }

    public class LoaiVatTuRepository : GenericRepository<LOAI_VAT_TU>
    {
        public LoaiVatTuRepository(Entities context = null) : base(context) { }
    }

    public class NhaCungCapNewRepository : GenericRepository<NHA_CUNG_CAP>
    {
        /// <summary>
        /// Works on NHA_CUNG_CAP; no other repository here covers that set.
        /// </summary>
        public NhaCungCapNewRepository(Entities context = null) : base(context) { }
    }

    public class NhaSanXuatNewRepository : GenericRepository<NHA_SAN_XUAT>
    {
        /// <summary>
        /// Works on the same NHA_SAN_XUAT set as NhaSanXuatRepository below. Built on one Entities,
        /// the two share one change tracker, and Find returns the same tracked object from either.
        /// </summary>
        public NhaSanXuatNewRepository(Entities context = null) : base(context) { }
    }

    public class NhaSanXuatRepository : GenericRepository<NHA_SAN_XUAT>
    {
        /// <summary>
        /// On a shared context, changes staged through this repository and through
        /// NhaSanXuatNewRepository are written together by a single Save.
        /// </summary>
        public NhaSanXuatRepository(Entities context = null) : base(context) { }
    }

    public class PhacDoKhangNguyenRepository : GenericRepository<PHAC_DO_KHANG_NGUYEN>
    {
        public PhacDoKhangNguyenRepository(Entities context = null) : base(context) { }
    }

    public class PhanUngSauTiemRepository : GenericRepository<PHAN_UNG_SAU_TIEM>
    {
        public PhanUngSauTiemRepository(Entities context = null) : base(context) { }
    }

    public class SoDoCoTheRepository : GenericRepository<SO_DO_CO_THE>
    {
        public SoDoCoTheRepository(Entities context = null) : base(context) { }
    }

    public class SuKienRepository : GenericRepository<SU_KIEN>
    {
        public SuKienRepository(Entities context = null) : base(context) { }
    }

    public class ThanhPhanBuoiTiem2Repository : GenericRepository<THANH_PHAN_BUOI_TIEM>
    {
        /// <summary>
        /// The type name carries a 2, but the set is THANH_PHAN_BUOI_TIEM.
        /// </summary>
        public ThanhPhanBuoiTiem2Repository(Entities context = null) : base(context) { }
    }

    public class TheoDoiSauTiemRepository : GenericRepository<THEO_DOI_SAU_TIEM>
    {
        public TheoDoiSauTiemRepository(Entities context = null) : base(context) { }
    }

    public class ThietBiDangNhapRepository : GenericRepository<THIET_BI_DANG_NHAP>
    {
        public ThietBiDangNhapRepository(Entities context = null) : base(context) { }
    }

    public class ThonApRepository : GenericRepository<THON_AP>
    {
        public ThonApRepository(Entities context = null) : base(context) { }
    }

    public class ThongBaoRepository : GenericRepository<THONG_BAO>
    {
        public ThongBaoRepository(Entities context = null) : base(context) { }
    }

    public class ThucHienTiemRepository : GenericRepository<THUC_HIEN_TIEM>
    {
        public ThucHienTiemRepository(Entities context = null) : base(context) { }
    }

    public class ThueBaoCauHinhRepository : GenericRepository<THUE_BAO_CAU_HINH>
    {
        public ThueBaoCauHinhRepository(Entities context = null) : base(context) { }
    }

    public class TinhRepository : GenericRepository<TINH>
    {
        public TinhRepository(Entities context = null) : base(context) { }
    }

    public class VacXin2Repository : GenericRepository<VACXIN_2>
    {
        /// <summary>
        /// Works on VACXIN_2, a set distinct from the VACXIN_KHANG_NGUYEN set of
        /// VacXinKhangNguyenRepository.
        /// </summary>
        public VacXin2Repository(Entities context = null) : base(context) { }
    }

    public class VacXinKhangNguyenRepository : GenericRepository<VACXIN_KHANG_NGUYEN>
    {
        public VacXinKhangNguyenRepository(Entities context = null) : base(context) { }
    }

    public class VaitroChucnangRepository : GenericRepository<VAITRO_CHUCNANG>
    {
        public VaitroChucnangRepository(Entities context = null) : base(context) { }
    }

    public class VaitroThaotacRepository : GenericRepository<VAITRO_THAOTAC>
    {
        public VaitroThaotacRepository(Entities context = null) : base(context) { }
    }

    public class ViTiemChungRepository : GenericRepository<VI_TIEM_CHUNG>
    {
        public ViTiemChungRepository(Entities context = null) : base(context) { }
    }

    public class VungMienRepository : GenericRepository<VUNG_MIEN>
    {
        public VungMienRepository(Entities context = null) : base(context) { }
    }

    public class XaRepository : GenericRepository<XA>
    {
        public XaRepository(Entities context = null) : base(context) { }
    }

    public class XuTriSauTiemRepository : GenericRepository<XU_TRI_SAU_TIEM>
    {
        /// <summary>
        /// Delete marks the XU_TRI_SAU_TIEM row Deleted, attaching it to this context first if it
        /// was not tracked. The row is removed from the table only at the next Save.
        /// </summary>
        public XuTriSauTiemRepository(Entities context = null) : base(context) { }
    }

    public class YeuCauDonViRepository : GenericRepository<YEUCAU_DONVI>
    {
        /// <summary>
        /// Save returns the count of rows written across every staged entity set of the context,
        /// not only YEUCAU_DONVI.
        /// </summary>
        public YeuCauDonViRepository(Entities context = null) : base(context) { }
    }
}
