/*
 * Empty class with no members; its instances carry no data.
 */
namespace Business.CommonBusiness
{
    public class DoiTuongNhanTinNhanBO
    {
    }
}
