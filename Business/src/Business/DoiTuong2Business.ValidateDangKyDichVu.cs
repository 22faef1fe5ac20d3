using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using Model;
using Newtonsoft.Json.Linq;
using DAL;
using Model.TCMR;

namespace Business.Business
{
    public partial class DoiTuong2Business : GenericBussiness<DOI_TUONG_2>
    {
        /// <summary>
        /// Ham kiem tra xem co dich vu dang ky nao chua
        /// </summary>
        /// <param name="dsDoiTuongID"></param>
        public JObject ValidateDangKyDichVu(string dsDoiTuongID)
        {
            JObject jsonResult = new JObject();
            string Message = "";
            int dem = 0;
            try
            {
                List<string> LstDoiTuongID = new List<string>();

                if (dsDoiTuongID.Contains(","))
                {
                    LstDoiTuongID = dsDoiTuongID.Split(',').ToList<string>();
                }
                else
                {
                    LstDoiTuongID.Add(dsDoiTuongID);
                }

                foreach (var item in LstDoiTuongID)
                {
                    // A blank, non-numeric or out-of-range entry, such as the empty piece from
                    // "5,,7", throws here, as does null input at the Contains check. The catch
                    // then discards any names gathered so far and returns Status 1 with the error.
                    decimal _DoiTuongID = Convert.ToDecimal(item);
                    var lstDichVuDangKy = this.context.DICH_VU_DANG_KY.Where(x => x.DOI_TUONG_ID == _DoiTuongID && x.IS_ACTIVE == (short)0);

                    if (lstDichVuDangKy != null && lstDichVuDangKy.Count() > 0)
                    {
                        // If no subject has this ID, reading HO_TEN throws and ends in the same
                        // Status 1 result.
                        DOI_TUONG_2 objDoiTuong = repository.Find(_DoiTuongID);
                        Message = Message + objDoiTuong.HO_TEN + " - " + objDoiTuong.MA_DOI_TUONG + "; ";

                        dem++;
                    }

                    // Returns as soon as a second matching subject is found, so later IDs are not
                    // checked and Message holds only those two.
                    if (dem > 1)
                    {
                        jsonResult.Add("Status", 1);
                        jsonResult.Add("Message", Message);
                        return jsonResult;
                    }
                }
            }
            catch (Exception ex)
            {
                jsonResult.Add("Status", 1);
                jsonResult.Add("Message", ex.Message);
                return jsonResult;
            }
            jsonResult.Add("Status", 0);
            jsonResult.Add("Message", "");
            return jsonResult;
        }
    }
}
