/*
 * Builds Elasticsearch filters for searching the DoiTuongCovidBO index, and runs Dapper SQL checks
 * and lookups on DOI_TUONG_2_COVID records. The search builder chooses its filters from phanloai,
 * from whether the keyword holds a long digit run, and from the caller's scope in userInfo.
 * ValidateKeHoachTiem and ValidateTrungThongTin take a comma-separated id list. Each returns a
 * JObject whose Status is 1 on the first hit it finds and 0 otherwise. GetDoiTuongByListID loads
 * full DTOs, then runs four follow-up queries per record to fill its child lists, so n records
 * cost 1 + 4n round trips.
 */
using AutoMapper;
using Business.CommonBusiness;
using Business.DTO;
using Dapper;
using log4net;
using Model;
using Model.TCMR;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Nest;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Business.Business;

namespace Business.Business
{
    public partial class DoiTuong2CovidBusiness : GenericBussiness<DOI_TUONG_2_COVID>
    {

        #region ES
        /// <summary>
        /// Returns a NEST QueryContainer in which each &amp;&amp; becomes a bool must clause and
        /// each || becomes a bool should clause. Every branch filters on IS_ACTIVE 0, so inactive
        /// documents never match. For phanloai 1 or 2, the tinhId, huyenId and xaId arguments are
        /// not read; the province and district come from userInfo.
        /// </summary>
        private QueryContainer BuildQueryContainerCovid(QueryContainerDescriptor<CommonBusiness.Elasticsearch.DoiTuongCovidBO> query, int? tinhId, int? huyenId, int? xaId, string keyword, CommonBusiness.UserInfoBO userInfo, int phanloai)
        {
            if (phanloai == 2 || phanloai == 1)
            {
                // The pattern matches fifteen or more consecutive digits anywhere in the keyword.
                // For example, "x123456789012345" takes this branch and is compared whole, as an
                // exact term, against MA_SO_THUE.
                if (keyword != null && (new Regex(@"\d{15,}").Match(keyword)).Success)
                {
                    QueryContainer results = query.Term(t => t.IS_ACTIVE, 0) && query.Term(t => t.MA_SO_THUE, keyword);
                    results = results && query.Term(t => t.TINH_DANG_KY_ID, userInfo.TinhID);
                    return results;
                }
                else
                {
                    // For phanloai 1 and 2, a non-ID search is always limited to the user's own
                    // TinhID and HuyenID, whatever location the caller passed.
                    QueryContainer results = query.Term(t => t.IS_ACTIVE, 0) && query.Term(t => t.TINH_DANG_KY_ID, userInfo.TinhID);
                    results = results && query.Term(t => t.HUYEN_DANG_KY_ID, userInfo.HuyenID);
                    if (!string.IsNullOrWhiteSpace(keyword))
                    {
                        var keywordUnSigned = global::Business.CommonHelper.CommonConvert.ConvertToUnSign(keyword);
                        // Any one of the four phrase matches is enough. The unsigned form of the
                        // keyword is matched only against HO_TEN_UNSIGNED, so input typed with or
                        // without diacritics can still find the name.
                        results = results && (query.MatchPhrase(m => m.Field(f => f.HO_TEN).Query(keyword)) ||
                               query.MatchPhrase(m => m.Field(f => f.HO_TEN_UNSIGNED).Query(keywordUnSigned)) ||
                               query.MatchPhrase(m => m.Field(f => f.FIRST_NAME).Query(keyword)) ||
                               query.MatchPhrase(m => m.Field(f => f.LAST_NAME).Query(keyword)));
                    }
                    return results;
                }
            }
            else
            {
                // This path behaves the same as the ID search above. It also uses
                // userInfo.TinhID, not tinhId.
                if (keyword != null && (new Regex(@"\d{15,}").Match(keyword)).Success)
                {
                    QueryContainer results = query.Term(t => t.IS_ACTIVE, 0) && query.Term(t => t.MA_SO_THUE, keyword);
                    results = results && query.Term(t => t.TINH_DANG_KY_ID, userInfo.TinhID);
                    return results;

                }
                else
                {
                    // Each location filter is added only when its value is present. With all three
                    // null, the search covers every active document that passes the
                    // RemovePhoneNumber filter.
                    QueryContainer results = query.Term(t => t.IS_ACTIVE, 0);
                    if (tinhId.HasValue)
                    {
                        results = results && query.Term(t => t.TINH_DANG_KY_ID, tinhId);
                    }
                    if (huyenId.HasValue)
                    {
                        results = results && query.Term(t => t.HUYEN_DANG_KY_ID, huyenId);
                    }
                    if (xaId.HasValue)
                    {
                        results = results && query.Term(t => t.XA_DANG_KY_ID, xaId);
                    }
                    // Added on every non-ID search in this branch, after the location filters, so
                    // documents whose RemovePhoneNumber is not 0 are left out.
                    results = results && query.Term(t => t.RemovePhoneNumber, 0);
                    if (!string.IsNullOrWhiteSpace(keyword))
                    {
                        var keywordUnSigned = global::Business.CommonHelper.CommonConvert.ConvertToUnSign(keyword);
                        results = results && (query.MatchPhrase(m => m.Field(f => f.HO_TEN).Query(keyword)) ||
                               query.MatchPhrase(m => m.Field(f => f.HO_TEN_UNSIGNED).Query(keywordUnSigned)) ||
                               query.MatchPhrase(m => m.Field(f => f.FIRST_NAME).Query(keyword)) ||
                               query.MatchPhrase(m => m.Field(f => f.LAST_NAME).Query(keyword))
                               );
                    }
                    return results;
                }

            }

        }
        #endregion ES

