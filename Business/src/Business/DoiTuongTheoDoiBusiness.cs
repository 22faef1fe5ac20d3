/*
 * Reads and writes the DOI_TUONG_THEO_DOI rows that link a THUE_BAO account to DOI_TUONG_2
 * persons. It also handles the avatar bytes kept in BINARY_OBJECT and the caregiver columns on
 * DOI_TUONG_2. Three data paths are mixed: the inherited repository for entity insert and update,
 * raw Oracle SQL through context.Database with OracleParameter lists, and Dapper on a separate
 * connection from GetDbConnection. A person qualifies for an account either through a link row
 * with DANG_THEO_DOI = 1 or through a DOI_TUONG_2 phone column equal to the tenDangNhap value;
 * that rule is written out in both GetTypeDanhSachThanhVienTheoDoi and GetDsThanhVienCoTheTheoDoi.
 * Storing an avatar takes two calls in order: ThemMoiBinaryObject yields a BINARY_OBJECT id, and
 * UpdateDoiTuongTheoDoi then records it on the link row so getImageBase64 can join back to the
 * bytes.
 */
using Business.CommonBusiness.API;
using DAL.Repository;
using Model.TCMR;
using Dapper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.Entity;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;

using Oracle.ManagedDataAccess.Client;
using Business.CommonBusiness.NiisBO;
using Business.CommonHelper;
using System.Runtime.Caching;
using Business.Exceptions;

namespace Business.Business
{
    /// <summary>
    /// The members repository, context, log, GetDbConnection and GetBusiness come from
    /// GenericBussiness. The constructor points repository at DOI_TUONG_THEO_DOI, so the Insert,
    /// Update and Save calls below act on that table.
    /// </summary>
    public class DoiTuongTheoDoiBusiness : GenericBussiness<DOI_TUONG_THEO_DOI>
    {
        /// <summary>
        /// The same context argument, possibly null, is handed to both the base class and the new
        /// repository.
        /// </summary>
        public DoiTuongTheoDoiBusiness(Entities context = null) : base(context)
        {
            this.repository = new DoiTuongTheoDoiRepository(context);
        }

        /// <summary>
        /// Chooses insert or update from the key: DOI_TUONG_THEO_DOI_ID 0 means a new row, any
        /// other value updates the existing one, and repository.Save() then commits either way. Any
        /// failure is rethrown as a plain Exception holding only the original message text, so
        /// callers see neither the original exception type nor its inner exception.
        /// </summary>
        public void Save(DOI_TUONG_THEO_DOI dttd)
        {
            try
            {
                if (dttd.DOI_TUONG_THEO_DOI_ID == 0)
                {
                    repository.Insert(dttd);
                }
                else
                {
                    repository.Update(dttd);
                }

                repository.Save();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Returns a WHERE fragment to be appended to a query that already has the aliases dt
        /// (DOI_TUONG_2), dttd (DOI_TUONG_THEO_DOI) and tb (THUE_BAO); nothing is executed here.
        /// Mode 1 matches by tb.TEN_DANG_NHAP, mode 0 by phone, mode 2 by either. Any other value
        /// adds only the trailing clause from the end of the method. The caller must bind every
        /// placeholder the chosen mode uses: :ten_dang_nhap1 for mode 1, :ten_dang_nhap1 and 2 for
        /// mode 0, and 1 to 3 for mode 2.
        /// </summary>
        public string GetTypeDanhSachThanhVienTheoDoi(int theo_doi)
        {
            string sqlTheoDoi = "";

            if (theo_doi == 1) // Lấy thành viên thông qua UserName
            {
                sqlTheoDoi = @" AND tb.TEN_DANG_NHAP = :ten_dang_nhap1 AND dttd.DANG_THEO_DOI=1";
            }

            if (theo_doi == 0) // Lấy thành viên thông qua số điện thoại
            {
                // The CASE picks which caregiver phone to compare from NGUOI_CHAM_SOC: 1 takes
                // DIEN_THOAI_ME, 2 takes DIEN_THOAI_BO, and any other value, null included, takes
                // DIEN_THOAI_NGUOI_BAO_HO. For example, NGUOI_CHAM_SOC = 2 compares DIEN_THOAI_BO
                // with :ten_dang_nhap2. A phone match counts only when no THUE_BAO row was joined
                // or the link is not currently followed.
                sqlTheoDoi = @"  AND (dt.SO_DIEN_THOAI = :ten_dang_nhap1 OR 
                                   (CASE dt.NGUOI_CHAM_SOC 
                                      WHEN 1 THEN dt.DIEN_THOAI_ME 
                                     WHEN 2 THEN dt.DIEN_THOAI_BO  
                                      ELSE dt.DIEN_THOAI_NGUOI_BAO_HO 
                                    END) = :ten_dang_nhap2
                                 )  
                            AND ( tb.TEN_DANG_NHAP is null OR  dttd.DANG_THEO_DOI=0) ";
            }

            // Mode 2 joins the mode 1 and mode 0 conditions with OR. Because of that, each
            // placeholder appears once, under its own name, ten_dang_nhap1 to 3.
            if (theo_doi == 2)
            {
                sqlTheoDoi = @"  AND ((tb.TEN_DANG_NHAP = :ten_dang_nhap1 AND dttd.DANG_THEO_DOI=1)
                                    OR ( (dt.SO_DIEN_THOAI = :ten_dang_nhap2 OR 
                                   (CASE dt.NGUOI_CHAM_SOC 
                                      WHEN 1 THEN dt.DIEN_THOAI_ME 
                                     WHEN 2 THEN dt.DIEN_THOAI_BO  
                                      ELSE dt.DIEN_THOAI_NGUOI_BAO_HO 
                                    END) = :ten_dang_nhap3
                                 )  
                            AND ( tb.TEN_DANG_NHAP is null OR  dttd.DANG_THEO_DOI=0))
                                 )    ";
            }


            // This clause is appended in every mode. It keeps a row when neither a live link nor a
            // live account joined, or when both did. For example, a link row whose THUE_BAO is
            // inactive leaves tb.IS_ACTIVE null while dttd.DANG_THEO_DOI is set, so that row is
            // dropped.
            sqlTheoDoi += @" AND ((tb.IS_ACTIVE IS NULL AND dttd.DANG_THEO_DOI IS  NULL) OR (tb.IS_ACTIVE IS NOT NULL AND dttd.DANG_THEO_DOI IS NOT NULL)) ";

            return sqlTheoDoi;
        }

