using Model.TCMR;
using Business.CommonBusiness;
using Business.CommonMessage;

namespace Business.Business
{
    /// <summary>
    /// Holds no members.
    /// </summary>
    public class DMTinhThanhBusiness 
    {
    }
}
