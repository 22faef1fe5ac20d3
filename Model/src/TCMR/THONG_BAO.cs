/*
 * Holds one THONG_BAO row with TIEU_DE and NOI_DUNG text, int CO_SO_GUI and CO_SO_NHAN values, a
 * LOAI_THONG_BAO code, an ACTION_URL, and TRANG_THAI, IS_ACTIVE and IS_NEW flags.
 */
namespace Model.TCMR
{
	using System;
	using System.ComponentModel.DataAnnotations;
	
	public class THONG_BAO
	{
	    [Key]
	    public decimal THONG_BAO_ID { get; set; }
	    public string TIEU_DE { get; set; }
	    public string NOI_DUNG { get; set; }
	    public int CO_SO_GUI { get; set; }
	    public int CO_SO_NHAN { get; set; }
	    public short LOAI_THONG_BAO { get; set; }
	    public Nullable<short> TRANG_THAI { get; set; }
	    /// <summary>
	    /// THOI_GIAN_GUI is non-nullable and reads as DateTime.MinValue when unset, unlike the
	    /// nullable flags around it.
	    /// </summary>
	    public System.DateTime THOI_GIAN_GUI { get; set; }
	    public Nullable<short> IS_ACTIVE { get; set; }
	    public string ACTION_URL { get; set; }
	    public Nullable<decimal> NGUOI_TAO { get; set; }
	    public Nullable<short> IS_NEW { get; set; }
	}
}
