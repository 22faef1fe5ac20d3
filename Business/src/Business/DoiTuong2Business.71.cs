using Newtonsoft.Json;
using Oracle.ManagedDataAccess.Client;

namespace Business.Business
{
    public partial class DoiTuong2Business : GenericBussiness<Model.TCMR.DOI_TUONG_2>
    {

    }
}
