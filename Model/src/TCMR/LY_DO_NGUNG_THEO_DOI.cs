/*
 * Holds four plain properties and, unlike its neighbors, marks no [Key].
 */
namespace Model.TCMR
{
    public class LY_DO_NGUNG_THEO_DOI
    {
        public decimal ID { get; set; }
        public string TEN { get; set; }
        public string MO_TA { get; set; }
        public string RESOURCE_KEY { get; set; }
    }
}
