using System;
using Payment.Utility;
using Model;
using System.Data.SqlClient;
using System.Data.Entity;
using OracleDbType = Oracle.ManagedDataAccess.Client.OracleDbType;
using Business.CommonBusiness;
using Model.TCMR;
using Nest;
using System.Threading.Tasks;
using Business.Business.Elasticsearch;
using Nest.JsonNetSerializer;
using Newtonsoft.Json;
using DAL;

namespace Business.Business
{
    public partial class DoiTuong2Business : GenericBussiness<DOI_TUONG_2>
    {
        public async Task CapNhatDoiTuong(DoiTuongBO doiTuongBO, UserInfoBO userInfo, int cosoId)
        {
            var isUpdate = false;
            // The timestamp is taken once, so every date written in this call carries the same
            // value.
            var now = DateTime.Now;
            var cosotiemchungBusiness = new CosotiemchungBusiness(BaseCommonParameter);
            var doiTuong4 = doiTuongBO.ToDoiTuong4();
            if (doiTuongBO.LOAI_DOI_TUONG_AFIS_ID == (int)Constants.LOAI_DOI_TUONG_AFIS.MA_DINH_DANH_CHUNG_LAP_CCCD_MOI ||
                doiTuongBO.LOAI_DOI_TUONG_AFIS_ID == (int)Constants.LOAI_DOI_TUONG_AFIS.MA_DINH_DANH_CO_BHYT ||
                doiTuongBO.LOAI_DOI_TUONG_AFIS_ID == (int)Constants.LOAI_DOI_TUONG_AFIS.MA_DINH_DANH_LAY_TAI_COSO ||
                doiTuongBO.LOAI_DOI_TUONG_AFIS_ID == (int)Constants.LOAI_DOI_TUONG_AFIS.INSERT_MA_DINH_DANH_ID_CHUA_LAP_THE_DA_THU_TK ||
                doiTuongBO.LOAI_DOI_TUONG_AFIS_ID == (int)Constants.LOAI_DOI_TUONG_AFIS.INSERT_MA_DINH_DANH_CHUA_LAP_THE_DA_THU_TK)
            {
                isUpdate = true;
                var cosotiemchung = cosotiemchungBusiness.GetCosotiemchungById(cosoId);
                if (doiTuongBO.LOAI_DOI_TUONG_AFIS_ID == (int)Constants.LOAI_DOI_TUONG_AFIS.INSERT_MA_DINH_DANH_ID_CHUA_LAP_THE_DA_THU_TK ||
                    doiTuongBO.LOAI_DOI_TUONG_AFIS_ID == (int)Constants.LOAI_DOI_TUONG_AFIS.INSERT_MA_DINH_DANH_CHUA_LAP_THE_DA_THU_TK)
                {
                    // Only the values 1, 2 and 3 set a SINHVIEN_0n_DAOUONG group to the facility's
                    // DON_VI_CO_SO_ID, name and now; any other value inserts the row without this
                    // method setting those fields.
                    switch (doiTuongBO.DOI_TUONG_ID_LAN_TU_NHIEM)
                    {
                        case 1:
                            doiTuong4.SINHVIEN_01_DAOUONG_CO_SO_ID = cosotiemchung.DON_VI_CO_SO_ID;
                            doiTuong4.SINHVIEN_01_DAOUONG_CO_SO = cosotiemchung.CO_SO_TIEM_CHUNG_TEN;
                            doiTuong4.SINHVIEN_01_DAOUONG_NGAY = now;
                            break;
                        case 2:
                            doiTuong4.SINHVIEN_02_DAOUONG_CO_SO_ID = cosotiemchung.DON_VI_CO_SO_ID;
                            doiTuong4.SINHVIEN_02_DAOUONG_CO_SO = cosotiemchung.CO_SO_TIEM_CHUNG_TEN;
                            doiTuong4.SINHVIEN_02_DAOUONG_NGAY = now;
                            break;
                        case 3:
                            doiTuong4.SINHVIEN_03_DAOUONG_CO_SO_ID = cosotiemchung.DON_VI_CO_SO_ID;
                            doiTuong4.SINHVIEN_03_DAOUONG_CO_SO = cosotiemchung.CO_SO_TIEM_CHUNG_TEN;
                            doiTuong4.SINHVIEN_03_DAOUONG_NGAY = now;
                            break;
                    }
                    // The conversion runs after the switch so the facility fields set above are
                    // carried into the inserted row.
                    var doiTuong2 = doiTuong4.ToDoiTuong2();
                    await _doiTuong2Reponsitory.ThemMoiDoiTuongNọRawSQL(doiTuong2);
                }
                else
                {
                    // This overload of CapNhatLaiTapThe also passes the facility id, name and
                    // timestamp. It is used only when cosoId is nonzero and the type is
                    // MA_DINH_DANH_LAY_TAI_COSO; otherwise only the profile fields are sent.
                    if (cosoId != 0 && doiTuongBO.LOAI_DOI_TUONG_AFIS_ID == (int)Constants.LOAI_DOI_TUONG_AFIS.MA_DINH_DANH_LAY_TAI_COSO)
                    {
                        var kq = await _doiTuong2Reponsitory.CapNhatLaiTapThe(doiTuongBO.DOI_TUONG_ID, doiTuongBO.LOAI_DOI_TUONG_AFIS_ID.Value, doiTuongBO.NGHE_NGHIEP, doiTuongBO.CAN_NANG, doiTuongBO.CHIEUCAO, doiTuongBO.TINH_TRANG_DINH_DUONG, doiTuongBO.NHOM_DOI_TUONG_ID, doiTuongBO.NHOM_DOI_TUONG_PHU_ID, cosotiemchung.DON_VI_CO_SO_ID, cosotiemchung.CO_SO_TIEM_CHUNG_TEN, now);
                    }
                    else
                    {
                        var kq = await _doiTuong2Reponsitory.CapNhatLaiTapThe(doiTuongBO.DOI_TUONG_ID, doiTuongBO.LOAI_DOI_TUONG_AFIS_ID.Value, doiTuongBO.NGHE_NGHIEP, doiTuongBO.CAN_NANG, doiTuongBO.CHIEUCAO, doiTuongBO.TINH_TRANG_DINH_DUONG, doiTuongBO.NHOM_DOI_TUONG_ID, doiTuongBO.NHOM_DOI_TUONG_PHU_ID);
                    }
                }
            }
            if (doiTuongBO != null)
            {
                // The row is read back from the repository, so the name fixes below apply to
                // stored data rather than to the incoming object.
                var doiTuong = await _doiTuong2Reponsitory.GetAyncByIdDoiTuong(doiTuongBO.DOI_TUONG_ID);
                // If no row matches DOI_TUONG_ID, the method returns without calling Update or the
                // search.
                if (doiTuong == null) return;
                // A blank TEN_KHONG_DAU is rebuilt from the lower-cased HO_TEN, but only when
                // HO_TEN is not null.
                if (string.IsNullOrEmpty(doiTuong.TEN_KHONG_DAU) && doiTuong.HO_TEN != null)
                    doiTuong.TEN_KHONG_DAU = SharedClasses.ConvertToUnSign(doiTuong.HO_TEN.ToLower(), true);
                // TEN_GHEP_KHONG_DAU is derived from TEN_KHONG_DAU, which the previous step may
                // have just filled. The step is skipped when HO_TEN and TEN_KHONG_DAU are both
                // blank.
                if (string.IsNullOrEmpty(doiTuong.TEN_GHEP_KHONG_DAU) && !(string.IsNullOrWhiteSpace(doiTuong.HO_TEN) && string.IsNullOrWhiteSpace(doiTuong.TEN_KHONG_DAU)))
                {
                    doiTuong.TEN_GHEP_KHONG_DAU = SharedClasses.ConvertToUnSign(doiTuong.TEN_KHONG_DAU.ToLower(), true);
                }
                _doiTuong2Reponsitory.Update(doiTuong);

                if (userInfo.GET_ELASTICSEARCH_CLIENT() != null)
                {
                    ElasticsearchBusiness elasticsearchBusiness = new ElasticsearchBusiness();
                    // The search keyword comes from the request's HO_TEN, not from the stored row.
                    // It is converted and lower-cased only when non-empty; a null or empty value
                    // is passed as it is.
                    var keywordUnSigned = doiTuongBO.HO_TEN;
                    if (!string.IsNullOrEmpty(keywordUnSigned))
                        keywordUnSigned = StringUtils.ConvertToUnsign(keywordUnSigned).ToLower();
                    elasticsearchBusiness.truyvanDoituong(userInfo, keywordUnSigned, doiTuongBO.DIA_CHI, doiTuongBO.SOCMND_HOCHIEU, doiTuongBO.MA_DINH_DANH, doiTuongBO.TEN_BO, doiTuongBO.TEN_ME, 3, 0);
                }
            }
        }
    }
}
