/*
 * Holds one THONG_BAO_HE_THONG row that keeps all of its DANH_SACH_NGUOI_NHAN in a single string.
 */
namespace Model.TCMR
{
	using System;
	using System.ComponentModel.DataAnnotations;
	
	public class THONG_BAO_HE_THONG
	{
	    [Key]
	    public decimal THONG_BAO_HE_THONG_ID { get; set; }
	    public string NOI_DUNG { get; set; }
	    public string DANH_SACH_NGUOI_NHAN { get; set; }
	    public System.DateTime NGAY_HET_HAN { get; set; }
	    /// <summary>
	    /// IS_ACTIVE is a string here, so checks on it compare text rather than numbers.
	    /// </summary>
	    public string IS_ACTIVE { get; set; }
	}
}
