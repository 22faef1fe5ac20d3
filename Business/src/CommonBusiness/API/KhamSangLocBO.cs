/*
 * One flat record mapped to JSON by Newtonsoft. Every property is pinned to a key spelled exactly
 * like itself, including the mixed casing of isallergyHistory and doctorid. The is*, test* and
 * pregnant fields are short?, the measurements and ids are non-nullable decimal, and dates and
 * names are strings.
 */
using Newtonsoft.Json;

namespace Business.CommonBusiness.API
{
    public class KhamSangLocBO
    {
        /// <summary>
        /// short? fields stay null when their key is absent, so a missing value can be told apart
        /// from a sent 0.
        /// </summary>
        [JsonProperty("testCovid")]
        public short? testCovid { get; set; }
        [JsonProperty("isDiseases")]
        public short? isDiseases { get; set; }
        [JsonProperty("isImmunodeficiency")]
        public short? isImmunodeficiency { get; set; }
        /// <summary>
        /// bodyTemperature, breath, pulse, both blood pressure values and spo2Score are
        /// non-nullable decimal, so a missing key reads as 0, the same as a sent 0.
        /// </summary>
        [JsonProperty("bodyTemperature")]
        public decimal bodyTemperature { get; set; }
        [JsonProperty("severeReaction")]
        public short? severeReaction { get; set; }
        [JsonProperty("injectionVaccineFor14day")]
        public short? injectionVaccineFor14day { get; set; }
        /// <summary>
        /// injectionEligible is int, not short? like the neighbouring fields, so it cannot be null
        /// and defaults to 0.
        /// </summary>
        [JsonProperty("injectionEligible")]
        public int injectionEligible { get; set; }
        [JsonProperty("reason")]
        public string reason { get; set; }
        [JsonProperty("doctorUsername")]
        public string doctorUsername { get; set; }
        /// <summary>
        /// examinationDate is kept as an unparsed string.
        /// </summary>
        [JsonProperty("examinationDate")]
        public string examinationDate { get; set; }
        [JsonProperty("planIdTC")]
        public decimal planIdTC { get; set; }
        [JsonProperty("pregnant")]
        public short? pregnant { get; set; }
        [JsonProperty("allergyHistory")]
        public string allergyHistory { get; set; }
        [JsonProperty("isallergyHistory")]
        public short? isallergyHistory { get; set; }
        [JsonProperty("breath")]
        public decimal breath { get; set; }
        [JsonProperty("pulse")]
        public decimal pulse { get; set; }
        [JsonProperty("bloodPressureMax")]
        public decimal bloodPressureMax { get; set; }
        [JsonProperty("bloodPressureMin")]
        public decimal bloodPressureMin { get; set; }
        [JsonProperty("spo2Score")]
        public decimal spo2Score { get; set; }
        [JsonProperty("isAbnormalSigns")]
        public short? isAbnormalSigns { get; set; }
        [JsonProperty("isChestAbnormalSigns")]
        public short? isChestAbnormalSigns { get; set; }
        [JsonProperty("isPerceptualDisorder")]
        public short? isPerceptualDisorder { get; set; }
        [JsonProperty("isCoagulation")]
        public short? isCoagulation { get; set; }
        [JsonProperty("isImmunoglobulinFor90day")]
        public short? isImmunoglobulinFor90day { get; set; }
        /// <summary>
        /// personalId, planIdTC and doctorid are non-nullable decimal and are 0 when not supplied.
        /// </summary>
        [JsonProperty("personalId")]
        public decimal personalId { get; set; }
        [JsonProperty("job")]
        public string job { get; set; }
        [JsonProperty("unit")]
        public string unit { get; set; }
        [JsonProperty("move")]
        public string move { get; set; }
        [JsonProperty("doctorid")]
        public decimal doctorid { get; set; }
    }
}
