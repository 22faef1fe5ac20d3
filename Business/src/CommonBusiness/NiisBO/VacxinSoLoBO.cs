using Newtonsoft.Json;


namespace Business.CommonBusiness.NiisBO
{
    /// <summary>
    /// The wire names here are camelCase, unlike the snake_case used elsewhere; keep them as they
    /// are for the consumers of this shape.
    /// </summary>
    public class VacxinSoLoBO
    {
        /// <summary>
        /// So lo
        /// </summary>
        [JsonProperty(PropertyName = "batchNumber")]
        public string SoLo { get; set; }
        /// <summary>
        /// VatTuID is never serialized, so it stays on the server side.
        /// </summary>
        [JsonIgnore]
        public string VatTuID { get; set; }
        /// <summary>
        /// ID Vaccine
        /// </summary>
        [JsonProperty(PropertyName = "vaccineId")]
        public int VacXinID { get; set; }
        /// <summary>
        /// Ten vaccine
        /// </summary>
        [JsonProperty(PropertyName = "vaccineNameVi")]
        public string VacXinName { get; set; }
    }
}
