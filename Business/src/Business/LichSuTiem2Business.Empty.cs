using AutoMapper;
using Business.Business;
using Business.CommonBusiness.Elasticsearch;
using DAL;
using Model.TCMR;
using Nest;
using Payment.Utility;
using System.ComponentModel.DataAnnotations;
using System.Data.SqlClient;


namespace Business.Business
{
    /// <summary>
    /// Adds no members of its own; all data access for LICH_SU_TIEM_2 comes from GenericBussiness.
    /// </summary>
    public partial class LichSuTiem2Business: GenericBussiness<LICH_SU_TIEM_2>
    {
    }
}
