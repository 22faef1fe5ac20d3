/*
 * Exposes two authorized GET endpoints for customer records. One returns the profile for an
 * account key inside an anonymous Code/Message/Data envelope. The other streams a stored
 * attachment as a download: it joins the folder from the TCDV_TAI_LIEU_DINH_KEM app setting with
 * the relative path looked up by id. Exceptions in either method reach the Web API pipeline
 * unchanged.
 */
using Business.Business.Bccs;
using Business.Business.DichVuTCDV;
using Business.CommonBusiness.DanhMuc;
using Business.CommonHelper;
using Business.CommonBusiness.Bccs;
using Newtonsoft.Json;
using NiisApiGateway.Common;
using NiisApiGateway.Filters;
using NiisApiGateway.Models;
using NiisApiGateway.Resources;
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;

namespace NiisApiGateway.Controllers
{
    [RoutePrefix("")]
    public class BccsQlhsTcdvController : BaseController
    {
        [Route("api/qlhs_tcdv/khach_hang/{tk_tcqg}")]
        [HttpGet]
        [Authorize]
        [PhanQuyenApi("api/qlhs_tcdv/khach_hang/{tk_tcqg}")]
        public async Task<HttpResponseMessage> GetHskh([FromUri] string tk_tcqg)
        {
            try
            {
                var hskh = await new BccsQlhsTcdvBusiness().GetHoSoKhachHang(tk_tcqg);
                // The envelope is built inline rather than through InitialResponse, and Code 100
                // marks success.
                return Request.CreateResponse(HttpStatusCode.OK, new
                {
                    Code = 100,
                    Message = "Thanh cong",
                    Data = hskh
                });
            }
            catch (Exception)
            {
                throw;
            }
        }

        [Route("api/qlhs_tcdv/khach_hang/{tk_tcqg}/dinh_kem/{id}")]
        [HttpGet]
        [Authorize]
        [PhanQuyenApi("api/qlhs_tcdv/khach_hang/{tk_tcqg}/dinh_kem/{id}")]
        public async Task<HttpResponseMessage> TaiDinhKem([FromUri] decimal id)
        {
            try
            {
                // The setting is read on every request. If the key is absent, ToString on the null
                // value throws, and the exception propagates.
                var duongDanFolderTaiLieuDinhKem = ConfigurationManager.AppSettings["TCDV_TAI_LIEU_DINH_KEM"].ToString(); ;
                var tcdvBusiness = new BccsQlhsTcdvBusiness();
                var tcdvDaiLyBusiness = new TcdvDaiLyBusiness();
                // The returned record supplies DUONG_DAN, a path relative to the configured
                // folder, and TEN_TAI_LIEU_GOC, the name offered to the client.
                var rs = await tcdvDaiLyBusiness.GetDuongDanTaiLieuDinhKemById(id);
                if (rs != null)
                {
                    // The whole file is loaded into memory before the response is built. A missing
                    // file throws here.
                    var dataBytes = File.ReadAllBytes(Path.Combine(duongDanFolderTaiLieuDinhKem, rs.DUONG_DAN));

                    var dataStream = new MemoryStream(dataBytes);
                    var result = Request.CreateResponse(HttpStatusCode.OK);
                    result.Content = new StreamContent(dataStream);
                    // An attachment disposition with octet-stream content tells clients to save
                    // the file rather than render it.
                    result.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment");
                    result.Content.Headers.ContentDisposition.FileName = rs.TEN_TAI_LIEU_GOC;
                    result.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                    return result;
                }
                // Returns null when no record matches the id.
                return null;
            }
            catch (Exception)
            {
                throw;
            }

        }
    }
}
