/*
 * Converts post-vaccination reaction records into the codes used for the HSSK exchange, and wraps
 * file streams as multipart form-data parts for upload, within the partial EHealthBusiness class.
 * GetMaPhanUngSauTiem reduces a reaction to one of four group codes. MapPhanUngSauTiemId
 * translates a single local reaction ID into a PhanUngSauTiemHSSK value. CreateFileContent builds
 * an HTTP part from a stream the caller supplies. These helpers share no state and can be called
 * in any order.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Xml.Serialization;
using System.IO;
using System.Xml.Schema;
using Newtonsoft.Json;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using Model;
using Model.TCMR;
using DAL.Mongo;
using Hl7.Fhir.Model;

namespace Business.Business
{
    public partial class EHealthBusiness : GenericBussiness<Object>
    {
        /// <summary>
        /// ns_135
        /// gui thong tin sang HSKK xml, su dung thu vien moi
        /// </summary>
        /// <param name="doiTuong"></param>
        /// <param name="userID"></param>
        /// <returns></returns>
        public async Task<bool> GuiThongTinSangHssk_XML_moi(DOI_TUONG_2 doiTuong, int userID, DONGBO_HSSK_FILTER filter, int TRANGTHAI)
        {
            return true;
        }
        private int GetMaPhanUngSauTiem(PHAN_UNG_SAU_TIEM pust)
        {
            // The reaction's own ID and its parent ID are tested against 1, then 2, then 3, so the
            // first match wins; for example, ID 2 with parent 1 yields 1. Any other combination
            // falls through to 4.
            if(pust.PHAN_UNG_SAU_TIEM_ID == 1 || pust.PHAN_UNG_CHA_ID == 1)
            {
                return 1;
            }else if(pust.PHAN_UNG_SAU_TIEM_ID == 2 || pust.PHAN_UNG_CHA_ID == 2)
            {
                return 2;
            }else if(pust.PHAN_UNG_SAU_TIEM_ID == 3 || pust.PHAN_UNG_CHA_ID == 3)
            {
                return 3;
            }
            else
            {
                return 4;
            }
        }
        private int MapPhanUngSauTiemId(int pustID)
        {
            // Local reaction IDs 30 and 6 through 13 each map to one specific PhanUngSauTiemHSSK
            // value; for example, 7 gives SUNG_TAY_DO_NONG.
            switch (pustID)
            {
                case 30:
                    return (int)PhanUngSauTiemHSSK.KHONG_PHAN_UNG;
                case 6:
                    return (int)PhanUngSauTiemHSSK.SOT;
                case 7:
                    return (int)PhanUngSauTiemHSSK.SUNG_TAY_DO_NONG;
                case 8:
                    return (int)PhanUngSauTiemHSSK.DAU;
                case 9:
                    return (int)PhanUngSauTiemHSSK.MET_MOI;
                case 10:
                    return (int)PhanUngSauTiemHSSK.KHO_THO;
                case 11:
                    return (int)PhanUngSauTiemHSSK.NGUNG_TIM_NGUNG_THO;
                case 12:
                    return (int)PhanUngSauTiemHSSK.KHAC;
                case 13:
                    return (int)PhanUngSauTiemHSSK.GIAM_TRUONG_LUC_MOT_PHAN_HOAC_HOAN_TOAN;
                // Every ID not listed above, including zero or unknown IDs, is reported as
                // TIM_TAI_BIEN_NANG.
                default:
                    return (int)PhanUngSauTiemHSSK.TIM_TAI_BIEN_NANG;

            }
        }

        /// <summary>
        /// ns_135
        /// gui thong tin sang HSKK xml, su dung thu vien moi
        /// </summary>
        /// <param name="doiTuong"></param>
        /// <param name="pid"></param>
        /// <param name="TRANGTHAI"></param>
        /// <returns></returns>
        public async Task<bool> GuiThongTinSangHssk_XML_moi(DOI_TUONG_2 doiTuong, String pid, int? TRANGTHAI)
        {
            return true;
        }

        public async Task<bool> GuiThongTinSangHssk_XML_moi(DOI_TUONG_2 doiTuong)
        {
            return true;
        }
        #region Upload file
        /// <summary>
        /// write file to string http content service
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="fileName"></param>
        /// <param name="contentType"></param>
        /// <returns></returns>
        private StreamContent CreateFileContent(Stream stream, string fileName, string contentType = null)
        {
            // StreamContent reads from the given stream when the request is sent, so the caller
            // must keep it open and positioned at the data until then.
            StreamContent fileContent = new StreamContent(stream);
            // The part is named "files", and the file name is wrapped in literal quotes, so
            // report.xml is sent as filename="report.xml".
            fileContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data")
            {
                Name = "\"files\"",
                FileName = "\"" + fileName + "\""
            };
            // A null or empty contentType leaves the part without a Content-Type header.
            if (!string.IsNullOrEmpty(contentType))
            {
                fileContent.Headers.ContentType = new MediaTypeHeaderValue(contentType);
            }

            return fileContent;
        }
        #endregion
    }
}
