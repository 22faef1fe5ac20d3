/*
 * An exception that carries a message and an optional Result object. Result is a public field and
 * stays null when the constructor gets no second argument.
 */
using System;

namespace Business.CommonBusiness
{
    [Serializable]
    public class BusinessException : Exception
    {
        public object Result;

        public BusinessException(string Message, object Result = null) : base(Message)
        {
            this.Result = Result;
        }
    }
}
