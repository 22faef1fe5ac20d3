using DAL;
using DAL.Repository;
using System.Data.Entity;
using System.Linq.Expressions;
using Business;
using System.Transactions;
using Newtonsoft.Json;
using Oracle.ManagedDataAccess.Client;
using Model.TCMR;
using Business.CommonBusiness.DanhMuc;

namespace Business.Business
{
    public partial class DoiTuong2CovidBusiness : GenericBussiness<DOI_TUONG_2_COVID>
    {
    }
}
