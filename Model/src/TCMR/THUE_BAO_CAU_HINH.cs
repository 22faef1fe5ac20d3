/*
 * Holds one KEY and VALUE string pair, plus an EXTRA string, for the THUE_BAO row named by
 * THUE_BAO_ID.
 */
namespace Model.TCMR
{
    using System.ComponentModel.DataAnnotations;
	public class THUE_BAO_CAU_HINH
	{
	    [Key]
	    public decimal THUE_BAO_CAU_HINH_ID { get; set; }
	    public decimal THUE_BAO_ID { get; set; }
	    public string KEY { get; set; }
	    public string VALUE { get; set; }
	    public string EXTRA { get; set; }
	}
}
