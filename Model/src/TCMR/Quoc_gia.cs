namespace Model.TCMR
{
    using System.ComponentModel.DataAnnotations;
    /// <summary>
    /// Phan anh bang Quoc_gia
    /// Tcmr
    /// </summary>
    public class QUOC_GIA
    {
        [Key]
        public short QUOC_GIA_ID { get; set; } //1 - QUOC_GIA_ID

        public string TEN_QUOC_GIA { get; set; } //2 - TEN_QUOC_GIA

        /// <summary>
        /// 0: inactive, 1: active
        /// </summary>
        public string IS_ACTIVE { get; set; } //3 - IS_ACTIVE

        public string MA_QUOC_GIA { get; set; } //4 - MA_QUOC_GIA

    }

}
