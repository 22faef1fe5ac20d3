/*
 * Plain holder that pairs a key string and a value string with a decimal thue_bao_id and an extra
 * string.
 */
namespace Business.CommonBusiness.API
{
    public class CauHinh
    {
        public decimal thue_bao_id { get; set; }
        public string key { get; set; }
        public string value { get; set; }
        public string extra { get; set; }
    }
}
