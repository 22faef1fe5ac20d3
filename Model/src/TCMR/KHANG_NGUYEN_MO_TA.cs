/*
 * Holds one record: a decimal key marked [Key] and a description string.
 */
namespace Model.TCMR
{
    using System.ComponentModel.DataAnnotations;
    public partial class KHANG_NGUYEN_MO_TA
    {
        [Key]
        public decimal KHANG_NGUYEN_ID { get; set; }
        public string MO_TA { get; set; }
    }
}
