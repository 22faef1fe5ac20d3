/*
 * Holds three string codes and two nullable numbers, DM_MONHOC_ID and YEUCAU_PK, which stay null
 * when unset.
 */
using Newtonsoft.Json;

namespace Business.CommonBusiness
{

    public class XuatDLPKBO
    {
        public string SOBAODANH { get; set; }
        public string MA_MONHOC { get; set; }
        public int? DM_MONHOC_ID { get; set; }
        public string MA_MONTHI { get; set; }
        public short? YEUCAU_PK { get; set; }
    }
}
