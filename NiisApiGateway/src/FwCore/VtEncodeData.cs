using Business.CommonHelper;

namespace NiisApiGateway.FwCore
{
    /// <summary>
    /// The password encoding of MaHoaMatKhau under the gateway's name, with its default algorithm
    /// (MD5 of SHA1) where no algorithm is given.
    /// </summary>
    public class VtEncodeData : MaHoaMatKhau
    {
        public static string Encode_Data(string plainText)
        {
            return Encode_Data(plainText, Constant.THUAT_TOAN.MD5_SHA1);
        }
    }
}
