/*
 * Builds and runs Oracle SQL over the LICH_SU_TIEM_2 table, where every query treats IS_ACTIVE = 0
 * as the live-row marker. The filter builder returns a FROM/WHERE fragment plus Dapper parameters,
 * to which a caller adds its own SELECT list. The update and validation methods act on a single
 * subject's rows. The validation methods count status 2 or 3 rows whose SO_MUI_UV either repeats
 * the given one or is out of order against the given date. Queries go through two paths: Dapper,
 * using DynamicParameters, and context.Database.SqlQuery, using OracleParameter lists.
 */
using Business.CommonBusiness;
using Dapper;
using Model.TCMR;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Business.Business
{
    public partial class LichSuTiem2Business : GenericBussiness<LICH_SU_TIEM_2>
    {
        /// <summary>
        /// Returns only the FROM/JOIN/WHERE part, so the caller supplies the SELECT columns.
        /// Because lst1 is grouped by both DOI_TUONG_ID and TRANG_THAI_MUI_TIEM, a subject whose
        /// rows have two different statuses joins two lst1 rows and appears twice in the result.
        /// </summary>
        public ObjectQuery GetStringBuilder_TruyVanSolieuTiemFilter(int LOAI_DIA_CHI, decimal? KHU_VUC_ID, decimal? TINH_ID, decimal? HUYEN_ID, decimal? XA_ID, decimal? THON_AP_ID, string TU_NGAY, string DEN_NGAY, int GIOI_TINH, List<int> TINH_TRANG, int TINH_TRANG_THEO_DOI, int LOAI_TRUY_VAN)
        {
            ObjectQuery queryResult = new ObjectQuery();
            DynamicParameters Param = new DynamicParameters();
            StringBuilder SqlQuery = new StringBuilder();
            SqlQuery.Append("FROM DOI_TUONG_2 dt2 ");
            SqlQuery.Append(" LEFT JOIN  ");
            // With LOAI_TRUY_VAN 1, list_vacxin joins vaccine names. With any other value it joins
            // antigen names reached through vacxin_khang_nguyen, so a vaccine with several
            // antigens adds several names. Both lists are alphabetical and separated by ", ".
            if (LOAI_TRUY_VAN == 1)
            {
                SqlQuery.Append(" (SELECT lst.DOI_TUONG_ID, lst.TRANG_THAI_MUI_TIEM, LISTAGG(vx.TEN_VACXIN, ', ') WITHIN GROUP(ORDER BY vx.TEN_VACXIN) as list_vacxin ");
                SqlQuery.Append(" FROM LICH_SU_TIEM_2 lst ");
                SqlQuery.Append(" JOIN VACXIN_2 vx on vx.vacxin_id = lst.vacxin_id ");
                SqlQuery.Append(" WHERE lst.is_active = 0 ");
                SqlQuery.Append(" AND vx.iS_active = 0 ");
                SqlQuery.Append(" GROUP BY lst.DOI_TUONG_ID, lst.TRANG_THAI_MUI_TIEM ");
            }
            else
            {
                SqlQuery.Append(" (SELECT lst.DOI_TUONG_ID, lst.TRANG_THAI_MUI_TIEM, LISTAGG(kn.tenkhangnguyen, ', ') WITHIN GROUP(ORDER BY kn.tenkhangnguyen) as list_vacxin  ");
                SqlQuery.Append(" FROM LICH_SU_TIEM_2 lst ");
                SqlQuery.Append(" JOIN VACXIN_2 vx on vx.vacxin_id = lst.vacxin_id ");
                SqlQuery.Append(" JOIN vacxin_khang_nguyen vxkn on vx.vacxin_id = vxkn.vacxin_id");
                SqlQuery.Append(" JOIN khangnguyen kn on kn.khangnguyen_id = vxkn.khang_nguyen_id ");
                SqlQuery.Append(" WHERE lst.is_active = 0 ");
                SqlQuery.Append(" AND vx.iS_active = 0 ");
                SqlQuery.Append(" GROUP BY lst.DOI_TUONG_ID, lst.TRANG_THAI_MUI_TIEM ");
            }
            // The LEFT JOIN keeps subjects that have no live history rows, with NULL lst1 columns;
            // the status filter below matches those rows through its IS NULL branches.
            SqlQuery.Append(" ) lst1 ON lst1.DOI_TUONG_ID = dt2.DOI_TUONG_2_ID ");
            // Two address chains are joined: t/h/x/ta from dt2's TINH_ID etc., and the _tt aliases
            // from the *_DANG_KY_ID columns. IS_ACTIVE sits in each ON clause, so an inactive
            // place yields NULL columns instead of removing the subject.
            SqlQuery.Append("LEFT JOIN TINH t ON t.TINH_ID = dt2.TINH_ID AND t.IS_ACTIVE=0 ");
            SqlQuery.Append("LEFT JOIN VUNG_MIEN vm ON vm.VUNG_MIEN_ID = t.VUNG_MIEN  AND vm.IS_ACTIVE =0  ");
            SqlQuery.Append("LEFT JOIN HUYEN h ON h.HUYEN_ID = dt2.HUYEN_ID  AND h.IS_ACTIVE =0  ");
            SqlQuery.Append("LEFT JOIN XA x ON x.XA_ID = dt2.XA_ID AND x.IS_ACTIVE =0  ");
            SqlQuery.Append("LEFT JOIN THON_AP ta ON ta.THON_AP_ID = dt2.THON_AP_ID AND ta.IS_ACTIVE =0  ");
            SqlQuery.Append("LEFT JOIN TINH t_tt ON t_tt.TINH_ID = dt2.TINH_DANG_KY_ID AND t_tt.IS_ACTIVE =0  ");
            SqlQuery.Append("LEFT JOIN HUYEN h_tt ON h_tt.HUYEN_ID = dt2.HUYEN_DANG_KY_ID  AND h_tt.IS_ACTIVE =0  ");
            SqlQuery.Append("LEFT JOIN XA x_tt ON x_tt.XA_ID = dt2.XA_DANG_KY_ID AND x_tt.IS_ACTIVE =0  ");
            SqlQuery.Append("LEFT JOIN THON_AP ta_tt ON ta_tt.THON_AP_ID = dt2.THON_AP_DANG_KY_ID AND ta_tt.IS_ACTIVE =0  ");
            SqlQuery.Append("WHERE dt2.IS_ACTIVE=0  ");
            // Null or 0 means no region filter. vm is reached only through t, so this filter
            // always uses the first address chain, whatever LOAI_DIA_CHI is.
            if (KHU_VUC_ID != null && KHU_VUC_ID != 0)
            {
                SqlQuery.Append(" AND vm.VUNG_MIEN_ID =:VungMienId ");
                Param.Add("VungMienId", KHU_VUC_ID);
            }
            // 0 matches either address chain, 1 only the first chain, and any other value only the
            // _tt chain. Each level is tested on its own: in mode 0, TINH_ID=5 with HUYEN_ID=7
            // gives (t=5 OR t_tt=5) AND (h=7 OR h_tt=7), which a province from one chain and a
            // district from the other can satisfy.
            if (LOAI_DIA_CHI == 0)
            {
                if (TINH_ID.HasValue)
                {
                    // The same value is bound under two names, one for each placeholder.
                    SqlQuery.Append(" AND (t.TINH_ID =:tinhId1  OR t_tt.TINH_ID =:tinhId2) ");
                    Param.Add("tinhId1", TINH_ID);
                    Param.Add("tinhId2", TINH_ID);
                }
                if (HUYEN_ID.HasValue)
                {
                    SqlQuery.Append(" AND (h.HUYEN_ID =:huyenId1  OR h_tt.HUYEN_ID =:huyenId2) ");
                    Param.Add("huyenId1", HUYEN_ID);
                    Param.Add("huyenId2", HUYEN_ID);
                }
                if (XA_ID.HasValue)
                {
                    SqlQuery.Append(" AND (x.XA_ID =:xaId1  OR x_tt.XA_ID =:xaId2) ");
                    Param.Add("xaId1", XA_ID);
                    Param.Add("xaId2", XA_ID);
                }
                if (THON_AP_ID.HasValue)
                {
                    SqlQuery.Append(" AND (ta.THON_AP_ID =:thonAp1  OR ta_tt.THON_AP_ID =:thonAp2) ");
                    Param.Add("thonAp1", THON_AP_ID);
                    Param.Add("thonAp2", THON_AP_ID);
                }
            } else if (LOAI_DIA_CHI == 1)
            {
                if (TINH_ID.HasValue)
                {
                    SqlQuery.Append(" AND t.TINH_ID =:tinhId ");
                    Param.Add("tinhId", TINH_ID);
                }
                if (HUYEN_ID.HasValue)
                {
                    SqlQuery.Append(" AND h.HUYEN_ID =:huyenId ");
                    Param.Add("huyenId", HUYEN_ID);
                }
                if (XA_ID.HasValue)
                {
                    SqlQuery.Append(" AND x.XA_ID =:xaId ");
                    Param.Add("xaId", XA_ID);
                }
                if (THON_AP_ID.HasValue)
                {
                    SqlQuery.Append(" AND ta.THON_AP_ID =:thonAp ");
                    Param.Add("thonAp", THON_AP_ID);
                }
            }
            else
            {
                if (TINH_ID.HasValue)
                {
                    SqlQuery.Append(" AND t_tt.TINH_ID =:tinhId ");
                    Param.Add("tinhId", TINH_ID);
                }
                if (HUYEN_ID.HasValue)
                {
                    SqlQuery.Append(" AND h_tt.HUYEN_ID =:huyenId ");
                    Param.Add("huyenId", HUYEN_ID);
                }
                if (XA_ID.HasValue)
                {
                    SqlQuery.Append(" AND x_tt.XA_ID =:xaId ");
                    Param.Add("xaId", XA_ID);
                }
                if (THON_AP_ID.HasValue)
                {
                    SqlQuery.Append(" AND ta_tt.THON_AP_ID =:thonAp ");
                    Param.Add("thonAp", THON_AP_ID);
                }
            }
            // These three checks exclude each other, and when both dates are null no date filter
            // is added. The strings are parsed as dd-MM-yyyy, and trunc removes the time, so both
            // ends are inclusive: 01-01-2020 to 31-01-2020 includes a birth at 31-01-2020 15:00.
            if (TU_NGAY != null && DEN_NGAY != null)
            {
                SqlQuery.Append(" AND (trunc(dt2.NGAY_SINH) >= trunc(to_date(:tuNgay,'dd-MM-yyyy')) and trunc(dt2.NGAY_SINH) <= trunc(to_date(:denNgay,'dd-MM-yyyy'))) ");
                Param.Add("tuNgay", TU_NGAY);
                Param.Add("denNgay", DEN_NGAY);
            }
            if (TU_NGAY != null && DEN_NGAY == null)
            {
                SqlQuery.Append(" AND trunc(dt2.NGAY_SINH) >= trunc(to_date(:tuNgay,'dd-MM-yyyy')) ");
                Param.Add("tuNgay", TU_NGAY);
            }
            if (TU_NGAY == null && DEN_NGAY != null)
            {
                SqlQuery.Append(" AND trunc(dt2.NGAY_SINH) <= trunc(to_date(:denNgay,'dd-MM-yyyy'))");
                Param.Add("denNgay", DEN_NGAY);
            }
            // -1 disables this filter and the next one; any other value is compared for equality.
            if (GIOI_TINH != -1)
            {
                SqlQuery.Append(" AND dt2.GIOI_TINH=:gioiTinh");
                Param.Add("gioiTinh", GIOI_TINH);
            }
            if (TINH_TRANG_THEO_DOI != -1)
            {
                SqlQuery.Append(" AND dt2.ngung_theo_doi = :tinhtrangtheodoi");
                Param.Add("tinhtrangtheodoi", TINH_TRANG_THEO_DOI);
            }
            // TINH_TRANG must not be null, because the LINQ Count call throws on a null source.
            // Each selected value is bound after mapping through GetTinhTrangTheoSelectFilter, not
            // as given. A list longer than 4 adds no status condition at all.
            var lengThinhtrang = TINH_TRANG.Count();
            if (lengThinhtrang > 0)
            {
                if (lengThinhtrang == 1)
                {
                    // A single selection also matches subjects with no history row, but only when
                    // its mapped value is 1; any other mapped value matches that status alone.
                    if (GetTinhTrangTheoSelectFilter(TINH_TRANG[0]) == 1)
                    {
                        SqlQuery.Append(" AND ( lst1.TRANG_THAI_MUI_TIEM =:tinhTrang1 OR lst1.TRANG_THAI_MUI_TIEM IS NULL )");
                    }
                    else
                    {
                        SqlQuery.Append(" AND  lst1.TRANG_THAI_MUI_TIEM =:tinhTrang1 ");
                    }
                    Param.Add("tinhTrang1", GetTinhTrangTheoSelectFilter(TINH_TRANG[0]));
                }
                if (lengThinhtrang == 2)
                {
                    // Two or three selections never match subjects without history rows, while
                    // four always add the IS NULL branch.
                    SqlQuery.Append(" AND (lst1.TRANG_THAI_MUI_TIEM =:tinhTrang1 OR lst1 .TRANG_THAI_MUI_TIEM =:tinhTrang2)");
                    Param.Add("tinhTrang1", GetTinhTrangTheoSelectFilter(TINH_TRANG[0]));
                    Param.Add("tinhTrang2", GetTinhTrangTheoSelectFilter(TINH_TRANG[1]));
                }
                if (lengThinhtrang == 3)
                {
                    SqlQuery.Append(" AND (lst1.TRANG_THAI_MUI_TIEM =:tinhTrang1 OR lst1.TRANG_THAI_MUI_TIEM =:tinhTrang2 OR lst1.TRANG_THAI_MUI_TIEM =:tinhTrang3)");
                    Param.Add("tinhTrang1", GetTinhTrangTheoSelectFilter(TINH_TRANG[0]));
                    Param.Add("tinhTrang2", GetTinhTrangTheoSelectFilter(TINH_TRANG[1]));
                    Param.Add("tinhTrang3", GetTinhTrangTheoSelectFilter(TINH_TRANG[2]));
                }
                if (lengThinhtrang == 4)
                {
                    SqlQuery.Append(" AND (lst1.TRANG_THAI_MUI_TIEM =:tinhTrang1 OR lst1.TRANG_THAI_MUI_TIEM =:tinhTrang2 OR lst1.TRANG_THAI_MUI_TIEM =:tinhTrang3 OR lst1.TRANG_THAI_MUI_TIEM =:tinhTrang4  OR lst1.TRANG_THAI_MUI_TIEM IS NULL)");
                    Param.Add("tinhTrang1", GetTinhTrangTheoSelectFilter(TINH_TRANG[0]));
                    Param.Add("tinhTrang2", GetTinhTrangTheoSelectFilter(TINH_TRANG[1]));
                    Param.Add("tinhTrang3", GetTinhTrangTheoSelectFilter(TINH_TRANG[2]));
                    Param.Add("tinhTrang4", GetTinhTrangTheoSelectFilter(TINH_TRANG[3]));
                }
            }
            // The builder and its parameters travel together, so any text the caller appends must
            // not reuse these parameter names.
            queryResult.SQL = SqlQuery;
            queryResult.args = Param;
            return queryResult;
        }

        /// <summary>
        /// Updates every live row matching the subject, vaccine and dose order; from lst it uses
        /// only TRANG_THAI_MUI_TIEM, NGAY_SUA and NGUOI_SUA. lst.NGAY_SUA must have a value, or
        /// .Value throws before the update runs.
        /// </summary>
        public void CapNhatTrangThaiLichSuTiem(LICH_SU_TIEM_2 lst, decimal doiTuongId, int vacXinId, short thuTuMuiTiem)
        {
            using (var dbConnection = GetDbConnection())
            {
                dbConnection.Open();
                string SqlQuery = @"UPDATE lich_su_tiem_2 l
                            SET l.TRANG_THAI_MUI_TIEM = :pTRANG_THAI,
                              l.NGAY_SUA = to_date(:pNGAY_SUA, 'dd/MM/yyyy'),
                              l.NGUOI_SUA = :pNGUOI_SUA
                            WHERE l.DOI_TUONG_ID = :pDOI_TUONG_ID
                            AND l.VACXIN_ID = :pVACXIN_ID
                            AND l.THU_TU_MUI_TIEM = :pTHU_TU_MUI_TIEM
                            AND l.IS_ACTIVE = 0";

                DynamicParameters @Param = new DynamicParameters();
                @Param.Add(":pTRANG_THAI", lst.TRANG_THAI_MUI_TIEM);
                // The date is sent as a day-only string and parsed back by to_date, so the time of
                // day is not stored.
                @Param.Add(":pNGAY_SUA", lst.NGAY_SUA.Value.ToString("dd/MM/yyyy"));
                @Param.Add(":pNGUOI_SUA", lst.NGUOI_SUA);
                @Param.Add(":pDOI_TUONG_ID", doiTuongId);
                @Param.Add(":pVACXIN_ID", vacXinId);
                @Param.Add(":pTHU_TU_MUI_TIEM", thuTuMuiTiem);
                dbConnection.Execute(SqlQuery, @Param);
                dbConnection.Close();
            }
        }

        /// <summary>
        /// Returns how many of the subject's live status 2 or 3 rows would be out of order with a
        /// dose numbered SoMuiUV on NgayTiem; a result above 0 means a conflict. Example: an
        /// existing UV1 on 10/03/2021 against a proposed UV2 on 01/03/2021 meets the first branch,
        /// so the count is 1. Comparisons are strict, so a row with the same date or the same
        /// number never counts. A null SoMuiUV makes every comparison unknown, so the result is 0.
        /// </summary>
        public int ValidateNgayTiemGiuaCacLan(decimal DoiTuongID, short? SoMuiUV, string NgayTiem)
        {
            string sql = @"select count(1) from LICH_SU_TIEM_2 lst
                            where lst.IS_ACTIVE = 0
                            and lst.DOI_TUONG_ID = :doiTuongId
                            and lst.TRANG_THAI_MUI_TIEM IN (2,3)
                            and (
                                    (lst.SO_MUI_UV < :soMuiUV1 and lst.NGAY_TIEM > TO_DATE(:ngayTiem1,'DD/MM/YYYY'))
                                OR  (lst.SO_MUI_UV > :soMuiUV2 and lst.NGAY_TIEM < TO_DATE(:ngayTiem2,'DD/MM/YYYY'))
                                )";
            // The parameters are added in the order their placeholders appear in the SQL. Each
            // repeated value gets its own name.
            var sqlParams = new List<OracleParameter>();
            sqlParams.Add(new OracleParameter(":doiTuongId", DoiTuongID));
            sqlParams.Add(new OracleParameter(":soMuiUV1", SoMuiUV));
            sqlParams.Add(new OracleParameter(":ngayTiem1", NgayTiem));
            sqlParams.Add(new OracleParameter(":soMuiUV2", SoMuiUV));
            sqlParams.Add(new OracleParameter(":ngayTiem2", NgayTiem));
            return context.Database.SqlQuery<int>(sql, sqlParams.ToArray()).FirstOrDefault();
        }

        /// <summary>
        /// Same check as ValidateNgayTiemGiuaCacLan, except that the row being edited is excluded
        /// by LICH_SU_TIEM_ID, so its stored values cannot conflict with the new ones.
        /// </summary>
        public int ValidateNgayTiemGiuaCacLanKhiSuaMuiTiem(decimal DoiTuongID, short? SoMuiUV, string NgayTiem, decimal LichSuTiemId)
        {
            string sql = @"select count(1) from LICH_SU_TIEM_2 lst
                            where lst.IS_ACTIVE = 0
                            and lst.DOI_TUONG_ID = :doiTuongId
                            and lst.LICH_SU_TIEM_ID <> :lichSuTiemId
                            and lst.TRANG_THAI_MUI_TIEM IN (2,3)
                            and (
                                    (lst.SO_MUI_UV < :soMuiUV1 and lst.NGAY_TIEM > TO_DATE(:ngayTiem1,'DD/MM/YYYY'))
                                OR  (lst.SO_MUI_UV > :soMuiUV2 and lst.NGAY_TIEM < TO_DATE(:ngayTiem2,'DD/MM/YYYY'))
                                )";
            var sqlParams = new List<OracleParameter>();
            sqlParams.Add(new OracleParameter(":doiTuongId", DoiTuongID));
            sqlParams.Add(new OracleParameter(":lichSuTiemId", LichSuTiemId));
            sqlParams.Add(new OracleParameter(":soMuiUV1", SoMuiUV));
            sqlParams.Add(new OracleParameter(":ngayTiem1", NgayTiem));
            sqlParams.Add(new OracleParameter(":soMuiUV2", SoMuiUV));
            sqlParams.Add(new OracleParameter(":ngayTiem2", NgayTiem));
            return context.Database.SqlQuery<int>(sql, sqlParams.ToArray()).FirstOrDefault();
        }

        /// <summary>
        /// Counts live status 2 or 3 rows of the subject that already use SoMuiUV outside the given
        /// KE_HOACH_TIEM_ID. Rows whose KE_HOACH_TIEM_ID is NULL are also left out, because NULL
        /// &lt;&gt; x is not true in SQL.
        /// </summary>
        public int ValidateTrungSoMuiUV(decimal DoiTuongID, short? SoMuiUV, decimal KeHoachTiemID)
        {
            string sql = @"select count(1) from LICH_SU_TIEM_2 lst
                            where lst.IS_ACTIVE = 0
                            and lst.DOI_TUONG_ID = :doiTuongId
                            and lst.KE_HOACH_TIEM_ID <> :keHoachTiemId
                            and lst.SO_MUI_UV = :soMuiUV
                            and lst.TRANG_THAI_MUI_TIEM IN (2,3)";
            var sqlParams = new List<OracleParameter>();
            sqlParams.Add(new OracleParameter(":doiTuongId", DoiTuongID));
            sqlParams.Add(new OracleParameter(":keHoachTiemId", KeHoachTiemID));
            sqlParams.Add(new OracleParameter(":soMuiUV", SoMuiUV));
            return context.Database.SqlQuery<int>(sql, sqlParams.ToArray()).FirstOrDefault();
        }

        /// <summary>
        /// Counts live status 2 or 3 rows of the subject that carry the same SO_MUI_UV. count(1)
        /// always returns one row, so QueryFirst has a value; a null SoMuiUV matches nothing and
        /// gives 0.
        /// </summary>
        public int ValidateDuplicateMuiUV(decimal DoiTuongID, short? SoMuiUV)
        {
            string sql = @"select count(1) from LICH_SU_TIEM_2 lst
                            where IS_ACTIVE = 0
                            and DOI_TUONG_ID = :doiTuongId
                            and SO_MUI_UV = :soMuiUV
                            and TRANG_THAI_MUI_TIEM IN (2,3)";
            var sqlParams = new DynamicParameters();
            sqlParams.Add("doiTuongId", DoiTuongID);
            sqlParams.Add("soMuiUV", SoMuiUV);
            return this.QueryFirst<int>(sql, sqlParams);
        }

        /// <summary>
        /// Edit variant of the duplicate check: the row being edited is excluded by
        /// LICH_SU_TIEM_ID, so keeping its own number is not a duplicate.
        /// </summary>
        public int ValidateDuplicateMuiUV(decimal DoiTuongID, short? SoMuiUV, decimal lichSuTiemId)
        {
            string sql = @"select count(1) from LICH_SU_TIEM_2 lst
                            where IS_ACTIVE = 0
                            and DOI_TUONG_ID = :doiTuongId
                            and SO_MUI_UV = :soMuiUV 
                            and LICH_SU_TIEM_ID <> :lichSuTiemId 
                            and TRANG_THAI_MUI_TIEM IN (2,3)";
            var sqlParams = new DynamicParameters();
            sqlParams.Add("doiTuongId", DoiTuongID);
            sqlParams.Add("soMuiUV", SoMuiUV);
            sqlParams.Add("lichSuTiemId", lichSuTiemId);
            return this.QueryFirst<int>(sql, sqlParams);
        }

        /// <summary>
        /// Returns the highest SO_MUI_UV among the subject's live status 2 or 3 rows given on or
        /// before ngayTiem. The + 1 moves the bound to the next midnight, so "15/06/2021" compares
        /// NGAY_TIEM &lt; 16/06/2021 00:00 and includes any time on the 15th. MAX gives NULL when
        /// no row qualifies, which is why the result is int?.
        /// </summary>
        public async Task<int?> GetSoMuiUVMax(string ngayTiem, decimal doiTuongId)
        {
            string strSqlQueryMax = @"SELECT MAX(SO_MUI_UV) FROM LICH_SU_TIEM_2 WHERE IS_ACTIVE = 0 AND DOI_TUONG_ID = :doiTuongId AND NGAY_TIEM < to_date(:ngayTiem,'dd/mm/yyyy') + 1 AND trang_thai_mui_tiem IN (2,3)";
            DynamicParameters paramMax = new DynamicParameters();
            paramMax.Add("doiTuongId", doiTuongId);
            paramMax.Add("ngayTiem", ngayTiem);
            return await QueryFirstAsync<int?>(strSqlQueryMax, paramMax);
        }
    }
}
