/*
 * Holds one THEO_DOI_SAU_TIEM row tying a DOI_TUONG_ID to a KE_HOACH_TIEM_ID. It also carries an
 * optional LICH_SU_TIEM_ID, a CAN_BO_THEO_DOI_ID, a TYPE code and audit fields.
 */
namespace Model.TCMR
{
	using System;
	using System.ComponentModel.DataAnnotations;
	
	public class THEO_DOI_SAU_TIEM
	{
	    [Key]
	    public decimal THEO_DOI_SAU_TIEM_ID { get; set; }
	    /// <summary>
	    /// KE_HOACH_TIEM_ID and DOI_TUONG_ID are required decimals that read as 0 when unset.
	    /// LICH_SU_TIEM_ID may be null.
	    /// </summary>
	    public decimal KE_HOACH_TIEM_ID { get; set; }
	    public decimal DOI_TUONG_ID { get; set; }
	    public Nullable<System.DateTime> NGAY_SUA { get; set; }
	    public Nullable<decimal> NGUOI_SUA { get; set; }
	    public Nullable<short> IS_ACTIVE { get; set; }
	    public Nullable<decimal> CAN_BO_THEO_DOI_ID { get; set; }
	    public Nullable<System.DateTime> NGAY_TAO { get; set; }
	    public Nullable<decimal> NGUOI_TAO { get; set; }
	    public Nullable<decimal> LICH_SU_TIEM_ID { get; set; }
	    public Nullable<decimal> TYPE { get; set; }
	}
}
