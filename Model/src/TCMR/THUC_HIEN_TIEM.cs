/*
 * Holds one THUC_HIEN_TIEM row for a required DOI_TUONG_ID and an optional KE_HOACH_TIEM_ID, with
 * short dose counters, a HOAN_THANH_TIEM flag and a completion time.
 */
namespace Model.TCMR
{
	using System;
	using System.ComponentModel.DataAnnotations;
	
	public class THUC_HIEN_TIEM
	{
	    [Key]
	    public decimal THUC_HIEN_TIEM_ID { get; set; }
	    public decimal DOI_TUONG_ID { get; set; }
	    public Nullable<decimal> KE_HOACH_TIEM_ID { get; set; }
	    /// <summary>
	    /// SO_MUI_DA_TIEM and SO_MUI_DA_CAP_NHAT_TRANG_THAI are nullable shorts, so null is
	    /// distinct from a count of 0.
	    /// </summary>
	    public Nullable<short> SO_MUI_DA_TIEM { get; set; }
	    public Nullable<short> SO_MUI_DA_CAP_NHAT_TRANG_THAI { get; set; }
	    public Nullable<short> HOAN_THANH_TIEM { get; set; }
	    public Nullable<System.DateTime> THOI_GIAN_HOAN_THANH { get; set; }
	    public Nullable<short> IS_ACTIVE { get; set; }
	}
}
