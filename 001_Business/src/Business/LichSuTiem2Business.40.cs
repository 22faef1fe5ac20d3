using AutoMapper;
using AutoMapper.Configuration;
using Business.CommonBusiness;
using Business.CommonBusiness.Elasticsearch;
using DAL.Repository;
using Model.TCMR;
using Nest;

namespace Business.Business
{
    public partial class LichSuTiem2Business : GenericBussiness<LICH_SU_TIEM_2>
    {
    }
}
