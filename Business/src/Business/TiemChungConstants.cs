namespace Business
{
    /// <summary>
    /// Codes the vaccination-plan, history and vaccine classes read, written from their callers.
    /// IS_ACTIVE 0 marks a live row and 1 a soft-deleted one throughout.
    /// </summary>
    public static class SMSConstant
    {
        public const short NOT_IS_ACTIVE = 0;
        public const short IS_ACTIVE = 1;
    }

    public static class ModelConstant
    {
        public const short IS_ACTIVE_INT = 0;
    }

    public static class COMMON
    {
        public const short LAYDULIEU = 0;
    }

    public static class DsAction
    {
        public const short ACTIVE = 0;
        public const short NONE_ACTIVE = 1;
        /// <summary>
        /// LICH_SU_TIEM_2.TRANG_THAI_MUI_TIEM of a dose given.
        /// </summary>
        public const short DA_TIEM = 2;
        /// <summary>
        /// VACXIN_2.COVID of a COVID-19 vaccine.
        /// </summary>
        public const short LA_VAC_XIN_COVID = 1;
    }

    /// <summary>
    /// IS_ACTIVE of a live and of a soft-deleted row.
    /// </summary>
    public enum ACTIVE : short
    {
        NORMAL = 0,
        DELETED = 1
    }

    public static class CommonParams
    {
        public const int NUMBER_ZERO = 0;
    }

    /// <summary>
    /// KE_HOACH_TIEM.DONE of a completed plan.
    /// </summary>
    public static class DONE
    {
        public const short HOAN_THANH = 1;
    }

    /// <summary>
    /// KE_HOACH_TIEM.LOAI_KE_HOACH: 1 children, 2 women, 3 extra (phát sinh).
    /// </summary>
    public enum KeHoachTiem_LoaiKeHoach : short
    {
        PhatSinh = 3
    }

    /// <summary>
    /// VACXIN_2.LOAI_VAT_TU: 1 is a vaccine.
    /// </summary>
    public enum DMLoaiVatTu : short
    {
        VAC_XIN = 1,
        SAT_TO = 2,
        DUNG_MOI_PHA_VAC_XIN = 3
    }

    /// <summary>
    /// DANH_SACH_TRE_TIEM.DA_MOI_TIEM.
    /// </summary>
    public enum ENUM_TrangThaiTinNhanMoiTiem : short
    {
        ChuaMoiTiem = 0,
        DaMoiTiem = 1
    }

    public enum ENUM_TrangThaiHoatDong : short
    {
        Active = 0
    }

    /// <summary>
    /// TCMR_MAU_TIN_NHAN.LOAI_TIN_NHAN of the invitation and cancellation texts (the codes
    /// NoiDungSms gives the same messages).
    /// </summary>
    public enum ELoaiTinNhan : short
    {
        DANG_KY_NIEM_YET = 4,
        HUY_LICH_TIEM = 5,
        HUY_LICH_DANG_KY_NIEM_YET = 6
    }

    /// <summary>
    /// Sort column and direction of the appointment lists, numbered as the print list numbers them.
    /// </summary>
    public enum SortNameCommand
    {
        TEN_TRE = 0,
        MA_DOI_TUONG = 1,
        NAM_SINH = 2,
        TRANG_THAI = 3,
        DIA_CHI = 4
    }

    public enum SortTypeCommand
    {
        ASC = 0,
        DESC = 1
    }

    public static class TcmrConstant
    {
        public enum TrangThaiHoatDong : short
        {
            DANG_HOAT_DONG = 0
        }
    }

    /// <summary>
    /// Birth-date window of the children counted by the 03 report: monthly, quarterly or yearly
    /// data.
    /// </summary>
    public enum LOAI_DOI_TUONG_DAT_HEN
    {
        DU_LIEU_THANG = 1,
        DU_LIEU_QUY = 2,
        DU_LIEU_NAM = 3
    }

    /// <summary>
    /// CAP_ID levels as the report filters name them (0 central, 1 region, 2 province, 3 district,
    /// 4 commune).
    /// </summary>
    public static class DefineVungMien
    {
        public const int CapXa_CapTinh = 0;
        public const int CapKhuVuc = 1;
        public const int CapTinh = 2;
        public const int CapHuyen = 3;
        public const int CapXa = 4;
    }

    public static class ElasticsearchConfig
    {
        /// <summary>
        /// Elasticsearch's default result window.
        /// </summary>
        public const int Size = 10000;
    }

    /// <summary>
    /// Levels of the 02/03 report forms, on the CAP_ID scale, with the hamlet and team levels
    /// below the commune.
    /// </summary>
    public enum TuyenDoan
    {
        Tinh = 2,
        Huyen = 3,
        Xa = 4,
        KhomPho = 5,
        ToDan = 6
    }

    /// <summary>
    /// LOAI_TY_LE of the 02-01 form: the total rate or the detailed rates.
    /// </summary>
    public enum LoaiTiLeMau0201
    {
        MAU_0201_TONG_TY_LE = 0,
        MAU_0201_CHI_TIET_TY_LE = 1
    }

    public enum LoaiCoSoTag
    {
        TAT_CA_CO_SO = 0
    }

    /// <summary>
    /// Approval state of a dose record: entered by the software, waiting for approval, approved.
    /// </summary>
    public enum DAtoDC : short
    {
        PHAN_MEM = 0,
        CHUA_DUYET = 1,
        CDC_DA_DUYET = 2
    }

    public enum DA_DONG_BO : short
    {
        CHUA_DONG_BO = 0
    }
}

namespace Core
{
    /// <summary>
    /// IS_ACTIVE of a live row.
    /// </summary>
    public enum LockStatusModel : short
    {
        Active = 0
    }
}