        /// <summary>
        /// Returns the union of two lists for one account. The first is the DOI_TUONG_2 persons
        /// linked to thueBaoId whose DANG_THEO_DOI value is in theo_doi. The second is the
        /// STC_DOI_TUONG_TAM rows of that account with TRANG_THAI = 0, which have null ids and
        /// reuse their one address for both the ho_khau and tam_tru columns. Because the first
        /// branch's WHERE tests tb and dttd columns, only persons with a matching link reach it
        /// despite the LEFT JOINs. UNION also drops duplicate rows.
        /// </summary>
        public List<CommonBusiness.API.DoiTuongChiTiet_TheoDoi> GetDanhSachThanhVienTheoDoi(int[] theo_doi, decimal thueBaoId)
        {
            // Column aliases must match property names of DoiTuongChiTiet_TheoDoi, because Dapper
            // maps by name. The avatar column prefixes :ServerUrl only when AVATAR_URL is set: for
            // example, a stored value of "a.png" comes back as ServerUrl followed by "a.png", and
            // a null value stays null.
            string sql = @"SELECT dt.DOI_TUONG_2_ID doi_tuong_id,
                                    dt.MA_DOI_TUONG ma_doi_tuong,
                                    dt.HO_TEN ,
                                    TO_CHAR(dt.NGAY_SINH, 'dd/mm/yyyy') ngay_sinh ,
                                    dt.gioi_tinh,
                                    dtoc.dan_toc_id,
                                    dtoc.ten_dan_toc,
                                    dt.SO_DIEN_THOAI dien_thoai,
                                    dt.nguoi_cham_soc,
                                    dt.ten_me,
                                    dt.dien_thoai_me,
                                    dt.nam_sinh_me,
                                    dt.cmt_me,
                                    dt.ten_bo,
                                    dt.dien_thoai_bo,
                                    dt.nam_sinh_bo,
                                    dt.cmt_bo,
                                    dt.ten_nguoi_bao_ho,
                                    dt.dien_thoai_nguoi_bao_ho,
                                    dt.nam_sinh_nguoi_bao_ho,
                                    dt.cmt_nguoi_bao_ho,
                                    dt.CO_SO_ID co_so_id,
                                    cstc.TENCOSO ten_co_so ,
                                    t.TINH_ID ho_khau_tinh_id,
                                    h.HUYEN_ID ho_khau_huyen_id,
                                    x.XA_ID ho_khau_xa_id ,
                                    ta.THON_AP_ID ho_khau_thon_ap_id,
                                    t.TENTINH ho_khau_tinh ,
                                    h.TENHUYEN ho_khau_huyen,
                                    x.TENXA ho_khau_xa,
                                    ta.TEN_THON_AP ho_khau_thon_ap,
                                    dt.DIA_CHI ho_khau_dia_chi ,
                                    t_tt.TINH_ID tam_tru_tinh_id,
                                    h_tt.HUYEN_ID tam_tru_huyen_id,
                                    x_tt.XA_ID tam_tru_xa_id ,
                                    ta_tt.THON_AP_ID tam_tru_thon_ap_id ,
                                    t_tt.TENTINH tam_tru_tinh,
                                    h_tt.TENHUYEN tam_tru_huyen,
                                    x_tt.TENXA tam_tru_xa,
                                    ta_tt.TEN_THON_AP tam_tru_thon_ap,
                                    dt.DIA_CHI_DANG_KY tam_tru_dia_chi ,
                                    (
                                    CASE
                                    WHEN dttd.DANG_THEO_DOI=1
                                    THEN 1
                                    ELSE 0
                                    END ) theo_doi ,
                                    TO_CHAR( dttd.HIEN_THI_MAC_DINH) hien_thi_mac_dinh ,
                                    TO_CHAR(
                                    CASE
                                    WHEN dttd.AVATAR_URL IS NOT NULL
                                    THEN :ServerUrl
                                        || dttd.AVATAR_URL
                                    ELSE dttd.AVATAR_URL
                                    END) avatar,
                                    dttd.avatar_id,
                                    dttd.avatar_file_type
                                FROM DOI_TUONG_2 dt
                                LEFT JOIN DAN_TOC dtoc
                                ON dtoc.DAN_TOC_ID = dt.DAN_TOC_ID
                                AND dtoc.IS_ACTIVE =0
                                LEFT JOIN TINH t
                                ON t.TINH_ID    = dt.TINH_ID
                                AND t.IS_ACTIVE =0
                                LEFT JOIN HUYEN h
                                ON h.HUYEN_ID   = dt.HUYEN_ID
                                AND h.IS_ACTIVE =0
                                LEFT JOIN XA x
                                ON x.XA_ID      = dt.XA_ID
                                AND x.IS_ACTIVE =0
                                LEFT JOIN THON_AP ta
                                ON ta.THON_AP_ID = dt.THON_AP_ID
                                AND ta.IS_ACTIVE =0
                                LEFT JOIN TINH t_tt
                                ON t_tt.TINH_ID    = dt.TINH_DANG_KY_ID
                                AND t_tt.IS_ACTIVE =0
                                LEFT JOIN HUYEN h_tt
                                ON h_tt.HUYEN_ID   = dt.HUYEN_DANG_KY_ID
                                AND h_tt.IS_ACTIVE =0
                                LEFT JOIN XA x_tt
                                ON x_tt.XA_ID      = dt.XA_DANG_KY_ID
                                AND x_tt.IS_ACTIVE =0
                                LEFT JOIN THON_AP ta_tt
                                ON ta_tt.THON_AP_ID = dt.THON_AP_DANG_KY_ID
                                AND ta_tt.IS_ACTIVE =0
                                LEFT JOIN COSOTIEMCHUNG cstc
                                ON cstc.COSO_ID    = dt.CO_SO_ID
                                AND cstc.IS_ACTIVE =0
                                LEFT JOIN DOI_TUONG_THEO_DOI dttd
                                ON dttd.DOI_TUONG_ID = dt.DOI_TUONG_2_ID
                                AND dttd.IS_ACTIVE   =0
                                LEFT JOIN THUE_BAO tb
                                ON tb.THUE_BAO_ID      = dttd.THUE_BAO_ID
                                AND tb.IS_ACTIVE       =0
                                WHERE dt.IS_ACTIVE     =0
                                AND tb.THUE_BAO_ID     = :UserId
                                AND dttd.DANG_THEO_DOI IN :TheoDoi
                                UNION
                                SELECT NULL AS doi_tuong_id,
                                    NULL ma_doi_tuong,
                                    dtt.HO_TEN ,
                                    TO_CHAR(dtt.NGAY_SINH, 'dd/mm/yyyy') ngay_sinh ,
                                    dtt.gioi_tinh,
                                    dtoc.dan_toc_id, dtoc.ten_dan_toc,
                                    dtt.SO_DIEN_THOAI dien_thoai,
                                    dtt.quan_he AS nguoi_cham_soc,
                                    NULL        AS ten_me,
                                    NULL        AS dien_thoai_me,
                                    NULL        AS nam_sinh_me,
                                    NULL        AS cmt_me,
                                    NULL        AS ten_bo,
                                    NULL        AS dien_thoai_bo,
                                    NULL        AS nam_sinh_bo,
                                    NULL        AS cmt_bo,
                                    NULL        AS ten_nguoi_bao_ho,
                                    NULL        AS dien_thoai_nguoi_bao_ho,
                                    NULL        AS nam_sinh_nguoi_bao_ho,
                                    NULL        AS cmt_nguoi_bao_ho,
                                    NULL        AS co_so_id,
                                    NULL        AS ten_co_so ,
                                    t.TINH_ID ho_khau_tinh_id,
                                    h.HUYEN_ID ho_khau_huyen_id,
                                    x.XA_ID ho_khau_xa_id ,
                                    ta.THON_AP_ID ho_khau_thon_ap_id,
                                    t.TENTINH ho_khau_tinh ,
                                    h.TENHUYEN ho_khau_huyen,
                                    x.TENXA ho_khau_xa,
                                    ta.TEN_THON_AP ho_khau_thon_ap,
                                    dtt.DIA_CHI ho_khau_dia_chi ,
                                    t.TINH_ID      AS tam_tru_tinh_id,
                                    h.HUYEN_ID     AS tam_tru_huyen_id,
                                    x.XA_ID        AS tam_tru_xa_id ,
                                    ta.THON_AP_ID  AS tam_tru_thon_ap_id,
                                    t.TENTINH      AS tam_tru_tinh,
                                    h.TENHUYEN     AS tam_tru_huyen,
                                    x.TENXA        AS tam_tru_xa,
                                    ta.TEN_THON_AP AS tam_tru_thon_ap,
                                    dtt.DIA_CHI    AS tam_tru_dia_chi,
                                    NULL           AS theo_doi ,
                                    NULL           AS hien_thi_mac_dinh ,
                                    NULL           AS avatar,
                                    NULL           AS asavatar_id,
                                    NULL           AS avatar_file_type
                                FROM THUE_BAO tb
                                JOIN STC_DOI_TUONG_TAM dtt
                                ON tb.THUE_BAO_ID = dtt.THUE_BAO_ID
                                LEFT JOIN DAN_TOC dtoc
                                ON dtoc.DAN_TOC_ID = dtt.DAN_TOC
                                AND dtoc.IS_ACTIVE =0
                                LEFT JOIN TINH t
                                ON t.TINH_ID    = dtt.TINH_DANG_KY
                                AND t.IS_ACTIVE =0
                                LEFT JOIN HUYEN h
                                ON h.HUYEN_ID   = dtt.HUYEN_DANG_KY
                                AND h.IS_ACTIVE =0
                                LEFT JOIN XA x
                                ON x.XA_ID      = dtt.XA_DANG_KY
                                AND x.IS_ACTIVE =0
                                LEFT JOIN THON_AP ta
                                ON ta.THON_AP_ID   = dtt.THON_AP_DANG_KY
                                AND ta.IS_ACTIVE   =0
                                WHERE tb.IS_ACTIVE = 0 AND dtt.TRANG_THAI = 0
                                AND tb.THUE_BAO_ID = :UserId";

            var p = new DynamicParameters();
            // The array fills the IN :TheoDoi list. For example, {1} returns only followed links
            // from the first branch, while {0, 1} returns both states. The second branch ignores
            // this parameter.
            p.Add("TheoDoi", theo_doi);
            p.Add("UserId", thueBaoId);
            // The DIA_CHI_URL app setting must exist. If it is missing, the indexer returns null
            // and ToString throws before any query runs.
            p.Add("ServerUrl", ConfigurationManager.AppSettings["DIA_CHI_URL"].ToString());


            // This Dapper connection is separate from the EF context used by most other methods
            // here, so the query takes no part in any pending context changes.
            using (IDbConnection conn = GetDbConnection())
            {
                conn.Open();

                // The arguments are transaction null, buffered true, and default timeout and
                // command type. Buffering reads every row before the connection is closed on the
                // next line, so the returned list stays usable.
                var result = conn.Query<CommonBusiness.API.DoiTuongChiTiet_TheoDoi>(sql, p, null, true, null, null);

                conn.Close();
                return result.AsList();
            }
        }

