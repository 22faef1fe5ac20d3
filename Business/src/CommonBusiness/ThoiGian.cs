/*
 * Two fixed dates of the current year, computed once at type initialization, so a process running
 * past New Year keeps the old year.
 */
namespace Business.CommonBusiness
{
    public static class ThoiGian
    {
        public static readonly System.DateTime ThoiGianTitle = new System.DateTime(System.DateTime.Now.Year, 5, 28);
        public static readonly System.DateTime ThoiGianTapTrung = new System.DateTime(System.DateTime.Now.Year, 5, 30, 7, 15, 0);
    }
}
