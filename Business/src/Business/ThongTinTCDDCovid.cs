/*
 * Holds two integers, THU_TU_MUI_TIEM and LAN_TIEM, as a plain data carrier with no behaviour.
 */
using Business.Business;
using Business.CommonBusiness;
using Business.CommonBusiness.Elasticsearch;
using Model.TCMR;
using Nest;

namespace Business.Business
{
    public class ThongTinTCDDCovid
    {
        public int THU_TU_MUI_TIEM { get; set; }
        public int LAN_TIEM { get; set; }
    }
}
