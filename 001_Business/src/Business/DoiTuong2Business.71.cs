using Business.Base;
using Newtonsoft.Json;
using Oracle.ManagedDataAccess.Client;
using Utility;

namespace Business.Business
{
    public partial class DoiTuong2Business : GenericBussiness<Model.TCMR.DOI_TUONG_2>
    {

    }
}
