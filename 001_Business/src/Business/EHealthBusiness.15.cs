using DAL.Repository;
using Dapper;
using Model.DM;
using Model.EHEALTH.PhieuSucKhoe;
using Model.EHEALTH.PhieuTiemChung;
using Model.EhealthCommon;
using Model.Object;
using Model.TCMR;
using Model.TCMR.ESKeHoachTiemChung;
using System.Transactions;
using System.Data.Common;
using DAL.Mongo;
using ExcelUtility;
using System.Data.Entity;
using System.Web.Hosting;
using Model;
using Business.CommonBusiness.MongoDbData;
using static Business.CommonBusiness.MongoDbData.MongoCommon;
using Model.MongoDB;

namespace Business.Business
{
    public partial class EHealthBusiness : GenericBussiness<object>
    {
    }
}