        /// <summary>
        /// Returns the distinct DOI_TUONG_2 ids that thueBaoId may follow: either those already
        /// linked and followed under tenDangNhap, or those whose phone matches tenDangNhap while no
        /// followed link exists. The extra join conditions keep other accounts' links out. For
        /// example, an unlinked person whose SO_DIEN_THOAI equals tenDangNhap gets null tb columns
        /// and qualifies through the phone branch. The method returns null on any error, which
        /// differs from an empty list.
        /// </summary>
        public List<decimal> GetDsThanhVienCoTheTheoDoi(string tenDangNhap, decimal thueBaoId)
        {
            string sql = @"SELECT DISTINCT dt.DOI_TUONG_2_ID doi_tuong_id
                            FROM DOI_TUONG_2 dt
                            LEFT JOIN DOI_TUONG_THEO_DOI dttd
                            ON dttd.DOI_TUONG_ID = dt.DOI_TUONG_2_ID
                            AND dttd.IS_ACTIVE   =0
                            AND dttd.THUE_BAO_ID = :pTHUE_BAO_ID1
                            LEFT JOIN THUE_BAO tb
                            ON tb.THUE_BAO_ID      = dttd.THUE_BAO_ID
                            AND tb.IS_ACTIVE       =0
                            AND tb.TEN_DANG_NHAP   = :ten_dang_nhap0
                            WHERE dt.IS_ACTIVE     =0
                            AND ((tb.TEN_DANG_NHAP = :ten_dang_nhap1
                            AND dttd.DANG_THEO_DOI =1)
                            OR ((dt.SO_DIEN_THOAI  = :ten_dang_nhap2
                            OR (
                              CASE dt.NGUOI_CHAM_SOC
                                WHEN 1
                                THEN dt.DIEN_THOAI_ME
                                WHEN 2
                                THEN dt.DIEN_THOAI_BO
                                ELSE dt.DIEN_THOAI_NGUOI_BAO_HO
                              END)                  = :ten_dang_nhap3 )
                            AND ( tb.TEN_DANG_NHAP IS NULL
                            OR dttd.DANG_THEO_DOI   =0)) )";
            // The same tenDangNhap value is passed four times under separate names, one for each
            // placeholder. The list order matches the order in which the placeholders appear in
            // the SQL text.
            List<OracleParameter> ps = new List<OracleParameter>();
            ps.Add(new OracleParameter("pTHUE_BAO_ID1", thueBaoId));
            ps.Add(new OracleParameter("ten_dang_nhap0", tenDangNhap));
            ps.Add(new OracleParameter("ten_dang_nhap1", tenDangNhap));
            ps.Add(new OracleParameter("ten_dang_nhap2", tenDangNhap));
            ps.Add(new OracleParameter("ten_dang_nhap3", tenDangNhap));
            try
            {
                // Each row's single doi_tuong_id column is read as a decimal.
                return context.Database.SqlQuery<decimal>(sql, ps.ToArray()).ToList();
            }
            catch (Exception e)
            {
                return null;
            }
        }

