namespace NiisApiGateway
{
    /// <summary>
    /// Body codes and flags the controllers answer with: 100 is success and 500 an error, as in
    /// the controllers that write the numbers themselves.
    /// </summary>
    public class AppConstant
    {
        public const int CODE_SUCCESS = 100;
        public const int CODE_ERROR_EXCEPTION = 500;
        /// <summary>
        /// IS_ACTIVE of a live row.
        /// </summary>
        public const short STATUS_ACTIVED = 0;
    }

    public enum ResponseCode
    {
        THANHCONG = 100
    }

    /// <summary>
    /// Outcome of a login check, in the order the checks run.
    /// </summary>
    public enum CheckUser
    {
        ErroNotAccount = 1,
        ErroPassWordFalse = 2,
        ErroLockOrActive = 3,
        Ok = 4
    }
}
