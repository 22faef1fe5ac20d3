using DAL;
using Model.TCMR;
using Newtonsoft.Json;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Business.Business
{
    public partial class EHealthBusiness : GenericBussiness<object>
    {
    }
}
