namespace Model.TCMR
{
    using System.ComponentModel.DataAnnotations;
    /// <summary>
    /// Phan anh bang Phan_ung_sau_tiem
    /// </summary>
    public class PHAN_UNG_SAU_TIEM
    {
        [Key]
        public decimal PHAN_UNG_SAU_TIEM_ID { get; set; } //1 - PHAN_UNG_SAU_TIEM_ID

        public string MO_TA { get; set; } //2 - MO_TA

        /// <summary>
        /// Null marks a top-level reaction.
        /// </summary>
        public decimal? PHAN_UNG_CHA_ID { get; set; } //3 - PHAN_UNG_CHA

        public short? IS_ACTIVE { get; set; } //4 - IS_ACTIVE

        /**
         * resource key
         * */
        public string RESOURCE_KEY { get; set; } //5 - RESOURCE_KEY

    }

}
