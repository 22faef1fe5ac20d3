/*
 * Holds one row pairing a DM_VAITRO with a DM_CHUCNANG, using the same columns as VAITRO_CHUCNANG.
 * Because it is a separate class, typed code cannot use the two kinds of row in place of each
 * other.
 */
namespace Model.TCMR
{
	using System;
	using System.ComponentModel.DataAnnotations;
	
	public class VAITRO_CHUCNANG_COVID
	{
	    [Key]
	    public int VAITRO_CHUCNANG_ID { get; set; }
	    public Nullable<short> DM_CHUCNANG_ID { get; set; }
	    public Nullable<short> DM_VAITRO_ID { get; set; }
	    public Nullable<short> TRANGTHAI { get; set; }
	    public Nullable<System.DateTime> NGAYTAO { get; set; }
	    public Nullable<System.DateTime> NGAYSUA { get; set; }
	    public string NGUOITAO { get; set; }
	    public string NGUOISUA { get; set; }
	    public Nullable<short> MAC_DINH { get; set; }
	    public Nullable<decimal> TIMESTAMP { get; set; }
	
	    /// <summary>
	    /// Both navigation properties are virtual and sit beside the nullable short ids
	    /// DM_CHUCNANG_ID and DM_VAITRO_ID.
	    /// </summary>
	    public virtual DM_CHUCNANG DM_CHUCNANG { get; set; }
	    public virtual DM_VAITRO DM_VAITRO { get; set; }
	}
}
