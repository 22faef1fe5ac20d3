namespace Business.CommonBusiness
{
    /// <summary>
    /// Outcome of adding or editing a service package: a name already taken gives duplicate.
    /// </summary>
    public enum ResultAction : byte
    {
        success = 1,
        duplicate = 2
    }

    /// <summary>
    /// LOAI_VI of a registration: which agent balance pays, 1 the scratch-card balance
    /// (SO_DU_TAI_KHOAN), 2 the Viettel Pay one (SO_DU_TAI_KHOAN_VTPAY).
    /// </summary>
    public static class WalletTypeConstant
    {
        public const int The_Cao = 1;
        public const int Viettel_Pay = 2;
    }

    /// <summary>
    /// TCMR_MAU_TIN_NHAN.LOAI_TIN_NHAN: 1 activation, 2 invitation, 3 reminder, 4 rescheduling,
    /// 5 cancellation.
    /// </summary>
    public enum LoaiTinNhanEnum : short
    {
        NOI_DUNG_KICH_HOAT_MIVAZA = 1,
        NHAC_LICH = 3
    }

    public static class DashboardStatus
    {
        /// <summary>
        /// IS_ACTIVE 0 marks a live row.
        /// </summary>
        public enum RecordStatusContants
        {
            ACTIVE = 0
        }
    }

    /// <summary>
    /// IS_ACTIVE of a stock transaction row: 0 live, 1 deleted.
    /// </summary>
    public static class CommonConstantIsActive
    {
        public const short IsActive = 0;
        public const short IsNotActive = 1;
    }

    /// <summary>
    /// GIAO_DICH.TRANG_THAI_GIAO_DICH_ID 1: the transaction is complete and counts in stock.
    /// </summary>
    public static class CommonConstantTrangThaiGiaoDich
    {
        public const short HoanThanh = 1;
    }

    /// <summary>
    /// COSOTIEMCHUNG.HINHTHUC of the places below the commune level (above 4) that receive COVID
    /// vaccine.
    /// </summary>
    public enum LoaiCoSoTiemChung
    {
        CSYT = 5,
        UBNDXP = 6,
        TXTC = 7
    }
}
