/*
 * Holds one row pairing a DM_VAITRO with a DM_CHUCNANG, with TRANGTHAI and MAC_DINH flags, string
 * creator and editor fields, a TIMESTAMP, and navigation properties to both sides.
 */
namespace Model.TCMR
{
	using System;
	using System.ComponentModel.DataAnnotations;
	
	public class VAITRO_CHUCNANG
	{
	    [Key]
	    public int VAITRO_CHUCNANG_ID { get; set; }
	    public Nullable<short> DM_CHUCNANG_ID { get; set; }
	    public Nullable<short> DM_VAITRO_ID { get; set; }
	    public Nullable<short> TRANGTHAI { get; set; }
	    public Nullable<System.DateTime> NGAYTAO { get; set; }
	    public Nullable<System.DateTime> NGAYSUA { get; set; }
	    /// <summary>
	    /// NGUOITAO and NGUOISUA are strings here, unlike the decimal NGUOI_TAO and NGUOI_SUA
	    /// fields in other classes.
	    /// </summary>
	    public string NGUOITAO { get; set; }
	    public string NGUOISUA { get; set; }
	    public Nullable<short> MAC_DINH { get; set; }
	    public Nullable<decimal> TIMESTAMP { get; set; }
	
	    /// <summary>
	    /// Both navigation properties are virtual, so a subclass can override them. They sit beside
	    /// the raw DM_VAITRO_ID and DM_CHUCNANG_ID values.
	    /// </summary>
	    public virtual DM_VAITRO DM_VAITRO { get; set; }
	    public virtual DM_CHUCNANG DM_CHUCNANG { get; set; }
	}
}
