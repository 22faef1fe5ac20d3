using DAL.Repository;
using Dapper;
using Model.TCMR;
using System.Transactions;
using System.Data.Common;
using DAL.Mongo;
using System.Data.Entity;
using System.Web.Hosting;
using Model;

namespace Business.Business
{
    public partial class EHealthBusiness : GenericBussiness<object>
    {
    }
}
