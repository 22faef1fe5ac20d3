/*
 * Holds one row linking a DM_THAOTAC to a VAITRO_CHUCNANG by VAITRO_CHUCNANG_ID, whose int type
 * matches that class's key. It also has a TRANGTHAI flag, string audit fields and a TIMESTAMP.
 */
namespace Model.TCMR
{
	using System;
	using System.ComponentModel.DataAnnotations;
	
	public class VAITRO_THAOTAC
	{
	    [Key]
	    public int VAITRO_THAOTAC_ID { get; set; }
	    public Nullable<int> DM_THAOTAC_ID { get; set; }
	    public Nullable<int> VAITRO_CHUCNANG_ID { get; set; }
	    public Nullable<short> TRANGTHAI { get; set; }
	    public Nullable<System.DateTime> NGAYTAO { get; set; }
	    public Nullable<System.DateTime> NGAYSUA { get; set; }
	    public string NGUOITAO { get; set; }
	    public string NGUOISUA { get; set; }
	    public Nullable<decimal> TIMESTAMP { get; set; }
	
	    /// <summary>
	    /// Only DM_THAOTAC has a virtual navigation property, so VAITRO_CHUCNANG is reached by its
	    /// id alone.
	    /// </summary>
	    public virtual DM_THAOTAC DM_THAOTAC { get; set; }
	}
}