        /// <summary>
        /// Loads one person's detail row, with its address names, facility name and avatar URL, and
        /// requires an active link to that person with DANG_THEO_DOI = 1. The result has three
        /// outcomes: the first row found, an empty DoiTuongChiTiet_TheoDoi when no row matches, or
        /// null when the query fails. Callers must treat an empty object and null differently.
        /// </summary>
        public CommonBusiness.API.DoiTuongChiTiet_TheoDoi GetThongTinChiTietThanhVienTheoDoi(string ten_dang_nhap, decimal doi_tuong_id)
        {
            List<OracleParameter> ps = new List<OracleParameter>();
            string sql = @"SELECT dt.DOI_TUONG_2_ID doi_tuong_id,
                            dt.MA_DOI_TUONG ma_doi_tuong,
                            dt.HO_TEN ,
                            TO_CHAR(dt.NGAY_SINH, 'dd/mm/yyyy') ngay_sinh ,
                            dt.GIOI_TINH gioi_tinh,
                            dtoc.TEN_DAN_TOC dan_toc,
                            dt.SO_DIEN_THOAI dien_thoai,
                            dt.nguoi_cham_soc,
                            dt.ten_me,
                            dt.dien_thoai_me,
                            dt.nam_sinh_me,
                            dt.cmt_me,
                            dt.ten_bo,
                            dt.dien_thoai_bo,
                            dt.nam_sinh_bo,
                            dt.cmt_bo,
                            dt.ten_nguoi_bao_ho,
                            dt.dien_thoai_nguoi_bao_ho,
                            dt.nam_sinh_nguoi_bao_ho,
                            dt.cmt_nguoi_bao_ho,
                            dt.CO_SO_ID co_so_id,
                            cstc.TENCOSO ten_co_so ,
                            t.TINH_ID ho_khau_tinh_id,
                            h.HUYEN_ID ho_khau_huyen_id,
                            x.XA_ID ho_khau_xa_id ,
                            ta.THON_AP_ID ho_khau_thon_ap_id ,
                            t.TENTINH ho_khau_tinh ,
                            h.TENHUYEN ho_khau_huyen,
                            x.TENXA ho_khau_xa,
                            ta.TEN_THON_AP ho_khau_thon_ap,
                            dt.DIA_CHI ho_khau_dia_chi ,
                            t_tt.TINH_ID tam_tru_tinh_id,
                            h_tt.HUYEN_ID tam_tru_huyen_id,
                            x_tt.XA_ID tam_tru_xa_id ,
                            ta_tt.THON_AP_ID tam_tru_thon_ap_id,
                            t_tt.TENTINH tam_tru_tinh,
                            h_tt.TENHUYEN tam_tru_huyen,
                            x_tt.TENXA tam_tru_xa,
                            ta_tt.TEN_THON_AP tam_tru_thon_ap,
                            dt.DIA_CHI_DANG_KY tam_tru_dia_chi ,
                            (
                            CASE
                            WHEN dttd.DANG_THEO_DOI=1
                            THEN 1
                            ELSE 0
                            END ) theo_doi ,
                            TO_CHAR( dttd.HIEN_THI_MAC_DINH) hien_thi_mac_dinh ,
                            TO_CHAR(
                            CASE
                            WHEN dttd.AVATAR_URL IS NOT NULL
                            THEN :ServerUrl
                                || dttd.AVATAR_URL
                            ELSE dttd.AVATAR_URL
                            END) avatar
                        FROM DOI_TUONG_2 dt
                        LEFT JOIN DAN_TOC dtoc
                        ON dtoc.DAN_TOC_ID = dt.DAN_TOC_ID
                        AND dtoc.IS_ACTIVE =0
                        LEFT JOIN TINH t
                        ON t.TINH_ID    = dt.TINH_ID
                        AND t.IS_ACTIVE =0
                        LEFT JOIN HUYEN h
                        ON h.HUYEN_ID   = dt.HUYEN_ID
                        AND h.IS_ACTIVE =0
                        LEFT JOIN XA x
                        ON x.XA_ID      = dt.XA_ID
                        AND x.IS_ACTIVE =0
                        LEFT JOIN THON_AP ta
                        ON ta.THON_AP_ID = dt.THON_AP_ID
                        AND ta.IS_ACTIVE =0
                        LEFT JOIN TINH t_tt
                        ON t_tt.TINH_ID    = dt.TINH_DANG_KY_ID
                        AND t_tt.IS_ACTIVE =0
                        LEFT JOIN HUYEN h_tt
                        ON h_tt.HUYEN_ID   = dt.HUYEN_DANG_KY_ID
                        AND h_tt.IS_ACTIVE =0
                        LEFT JOIN XA x_tt
                        ON x_tt.XA_ID      = dt.XA_DANG_KY_ID
                        AND x_tt.IS_ACTIVE =0
                        LEFT JOIN THON_AP ta_tt
                        ON ta_tt.THON_AP_ID = dt.THON_AP_DANG_KY_ID
                        AND ta_tt.IS_ACTIVE =0
                        LEFT JOIN COSOTIEMCHUNG cstc
                        ON cstc.COSO_ID    = dt.CO_SO_ID
                        AND cstc.IS_ACTIVE =0
                        LEFT JOIN DOI_TUONG_THEO_DOI dttd
                        ON dttd.DOI_TUONG_ID = dt.DOI_TUONG_2_ID
                        AND dttd.IS_ACTIVE   =0
                        LEFT JOIN THUE_BAO tb
                        ON tb.THUE_BAO_ID     = dttd.THUE_BAO_ID
                        AND tb.IS_ACTIVE      =0
                        WHERE dt.IS_ACTIVE    =0
                        AND dt.DOI_TUONG_2_ID =:doi_tuong_id
                        AND dttd.DANG_THEO_DOI=1";

            // The parameters are added in the order their placeholders appear in the SQL:
            // :ServerUrl, then :doi_tuong_id. As in GetDanhSachThanhVienTheoDoi, the DIA_CHI_URL
            // setting must exist or the line throws.
            ps.Add(new OracleParameter("ServerUrl", ConfigurationManager.AppSettings["DIA_CHI_URL"].ToString()));

            ps.Add(new OracleParameter("doi_tuong_id", doi_tuong_id));
            try
            {
                CommonBusiness.API.DoiTuongChiTiet_TheoDoi doituongCt = context.Database.SqlQuery<CommonBusiness.API.DoiTuongChiTiet_TheoDoi>(sql, ps.ToArray()).FirstOrDefault();
                if (doituongCt != null)
                {
                    return doituongCt;
                }
                return new CommonBusiness.API.DoiTuongChiTiet_TheoDoi();
            }
            catch (Exception e)
            {
                return null;
            }
        }

