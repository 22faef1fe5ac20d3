/*
 * Exception told apart only by its type. Its three constructors pass the message and inner
 * exception straight to Exception and add no data.
 */
using System;

namespace Business.Exceptions
{
    public class DoiTuongKhongTonTaiException : Exception
    {
        public DoiTuongKhongTonTaiException() : base()
        {
        }

        public DoiTuongKhongTonTaiException(string message) : base(message)
        {
        }

        public DoiTuongKhongTonTaiException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
