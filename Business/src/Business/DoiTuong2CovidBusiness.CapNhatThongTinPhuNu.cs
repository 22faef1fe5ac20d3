using Dapper;
using System.Data.SqlClient;
using System.Threading.Tasks;
using Model.TCMR;

namespace Business.Business
{
    public partial class DoiTuong2CovidBusiness : GenericBussiness<DOI_TUONG_2_COVID>
    {
        /// <summary>
        /// Cap Nhat Thong tin dang ky riêng cho phụ nữ 
        /// </summary>
        /// <param name="doiTuongBO"></param>
        /// <param name="cosoId"></param>
        /// <param name="userInfo"></param>
        /// <returns></returns>
        public async Task CapNhatThongTinPhuNu(CommonBusiness.DoiTuongBO doiTuongBO, int cosoId, CommonBusiness.UserInfoBO userInfo)
        {
          
        }
    }
}
