/*
 * Builds and runs two Oracle reports over the vaccination subjects in DOI_TUONG_2. The private
 * method assembles SQL text in a StringBuilder with a matching list of OracleParameter, composes a
 * readable registered address inside the SQL, and runs the query through the class's Entity
 * Framework context. The public method builds a Dapper query that joins each subject to their
 * completed shots, labelled either per vaccine or per antigen, with the shot date, the plan or
 * facility, and the vaccinator. In both, each optional filter adds its SQL fragment and its bound
 * value together, so the text and the parameters must always change in step.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Model.TCMR;
using Oracle.ManagedDataAccess.Client;
using Business.CommonBusiness;

namespace Business.Business
{
    /// <summary>
    /// Lịch sử tiêm mới
    /// </summary>
    public partial class LichSuTiem2Business : GenericBussiness<LICH_SU_TIEM_2>
    {
        /// <summary>
        /// Lists active subjects with their registered address and full-vaccination flag.
        /// Registered province, district, commune and hamlet ids, a birth-date range, gender and
        /// vaccination status can narrow the list, and each is applied only when its argument is
        /// set.
        /// </summary>
        private List<DoiTuong_TruyVanSoLieuTiemDayDu> GetDSDoiTuongTruyVanSoLieuTiem_TT(int LOAI_DIA_CHI, decimal? KHU_VUC_ID, decimal? TINH_ID, decimal? HUYEN_ID, decimal? XA_ID, decimal? THON_AP_ID, string TU_NGAY, string DEN_NGAY, int GIOI_TINH, int TINH_TRANG)
        {
            // Parameters are added in the same order as their placeholders appear in the text,
            // which keeps the two in step whether the provider binds by name or by position.
            List<OracleParameter> parames = new List<OracleParameter>();
            StringBuilder builder = new StringBuilder();

            // Joins the registered address parts with ", " and skips any null part. When
            // DIA_CHI_DANG_KY is set, it leads and every present hamlet, commune, district or
            // province name follows after a comma. Otherwise the first present name leads with no
            // comma. Example: a null street, null hamlet, commune "A", null district and province
            // "B" give "A, B". Because Oracle's || ignores NULL, a set DIA_CHI_DANG_KY with no
            // names gives just that text, and an all-null address gives NULL.
            string diaChi_TT = @" CASE WHEN dt2.DIA_CHI_DANG_KY IS NOT NULL THEN dt2.DIA_CHI_DANG_KY ||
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
            // Text columns go through to_char and the birth date is formatted as a dd/mm/yyyy
            // string, so the mapped model receives strings for these fields.
            builder.Append("SELECT to_char(dt2.MA_DOI_TUONG) MA_DOI_TUONG, to_char(dt2.HO_TEN) HO_TEN  ,dt2.GIOI_TINH, to_char(dt2.NGAY_SINH, 'dd/mm/yyyy') NGAY_SINH, to_char(dt2.SO_DIEN_THOAI) SO_DIEN_THOAI, ");
            builder.Append(diaChi_TT);
            builder.Append(" , dt2.TIEM_CHUNG_DAY_DU  ");
            builder.Append("FROM DOI_TUONG_2 dt2 ");
            // Each join puts IS_ACTIVE = 0 in its ON clause, so a missing or inactive lookup row
            // leaves that part null instead of dropping the subject.
            builder.Append("LEFT JOIN TINH t ON t.TINH_ID = dt2.TINH_ID AND t.IS_ACTIVE=0 ");
            builder.Append("LEFT JOIN VUNG_MIEN vm ON vm.VUNG_MIEN_ID = t.VUNG_MIEN  AND vm.IS_ACTIVE =0  ");
            builder.Append("LEFT JOIN HUYEN h ON h.HUYEN_ID = dt2.HUYEN_ID  AND h.IS_ACTIVE =0  ");
            builder.Append("LEFT JOIN XA x ON x.XA_ID = dt2.XA_ID AND x.IS_ACTIVE =0  ");
            builder.Append("LEFT JOIN THON_AP ta ON ta.THON_AP_ID = dt2.THON_AP_ID AND ta.IS_ACTIVE =0  ");
            // The _tt aliases follow the registered (DANG_KY) address ids, and these are the
            // tables the address expression and the location filters below use.
            builder.Append("LEFT JOIN TINH t_tt ON t_tt.TINH_ID = dt2.TINH_DANG_KY_ID AND t_tt.IS_ACTIVE =0  ");
            builder.Append("LEFT JOIN HUYEN h_tt ON h_tt.HUYEN_ID = dt2.HUYEN_DANG_KY_ID  AND h_tt.IS_ACTIVE =0  ");
            builder.Append("LEFT JOIN XA x_tt ON x_tt.XA_ID = dt2.XA_DANG_KY_ID AND x_tt.IS_ACTIVE =0  ");
            builder.Append("LEFT JOIN THON_AP ta_tt ON ta_tt.THON_AP_ID = dt2.THON_AP_DANG_KY_ID AND ta_tt.IS_ACTIVE =0  ");
            // Only subjects with IS_ACTIVE = 0 are listed, the same value the lookup joins
            // require.
            builder.Append("WHERE dt2.IS_ACTIVE=0  ");

            // Filtering on a column of the left-joined alias drops any subject whose registered
            // province has no active match once a province id is given. The same holds for the
            // district, commune and hamlet filters below.
            if (TINH_ID != null)
            {
                builder.Append(" AND t_tt.TINH_ID =:tinhId ");
                parames.Add(new OracleParameter("tinhId", TINH_ID));
            }
            if (HUYEN_ID != null)
            {
                builder.Append(" AND h_tt.HUYEN_ID =:huyenId ");
                parames.Add(new OracleParameter("huyenId", HUYEN_ID));
            }
            if (XA_ID != null)
            {
                builder.Append(" AND x_tt.XA_ID =:xaId ");
                parames.Add(new OracleParameter("xaId", XA_ID));
            }
            if (THON_AP_ID != null)
            {
                builder.Append(" AND ta_tt.THON_AP_ID =:thonAp ");
                parames.Add(new OracleParameter("thonAp", THON_AP_ID));
            }

            // Birth-date bounds are strings in day-month-year form parsed by to_date. trunc drops
            // any time part, so both bounds include their whole day. Exactly one of the three
            // branches runs when at least one bound is given, and none runs when both are null.
            if (TU_NGAY != null && DEN_NGAY != null)
            {
                builder.Append(" AND (trunc(dt2.NGAY_SINH) >= trunc(to_date(:tuNgay,'dd-MM-yyyy')) and trunc(dt2.NGAY_SINH) <= trunc(to_date(:denNgay,'dd-MM-yyyy'))) ");
                parames.Add(new OracleParameter("tuNgay", TU_NGAY));
                parames.Add(new OracleParameter("denNgay", DEN_NGAY));
            }

            if (TU_NGAY != null && DEN_NGAY == null)
            {
                builder.Append(" AND trunc(dt2.NGAY_SINH) >= trunc(to_date(:tuNgay,'dd-MM-yyyy')) ");
                parames.Add(new OracleParameter("tuNgay", TU_NGAY));
            }
            if (TU_NGAY == null && DEN_NGAY != null)
            {
                builder.Append(" AND trunc(dt2.NGAY_SINH) <= trunc(to_date(:denNgay,'dd-MM-yyyy'))");
                parames.Add(new OracleParameter("denNgay", DEN_NGAY));
            }

            // -1 means "any gender". Any other value must equal GIOI_TINH exactly.
            if (GIOI_TINH != -1)
            {
                builder.Append(" AND dt2.GIOI_TINH=:gioiTinh");
                parames.Add(new OracleParameter("gioiTinh", GIOI_TINH));
            }

            // -1 accepts flag values 0, 1 or NULL. Rows holding any other value are still
            // excluded.
            if (TINH_TRANG == -1)
            {
                builder.Append(" AND (dt2.TIEM_CHUNG_DAY_DU =0 OR  dt2.TIEM_CHUNG_DAY_DU =1 OR  dt2.TIEM_CHUNG_DAY_DU IS NULL)");
            }

            // 0 counts a NULL flag as "not fully vaccinated", so 0 and NULL are matched together.
            if (TINH_TRANG == 0)
            {
                builder.Append(" AND ( dt2.TIEM_CHUNG_DAY_DU =0 OR  dt2.TIEM_CHUNG_DAY_DU IS NULL) ");
            }
            // For any TINH_TRANG other than -1, 0 or 1, no status condition is added at all.
            if (TINH_TRANG == 1)
            {
                builder.Append(" AND dt2.TIEM_CHUNG_DAY_DU =1  ");
            }
            // Database.SqlQuery maps result columns onto DoiTuong_TruyVanSoLieuTiemDayDu
            // properties by column name, so aliases such as DIA_CHI must match those property
            // names.
            List<DoiTuong_TruyVanSoLieuTiemDayDu> doi_tuong = context.Database.SqlQuery<DoiTuong_TruyVanSoLieuTiemDayDu>(builder.ToString(), parames.ToArray()).ToList();
            if (doi_tuong != null)
                return doi_tuong;
            return new List<DoiTuong_TruyVanSoLieuTiemDayDu>();
        }

        /// <summary>
        /// Lists each completed shot (TRANG_THAI_MUI_TIEM = 2) of active subjects for a facility
        /// report, ordered by name. LOAI_TRUY_VAN 1 labels doses per vaccine and any other value
        /// labels them per antigen. LOAI_DANG_KY_TIEM 0 keeps shots given at CO_SO_ID, 1 keeps
        /// subjects registered there, and other values apply neither.
        /// </summary>
        public List<DoiTuong_ThongKeSLTiem> LayDanhSachDoiTuongThongKeTiemTaiCoSo(int LOAI_DANG_KY_TIEM, decimal? CO_SO_ID, string TU_NGAY_NT, string TOI_NGAY_NT, List<int> LIST_VACXIN, string TU_NGAY_NS, string TOI_NGAY_NS, int GIOI_TINH, List<int> MUI_TIEM, List<int> CAN_BO_TIEM, int isleftJoin, List<int> LIST_KHANG_NGUYEN, int LOAI_TRUY_VAN)
        {
            DynamicParameters dynamicParameter = new DynamicParameters();
            // The query is built in one pass: subject columns, shot columns and FROM, an open shot
            // subquery, its filters, the subquery's close and joins, the vaccinator join, then the
            // outer WHERE. Fragments must be appended in this order.
            StringBuilder sql = new StringBuilder();
            // The shared subject-column prefix comes first. The fragments below add the shot
            // columns and the FROM clause after it.
            sql.Append(GetThongTinDoiTuongRawQuery());
            if (LOAI_TRUY_VAN == 1)
            {
                // Dose label is the vaccine name plus a number. SO_MUI_UV is used when it is 1 to
                // 5, then STT_DPT_VGB_HIB, then THU_TU_MUI_TIEM. Example: SO_MUI_UV null and
                // STT_DPT_VGB_HIB 2 give "<name> 2". KE_HOACH_TIEM shows the fixed text when the
                // shot has no plan, the plan start date when the shot was given at pCO_SO_ID, and
                // otherwise the name of the facility that gave it. The shot subquery's WHERE is
                // left open for the filters that follow.
                sql.Append(@"          TO_CHAR (vx.TEN_VACXIN) || ' '  ||  (CASE
                                                            WHEN lst2.SO_MUI_UV IS NOT NULL and lst2.SO_MUI_UV in (1,2,3,4,5)
                                                            THEN lst2.SO_MUI_UV 
                                                            WHEN LST2.STT_DPT_VGB_HIB IS NOT NULL 
                                                            THEN LST2.STT_DPT_VGB_HIB
                                                            ELSE lst2.THU_TU_MUI_TIEM
                                                          END)       AS MUI_TIEM,             
                                        TO_CHAR ( TO_CHAR(lst2.NGAY_TIEM, 'dd/mm/yyyy'))  AS NGAY_TIEM,
                                        CASE
                                           WHEN lst2.KE_HOACH_TIEM_ID IS NULL
                                            THEN 'Nhập lịch sử tiêm'   
                                            ELSE (
                                              CASE
                                                WHEN lst2.CO_SO_ID =:pCO_SO_ID
                                                THEN TO_CHAR(kht.NGAY_BAT_DAU, 'dd/mm/yyyy')
                                                ELSE TO_CHAR(cstc.TENCOSO)
                                              END)
                                          END AS KE_HOACH_TIEM,canbos.TEN_CAN_BO
                                        FROM DOI_TUONG_2 dt2 
                                             LEFT JOIN THON_AP ta
                                             ON dt2.THON_AP_ID = ta.THON_AP_ID
                                             LEFT JOIN XA x
                                             ON dt2.XA_ID = x.XA_ID
                                             LEFT JOIN HUYEN h
                                             ON dt2.HUYEN_ID = h.HUYEN_ID
                                             LEFT JOIN TINH t
                                             ON dt2.TINH_ID              = t.TINH_ID 
                                             JOIN
                                             ( SELECT l.SO_MUI_UV,l.THU_TU_MUI_TIEM,l.KE_HOACH_TIEM_ID,l.NGAY_TIEM,l.CO_SO_ID,l.DOI_TUONG_ID,l.VACXIN_ID,lsp.thu_tu_mui_tiem AS STT_DPT_VGB_HIB,l.can_bo_tiem  FROM LICH_SU_TIEM_2 l
                                                LEFT JOIN lich_su_dpt_vgb_hib lsp ON l.lich_su_tiem_id = lsp.lich_su_tiem_id
                                                WHERE l.IS_ACTIVE = 0 AND l.TRANG_THAI_MUI_TIEM = 2    
                               ");
            } else
            {
                // Antigen variant: one row per antigen recorded for a shot. The inner join to
                // lich_su_tiem_khang_nguyen drops shots with no antigen rows. The dose number is
                // STT_VGB for antigen id 3 and STT for every other antigen. The KE_HOACH_TIEM rule
                // and the open subquery WHERE match the vaccine variant.
                sql.Append(@"          TO_CHAR (kn.TENKHANGNGUYEN) || ' '  ||  (CASE
                                                            WHEN lst2.KHANG_NGUYEN_ID = 3
                                                            THEN lst2.STT_VGB
                                                            ELSE lst2.STT
                                                          END)       AS MUI_TIEM,             
                                        TO_CHAR ( TO_CHAR(lst2.NGAY_TIEM, 'dd/mm/yyyy'))  AS NGAY_TIEM,
                                        CASE
                                           WHEN lst2.KE_HOACH_TIEM_ID IS NULL
                                            THEN 'Nhập lịch sử tiêm'   
                                            ELSE (
                                              CASE
                                                WHEN lst2.CO_SO_ID =:pCO_SO_ID
                                                THEN TO_CHAR(kht.NGAY_BAT_DAU, 'dd/mm/yyyy')
                                                ELSE TO_CHAR(cstc.TENCOSO)
                                              END)
                                          END AS KE_HOACH_TIEM,
                                        canbos.TEN_CAN_BO
                                        FROM DOI_TUONG_2 dt2 
                                             LEFT JOIN THON_AP ta
                                             ON dt2.THON_AP_ID = ta.THON_AP_ID
                                             LEFT JOIN XA x
                                             ON dt2.XA_ID = x.XA_ID
                                             LEFT JOIN HUYEN h
                                             ON dt2.HUYEN_ID = h.HUYEN_ID
                                             LEFT JOIN TINH t
                                             ON dt2.TINH_ID              = t.TINH_ID 
                                             JOIN
                                             ( SELECT 
                                                    l.KE_HOACH_TIEM_ID,
                                                    l.NGAY_TIEM,
                                                    l.CO_SO_ID,
                                                    l.DOI_TUONG_ID,
                                                    lstkn.STT,
                                                    lstkn.STT_VGB,
                                                    lstkn.KHANG_NGUYEN_ID,
                                                    l.can_bo_tiem 
                                                    FROM LICH_SU_TIEM_2 l
                                                    JOIN lich_su_tiem_khang_nguyen lstkn ON l.lich_su_tiem_id = lstkn.lich_su_tiem_id
                                                WHERE l.IS_ACTIVE = 0 
                                                     AND l.TRANG_THAI_MUI_TIEM = 2    
                               ");
            }
            // Always bound, because both column lists use :pCO_SO_ID in the KE_HOACH_TIEM
            // expression whatever the filters are.
            dynamicParameter.Add("pCO_SO_ID", CO_SO_ID);
            // Placed inside the shot subquery, so it keeps only shots given at this facility. The
            // same value is bound again under a separate name for this placeholder.
            if (LOAI_DANG_KY_TIEM == 0)
            {
                sql.Append("  AND l.CO_SO_ID =:pCO_SO_ID_1 ");
                dynamicParameter.Add("pCO_SO_ID_1", CO_SO_ID);
            }
            // Shot-date bounds also sit inside the subquery. Null or empty strings add nothing,
            // and a given string must parse as day-month-year.
            if (!string.IsNullOrEmpty(TU_NGAY_NT))
            {
                sql.Append(" AND trunc(l.NGAY_TIEM) >= to_date(:pTuNgayNT2,'dd-MM-yyyy') ");
                dynamicParameter.Add("pTuNgayNT2", TU_NGAY_NT);
            }

            if (!string.IsNullOrEmpty(TOI_NGAY_NT))
            {
                sql.Append(" AND trunc(l.NGAY_TIEM) <= to_date(:pToiNgayNT2,'dd-MM-yyyy') ");
                dynamicParameter.Add("pToiNgayNT2", TOI_NGAY_NT);
            }
            // Closes the shot subquery as lst2 and inner-joins it to the subject, so subjects
            // without a matching shot are left out. The inner join to an active VACXIN_2 row also
            // drops shots of inactive vaccines.
            if (LOAI_TRUY_VAN == 1)
            {
                sql.Append(
                                        @" ) lst2
                                       ON dt2.DOI_TUONG_2_ID  = lst2.DOI_TUONG_ID
                                       JOIN VACXIN_2 vx ON vx.VACXIN_ID = lst2.VACXIN_ID AND vx.IS_ACTIVE =0 
                                       LEFT JOIN KE_HOACH_TIEM kht
                                       ON kht.KE_HOACH_TIEM_ID = lst2.KE_HOACH_TIEM_ID and kht.IS_ACTIVE =0

                                      LEFT JOIN COSOTIEMCHUNG cstc ON cstc.COSO_ID = lst2.CO_SO_ID AND cstc.IS_ACTIVE =0");
            } else
            {
                // Antigen variant of the close: shots whose antigen is missing or inactive in
                // khangnguyen are dropped.
                sql.Append(
                                        @" ) lst2
                                       ON dt2.DOI_TUONG_2_ID  = lst2.DOI_TUONG_ID
                                       JOIN khangnguyen kn ON kn.khangnguyen_id = lst2.khang_nguyen_id AND kn.IS_ACTIVE =0 
                                       LEFT JOIN KE_HOACH_TIEM kht
                                       ON kht.KE_HOACH_TIEM_ID = lst2.KE_HOACH_TIEM_ID and kht.IS_ACTIVE =0

                                       LEFT JOIN COSOTIEMCHUNG cstc ON cstc.COSO_ID = lst2.CO_SO_ID AND cstc.IS_ACTIVE =0");
            }

            // 1 keeps shots that have no matching staff row, with a null TEN_CAN_BO. Any other
            // value uses an inner join, which drops those shots.
            if (isleftJoin == 1)
            {
                sql.Append(" LEFT JOIN ");
            }
            else
            {
                sql.Append(" JOIN ");
            }
            sql.Append(@"   CAN_BO canbos ON canbos.CAN_BO_ID = lst2.can_bo_tiem ");

            // The staff list is appended straight after the ON condition, so it belongs to the
            // join and not to WHERE. Under LEFT JOIN, shots by other staff stay in the result with
            // a null name. Under JOIN they are removed. The ints are inlined as literals, so [3,
            // 7] gives "IN( 3, 7)".
            string temp17 = "  AND canbos.CAN_BO_ID  IN( ";
            if (CAN_BO_TIEM != null && CAN_BO_TIEM.Count() > 0)
            {
                var YKien = string.Join(", ", CAN_BO_TIEM);
                sql.Append(temp17 + YKien + ")");
            }
            // Outer WHERE on the subject. It must come after every join fragment above.
            sql.Append("  WHERE  dt2.IS_ACTIVE =0  ");

            // Filters on where the subject is registered, not where the shot was given.
            if (LOAI_DANG_KY_TIEM == 1)
            {
                sql.Append("  AND dt2.CO_SO_ID =:pCO_SO_ID_2 ");
                dynamicParameter.Add("pCO_SO_ID_2", CO_SO_ID);
            }

            // -1 means "any gender".
            if (GIOI_TINH != -1)
            {
                sql.Append(" AND dt2.GIOI_TINH=:pGioiTinh2");
                dynamicParameter.Add("pGioiTinh2", GIOI_TINH);
            }

            // Birth-date bounds work like the shot-date bounds, with null or empty meaning no
            // bound.
            if (!string.IsNullOrEmpty(TU_NGAY_NS))
            {
                sql.Append(" AND trunc(dt2.NGAY_SINH) >=  to_date(:pTuNgayNS2,'dd-MM-yyyy') ");
                dynamicParameter.Add("pTuNgayNS2", TU_NGAY_NS);
            }

            if (!string.IsNullOrEmpty(TOI_NGAY_NS))
            {
                sql.Append("  AND trunc(dt2.NGAY_SINH) <=  to_date(:pToiNgayNS2, 'dd-MM-yyyy') ");
                dynamicParameter.Add("pToiNgayNS2", TOI_NGAY_NS);
            }
            if (LOAI_TRUY_VAN == 1)
            {
                // A null or empty vaccine list leaves every vaccine in.
                string temp18 = "  AND vx.VACXIN_ID  IN ( ";
                if (LIST_VACXIN != null && LIST_VACXIN.Count() > 0)
                {
                    var YKien = string.Join(", ", LIST_VACXIN);
                    sql.Append(temp18 + YKien + ")");
                }
                // This dose expression uses SO_MUI_UV whenever it is set, without the 1 to 5 limit
                // used for the label, so a stored 7 is matched as 7 here.
                string temp19 = @" AND ( (CASE  
                                                WHEN lst2.SO_MUI_UV IS NOT NULL 
                                                THEN lst2.SO_MUI_UV 
                                                WHEN LST2.STT_DPT_VGB_HIB IS NOT NULL 
                                                THEN LST2.STT_DPT_VGB_HIB 
                                                ELSE lst2.THU_TU_MUI_TIEM END) IN ( ";
                // The requested doses are wrapped in "AND ( ... )". Listing 4 also matches any
                // dose of 4 or more. Example: [1, 4] keeps doses 1, 4, 5, 6 and so on. A null or
                // empty list adds no dose condition.
                if (MUI_TIEM != null && MUI_TIEM.Count() > 0)
                {
                    var YKien = string.Join(", ", MUI_TIEM);
                    sql.Append(temp19 + YKien + ")");
                    if (MUI_TIEM.Contains(4))
                    {
                        sql.Append(@" OR (CASE  WHEN lst2.SO_MUI_UV IS NOT NULL THEN lst2.SO_MUI_UV WHEN LST2.STT_DPT_VGB_HIB IS NOT NULL 
                                             THEN LST2.STT_DPT_VGB_HIB  ELSE lst2.THU_TU_MUI_TIEM END) >= 4");
                    }
                    sql.Append(" ) ");
                }
            } else
            {
                // A null or empty antigen list leaves every antigen in.
                string temp19 = "  AND kn.KHANGNGUYEN_ID  IN ( ";
                if (LIST_KHANG_NGUYEN != null && LIST_KHANG_NGUYEN.Count() > 0)
                {
                    var YKien = string.Join(", ", LIST_KHANG_NGUYEN);
                    sql.Append(temp19 + YKien + ")");
                }
                // Uses the same per-antigen dose rule as the label, with STT_VGB for antigen 3 and
                // STT otherwise. The "4 means 4 or more" widening below works as in the vaccine
                // branch.
                string temp20 = @" AND ( (
                                            CASE
                                            WHEN lst2.KHANG_NGUYEN_ID = 3
                                            THEN lst2.STT_VGB
                                            ELSE lst2.STT END
                                                        ) IN ( ";
                if (MUI_TIEM != null && MUI_TIEM.Count() > 0)
                {
                    var YKien = string.Join(", ", MUI_TIEM);
                    sql.Append(temp20 + YKien + ")");
                    if (MUI_TIEM.Contains(4))
                    {
                        sql.Append(@" OR (CASE
                                            WHEN lst2.KHANG_NGUYEN_ID = 3
                                            THEN lst2.STT_VGB
                                            ELSE lst2.STT END) >= 4");
                    }
                    sql.Append(" ) ");
                }
            }
            // Rows are ordered by subject name only, so one subject's shots come out in no fixed
            // order among themselves.
            sql.Append("     ORDER BY dt2.HO_TEN ");
            // Runs through the inherited Query helper with the Dapper parameters. The column
            // aliases must match DoiTuong_ThongKeSLTiem's property names.
            return Query<DoiTuong_ThongKeSLTiem>(sql.ToString(), dynamicParameter).ToList();


        }
    }
}
