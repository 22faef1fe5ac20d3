using AutoMapper;
using AutoMapper.Configuration;
using Business.Business.LichSuTiem.BaoCao.BaoCaoTiemPhong;
using Business.CommonBusiness;
using Business.CommonBusiness.Elasticsearch;
using Business.CommonBusiness.LichSuTiem;
using Business.DSNguoiDung.BaoCaoTheoNguoiDung;
using DAL.CommonConfiguration;
using DAL.Repository;
using Model.TCMR;
using Nest;

namespace Business.Business
{
    public partial class LichSuTiem2Business : GenericBussiness<LICH_SU_TIEM_2>
    {
    }
}