        /// <summary>
        /// Counts whether doi_tuong_id has any of its four phone columns equal to ten_dang_nhap,
        /// giving 0 or 1 because the id is fixed and DISTINCT is applied. Unlike the CASE rule
        /// above, this ignores NGUOI_CHAM_SOC. For example, a matching DIEN_THOAI_BO counts even
        /// when NGUOI_CHAM_SOC is 1. The method returns -1 on any error.
        /// </summary>
        public int GetDoiTuongThuocThanhVienThueBao(string ten_dang_nhap, decimal doi_tuong_id)
        {
            List<OracleParameter> ps = new List<OracleParameter>();
            string sql = @"SELECT DISTINCT dt.DOI_TUONG_2_ID doi_tuong_id 
                            FROM DOI_TUONG_2 dt
                            WHERE dt.IS_ACTIVE=0
                            AND (dt.SO_DIEN_THOAI = :ten_dang_nhap1 OR dt.DIEN_THOAI_ME = :ten_dang_nhap2 OR dt.DIEN_THOAI_BO = :ten_dang_nhap3 OR dt.DIEN_THOAI_NGUOI_BAO_HO = :ten_dang_nhap4)
                            AND dt.DOI_TUONG_2_ID =:doi_tuong_id";

            ps.Add(new OracleParameter("ten_dang_nhap1", ten_dang_nhap));
            ps.Add(new OracleParameter("ten_dang_nhap2", ten_dang_nhap));
            ps.Add(new OracleParameter("ten_dang_nhap3", ten_dang_nhap));
            ps.Add(new OracleParameter("ten_dang_nhap4", ten_dang_nhap));
            ps.Add(new OracleParameter("doi_tuong_id", doi_tuong_id));

            try
            {
                // The rows are mapped to CommonBusiness.DoiTuong only to be counted; none of their
                // fields are read.
                int count = context.Database.SqlQuery<CommonBusiness.DoiTuong>(sql, ps.ToArray()).ToList().Count();
                return count;
            }
            catch (Exception e)
            {
                return -1;
            }
        }

        /// <summary>
        /// Picks the followed, active link of thue_bao_id whose person has the latest NGAY_SINH.
        /// Oracle sorts nulls first under DESC by default, so a person with no birth date is
        /// returned ahead of everyone else. The result is null when there are no rows or the query
        /// fails.
        /// </summary>
        public DOI_TUONG_THEO_DOI GetDoiTuongThuocThanhVienThueBaoNhoTuoiNhat(decimal thue_bao_id)
        {
            List<OracleParameter> ps = new List<OracleParameter>();
            
            string sql = @"SELECT  dttd.*
                            FROM DOI_TUONG_2 dt
                            JOIN DOI_TUONG_THEO_DOI dttd ON dttd.DOI_TUONG_ID = dt.DOI_TUONG_2_ID
                            WHERE dt.IS_ACTIVE=0 AND dttd.IS_ACTIVE =0
                            AND dttd.THUE_BAO_ID =:thue_bao_id  AND dttd.DANG_THEO_DOI =1
                            ORDER BY dt.NGAY_SINH DESC
                            ";



            ps.Add(new OracleParameter("thue_bao_id", thue_bao_id));

            try
            {
                DOI_TUONG_THEO_DOI doituongTD = context.Database.SqlQuery<DOI_TUONG_THEO_DOI>(sql, ps.ToArray()).FirstOrDefault();
                return doituongTD;
            }
            catch (Exception e)
            {
                return null;
            }
        }

