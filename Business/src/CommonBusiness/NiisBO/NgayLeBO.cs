/*
 * Only ngay_le_id and ngay reach JSON. NguoiTao, NgayTao, NguoiSua and NgaySua are ignored and
 * non-nullable, so they read 0 or DateTime.MinValue unless code sets them.
 */
using Newtonsoft.Json;
using System;

namespace Business.CommonBusiness.NiisBO
{
    public class NgayLeBO
    {
        [JsonProperty(PropertyName = "ngay_le_id")]
        public decimal NgayLeId { get; set; }
        [JsonProperty(PropertyName = "ngay")]
        public string Ngay { get; set; }
        [JsonIgnore]
        public decimal NguoiTao { get; set; }
        [JsonIgnore]
        public DateTime NgayTao { get; set; }
        [JsonIgnore]
        public decimal NguoiSua { get; set; }
        [JsonIgnore]
        public DateTime NgaySua { get; set; }
    }
}
