/*
 * Pairs the string tenVacXin with an int check value; the class gives that value no meaning of its
 * own.
 */
namespace Business.CommonBusiness
{
    public class VacXinDocBO
    {
        public int check { set; get; }
        public string tenVacXin { set; get; }
    }
}