        /// <summary>
        /// Does the same insert-or-update as Save, then returns DOI_TUONG_THEO_DOI_ID as the entity
        /// holds it after repository.Save(). For a new row, that value stays 0 unless saving
        /// assigns the key. Failures are rethrown as a plain Exception with the message only.
        /// </summary>
        public decimal SaveSuccess(DOI_TUONG_THEO_DOI dttd)
        {
            try
            {
                if (dttd.DOI_TUONG_THEO_DOI_ID == 0)
                {
                    repository.Insert(dttd);
                }
                else
                {
                    repository.Update(dttd);
                }

                repository.Save();

                return dttd.DOI_TUONG_THEO_DOI_ID;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Returns the followed link (DANG_THEO_DOI = 1) between the active THUE_BAO with this
        /// TEN_DANG_NHAP and DoiTuongID, or null when there is none. Unlike most readers here, it
        /// has no try/catch, so database errors reach the caller.
        /// </summary>
        public DOI_TUONG_THEO_DOI GetByTenDangNhapVaDoiTuongID(decimal DoiTuongID, string TenDangNhap)
        {
            List<Oracle.ManagedDataAccess.Client.OracleParameter> ps = new List<OracleParameter>();

            StringBuilder sql = new StringBuilder();

            sql.Append("SELECT dt.DOI_TUONG_THEO_DOI_ID, dt.DOI_TUONG_ID, dt.THUE_BAO_ID, dt.HIEN_THI_MAC_DINH, dt.IS_ACTIVE, dt.AVATAR_URL, dt.DANG_THEO_DOI ");
            sql.Append(" FROM DOI_TUONG_THEO_DOI dt");
            // The IS_ACTIVE enum value is written into the SQL text as a number rather than bound
            // as a parameter. Only the two user-supplied values go through OracleParameter.
            sql.Append(" JOIN THUE_BAO tb on tb.THUE_BAO_ID = dt.THUE_BAO_ID AND tb.TEN_DANG_NHAP = :pTEN_DANG_NHAP AND tb.IS_ACTIVE = " + (short)IS_ACTIVE.ACTIVED );
            sql.Append(" WHERE dt.IS_ACTIVE = " + (short)IS_ACTIVE.ACTIVED );
            sql.Append(" AND dt.DOI_TUONG_ID = :pDOI_TUONG_ID ");
            sql.Append(" AND dt.DANG_THEO_DOI = 1 ");
            ps.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("pTEN_DANG_NHAP", TenDangNhap));
            ps.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("pDOI_TUONG_ID", DoiTuongID));
            return context.Database.SqlQuery<DOI_TUONG_THEO_DOI>(sql.ToString(), ps.ToArray()).FirstOrDefault();
        }

