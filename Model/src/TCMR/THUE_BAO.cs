/*
 * Holds one THUE_BAO row with TEN_DANG_NHAP, MAT_KHAU and MAT_KHAU_SALT strings, an MA_OTP code
 * with its expiry and send times, and LOCKED and IS_ACTIVE flags. It also keeps operating-system
 * fields, a NOTIFICATION_TOKEN, EMAIL and AVATAR_URL.
 */
namespace Model.TCMR
{
	using System;
	using System.ComponentModel.DataAnnotations;
	
	public class THUE_BAO
	{
	    [Key]
	    public decimal THUE_BAO_ID { get; set; }
	    public string TEN_DANG_NHAP { get; set; }
	    public string MAT_KHAU { get; set; }
	    public string MA_OTP { get; set; }
	    /// <summary>
	    /// THOI_GIAN_OTP_HET_HAN and THOI_GIAN_GUI are nullable times, so they stay null until set.
	    /// </summary>
	    public Nullable<System.DateTime> THOI_GIAN_OTP_HET_HAN { get; set; }
	    public Nullable<System.DateTime> THOI_GIAN_GUI { get; set; }
	    public string MAT_KHAU_SALT { get; set; }
	    public string HO_TEN { get; set; }
	    public Nullable<short> LOCKED { get; set; }
	    public Nullable<short> IS_ACTIVE { get; set; }
	    public Nullable<System.DateTime> NGAY_HIEU_LUC { get; set; }
	    public string HE_DIEU_HANH { get; set; }
	    public string PHIEN_BAN_HE_DIEU_HANH { get; set; }
	    public string NOTIFICATION_TOKEN { get; set; }
	    public string EMAIL { get; set; }
	    public string AVATAR_URL { get; set; }
	}
}
