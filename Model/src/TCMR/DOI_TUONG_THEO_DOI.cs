/*
 * Entity row keyed by a decimal DOI_TUONG_THEO_DOI_ID. DOI_TUONG_ID and THUE_BAO_ID are nullable
 * decimals with no navigation properties, and three nullable short columns may each be null.
 */
namespace Model.TCMR
{
    using System;
    using System.ComponentModel.DataAnnotations;
    
    public partial class DOI_TUONG_THEO_DOI
    {
        [Key]
        public decimal DOI_TUONG_THEO_DOI_ID { get; set; }
        public Nullable<decimal> DOI_TUONG_ID { get; set; }
        public Nullable<decimal> THUE_BAO_ID { get; set; }
        public Nullable<short> HIEN_THI_MAC_DINH { get; set; }
        public Nullable<short> IS_ACTIVE { get; set; }
        public string AVATAR_URL { get; set; }
        public Nullable<short> DANG_THEO_DOI { get; set; }
        public Nullable<decimal> AVATAR_ID { get; set; }
        public string AVATAR_FILE_TYPE { get; set; }
    }
}
