/*
 * Saves batches of vaccination registrations into a MongoDB collection and searches scheduled
 * vaccination subjects in Oracle. It also saves subject records and runs two lookups, one for
 * workplaces and one for occupations. For the Mongo save, every input is mapped first and then all
 * are written in one insert. During mapping, GSO codes for province, district and commune are
 * resolved to names. For the search, GetDSDoiTuongFilter puts together a select list and an
 * address expression. It then appends the FROM/WHERE text built by
 * GetStringBuilder_TruyVanSolieuTiemFilter. It takes the bind parameters from a second call with
 * the same arguments, so the placeholders in the text and the parameter names stay in step.
 */
using System;
using Oracle.ManagedDataAccess.Client;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Model.TCMR;
using AutoMapper;
using Model;
using Dapper;
using Business.CommonBusiness;
using Business.CommonHelper;
using Business.CommonBusiness.NiisBO;
using System.Globalization;
using System.Linq.Expressions;
using DAL.Mongo;
using DAL.Mongo.DoiTuong;
using System.Text.RegularExpressions;

namespace Business.Business
{
    public partial class DoiTuong2CovidBusiness : GenericBussiness<Model.TCMR.DOI_TUONG_2_COVID>
    {
        #region telecare
        /// <summary>
        /// Returns true only when every input maps and the insert completes. Any exception from
        /// mapping or from the write returns false. A null list also returns false, because the
        /// foreach throws inside the try.
        /// </summary>
        public bool SaveDsDoiTuongTiemCovidTelecare(List<DoiTuongDatTiemCovidInput> lstDoiTuong)
        {
           
            try
            {
                // The whole list is mapped before anything is written. An input with a bad date or
                // an unknown area code therefore stops the batch before the insert, and the
                // collection is left unchanged.
                List<DOI_TUONG_COVID_TELECARE> lstItem = new List<DOI_TUONG_COVID_TELECARE>();
                foreach (var doiTuon in lstDoiTuong)
                {
                    DOI_TUONG_COVID_TELECARE item = MapToDoiTuongCovidTelecare(doiTuon);
                    lstItem.Add(item);
                }
                var repository = new MongoDbRepository<DOI_TUONG_COVID_TELECARE>();
                // The insert is waited on, so a failed write reaches the catch and returns false.
                repository.Collection.InsertManyAsync(lstItem).GetAwaiter().GetResult();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        #endregion

        /// <summary>
        /// Copies the input fields and adds the names of the registered province, district and
        /// commune, looked up by their GSO codes. If any lookup returns null, reading its name
        /// throws. SaveDsDoiTuongTiemCovidTelecare turns that into false.
        /// </summary>
        public DOI_TUONG_COVID_TELECARE MapToDoiTuongCovidTelecare(DoiTuongDatTiemCovidInput doiTuong)
        {
            TinhBusiness tinhBusiness = GetBusiness<TinhBusiness>();
            HuyenBusiness huyenBusiness = GetBusiness<HuyenBusiness>();
            XaBusiness xaBusiness = GetBusiness<XaBusiness>();
            TINH tinh = tinhBusiness.GetTinhByGSOId(doiTuong.TINH_DANG_KY_ID);
            HUYEN huyen = huyenBusiness.GetHuyenByGSOID(doiTuong.HUYEN_DANG_KY_ID);
            XA xa = xaBusiness.GetXaByGSOID(doiTuong.XA_DANG_KY_ID);
            // NGAY_SINH must be exactly eight digits in yyyyMMdd form. For example, "19850312"
            // becomes 12 March 1985. Any other shape throws a FormatException.
            DOI_TUONG_COVID_TELECARE item = new DOI_TUONG_COVID_TELECARE()
            {
                HO_TEN = doiTuong.HO_TEN,
                NGAY_SINH = DateTime.ParseExact(doiTuong.NGAY_SINH, "yyyyMMdd", CultureInfo.CurrentCulture),
                GIOI_TINH = doiTuong.GIOI_TINH,
                XA_DANG_KY_ID = doiTuong.XA_DANG_KY_ID,
                HUYEN_DANG_KY_ID = doiTuong.HUYEN_DANG_KY_ID,
                TINH_DANG_KY_ID = doiTuong.TINH_DANG_KY_ID,
                CMND = doiTuong.CMND,
                SO_DIEN_THOAI = doiTuong.SO_DIEN_THOAI,
                THE_BHYT = doiTuong.THE_BHYT,
                MA_COSO_DUYET = doiTuong.MA_COSO_DUYET,
                TEN_TINH_DANG_KY = tinh.TENTINH,
                TEN_HUYEN_DANG_KY = huyen.TENHUYEN,
                TEN_XA_DANG_KY = xa.TENXA,
                BUOI_TIEM = doiTuong.BUOI_TIEM,
                TEN_VACXIN = doiTuong.TEN_VACXIN,
                TRANG_THAI = doiTuong.TRANG_THAI
            };
            // The registration date is optional and is left unset when null. When present, its
            // string form must also be yyyyMMdd, for example 20210715.
            if (doiTuong.NGAY_DANG_KY_TIEM != null)
            {
                item.NGAY_DANG_KY_TIEM = DateTime.ParseExact(doiTuong.NGAY_DANG_KY_TIEM.ToString(), "yyyyMMdd", CultureInfo.CurrentCulture);
            }
            
            return item;
        }
        #region TELECARE
        /// <summary>
        /// Returns matching scheduled subjects ordered by MA_DOI_TUONG, with an empty list when
        /// nothing matches. It returns null only when the query throws, so callers can tell a
        /// failure apart from no results.
        /// </summary>
        public List<DoiTuongCovid_ChuyenDoiTuongCovid> GetDSDoiTuongFilter(int LOAI_DIA_CHI, decimal? KHU_VUC_ID, decimal? TINH_ID, decimal? HUYEN_ID, decimal? XA_ID, decimal? THON_AP_ID, string NGAY_SINH_TU_NGAY, string NGAY_SINH_DEN_NGAY, string MA_DOI_TUONG, string HO_TEN, int GIOI_TINH, string CMND, string THE_BHYT, string NGAY_TIEM_TU_NGAY, string NGAY_TIEM_DEN_NGAY)
        {
            DynamicParameters _params = new DynamicParameters();
            StringBuilder builder = new StringBuilder();
            // Builds a comma-separated address from the registered street address and the names of
            // the registered hamlet, commune, district and province, using the _tt joins. Parts
            // that are NULL are skipped. For example, address "12 Le Loi", no hamlet, commune "X",
            // no district and province "T" gives "12 Le Loi, X, T". With no street address, the
            // text begins at the first present hamlet or commune with no leading comma: commune
            // "X", district "H" and province "T" give "X, H, T". If every part is NULL, the result
            // is NULL.
            string diaChiDayDu = @" CASE WHEN dt2.DIA_CHI_DANG_KY IS NOT NULL THEN dt2.DIA_CHI_DANG_KY || 
                                  ( CASE WHEN ta_tt.TEN_THON_AP IS NOT NULL THEN ', ' || ta_tt.TEN_THON_AP  
                                    || (CASE WHEN x_tt.TENXA IS NOT NULL THEN ', ' || x_tt.TENXA 
                                        || (CASE WHEN h_tt.TENHUYEN IS NOT NULL THEN ', ' || h_tt.TENHUYEN 
                                             || (CASE WHEN t_tt.TENTINH IS NOT NULL THEN ', ' || t_tt.TENTINH
                                                 ELSE NULL END ) 
                                            ELSE (CASE WHEN t_tt.TENTINH IS NOT NULL THEN ', ' || t_tt.TENTINH
                                                 ELSE NULL END )
                                            END ) 
                                    ELSE (CASE WHEN h_tt.TENHUYEN IS NOT NULL THEN ', ' || h_tt.TENHUYEN 
                                            || (CASE WHEN t_tt.TENTINH IS NOT NULL THEN ', ' ||  t_tt.TENTINH
                                                ELSE 
                                                 (CASE WHEN t_tt.TENTINH IS NOT NULL THEN ', ' || t_tt.TENTINH
                                                  ELSE NULL END ) 
                                                END ) 
                                           ELSE (CASE WHEN t_tt.TENTINH IS NOT NULL THEN ', ' || t_tt.TENTINH
                                                    ELSE NULL END )  END )
                                    END )
                              ELSE  (CASE WHEN x_tt.TENXA IS NOT NULL THEN ', ' ||  x_tt.TENXA 
                                       || (CASE WHEN h_tt.TENHUYEN IS NOT NULL THEN ', ' || h_tt.TENHUYEN 
                                           || (CASE WHEN t_tt.TENTINH IS NOT NULL THEN ', ' || t_tt.TENTINH
                                           ELSE NULL END ) 
                                       ELSE (CASE WHEN t_tt.TENTINH IS NOT NULL THEN ', ' || t_tt.TENTINH
                                                  ELSE NULL END )  END ) 
                                    ELSE (CASE WHEN h_tt.TENHUYEN IS NOT NULL THEN ', ' || h_tt.TENHUYEN 
                                            || (CASE WHEN t_tt.TENTINH IS NOT NULL THEN ', ' ||  t_tt.TENTINH
                                                ELSE 
                                                 (CASE WHEN t_tt.TENTINH IS NOT NULL THEN ', ' || t_tt.TENTINH
                                                  ELSE NULL END ) 
                                                END ) 
                                           ELSE (CASE WHEN t_tt.TENTINH IS NOT NULL THEN ', ' || t_tt.TENTINH
                                                    ELSE NULL END )  END )
                                    END ) 
                              END ) 
  
 
                            ELSE 
   
                                ( CASE WHEN ta_tt.TEN_THON_AP IS NOT NULL THEN ta_tt.TEN_THON_AP  
                                        || (CASE WHEN x_tt.TENXA IS NOT NULL THEN ', ' || x_tt.TENXA 
                                            || (CASE WHEN h_tt.TENHUYEN IS NOT NULL THEN ', ' || h_tt.TENHUYEN 
                                                 || (CASE WHEN t_tt.TENTINH IS NOT NULL THEN ', ' || t_tt.TENTINH
                                                     ELSE NULL END ) 
                                                ELSE (CASE WHEN t_tt.TENTINH IS NOT NULL THEN ', ' || t_tt.TENTINH
                                                     ELSE NULL END )
                                                END ) 
                                        ELSE (CASE WHEN h_tt.TENHUYEN IS NOT NULL THEN ', ' || h_tt.TENHUYEN 
                                                || (CASE WHEN t_tt.TENTINH IS NOT NULL THEN ', ' ||  t_tt.TENTINH
                                                    ELSE 
                                                     (CASE WHEN t_tt.TENTINH IS NOT NULL THEN ', ' || t_tt.TENTINH
                                                      ELSE NULL END ) 
                                                    END ) 
                                               ELSE (CASE WHEN t_tt.TENTINH IS NOT NULL THEN ', ' || t_tt.TENTINH
                                                        ELSE NULL END )  END )
                                        END )
                                  ELSE  (CASE WHEN x_tt.TENXA IS NOT NULL THEN  x_tt.TENXA 
                                           || (CASE WHEN h_tt.TENHUYEN IS NOT NULL THEN ', ' || h_tt.TENHUYEN 
                                               || (CASE WHEN t_tt.TENTINH IS NOT NULL THEN ', ' || t_tt.TENTINH
                                               ELSE NULL END ) 
                                           ELSE (CASE WHEN t_tt.TENTINH IS NOT NULL THEN ', ' || t_tt.TENTINH
                                                      ELSE NULL END )  END ) 
                                        ELSE (CASE WHEN h_tt.TENHUYEN IS NOT NULL THEN ', ' || h_tt.TENHUYEN 
                                                || (CASE WHEN t_tt.TENTINH IS NOT NULL THEN ', ' ||  t_tt.TENTINH
                                                    ELSE 
                                                     (CASE WHEN t_tt.TENTINH IS NOT NULL THEN ', ' || t_tt.TENTINH
                                                      ELSE NULL END ) 
                                                    END ) 
                                               ELSE (CASE WHEN t_tt.TENTINH IS NOT NULL THEN ', ' || t_tt.TENTINH
                                                        ELSE NULL END )  END )
                                        END ) 
                                  END )
                              END AS DIA_CHI ";
            // Ids, codes and names are turned into text with to_char. The birth date is formatted
            // as dd/mm/yyyy before it reaches the result type.
            builder.Append(@"SELECT to_char(dt2.DOI_TUONG_2_ID) DOI_TUONG_ID, to_char(dt2.MA_DOI_TUONG) MA_DOI_TUONG, to_char(dt2.HO_TEN) HO_TEN ,dt2.GIOI_TINH, to_char(dt2.NGAY_SINH, 'dd/mm/yyyy') NGAY_SINH, to_char(dt2.SO_DIEN_THOAI) SO_DIEN_THOAI, cs.tencoso CO_SO_QUAN_LY, ");
            builder.Append(diaChiDayDu);
            // The address expression ends with its DIA_CHI alias and a space. The returned text
            // begins with FROM, so the two join into one valid statement.
            builder.Append(GetStringBuilder_TruyVanSolieuTiemFilter(LOAI_DIA_CHI, KHU_VUC_ID, TINH_ID, HUYEN_ID, XA_ID, THON_AP_ID,
                NGAY_SINH_TU_NGAY, NGAY_SINH_DEN_NGAY, MA_DOI_TUONG,
                HO_TEN, GIOI_TINH, CMND, THE_BHYT, NGAY_TIEM_TU_NGAY, NGAY_TIEM_DEN_NGAY).SQL);
            builder.Append(" ORDER BY dt2.MA_DOI_TUONG   ");
            // Calling the builder again with the same arguments produces the same placeholders, so
            // these parameters match the SQL appended above. If the two argument lists ever
            // differ, the bind names will not line up.
            _params = GetStringBuilder_TruyVanSolieuTiemFilter(LOAI_DIA_CHI, KHU_VUC_ID, TINH_ID, HUYEN_ID, XA_ID, THON_AP_ID,
                NGAY_SINH_TU_NGAY, NGAY_SINH_DEN_NGAY, MA_DOI_TUONG,
                HO_TEN, GIOI_TINH, CMND, THE_BHYT, NGAY_TIEM_TU_NGAY, NGAY_TIEM_DEN_NGAY).args;
            try
            {
                var lstRet = this.Query<DoiTuongCovid_ChuyenDoiTuongCovid>(builder.ToString(), _params).ToList();
                if (lstRet != null) return lstRet;
                return new List<DoiTuongCovid_ChuyenDoiTuongCovid> { };
            }
            catch (Exception)
            {
                return null;
            }


        }
        #region big cover function
        /// <summary>
        /// Returns the FROM/WHERE part of the search without a select list, together with its bind
        /// parameters. Subjects count only when active (IS_ACTIVE = 0) and HEN_TIEM = 1. Joined
        /// lookup rows count only when active. There are two sets of area joins: t/h/x/ta follow
        /// the subject's own area ids, and t_tt/h_tt/x_tt/ta_tt follow the registered area ids.
        /// Because of the LEFT JOIN to doi_tuong_ngay_tiem, a subject with several active date rows
        /// comes back once per row.
        /// </summary>
        public ObjectQueryString GetStringBuilder_TruyVanSolieuTiemFilter(int LOAI_DIA_CHI, decimal? KHU_VUC_ID, decimal? TINH_ID, decimal? HUYEN_ID, decimal? XA_ID, decimal? THON_AP_ID, string NGAY_SINH_TU_NGAY, string NGAY_SINH_DEN_NGAY, string MA_DOI_TUONG, string HO_TEN, int GIOI_TINH, string CMND, string THE_BHYT, string NGAY_TIEM_TU_NGAY, string NGAY_TIEM_DEN_NGAY)
        {
            ObjectQueryString model = new ObjectQueryString();
            DynamicParameters _params = new DynamicParameters();
            string where = @"FROM DOI_TUONG_2_COVID dt2 
                    LEFT JOIN DM_NGUOIDUNG nd on dt2.ma_coso_duyet = nd.tendangnhap and nd.is_active = 0
                    LEFT JOIN COSOTIEMCHUNG cs on nd.coso_id = cs.coso_id AND cs.IS_ACTIVE = 0
                    LEFT JOIN TINH t ON t.TINH_ID = dt2.TINH_ID AND t.IS_ACTIVE= 0 
                    LEFT JOIN VUNG_MIEN vm ON vm.VUNG_MIEN_ID = t.VUNG_MIEN  AND vm.IS_ACTIVE = 0 
                    LEFT JOIN HUYEN h ON h.HUYEN_ID = dt2.HUYEN_ID  AND h.IS_ACTIVE = 0 
                    LEFT JOIN XA x ON x.XA_ID = dt2.XA_ID AND x.IS_ACTIVE = 0 
                    LEFT JOIN THON_AP ta ON ta.THON_AP_ID = dt2.THON_AP_ID AND ta.IS_ACTIVE = 0 
                    LEFT JOIN TINH t_tt ON t_tt.TINH_ID = dt2.TINH_DANG_KY_ID AND t_tt.IS_ACTIVE = 0 
                    LEFT JOIN HUYEN h_tt ON h_tt.HUYEN_ID = dt2.HUYEN_DANG_KY_ID  AND h_tt.IS_ACTIVE = 0 
                    LEFT JOIN XA x_tt ON x_tt.XA_ID = dt2.XA_DANG_KY_ID AND x_tt.IS_ACTIVE = 0 
                    LEFT JOIN THON_AP ta_tt ON ta_tt.THON_AP_ID = dt2.THON_AP_DANG_KY_ID AND ta_tt.IS_ACTIVE = 0 
                    LEFT JOIN doi_tuong_ngay_tiem nt ON dt2.doi_tuong_2_id = nt.doi_tuong_2_id AND nt.is_active = 0
                    WHERE dt2.IS_ACTIVE = 0 AND dt2.HEN_TIEM = 1 
                    ";
            // A region id of null or 0 means no region filter. Any other value matches through the
            // province's VUNG_MIEN.
            if (KHU_VUC_ID != null && KHU_VUC_ID != 0)
            {
                where += " AND vm.VUNG_MIEN_ID =:VungMienId ";
                _params.Add("VungMienId", KHU_VUC_ID);
            }
            // LOAI_DIA_CHI 0 matches an area id against either address set. Value 1 uses only the
            // own-address joins, and any other value uses only the registered-address joins. In
            // the 0 branch, both null and 0 skip a filter. In the other two branches only null
            // skips it, so an id of 0 is compared as given.
            if (LOAI_DIA_CHI == 0)
            {
                // The same id is bound twice under two names, once for each side of the OR.
                if (TINH_ID != null && TINH_ID != 0)
                {
                    where += " AND (t.TINH_ID =:tinhId1  OR t_tt.TINH_ID =:tinhId2) ";
                    _params.Add("tinhId1", TINH_ID);
                    _params.Add("tinhId2", TINH_ID);
                }
                if (HUYEN_ID != null && HUYEN_ID != 0)
                {
                    where += " AND (h.HUYEN_ID =:huyenId1  OR h_tt.HUYEN_ID =:huyenId2) ";
                    _params.Add("huyenId1", HUYEN_ID);
                    _params.Add("huyenId2", HUYEN_ID);
                }
                if (XA_ID != null && XA_ID != 0)
                {
                    where += " AND (x.XA_ID =:xaId1  OR x_tt.XA_ID =:xaId2) ";
                    _params.Add("xaId1", XA_ID);
                    _params.Add("xaId2", XA_ID);
                }
                if (THON_AP_ID != null && THON_AP_ID != 0)
                {
                    where += " AND (ta.THON_AP_ID =:thonAp1  OR ta_tt.THON_AP_ID =:thonAp2) ";
                    _params.Add("thonAp1", THON_AP_ID);
                    _params.Add("thonAp2", THON_AP_ID);
                }
            }
            else if (LOAI_DIA_CHI == 1)
            {
                if (TINH_ID != null)
                {

                    where += " AND t.TINH_ID =:tinhId ";
                    _params.Add("tinhId", TINH_ID);
                }
                if (HUYEN_ID != null)
                {
                    where += " AND h.HUYEN_ID =:huyenId ";
                    _params.Add("huyenId", HUYEN_ID);
                }
                if (XA_ID != null)
                {
                    where += " AND x.XA_ID =:xaId ";
                    _params.Add("xaId", XA_ID);
                }
                if (THON_AP_ID != null)
                {
                    where += " AND ta.THON_AP_ID =:thonAp ";
                    _params.Add("thonAp", THON_AP_ID);
                }
            }
            else
            {
                if (TINH_ID != null)
                {
                    where += " AND t_tt.TINH_ID =:tinhId ";
                    _params.Add("tinhId", TINH_ID);
                }
                if (HUYEN_ID != null)
                {
                    where += " AND h_tt.HUYEN_ID =:huyenId ";
                    _params.Add("huyenId", HUYEN_ID);
                }
                if (XA_ID != null)
                {
                    where += " AND x_tt.XA_ID =:xaId ";
                    _params.Add("xaId", XA_ID);
                }
                if (THON_AP_ID != null)
                {
                    where += " AND ta_tt.THON_AP_ID =:thonAp ";
                    _params.Add("thonAp", THON_AP_ID);
                }
            }
            // Birth-date bounds are strings in dd-MM-yyyy form, such as "01-01-1990". trunc
            // compares whole days, so both bounds are inclusive.
            if (NGAY_SINH_TU_NGAY != null)
            {
                where += " AND trunc(dt2.NGAY_SINH) >= trunc(to_date(:ngaySinhTuNgay,'dd-MM-yyyy')) ";
                _params.Add("ngaySinhTuNgay", NGAY_SINH_TU_NGAY);
            }
            if (NGAY_SINH_DEN_NGAY != null)
            {
                where += " AND trunc(dt2.NGAY_SINH) <= trunc(to_date(:ngaySinhDenNgay,'dd-MM-yyyy'))";
                _params.Add("ngaySinhDenNgay", NGAY_SINH_DEN_NGAY);
            }
            // -1 means any sex, and every other value is compared exactly with GIOI_TINH.
            if (GIOI_TINH != -1)
            {

                where += " AND dt2.GIOI_TINH=:gioiTinh";
                _params.Add("gioiTinh", GIOI_TINH);
            }
            if (!string.IsNullOrEmpty(MA_DOI_TUONG))
            {
                // If the code holds a run of 15 or more digits anywhere, it is matched exactly.
                // Otherwise it is matched as a substring. "123" becomes "%123%", and
                // "AB123456789012345" still takes the exact branch.
                Regex r = new Regex(@"\d{15,}");
                if (r.Match(MA_DOI_TUONG).Success)
                {
                    where += " AND dt2.MA_DOI_TUONG = :pMA_DOI_TUONG ";
                    _params.Add("pMA_DOI_TUONG", MA_DOI_TUONG);

                }
                else
                {
                    where += " AND dt2.MA_DOI_TUONG LIKE :pMA_DOI_TUONG ";
                    _params.Add("pMA_DOI_TUONG", string.Format("%{0}%", MA_DOI_TUONG));
                }
            }
            if (!string.IsNullOrEmpty(HO_TEN))
            {
                // The name is lowercased and passed through ConvertToUnSign, then looked up in
                // HO_TEN_EN with INSTR. This is a plain substring test, so % or _ typed by the
                // user are matched literally, not as wildcards.
                var ten = CommonConvert.ConvertToUnSign(HO_TEN.ToLower());
                where += " AND INSTR(dt2.HO_TEN_EN,:pHO_TEN_EN) > 0 ";
                _params.Add("pHO_TEN_EN", string.Format("{0}", ten));

            }
            if (!string.IsNullOrEmpty(CMND))
            {
                // The CMND input is searched in MA_DINH_DANH. Both sides are lowercased and the
                // input is wrapped in % for a substring match.
                string _cmnd = CMND.ToLower();
                where += " AND lower(dt2.MA_DINH_DANH) LIKE :pMA_DINH_DANH ";
                _params.Add("pMA_DINH_DANH", string.Format("%{0}%", _cmnd));
            }
            if (!string.IsNullOrEmpty(THE_BHYT))
            {
                // The insurance card number is matched the same way: both sides are lowercased and
                // it is a substring match.
                string _thebhyt = THE_BHYT.ToLower();
                where += " AND lower(dt2.THE_BHYT) LIKE :pTHE_BHYT ";
                _params.Add("pTHE_BHYT", string.Format("%{0}%", _thebhyt));
            }
            // Vaccination-date bounds use the same dd-MM-yyyy form and apply to the joined date
            // rows. When either bound is set, a subject with no date row drops out, because its
            // NULL NGAY_TIEM fails the comparison.
            if (NGAY_TIEM_TU_NGAY != null)
            {
                where += " AND trunc(nt.NGAY_TIEM) >= trunc(to_date(:ngayTiemTuNgay,'dd-MM-yyyy')) ";
                _params.Add("ngayTiemTuNgay", NGAY_TIEM_TU_NGAY);
            }
            if (NGAY_TIEM_DEN_NGAY != null)
            {
                where += " AND trunc(nt.NGAY_TIEM) <= trunc(to_date(:ngayTiemDenNgay,'dd-MM-yyyy'))";
                _params.Add("ngayTiemDenNgay", NGAY_TIEM_DEN_NGAY);
            }
            // The text is returned unordered. The caller adds the select list in front and any
            // ORDER BY after.
            model.SQL = where;
            model.args = _params;
            return model;

        }
        /// <summary>
        /// A DOI_TUONG_2_ID of 0 means a new record. It gets creator, creation time and IS_ACTIVE
        /// set, and is inserted. Any other id updates the record and stamps modifier and
        /// modification time. Changes are written by repository.Save, and the id is read back
        /// afterwards. Any failure reaches callers as a plain Exception carrying only the original
        /// message.
        /// </summary>
        public decimal Save(DOI_TUONG_2_COVID doituong, UserInfoBO user = null)
        {
            try
            {
                if (doituong.DOI_TUONG_2_ID == 0)
                {
                    // Without a user the creator field keeps whatever the caller set.
                    if (user != null)
                        doituong.NGUOI_TAO = user.UserID;
                    doituong.NGAY_TAO = DateTime.Now;
                    // 0 is the active flag that every query in this class filters on, so a new
                    // record is visible to them straight away.
                    doituong.IS_ACTIVE = 0;
                    repository.Insert(doituong);
                }
                else
                {
                    // Without a user the modifier field keeps whatever the caller set.
                    if (user != null)
                        doituong.NGUOI_SUA = user.UserID;
                    doituong.NGAY_SUA = DateTime.Now;
                    repository.Update(doituong);
                }
                repository.Save();
                return doituong.DOI_TUONG_2_ID;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// Returns the distinct, non-null workplaces of active subjects approved by the given
        /// facility code, sorted alphabetically. An unknown code gives an empty list.
        /// </summary>
        public List<string> GetAllDonViCongTacByMaCoSoDuyet(string ma_coso_duyet)
        {
            var sql = @"select distinct noi_cong_tac
                            from doi_tuong_2_covid
                            where is_active = 0
                            and ma_coso_duyet = :ma_coso_duyet
                            and noi_cong_tac is not null
                            order by noi_cong_tac";
            var _params = new DynamicParameters();
            _params.Add("ma_coso_duyet", ma_coso_duyet);
            return this.Query<string>(sql, _params).ToList();
        }

        public List<Model.TCMR.DM_NGHENGHIEP> GetAllDanhMucNgheNghiep(string ghichu)
        {
            // Only the exact string "701" filters occupations by GHICHU. Any other value, null
            // included, returns every active occupation. Both branches are ordered by nhom.
            if (ghichu == "701")
            {
                var sql = " select * from DM_NGHENGHIEP where IS_ACTIVE = 0 and GHICHU = :GHICHU order by nhom ";
                var _params = new DynamicParameters();
                _params.Add("GHICHU", ghichu);
                return this.Query<DM_NGHENGHIEP>(sql, _params).ToList();
            }
            else
            {
                var sql2 = " select * from DM_NGHENGHIEP where IS_ACTIVE = 0 order by nhom ";
                var _params = new DynamicParameters();
                return this.Query<DM_NGHENGHIEP>(sql2, _params).ToList();
            }

        }
        #endregion
        #endregion
    }
}
