using AutoMapper;
using AutoMapper.Configuration;
using Business.CommonBusiness;
using Business.CommonBusiness.Elasticsearch;
using DAL.Repository;
using Model.TCMR;
using Nest;
using System.Linq;

namespace Business.Business
{
    public partial class LichSuTiem2Business : GenericBussiness<LICH_SU_TIEM_2>
    {
        public LichSuTiem2Business(Entities context = null) : base(context)
        {
        }

        public LICH_SU_TIEM_2 GetLichSuTiemById(decimal lichSuTiemId)
        {
            return All.Where(o => o.LICH_SU_TIEM_ID == lichSuTiemId).FirstOrDefault();
        }

        /// <summary>
        /// The tetanus doses of a woman, counted as CountSoMuiUvDaTiem counts them.
        /// </summary>
        public int? DemSoMuiUVPhuNuNew(decimal doiTuongId)
        {
            return CountSoMuiUvDaTiem(doiTuongId);
        }

        /// <summary>
        /// The highest dose number given of the vaccine, 0 when none.
        /// </summary>
        public int GetMaxThuTuMuiDaTiem(decimal doiTuongId, int vacxinId)
        {
            return GetBusiness<VacXin2Business>().GetSoMuiDaTiem(doiTuongId, vacxinId);
        }
    }
}
