/*
 * Defines two shapes of the same place row. TyLeTiemChungDayDu keeps both counts nullable, while
 * DonutTyLeTiemChungDayDu holds them as non-nullable int. Copying from the first to the second
 * therefore needs a rule for null, such as GetValueOrDefault.
 */
namespace Business.CommonBusiness
{
    public class TyLeTiemChungDayDu
    {
        public int? DIAPHUONG_ID { get; set; }
        public string TENDIAPHUONG { get; set; }
        public int? SO_DOI_TUONG_TCDD { get; set; }
        public int? TONG_SO_TRE { get; set; }
        public string GEO_CODE { get; set; }

    }

    public class DonutTyLeTiemChungDayDu
    {
        public int? DIAPHUONG_ID { get; set; }
        public string TENDIAPHUONG { get; set; }
        public string GEO_CODE { get; set; }
        public int SO_DOI_TUONG_TCDD { get; set; }
        public int TONG_SO_TRE { get; set; }
    }
}
