/*
 * Exposes two authenticated, permission-filtered GET endpoints over nutrition data: one returns a
 * subject's measurement history, the other the Z-score reference table. Each creates a new
 * NiisDinhDuongBusiness, projects its records into anonymous objects with snake_case names, and
 * wraps them with BaseController's InitialResponse. A null result from the business layer yields
 * NO_DATA with an empty object rather than an error.
 */
using Business.Business.NiisBusiness;
using NiisApiGateway.Resources;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;

namespace NiisApiGateway.Controllers
{
    [RoutePrefix("")]
    public class DinhDuongController : BaseController
    {
        #region Export data
        /// <summary>
        /// Lịch sử dinh dưỡng
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("dinh_duong/{ma_doi_tuong}")]
        [Authorize]
        [Filters.PhanQuyenApi("dinh_duong/{ma_doi_tuong}")]
        public async Task<HttpResponseMessage> LichSuDinhDuong([FromUri] string ma_doi_tuong)
        {
            if (string.IsNullOrEmpty(ma_doi_tuong))
            {
                // The failure is signalled only by the code inside the body; the HTTP status
                // itself stays 200.
                return InitialResponse((int)HttpStatusCode.InternalServerError, NiisResources.NUTRITION_IMMUNIZATION_CODE_IS_REQUIRED, null, HttpStatusCode.OK);
            }

            var dsDinhDuong = await new NiisDinhDuongBusiness().GetDsChiSoDinhDuong(ma_doi_tuong);

            if (dsDinhDuong != null)
            {
                // In "dd/MM/yyyy" the "/" is the current culture's date separator, so the exact
                // output text depends on the server culture.
                var data = dsDinhDuong.Select(x => new
                {
                    ngay_do = x.NgayDo.ToString("dd/MM/yyyy"),
                    can_nang = x.CanNang,
                    chieu_cao = x.ChieuCao,
                    bu_sua_me = x.BuSuaMe,
                    uongvitamina = x.UongVitaminA,
                    wfascore = x.WfaScore,
                    hfascore = x.HfaScore,
                    wfastatus = x.WfaStatus,
                    hfastatus = x.HfaStatus
                });

                // ToList runs the deferred projection here; an empty history still reports
                // SUCCESS, because only null leads to NO_DATA.
                return InitialResponse((int)ResponseCode.THANHCONG, NiisResources.SUCCESS, data.ToList(), HttpStatusCode.OK);
            }

            return InitialResponse((int)ResponseCode.THANHCONG, NiisResources.NO_DATA, new object(), HttpStatusCode.OK);
        }

        /// <summary>
        /// Bảng tham chiếu Z-score
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("dinh_duong/z_score")]
        [Authorize]
        [Filters.PhanQuyenApi("dinh_duong/z_score")]
        public HttpResponseMessage ZScore()
        {
            // Unlike the history lookup, this call is synchronous and takes no arguments, so every
            // caller gets the same table.
            var data = new NiisDinhDuongBusiness().GetZScore();

            if (data != null)
            {
                // The l, m and s values are passed through unchanged alongside the band
                // thresholds.
                var result = data.Select(x => new
                {
                    gioi_tinh = x.GIOI_TINH,
                    loai_chi_so = x.LOAI_CHI_SO,
                    thang = x.THANG,
                    low_1 = x.LOW_1,
                    low_2 = x.LOW_2,
                    low_3 = x.LOW_3,
                    median = x.MEDIAN,
                    high_1 = x.HIGH_1,
                    high_2 = x.HIGH_2,
                    high_3 = x.HIGH_3,
                    l = x.L,
                    m = x.M,
                    s = x.S
                });
                // trả kết quả
                return InitialResponse((int)ResponseCode.THANHCONG, NiisResources.SUCCESS, result.ToList(), HttpStatusCode.OK);
            }

            return InitialResponse((int)ResponseCode.THANHCONG, NiisResources.NO_DATA, new object(), HttpStatusCode.OK);
        }
        #endregion
    }
}