        /// <summary>
        /// Rewrites HIEN_THI_MAC_DINH on every active link of the account with this TEN_DANG_NHAP,
        /// whether followed or not: TRUE for DoiTuongMacDinhID and FALSE for all others. For
        /// example, links to persons 5, 7 and 9 with id 7 leave only 7 TRUE; an id matching none
        /// sets all to FALSE. It returns the affected row count, or 0 on error, which looks the
        /// same as an account with no links.
        /// </summary>
        public int ThayDoiTheoDoiMacDinh(decimal DoiTuongMacDinhID, string TenDangNhap)
        {
            try
            {
                List<Oracle.ManagedDataAccess.Client.OracleParameter> ps = new List<OracleParameter>();

                StringBuilder sql = new StringBuilder();
                // Oracle updates through a join view only when the updated table stays
                // key-preserved, so this form depends on each DOI_TUONG_THEO_DOI row joining at
                // most one THUE_BAO row.
                sql.Append("UPDATE ( ");
                sql.Append(" SELECT dt.DOI_TUONG_THEO_DOI_ID, dt.HIEN_THI_MAC_DINH, dt.DOI_TUONG_ID, tb.TEN_DANG_NHAP ");
                sql.Append(" FROM DOI_TUONG_THEO_DOI dt");
                sql.Append(" JOIN THUE_BAO tb on tb.THUE_BAO_ID = dt.THUE_BAO_ID AND tb.TEN_DANG_NHAP = :pTEN_DANG_NHAP AND tb.IS_ACTIVE = " + (short)IS_ACTIVE.ACTIVED );
                sql.Append(" WHERE dt.IS_ACTIVE = " + (short)IS_ACTIVE.ACTIVED );
                sql.Append(" ) t");
                sql.Append(" SET t.HIEN_THI_MAC_DINH = ( ");
                sql.Append(" CASE WHEN  t.DOI_TUONG_ID = :pDOI_TUONG_ID ");
                sql.Append("  THEN " + (short)BOOLEAN_TYPE.TRUE);
                sql.Append("  ELSE  " + (short)BOOLEAN_TYPE.FALSE);
                sql.Append(" END )");
                ps.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("pTEN_DANG_NHAP", TenDangNhap));
                ps.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("pDOI_TUONG_ID", DoiTuongMacDinhID));
                return context.Database.ExecuteSqlCommand(sql.ToString(), ps.ToArray());
            }
            catch (Exception ex)
            {
                return 0;
            }
        }

        /// <summary>
        /// Returns every active link of the account, followed or not, through EF rather than raw
        /// SQL.
        /// </summary>
        public List<DOI_TUONG_THEO_DOI> GetDsDoiTuongTheoDoiByThueBao(decimal thueBaoId)
        {

            return context.DOI_TUONG_THEO_DOI.Where(o => o.THUE_BAO_ID == thueBaoId && o.IS_ACTIVE == (int)IS_ACTIVE.ACTIVED).ToList();
        }

        /// <summary>
        /// Like GetDoiTuongThuocThanhVienThueBaoNhoTuoiNhat, this returns the link whose person was
        /// born latest, with null birth dates first. It differs in two ways: it does not require
        /// DANG_THEO_DOI = 1, and it selects an explicit column list. It returns null when there is
        /// no link or on error.
        /// </summary>
        public DOI_TUONG_THEO_DOI GetThanhVienTheoDoiMacDinhNhoTuoiNhat(decimal thueBaoId)
        {
               StringBuilder sql  =  new StringBuilder();
                sql.Append("SELECT dttd.DOI_TUONG_THEO_DOI_ID, ");
                sql.Append("  dttd.DOI_TUONG_ID, ");
                sql.Append("  dttd.THUE_BAO_ID, ");
                sql.Append("  dttd.HIEN_THI_MAC_DINH, ");
                sql.Append("  dttd.IS_ACTIVE, ");
                sql.Append("  dttd.AVATAR_URL, ");
                sql.Append("  dttd.DANG_THEO_DOI ");
                sql.Append("FROM DOI_TUONG_THEO_DOI dttd ");
                sql.Append("JOIN DOI_TUONG_2 dt ");
                sql.Append("ON dttd.DOI_TUONG_ID   = dt.DOI_TUONG_2_ID ");
                sql.Append("WHERE dttd.THUE_BAO_ID = :pThueBaoId ");
                sql.Append("AND dttd.IS_ACTIVE     = " + (int)IS_ACTIVE.ACTIVED + " ");
                sql.Append("AND dt.IS_ACTIVE       = " + (int)IS_ACTIVE.ACTIVED + " "); 
                sql.Append("ORDER BY dt.NGAY_SINH DESC");

               List<Oracle.ManagedDataAccess.Client.OracleParameter> ps = new List<OracleParameter>();
               ps.Add(new OracleParameter("pThueBaoId", thueBaoId));
               try
               {
                   DOI_TUONG_THEO_DOI doituongTD = context.Database.SqlQuery<DOI_TUONG_THEO_DOI>(sql.ToString(), ps.ToArray()).FirstOrDefault();
                   return doituongTD;
               }
               catch (Exception e)
               {
                   return null;
               }
        }

        /// <summary>
        /// Sets HIEN_THI_MAC_DINH to TRUE on the one row with this id, without clearing the flag on
        /// the account's other links and without checking IS_ACTIVE. Call ThayDoiTheoDoiMacDinh
        /// instead when the other rows must become FALSE. Errors are not caught here.
        /// </summary>
        public void SetThanhVienTheoDoiMacDinhByID(decimal doiTuongTheoDoiId)
        {
            StringBuilder sql = new StringBuilder();
            sql.Append("UPDATE DOI_TUONG_THEO_DOI ");
            sql.Append("SET HIEN_THI_MAC_DINH       = " + (int)BOOLEAN_TYPE.TRUE + " ");
            sql.Append("WHERE DOI_TUONG_THEO_DOI_ID = :pDOI_TUONG_THEO_DOI_ID ");
            List<OracleParameter> ps = new List<OracleParameter>();
            ps.Add(new OracleParameter("pDOI_TUONG_THEO_DOI_ID", doiTuongTheoDoiId));

            context.Database.ExecuteSqlCommand(sql.ToString(), ps.ToArray());
        }

        /// <summary>
        /// Returns the first active link for the pair, or null when none exists, whatever its
        /// DANG_THEO_DOI value.
        /// </summary>
        public DOI_TUONG_THEO_DOI GetDoiTuongTheoDoiByThueBaoVaDoiTuongID(decimal thueBaoId, decimal doiTuongId)
        {
            return context.DOI_TUONG_THEO_DOI.Where(o => o.THUE_BAO_ID == thueBaoId
                && o.DOI_TUONG_ID == doiTuongId
                && o.IS_ACTIVE == (int)IS_ACTIVE.ACTIVED).FirstOrDefault();
        }

        /// <summary>
        /// Counts active links between the account and the person, followed or not. Any error is
        /// logged and turned into 0, which callers cannot tell apart from "no link".
        /// </summary>
        public int KiemTraDoiTuongCuaThueBao(decimal thue_bao_id, decimal doi_tuong_id)
        {
            List<Oracle.ManagedDataAccess.Client.OracleParameter> ps = new List<OracleParameter>();
            string sql = @"SELECT Count(*) FROM DOI_TUONG_THEO_DOI where THUE_BAO_ID = :P_THUE_BAO_ID and DOI_TUONG_ID = :P_DOI_TUONG_ID and IS_ACTIVE = 0 ";

            ps.Add(new OracleParameter("P_THUE_BAO_ID", thue_bao_id));
            ps.Add(new OracleParameter("P_DOI_TUONG_ID", doi_tuong_id));

            try
            {
                return context.Database.SqlQuery<int>(sql, ps.ToArray()).FirstOrDefault();
            }
            catch (Exception ex)
            {
                log.Error(ex);
                return 0;
            }
        }

        /// <summary>
        /// Copies each entry of dsNguoiChamSoc into the DOI_TUONG_2 columns for its QUAN_HE:
        /// father, mother or guardian. A later entry with the same relation overwrites an earlier
        /// one, and the last entry with MAC_DINH TRUE decides NGUOI_CHAM_SOC. For example, [ME with
        /// MAC_DINH TRUE, BO with MAC_DINH FALSE] fills both parents' columns and sets
        /// NGUOI_CHAM_SOC to ME. An empty list changes nothing but still reaches Update and Save.
        /// </summary>
        public void CapNhatThongTinNguoiChamSoc(decimal doiTuongId, List<NGUOI_CHAM_SOC> dsNguoiChamSoc)
        {
            var doituong = context.DOI_TUONG_2.Where(d => d.DOI_TUONG_2_ID == doiTuongId && d.IS_ACTIVE == (int)IS_ACTIVE.ACTIVED).FirstOrDefault();

            if (doituong != null)
            {
                foreach (NGUOI_CHAM_SOC ncs in dsNguoiChamSoc)
                {
                    if (ncs.QUAN_HE == (int)NGUOI_CHAM_SOC_QUAN_HE.BO) 
                    {
                        // Lưu vào thông tin bố
                        doituong.TEN_BO = ncs.HO_TEN;
                        // The _EN column receives the name as converted by
                        // CommonConvert.ConvertToUnSign, kept alongside the original HO_TEN.
                        doituong.TEN_BO_EN = CommonConvert.ConvertToUnSign(ncs.HO_TEN);
                        doituong.CMT_BO = ncs.CMND;
                        // NAM_SINH is narrowed to short?. A value outside the short range is not
                        // checked here.
                        doituong.NAM_SINH_BO = (short?)ncs.NAM_SINH;
                        doituong.DIEN_THOAI_BO = ncs.SO_DIEN_THOAI;
                        if (ncs.MAC_DINH == (int)BOOLEAN_TYPE.TRUE)
                            doituong.NGUOI_CHAM_SOC = (short?)NGUOI_CHAM_SOC_QUAN_HE.BO;
                    }
                    else if (ncs.QUAN_HE == (int)NGUOI_CHAM_SOC_QUAN_HE.ME)
                    {
                        // Lưu vào thông tin mẹ
                        doituong.TEN_ME = ncs.HO_TEN;
                        doituong.TEN_ME_EN = CommonConvert.ConvertToUnSign(ncs.HO_TEN);
                        doituong.CMT_ME = ncs.CMND;
                        doituong.NAM_SINH_ME = (short?)ncs.NAM_SINH;
                        doituong.DIEN_THOAI_ME = ncs.SO_DIEN_THOAI;
                        if (ncs.MAC_DINH == (int)BOOLEAN_TYPE.TRUE)
                            doituong.NGUOI_CHAM_SOC = (short?)NGUOI_CHAM_SOC_QUAN_HE.ME;
                    }
                    else if (ncs.QUAN_HE == (int)NGUOI_CHAM_SOC_QUAN_HE.NGUOI_BAO_HO)
                    {
                        // Lưu vào thông tin người bảo hộ 
                        doituong.TEN_NGUOI_BAO_HO = ncs.HO_TEN;
                        doituong.TEN_NGUOI_BAO_HO_EN = CommonConvert.ConvertToUnSign(ncs.HO_TEN);
                        doituong.CMT_NGUOI_BAO_HO = ncs.CMND;
                        doituong.NAM_SINH_NGUOI_BAO_HO = (short?)ncs.NAM_SINH;
                        doituong.DIEN_THOAI_NGUOI_BAO_HO = ncs.SO_DIEN_THOAI;
                        if (ncs.MAC_DINH == (int)BOOLEAN_TYPE.TRUE)
                            doituong.NGUOI_CHAM_SOC = (short?)NGUOI_CHAM_SOC_QUAN_HE.NGUOI_BAO_HO;
                    }
                    else
                    {
                        // An unknown QUAN_HE stops the loop before Update and Save. Fields already
                        // assigned from earlier entries stay changed on the loaded entity but are
                        // not saved by this call.
                        throw new UserFriendlyException("Mối quan hệ không hợp lệ. Giá trị: " + ncs.QUAN_HE);
                    }
                }
            }

            // The entity loaded through this class's context is passed to DoiTuong2Business for
            // Update and then Save. That business object is obtained through GetBusiness.
            DoiTuong2Business doiTuong2Business = this.GetBusiness<DoiTuong2Business>();
            doiTuong2Business.Update(doituong);
            doiTuong2Business.Save();
        }

        /// <summary>
        /// Stores imageBytes as a new BINARY_OBJECT row and returns its id. It returns 0 if the
        /// insert did not affect exactly one row, and rethrows any error as a plain Exception with
        /// the message only.
        /// </summary>
        public decimal ThemMoiBinaryObject(byte[] imageBytes)
        {
            try
            {
                using (IDbConnection conn = GetDbConnection())
                {
                    conn.Open();

                    // The id is drawn from BINARY_OBJECT_SEQ before the insert so it can be
                    // returned without reading the row back. If the insert then fails, that
                    // sequence value is used up.
                    decimal binary_object_id = conn.QueryFirst<decimal>(@"SELECT BINARY_OBJECT_SEQ.nextval FROM DUAL");

                    string sql = @" INSERT INTO BINARY_OBJECT (BINARY_OBJECT_ID,
                                                        DATA)
                                                 VALUES (:BINARY_OBJECT_ID,
                                                        :DATA)  ";

                    var p = new DynamicParameters();
                    p.Add("BINARY_OBJECT_ID", binary_object_id);
                    p.Add("DATA", imageBytes);

                    int result = conn.Execute(sql, p);

                    conn.Close();

                    if (result == 1)
                    {
                        return binary_object_id;
                    }

                    return 0;
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Writes avatar_id, avatar_file_type and avatar_url onto one link row by its id; call it
        /// after ThemMoiBinaryObject has produced avatar_id. Oracle stores the default "" as NULL,
        /// so omitting avatar_url makes the avatar column in the list queries come back null. The
        /// affected row count is not checked, so an unknown id does nothing and reports nothing.
        /// </summary>
        public void UpdateDoiTuongTheoDoi(decimal doi_tuong_theo_doi_id, decimal avatar_id,string avatar_file_type , string avatar_url = "")
        {
            try
            {
                using (IDbConnection conn = GetDbConnection())
                {
                    conn.Open();
                    string sql = @" UPDATE DOI_TUONG_THEO_DOI SET avatar_id =:avatar_id, avatar_file_type =:avatar_file_type, avatar_url =:avatar_url where doi_tuong_theo_doi_id = :doi_tuong_theo_doi_id  ";

                    var p = new DynamicParameters();
                    p.Add("avatar_id", avatar_id);
                    p.Add("avatar_file_type", avatar_file_type);
                    p.Add("avatar_url", avatar_url);
                    p.Add("doi_tuong_theo_doi_id", doi_tuong_theo_doi_id);

                    int result = conn.Execute(sql, p);
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Replaces DATA for an existing BINARY_OBJECT id, keeping the id that link rows already
        /// reference. An id with no row updates nothing, and that is not reported.
        /// </summary>
        public void UpdateBinaryObject(decimal binary_object_id, byte[] imageBytes)
        {
            try
            {
                using (IDbConnection conn = GetDbConnection())
                {
                    conn.Open();
                    string sql = @" Update BINARY_OBJECT SET  DATA = :DATA WHERE BINARY_OBJECT_ID = :BINARY_OBJECT_ID ";

                    var p = new DynamicParameters();
                    p.Add("DATA", imageBytes);
                    p.Add("BINARY_OBJECT_ID", binary_object_id);

                    int result = conn.Execute(sql, p);

                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Returns the raw DATA bytes, not a text encoding, of the avatar on an active link. All
        /// three values must match that link: person, avatar_id and avatar_file_type. It returns
        /// the first match, or null when none exists or when the query fails, in which case the
        /// error is logged first.
        /// </summary>
        public byte[] getImageBase64(decimal doi_tuong_id, decimal avatar_id, string avatar_file_type)
        {
            List<OracleParameter> ps = new List<OracleParameter>();
            string sql = @"SELECT
                                b.DATA
                            FROM DOI_TUONG_THEO_DOI a INNER JOIN BINARY_OBJECT b
                            on a.AVATAR_ID = b.BINARY_OBJECT_ID
                            where a.doi_tuong_id = :P_DOI_TUONG_ID
                            and a.avatar_id = :P_AVATAR_ID
                            and a.avatar_file_type = :P_AVATAR_FILE_TYPE
                            and a.is_active = 0 ";

            ps.Add(new OracleParameter("P_DOI_TUONG_ID", doi_tuong_id));
            ps.Add(new OracleParameter("P_AVATAR_ID", avatar_id));
            ps.Add(new OracleParameter("P_AVATAR_FILE_TYPE", avatar_file_type));

            try
            {
                return context.Database.SqlQuery<byte[]>(sql, ps.ToArray()).FirstOrDefault();
            }
            catch (Exception ex)
            {
                log.Error(ex);
                return null;
            }
        }
    }
}
