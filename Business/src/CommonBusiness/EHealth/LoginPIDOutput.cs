/*
 * Three auto-properties. StatusCode is a non-nullable int that reads zero until set.
 */
namespace Business.CommonBusiness.EHealth
{
    public class LoginPIDOutput
    {
        public int StatusCode { get; set;}
        public string Token { get; set; }
        public string Comment { get; set; }
    }
}
