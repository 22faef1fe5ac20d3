using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using Newtonsoft.Json.Linq;

namespace Business.CommonBusiness.EHealth
{
    #region Input tìm kiếm/tạo PID
    /// <summary>
    /// Input api tìm kiếm/tạo mới PID
    /// </summary>
    public class GetPIDInput
    {
        /// <summary>
        /// Số PID của đối tượng (trẻ em), khi tạo mới hoặc update không cần gửi
        /// </summary>
        public string pID { get; set; }
        /// <summary>
        /// Họ tên đầy đủ của trẻ em Max lenght: 100
        /// </summary>
        public string fULLNAME { get; set; }
        /// <summary>
        /// 0:Nữ 
        /// 1:Nam
        /// </summary>
        public int sEX { get; set; }
        /// <summary>
        /// Ngày sinh  Format “dd-MM-yyyy hh:mm:ss”
        /// </summary>
        public string dATEOFBIRTH { get; set; }
        /// <summary>
        /// Nơi sinh  Max lenght: 200
        /// </summary>
        public string pLACEOFBIRTH { get; set; }
        /// <summary>
        /// Nguyên quán  Max lenght: 200
        /// </summary>
        public string hOMETOWN { get; set; }
        /// <summary>
        /// Số BHYT  Max lenght: 20
        /// </summary>
        public string hEALTHINSURANCEIDCARD { get; set; }
        /// <summary>
        /// Số CMND/CCCD/Hộ chiếu  Max lenght: 12
        /// </summary>
        public string iDENTIICATIONIDCARD { get; set; }
        /// <summary>
        /// Số điện thoại  Max lenght: 15
        /// </summary>
        public string pHONE { get; set; }
        /// <summary>
        /// Mã Tỉnh của đối tượng Max lenght: 20
        /// </summary>
        public string cURENTPROVICECODE { get; set; }
        /// <summary>
        /// Mã qich của đối tượng  Max lenght: 20
        /// </summary>
        public string cURENTDISTRICTCODE { get; set; }
        /// <summary>
        /// Mã phường/xã của đối tượng  Max lenght: 20
        /// </summary>
        public string cURENTCOMMUNECODE { get; set; }
        /// <summary>
        /// Tên người chăm sóc  Max lenght: 100
        /// </summary>
        public string nAMEOFCONSERVATOR { get; set; }
        /// <summary>
        /// Quan hệ của người chăm sóc trẻ Max lenght: 15
        /// -1: Khác
        /// 1.Cha đẻ
        /// 2.Mẹ đẻ
        /// 3.Bà nội
        /// 4.Bà ngoại
        /// 5.Ông nội
        /// 6.Ông ngoại
        /// 7.Chú
        /// 8.Dì
        /// 9.Cô
        /// 10.Anh
        /// 11.Chị
        /// 12.Vợ
        /// 13.Bá
        /// </summary>
        public int? rELATIONWITHCONSERVATOR { get; set; }
        /// <summary>
        ///Số CMND/CCCD người chăm sóc Max lenght: 12
        /// </summary>
        public string iDOFCONSERVATOR { get; set; }
        /// <summary>
        /// Số điện thoại người chăm sóc Max lenght: 15
        /// </summary>
        public string pHONEOFCONSERVATOR { get; set; }
        /// <summary>
        /// Mã tỉnh khai sinh Max lenght: 20
        /// </summary>
        public string pROVINCIALBIRTHREGISTRATIONCODE { get; set; }

    }
    #endregion
    #region Output tìm kiếm/tạo PID
    /// <summary>
    /// Output api tìm kiếm/tạo mới PID
    /// </summary>
    public class GetPIDOutput
    {
        /// <summary>
        /// Kết quả trả về của dịch vụ
        /// </summary>
        public string Comment { get; set; }
        /// <summary>
        /// PID trẻ em theo quy ước của ngành Y tế
        /// </summary>
        public string PID { get; set; }
        /// <summary>
        /// 900: Lỗi ngoại lệ
        /// 200: Thành công
        /// 401: hết TIMEOUT(Nên gọi lại API hàm authenticate để lấy token). Trong trường hợp gọi liên tục thì query hệ thống báo “To many login into system”
        /// 400: không tìm thấy dữ liệu vào. Thông tin ghi chú nằm ở trường “comment”
        /// 405: trả về tên phần tử bị lỗi
        /// </summary>
        public int StatusCode { get; set; }
    }

    /// <summary>
    /// Shorter PID reply shape, with status in place of StatusCode.
    /// </summary>
    public class PIDOutput
    {
        public string message { get; set; }
        public string pId { get; set; }
        public int status { get; set; }
    }
    #endregion

    /// <summary>
    /// Token hết hạn
    /// </summary>
    [Serializable]
    class GetPidTokenExpiredException : Exception
    {
        public GetPidTokenExpiredException()
        {
        }

        public GetPidTokenExpiredException(string message)
            : base(message)
        {
        }

        public GetPidTokenExpiredException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Needed for binary serialization of the exception.
        /// </summary>
        protected GetPidTokenExpiredException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