        /// <summary>
        /// Reports whether any listed object is still on a KE_HOACH_TIEM plan whose Done is 0.
        /// Status 1 carries "HO_TEN - MA_DOI_TUONG" of the first such object; Status 0 comes with
        /// an empty message.
        /// </summary>
        public JObject ValidateKeHoachTiem(string dsDoiTuongID)
        {
            JObject result = new JObject();
            try
            {
                List<string> listDoiTuongID = new List<string>();
                // Without a comma the whole string is taken as one id. For example, "15" becomes
                // ["15"] and "15,22" becomes ["15","22"].
                if (dsDoiTuongID.Contains(","))
                {
                    listDoiTuongID = dsDoiTuongID.Split(',').ToList();
                }
                else
                {
                    listDoiTuongID.Add(dsDoiTuongID);
                }
                foreach (var doituong in listDoiTuongID)
                {
                    // A non-numeric or empty entry throws here. Any exception in the loop is
                    // passed on to the caller rather than ending in Status 0.
                    decimal doituongId = Convert.ToDecimal(doituong);
                    // Joins the plan, its detail rows and the per-object list rows, keeping only
                    // rows where all three are active. Sorting by done ascending puts the lowest
                    // Done value first.
                    string sql = @"select kht.done as Done from KE_HOACH_TIEM kht, ke_hoach_tiem_chi_tiet khtct, danh_sach_tre_tiem dstt 
                                        where kht.ke_hoach_tiem_id=khtct.ke_hoach_tiem_id and khtct.ke_hoach_tiem_chi_tiet_id = dstt.ke_hoach_tiem_chi_tiet_id 
                                        and dstt.is_active=0
                                        and khtct.is_active=0
                                        and kht.is_active=0
                                        and dstt.doi_tuong_id=:DOITUONG_ID order by kht.done ASC";
                    DynamicParameters dyParam = new DynamicParameters();
                    dyParam.Add("DOITUONG_ID", doituongId);
                    List<Trangthaikehoach> lsKehoach = new List<Trangthaikehoach>();
                    lsKehoach = Query<Trangthaikehoach>(sql, dyParam).ToList();
                    if (lsKehoach.Count() > 0)
                    {
                        // Because of the ascending sort, the first row has Done 0 exactly when at
                        // least one linked plan has Done 0. For example, rows with Done 1 and 0
                        // come back as [0, 1], and the check stops at this object.
                        if (lsKehoach[0].Done == 0)//ke_hoach_tiem_chi_tiet_chua chot
                        {
                            // The record is reloaded only to build the message. The method returns
                            // as soon as one object is found, so later ids are not checked.
                            var dt2 = repository.Find(doituongId);
                            result.Add("Status", 1);
                            result.Add("Message", dt2.HO_TEN + " - " + dt2.MA_DOI_TUONG);

                            return result;
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                throw;
            }
            result.Add("Status", 0);
            result.Add("Message", "");

            return result;
        }
        /// <summary>
        /// Reports Status 1 when the listed records differ on any of the given columns. It reports
        /// 0 when all match, or when fewer than two records come back.
        /// </summary>
        public JObject ValidateTrungThongTin(string dsDoiTuongID, List<string> LIST_TIEU_CHI_LOC)
        {
            JObject result = new JObject();
            using (var conn = GetDbConnection())
            {
                foreach (string tieuchi in LIST_TIEU_CHI_LOC)
                {
                    // Each criterion is upper-cased and must name a DOI_TUONG_2 property before it
                    // is joined into the SELECT text. A null or unknown name throws before any
                    // query runs.
                    if (tieuchi == null || typeof(DOI_TUONG_2).GetProperty(tieuchi.ToUpper()) == null)
                    {
                        throw new ArgumentException("Invalid column: " + tieuchi);
                    }
                }
                string listTieuChi = string.Join(",", LIST_TIEU_CHI_LOC);
                // The whole id string is bound as one parameter and expanded by the database
                // function SPLIT, whose rows feed the IN list.
                string sql = "SELECT DOI_TUONG_2_ID, " + listTieuChi + ", NGAY_TAO FROM DOI_TUONG_2_COVID WHERE DOI_TUONG_2_ID IN (SELECT COLUMN_VALUE FROM TABLE (SPLIT (:pDoiTuongId)))";
                DynamicParameters parameters = new DynamicParameters();
                parameters.Add("pDoiTuongId", dsDoiTuongID);
                List<DOI_TUONG_2> dsDoiTuong = Query<DOI_TUONG_2>(sql, parameters).ToList();
                Type info = typeof(DOI_TUONG_2);
                if (dsDoiTuong != null && dsDoiTuong.Count() > 0)
                {
                    DOI_TUONG_2 entity_first = dsDoiTuong[0];
                    // Every record is compared with the first one. Since equality carries over
                    // from record to record, any two records that differ will show up as a
                    // mismatch against the first.
                    for (int i = 1; i < dsDoiTuong.Count(); i++)
                    {
                        DOI_TUONG_2 entity_sencod = dsDoiTuong[i];
                        foreach (string tieuchi in LIST_TIEU_CHI_LOC)
                        {
                            string tieuchi_local = tieuchi.ToUpper();
                            PropertyInfo property = info.GetProperty(tieuchi_local);
                            // Birth dates are compared only as dd/MM/yyyy text, so two values on
                            // the same day but with different times count as equal.
                            if (tieuchi_local == "NGAY_SINH")
                            {
                                string val_1 = string.Format("{0:dd/MM/yyyy}", property.GetValue(entity_first));
                                string val_2 = string.Format("{0:dd/MM/yyyy}", property.GetValue(entity_sencod));
                                if (val_1 != val_2)
                                {
                                    result.Add("Status", 1);
                                    result.Add("Message", "");
                                    return result;
                                }
                            }
                            else
                            {
                                // Other columns are compared as ToString text, with null treated
                                // as an empty string, so a null and an empty value count as equal.
                                string val_1 = property.GetValue(entity_first) != null ? property.GetValue(entity_first).ToString() : "";
                                string val_2 = property.GetValue(entity_sencod) != null ? property.GetValue(entity_sencod).ToString() : "";
                                if (val_1 != val_2)
                                {
                                    result.Add("Status", 1);
                                    result.Add("Message", "");

                                    return result;
                                }
                            }

                        }

                    }
                }
            }
            result.Add("Status", 0);
            result.Add("Message", "");
            return result;
        }


        #region Get thông tin đối tượng
        /// <summary>
        /// Returns active records for the given ids, oldest NGAY_TAO first, each with its child
        /// lists filled in. Any exception ends in null rather than being thrown, so callers must
        /// handle null as well as an empty list.
        /// </summary>
        public List<DOI_TUONG_DTO> GetDoiTuongByListID(string lsID)
        {
            try
            {
                // The two address columns join xa, huyen and tinh names with " - ", one from the
                // registered ids and one from the home ids. NVL2 adds " - " and the phone number
                // only when the phone is not null. Each scalar subquery gives null when a joined
                // row is missing.
                string sql = @"SELECT
                             DT2.*, (select x.tenxa || ' - ' || h.tenhuyen || ' - ' || t.tentinh from xa x, huyen h, tinh t
                                    where x.xa_id = DT2.XA_DANG_KY_ID and h.huyen_id = DT2.HUYEN_DANG_KY_ID and t.tinh_id = DT2.TINH_DANG_KY_ID) DIA_CHI_TAM_TRU,
                                    (select x.tenxa || ' - ' || h.tenhuyen || ' - ' || t.tentinh from xa x, huyen h, tinh t
                                    where x.xa_id = DT2.xa_id and h.huyen_id = DT2.huyen_id and t.tinh_id = DT2.tinh_id) HO_KHAU_THUONG_TRU,
                                   (DT2.TEN_ME || NVL2(DT2.DIEN_THOAI_ME,' - ' || DT2.DIEN_THOAI_ME , '')  ) THONG_TIN_ME, 
                                   (DT2.TEN_BO || NVL2(DT2.DIEN_THOAI_BO,' - ' || DT2.DIEN_THOAI_BO,'' )  ) THONG_TIN_BO, 
                                   (DT2.TEN_NGUOI_BAO_HO || NVL2(DT2.DIEN_THOAI_NGUOI_BAO_HO, ' - ' || DT2.DIEN_THOAI_NGUOI_BAO_HO,'' ) ) THONG_TIN_NGUOI_GIAM_HO,
                                    (Select TEN_DAN_TOC FROM DAN_TOC WHERE DAN_TOC_ID = DT2.DAN_TOC_ID) DAN_TOC,
                                    (SELECT cs.tencoso FROM DM_NGUOIDUNG nd, COSOTIEMCHUNG  cs
                                        WHERE nd.dm_nguoidung_id= DT2.NGUOI_TAO AND nd.coso_id = cs.coso_id And cs.is_active=0 and nd.is_active=0 ) NGUOI_TAO_STRING
                            FROM DOI_TUONG_2_COVID DT2                            
                            WHERE DT2.IS_ACTIVE    = 0 
                            AND DT2.DOI_TUONG_2_ID in (SELECT COLUMN_VALUE FROM TABLE (SPLIT (:pDoiTuongId))) order by DT2.NGAY_TAO ";
                DynamicParameters parameters = new DynamicParameters();
                parameters.Add("pDoiTuongId", lsID);
                var result = Query<DOI_TUONG_DTO>(sql, parameters).ToList();

                foreach (var item in result)
                {
                    // Dose history for the current record, newest NGAY_TIEM first, with the
                    // vaccine and site names looked up by id.
                    string sqlLichSuTiem = @"SELECT LICH_SU_TIEM_ID, ls.VACXIN_ID, (SELECT TEN_VACXIN From VACXIN_2 where VACXIN_ID = ls.VACXIN_ID) TEN_VACXIN,
                            THU_TU_MUI_TIEM, TRANG_THAI_MUI_TIEM, NGAY_TIEM,
                            (SELECT TENCOSO FROM COSOTIEMCHUNG CS WHERE CS.COSO_ID = LS.CO_SO_ID ) NOI_TIEM
                            FROM LICH_SU_TIEM_2 ls
                            WHERE ls.IS_ACTIVE=0 And ls.doi_tuong_id = :pDoiTuongId order by ls.NGAY_TIEM DESC";
                    // A new DynamicParameters object is made for each query, so the bound value
                    // for one query never mixes with the one before.
                    parameters = new DynamicParameters();
                    parameters.Add("pDoiTuongId", item.DOI_TUONG_2_ID);
                    List<LICH_SU_TIEM_DTO> resultLichSuTiem = Query<LICH_SU_TIEM_DTO>(sqlLichSuTiem, parameters).ToList();
                    item.LICH_SU_TIEM = resultLichSuTiem;

                    // Lists the active KE_HOACH_DINH_DUONG entries the record belongs to, linked
                    // through active DANH_SACH_TRE_DINH_DUONG rows.
                    string sqlDinhDuongVitamin = @"SELECT kh.KE_HOACH_DINH_DUONG_ID, kh.NGAY_BAT_DAU
                            FROM DANH_SACH_TRE_DINH_DUONG ct
                            JOIN KE_HOACH_DINH_DUONG kh
                            ON kh.KE_HOACH_DINH_DUONG_ID=ct.KE_HOACH_DINH_DUONG_ID
                            where ct.DOI_TUONG_ID=:pDoiTuongId and kh.IS_ACTIVE=0 And ct.IS_ACTIVE=0";
                    parameters = new DynamicParameters();
                    parameters.Add("pDoiTuongId", item.DOI_TUONG_2_ID);
                    List<KE_HOACH_UONG_VITAMINA_DTO> resultDinhDuongVitamin = Query<KE_HOACH_UONG_VITAMINA_DTO>(sqlDinhDuongVitamin, parameters).ToList();
                    item.KE_HOACH_UONG_VITAMINA = resultDinhDuongVitamin;

                    // Active SO_DO_CO_THE rows for the record. The query has no ORDER BY, so their
                    // order is not fixed.
                    string sqlSoDoCoThe = @"SELECT SO_DO_CO_THE_ID, NGAY_DO
                            FROM SO_DO_CO_THE                        
                            where DOI_TUONG_ID=:pDoiTuongId and IS_ACTIVE=0";
                    parameters = new DynamicParameters();
                    parameters.Add("pDoiTuongId", item.DOI_TUONG_2_ID);
                    List<DINH_DUONG_DTO> resultSoDoCoThe = Query<DINH_DUONG_DTO>(sqlSoDoCoThe, parameters).ToList();
                    item.DINH_DUONG = resultSoDoCoThe;


                    // Active DICH_VU_DANG_KY rows joined to DICH_VU to add TEN_DICH_VU. The inner
                    // join drops any registration whose DICH_VU_ID has no matching service row.
                    string sqlDichVu = @"
                        select a.DICH_VU_DANG_KY_ID, a.DICH_VU_ID, a.DIEN_THOAI_NHAN_TIN, a.SO_TIN_NHAN, a.SO_TIN_NHAN_CON_LAI,
                               a.TEN_NGUOI_DANG_KY, a.MA_CONG_TAC_VIEN, a.DAI_LY_ID, a.LOAI_VI, b.TEN_DICH_VU from DICH_VU_DANG_KY a
                        join DICH_VU b on a.DICH_VU_ID = b.DICH_VU_ID
                        where a.IS_ACTIVE = 0 and a.DOI_TUONG_ID = :DOI_TUONG_ID
                        ";
                    parameters = new DynamicParameters();
                    parameters.Add("DOI_TUONG_ID", item.DOI_TUONG_2_ID);
                    List<DICH_VU_DANG_KY_DTO_GT> lsRes = Query<DICH_VU_DANG_KY_DTO_GT>(sqlDichVu, parameters).ToList();
                    item.DICH_VU_DANG_KY = lsRes;
                }

                return result;
            }
            catch (Exception ex)
            {
                // Any failure, in the main query or in any per-record query, throws away the whole
                // list, including records already filled in.
                return null;
            }
        }
        #endregion
    }
}
