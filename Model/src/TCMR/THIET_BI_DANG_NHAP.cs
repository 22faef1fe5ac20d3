/*
 * Holds one row pairing a MA_THIET_BI string with a TEN_DANG_NHAP and two nullable times,
 * THOI_GIAN_KHOA and THOI_GIAN_MO_KHOA, which stay null until set.
 */
namespace Model.TCMR
{
	using System;
	using System.ComponentModel.DataAnnotations;
	
	public class THIET_BI_DANG_NHAP
	{
	    [Key]
	    public decimal THIET_BI_DANG_NHAP_ID { get; set; }
	    public string MA_THIET_BI { get; set; }
	    public Nullable<System.DateTime> THOI_GIAN_MO_KHOA { get; set; }
	    public Nullable<System.DateTime> THOI_GIAN_KHOA { get; set; }
	    public string TEN_DANG_NHAP { get; set; }
	}
}
