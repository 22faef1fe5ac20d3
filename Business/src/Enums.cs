namespace Business
{
    /// <summary>
    /// Relation of a caregiver to the child (NGUOI_CHAM_SOC.QUAN_HE, DOI_TUONG_2.NGUOI_CHAM_SOC).
    /// </summary>
    public enum QuanHe : short
    {
        ME = 1,
        BO = 2,
        GIAM_HO_KHAC = 3
    }

    /// <summary>
    /// Role of a staff member in a vaccination session (THANH_PHAN_BUOI_TIEM.VAI_TRO).
    /// </summary>
    public enum VaiTroThanhPhanBuoiTiem : short
    {
        phuTrach = 1,
        tiepDon = 2,
        khamSangLoc = 3,
        thucHienTiem = 4,
        theoDoiSauTiem = 5
    }

    /// <summary>
    /// KHAM_SANG_LOC.PHAN_LOAI of the screenings done outside a hospital.
    /// </summary>
    public enum KhamSangLocPhanLoai : short
    {
        SO_SINH = 4,
        TREN_1_THANG_TUOI = 5
    }

    /// <summary>
    /// A screening answer that calls for advice, and a request to screen at a hospital, are both
    /// stored as 1.
    /// </summary>
    public enum PhanLoaiKSL
    {
        HuongDan = 1
    }

    public enum YglKslChuyenKhoa
    {
        DeNghiKslTaiBv = 1
    }

    /// <summary>
    /// Whether a severe reaction was treated (PHAN_UNG_NANG.XU_TRI_SAU_TIEM).
    /// </summary>
    public enum XuTriSauTiemTypes : short
    {
        KHONG = 0,
        CO = 1
    }

    /// <summary>
    /// XU_TRI_SAU_TIEM.TINH_TRANG values that carry extra data.
    /// </summary>
    public enum TinhTrangXyLySauTiemPhuThuoc : short
    {
        TU_VONG = 3,
        KHAC = 4
    }

    /// <summary>
    /// LICH_DAT_TIEM.TRANG_THAI; 4 is a booking the subscriber cancelled.
    /// </summary>
    public enum DatTiemStatus
    {
        MoiDat = 1,
        DaDuyet = 2,
        TuChoi = 3
    }

    /// <summary>
    /// THONG_BAO.LOAI_THONG_BAO.
    /// </summary>
    public enum EnumLoaiThongBao : short
    {
        THAY_DOI_DIA_DIEM_TIEM = 1,
        CHENH_LECH_PHIEU_NHAP_XUAT = 2,
        TAO_MOI_DOI_TUONG_TIEM = 3,
        THAY_DOI_THONG_TIN_DOI_TUONG = 4,
        THEO_DOI_DOI_TUONG_TIEM = 5,
        XOA_DOI_TUONG = 6
    }

    /// <summary>
    /// Values a notification is written with: IS_ACTIVE and an unread TRANG_THAI are 0, IS_NEW and
    /// a read TRANG_THAI are 1.
    /// </summary>
    public static class EnumTrangThai
    {
        public const short NGUNG_SU_DUNG = 0;
        public const short HOAT_DONG = 1;
        public const short DOC = 1;
    }

    /// <summary>
    /// State of an event, worked out from its start and end times.
    /// </summary>
    public enum TrangThaiSKEnums : short
    {
        SAP_DIEN_RA = 1,
        DANG_DIEN_RA = 2,
        DA_KET_THUC = 3
    }

    /// <summary>
    /// Active: IS_ACTIVE of a live row; ChuaGui: LICH_NHAN_TIN.TRANG_THAI_GUI of a reminder not
    /// sent yet.
    /// </summary>
    public enum TrangThai : short
    {
        Active = 0,
        ChuaGui = 0
    }

    /// <summary>
    /// MAU_TIN_NHAN type of the reminder template.
    /// </summary>
    public enum ConNoiDungTinNhan
    {
        TinNhanNhacLich = 3
    }

    /// <summary>
    /// SYN_STATUS of an HSSK sync audit entry.
    /// </summary>
    public enum DongBoHSSKStatus
    {
        FAILED = 0,
        SUCCESS = 1
    }

    /// <summary>
    /// Post-vaccination reaction codes sent to HSSK.
    /// </summary>
    public enum PhanUngSauTiemHSSK
    {
        KHONG_PHAN_UNG = 1,
        SOT = 2,
        SUNG_TAY_DO_NONG = 3,
        DAU = 4,
        MET_MOI = 5,
        KHO_THO = 6,
        NGUNG_TIM_NGUNG_THO = 7,
        KHAC = 8,
        GIAM_TRUONG_LUC_MOT_PHAN_HOAC_HOAN_TOAN = 9,
        TIM_TAI_BIEN_NANG = 10
    }
}
