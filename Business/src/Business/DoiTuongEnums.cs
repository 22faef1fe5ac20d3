namespace Business.Business
{
    // Codes the subject, booking and follow-up classes compare with stored columns, written from
    // those callers and the SQL beside them.

    /// <summary>
    /// VACXIN_2.VACXIN_ID of the programme vaccines (the ids the report SQL switches on).
    /// </summary>
    public enum VAC_XIN : short
    {
        HEP = 1,
        BCG = 2,
        OPV = 4,
        DPT_4 = 5,
        SOI = 6,
        VNNB = 7,
        MR = 10
    }

    /// <summary>
    /// VACXIN_2.VACXIN_ID of the vaccines outside the infant programme (typhoid is 9 in the
    /// report SQL; cholera takes the id after Japanese encephalitis).
    /// </summary>
    public enum VACXIN_ENUM
    {
        VẮC_XIN_NÃO_NHẬT = 7,
        VACXIN_TA = 8,
        VACXIN_THUONG_HAN = 9
    }

    /// <summary>
    /// KHANG_NGUYEN_ID of the antigens, as the antigen reports switch on them.
    /// </summary>
    public enum TYPE_OF_KHANG_NGUYEN
    {
        BAI_LIET = 2,
        VGBSS_VIEM_GAN_B = 3,
        BACH_HAU = 5,
        SOI = 8,
        VIEM_NAO_NHAT_BAN = 9,
        HIB = 172,
        RUBELLA = 176,
        LAO = 270,
        HO_GA = 290,
        UON_VAN = 291
    }

    /// <summary>
    /// Dose order (STT / THU_TU_MUI_TIEM).
    /// </summary>
    public enum TYPE_OF_STT_MUI
    {
        Mui_1 = 1,
        Mui_2 = 2,
        Mui_3 = 3,
        Mui_4 = 4
    }

    /// <summary>
    /// DANH_SACH_TRE_TIEM.LOAI_GIO_HEN_TIEM: how the appointment time is given.
    /// </summary>
    public enum HenTiem : short
    {
        BUOISANG = 1,
        BUOICHIEU = 2,
        CANGAY = 3,
        GIO = 4
    }

    /// <summary>
    /// TCMR_MAU_TIN_NHAN.LOAI_TIN_NHAN of the booking messages (1 is the invitation, as logged in
    /// LOG_TIN_NHAN).
    /// </summary>
    public enum NoiDungSms : short
    {
        LOAI_TIN_NHAN_MOI_TIEM = 1,
        LOAI_TIN_NHAN_MOI_UONG = 4,
        LOAI_TIN_NHAN_HUY_TIEM = 5,
        LOAI_TIN_NHAN_HUY_UONG = 6
    }

    /// <summary>
    /// DANH_SACH_TRE_TIEM.TRANG_THAI: how far the subject got in the session.
    /// </summary>
    public enum TrangThaiBuoiTiem : short
    {
        CHUA_BAT_DAU = 0
    }

    public enum BOOLEAN_TYPE : short
    {
        FALSE = 0,
        TRUE = 1
    }

    /// <summary>
    /// Relation of a caregiver to the subject, as stored in DOI_TUONG_2.NGUOI_CHAM_SOC.
    /// </summary>
    public enum NGUOI_CHAM_SOC_QUAN_HE : short
    {
        ME = 1,
        BO = 2,
        NGUOI_BAO_HO = 3
    }

    // Search filters of SearchDoiTuongBO (GioiTinh, LoaiDiaChi, TinhTrangMangThai,
    // TinhTrangTheoDoi); -1 leaves a filter off, as for LuaTuoi.

    public enum GioiTinh : short
    {
        ALL = -1
    }

    /// <summary>
    /// Which address the area filters look at: either one, the registered one or the current one.
    /// </summary>
    public enum LoaiDiaChi : short
    {
        DiaChiThuongXuyen = 0,
        DiaChiDangKyThuongTru = 1,
        DiaChiHienTai = 2
    }

    public enum TinhTrangMangThai : short
    {
        KhongMangThai = 0,
        MangThai = 1
    }

    /// <summary>
    /// Same values as DOI_TUONG_2.NGUNG_THEO_DOI.
    /// </summary>
    public enum TinhTrangTheoDoi : short
    {
        DangTheoDoi_str = 0,
        NgungTheoDoi_str = 1
    }

    /// <summary>
    /// Report level (CAP_ID): 0 central, 1 region, 2 province, 3 district, 4 commune.
    /// </summary>
    public enum EUserSurveyReportLevel
    {
        QUOC_GIA = 0,
        VUNG = 1,
        TINH = 2,
        HUYEN = 3,
        XA = 4
    }
}
