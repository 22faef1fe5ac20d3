using DAL;
using DAL.Repository;
using Model.Common;
using Model.ViewModels.BaoCaoTheoDoi;
using System.Data.Entity;
using System.Linq.Expressions;
using DAL.TCMR;
using Business;
using Model.TCMR.Custom;
using System.Transactions;
using Newtonsoft.Json;
using Oracle.ManagedDataAccess.Client;
using Model.TCMR;
using Model.ViewModels.DanhMuc;
using Business.CommonBusiness.DanhMuc;
using Business.Common;
using Business.CommonBusiness.NghiepVu;

namespace Business.Business
{
    public partial class DoiTuong2CovidBusiness : GenericBussiness<DOI_TUONG_2_COVID>
    {
    }
}
