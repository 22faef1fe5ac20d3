/*
 * Declares DMTinhThanhBusiness as an empty class with no base type and no members.
 */
using Model.TCMR;
using Business.CommonBusiness;

namespace Business.Business
{
    public class DMTinhThanhBusiness 
    {
    }
}
