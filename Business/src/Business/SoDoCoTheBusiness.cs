/*
 * Reads, pages, saves and soft-removes rows of the SO_DO_CO_THE table for one DOI_TUONG_ID, over
 * the context and repository it shares with its base class. Single-row lookups and the plain count
 * use Entity Framework LINQ on that context. One page query is raw Oracle SQL run through
 * context.Database.SqlQuery, which builds age labels and converts units inside the database.
 * Joined pages with DOI_TUONG_2 go through the base class's Query, QueryFirst and Execute helpers,
 * each followed by a separate count query. Rows are never deleted: removal sets IS_ACTIVE to 1,
 * and reads filter on IS_ACTIVE = 0 unless the subject itself is already removed.
 */
using Business.CommonBusiness;
using Business.DTO;
using Dapper;
using DAL;
using Model.TCMR;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace Business.Business
{
    /// <summary>
    /// Throughout this class, IS_ACTIVE = 0 marks a live row and the removal methods below set it
    /// to 1, so the lookups treat 1 as removed.
    /// </summary>
    public class SoDoCoTheBusiness : GenericBussiness<SO_DO_CO_THE>
    {
        public SoDoCoTheBusiness(
             Model.TCMR.Entities context = null
           ) : base(context)
        {
            // The repository is handed the same context that the LINQ queries in this class read
            // from, so its inserts and updates and those reads go through one context.
            this.repository = new DAL.Repository.SoDoCoTheRepository(this.context);
        }

        public SoDoCoTheBusiness(
             string connectionString
           ) : base(connectionString)
        {
            // Same wiring as the other constructor, using whatever context the base constructor
            // built from the connection string.
            this.repository = new DAL.Repository.SoDoCoTheRepository(this.context);
        }
        public void Save(SO_DO_CO_THE sdct)
        {
            try
            {
                // An ID of 0 means the entity has not been stored yet and is inserted; any other
                // ID updates the existing row, and the single Save below commits either one.
                if (sdct.SO_DO_CO_THE_ID == 0)
                {
                    this.repository.Insert(sdct);
                }
                else
                {
                    this.repository.Update(sdct);
                }
                this.repository.Save();
            }
            catch (Exception ex)
            {
                // Any failure reaches callers as a plain Exception carrying only the original
                // message, so they cannot catch the original exception type here.
                throw new Exception(ex.Message);
            }
            
        }

        public SO_DO_CO_THE GetSoDoCoTheSoSinh(decimal doiTuongId)
        {
            // FirstOrDefault has no ordering, so if several live rows with SO_SINH = 1 exist for
            // the subject, any one of them may come back; null means there is none.
            // XoaSoDoCoTheSoSinh removes whatever this returns.
            return context.SO_DO_CO_THE.FirstOrDefault(x => x.DOI_TUONG_ID == doiTuongId && x.SO_SINH == 1 && x.IS_ACTIVE == 0);
        }

        public SO_DO_CO_THE GetSoDoCoTheSoSinhByKeHoach(decimal KeHoachDinhDuong, decimal doiTuongId)
        {
            // Same lookup as GetSoDoCoTheSoSinh, narrowed to one KE_HOACH_DINH_DUONG_ID.
            return context.SO_DO_CO_THE.FirstOrDefault(x => x.DOI_TUONG_ID == doiTuongId && x.SO_SINH == 1 && x.IS_ACTIVE == 0 && x.KE_HOACH_DINH_DUONG_ID == KeHoachDinhDuong);
        }

        public SO_DO_CO_THE KiemTraTrungNgayDo(decimal doiTuongId, decimal SO_DO_CO_THE_ID, DateTime ngayDo)
        {
            // Returns another live row of the same subject whose NGAY_DO equals ngayDo exactly
            // (the whole DateTime value, time included). The record being edited is excluded by
            // its ID; for a new record with ID 0 nothing is excluded. Null means no clash.
            return context.SO_DO_CO_THE.FirstOrDefault(x => x.DOI_TUONG_ID == doiTuongId && x.NGAY_DO == ngayDo && x.SO_DO_CO_THE_ID != SO_DO_CO_THE_ID && x.IS_ACTIVE == 0);
        }

        public SO_DO_CO_THE GetSoDoCoTheByID(decimal soDoCoTheId)
        {
            // Removed rows are not found, so calling XoaSoDoCoTheBySoDoID again on the same ID
            // does nothing.
            return context.SO_DO_CO_THE.FirstOrDefault(x => x.SO_DO_CO_THE_ID == soDoCoTheId && x.IS_ACTIVE == 0);
        }

        /// <summary>
        /// Returns one page of a subject's live rows, newest NGAY_DO first. An age label, weight
        /// and height are computed in SQL. The birth date is sent as text and parsed back by
        /// to_date in each of its eighteen places.
        /// </summary>
        public List<ThongTinDinhDuongBO> GetDsSoDoCoThePhanTrang(decimal doiTuongId, DateTime ngaySinh, int PageNumber, int PageSize)
        {
            StringBuilder sqlBuilder = new StringBuilder();

            sqlBuilder.Append("SELECT sdct.SO_DO_CO_THE_ID, sdct.BU_SUA_ME, sdct.UONG_VITAMIN_A,");

            sqlBuilder.Append("  TO_CHAR(sdct.NGAY_DO, 'DD/MM/YYYY') NGAY_DO, ");

            sqlBuilder.Append("  CASE ");

            // Completed months are the month difference plus 12 times the year difference, minus 1
            // when the day of month of NGAY_DO is still before the birth day. Example: birth
            // 15/03/2020, measured 10/05/2022, 10 < 15, so (5-3) + 12*2 - 1 = 25. That is 24 or
            // more, so floor(25/12) gives '2 (tuổi)'. Below 1 the label is 'Sơ sinh'; from 1 to 23
            // it is the month count with ' (tháng)'.
            sqlBuilder.Append("    WHEN extract(DAY FROM sdct.NGAY_DO) < extract(DAY FROM to_date(:pNGAY_SINH1, 'DD/MM/YYYY')) ");
            sqlBuilder.Append("    THEN ");
            sqlBuilder.Append("      CASE ");
            sqlBuilder.Append("        WHEN extract(MONTH FROM sdct.NGAY_DO) - extract(MONTH FROM to_date(:pNGAY_SINH2, 'DD/MM/YYYY')) + (12 * (extract(YEAR FROM sdct.NGAY_DO) - extract(YEAR FROM to_date(:pNGAY_SINH3, 'DD/MM/YYYY')))) - 1 < 1 ");
            sqlBuilder.Append("        THEN 'Sơ sinh' ");
            sqlBuilder.Append("        WHEN extract(MONTH FROM sdct.NGAY_DO) - extract(MONTH FROM to_date(:pNGAY_SINH4, 'DD/MM/YYYY')) + (12 * (extract(YEAR FROM sdct.NGAY_DO) - extract(YEAR FROM to_date(:pNGAY_SINH5, 'DD/MM/YYYY')))) - 1 < 24 ");
            sqlBuilder.Append("        THEN extract(MONTH FROM sdct.NGAY_DO) - extract(MONTH FROM to_date(:pNGAY_SINH6, 'DD/MM/YYYY')) + (12 * (extract(YEAR FROM sdct.NGAY_DO) - extract(YEAR FROM to_date(:pNGAY_SINH7, 'DD/MM/YYYY')))) - 1 ");
            sqlBuilder.Append("          || ' (tháng)' ");
            sqlBuilder.Append("        ELSE floor((extract(MONTH FROM sdct.NGAY_DO) - extract(MONTH FROM to_date(:pNGAY_SINH8, 'DD/MM/YYYY')) + (12 * (extract(YEAR FROM sdct.NGAY_DO) - extract(YEAR FROM to_date(:pNGAY_SINH9, 'DD/MM/YYYY')))) - 1) / 12) ");
            sqlBuilder.Append("          || ' (tuổi)' ");
            sqlBuilder.Append("      END ");

            // Same formula without the minus 1, since the birth day of month has been reached.
            // Example: birth 15/03/2022, measured 20/04/2022, 20 >= 15, so 1 month and '1
            // (tháng)'.
            sqlBuilder.Append("    WHEN extract(DAY FROM sdct.NGAY_DO) >= extract(DAY FROM to_date(:pNGAY_SINH10, 'DD/MM/YYYY')) ");
            sqlBuilder.Append("    THEN ");
            sqlBuilder.Append("      CASE ");
            sqlBuilder.Append("        WHEN extract(MONTH FROM sdct.NGAY_DO) - extract(MONTH FROM to_date(:pNGAY_SINH11, 'DD/MM/YYYY')) + (12 * (extract(YEAR FROM sdct.NGAY_DO) - extract(YEAR FROM to_date(:pNGAY_SINH12, 'DD/MM/YYYY')))) < 1 ");
            sqlBuilder.Append("        THEN 'Sơ sinh' ");
            sqlBuilder.Append("        WHEN extract(MONTH FROM sdct.NGAY_DO) - extract(MONTH FROM to_date(:pNGAY_SINH13, 'DD/MM/YYYY')) + (12 * (extract(YEAR FROM sdct.NGAY_DO) - extract(YEAR FROM to_date(:pNGAY_SINH14, 'DD/MM/YYYY')))) < 24 ");
            sqlBuilder.Append("        THEN extract(MONTH FROM sdct.NGAY_DO) - extract(MONTH FROM to_date(:pNGAY_SINH15, 'DD/MM/YYYY')) + (12 * (extract(YEAR FROM sdct.NGAY_DO) - extract(YEAR FROM to_date(:pNGAY_SINH16, 'DD/MM/YYYY')))) ");
            sqlBuilder.Append("          || ' (tháng)' ");
            sqlBuilder.Append("        ELSE floor((extract(MONTH FROM sdct.NGAY_DO) - extract(MONTH FROM to_date(:pNGAY_SINH17, 'DD/MM/YYYY')) + (12 * (extract(YEAR FROM sdct.NGAY_DO) - extract(YEAR FROM to_date(:pNGAY_SINH18, 'DD/MM/YYYY'))))) / 12) ");
            sqlBuilder.Append("          || ' (tuổi)' ");
            sqlBuilder.Append("      END ");
            // Reached only when neither day comparison is true, which happens when one side is
            // null, for example a null NGAY_DO; the label is then empty.
            sqlBuilder.Append("    ELSE '' ");
            sqlBuilder.Append("  END AS THANG_TUOI, ");
            sqlBuilder.Append("  CASE ");
            // When DON_VI_CAN_NANG is 1 the stored value is divided by 1000 and rounded to 2
            // decimals, for example 3250 becomes 3.25; any other unit value is returned unchanged.
            sqlBuilder.Append("    WHEN sdct.DON_VI_CAN_NANG = 1 ");
            sqlBuilder.Append("    THEN ROUND(sdct.CAN_NANG / 1000, 2) ");
            sqlBuilder.Append("    ELSE sdct.CAN_NANG ");
            sqlBuilder.Append("  END AS CAN_NANG, ");
            sqlBuilder.Append("  CASE ");
            // This is the reverse of the weight rule: when DON_VI_CHIEU_CAO is 1 the value is
            // returned as stored, otherwise it is divided by 100 and rounded. For example, 85
            // becomes 0.85.
            sqlBuilder.Append("    WHEN sdct.DON_VI_CHIEU_CAO = 1 ");
            sqlBuilder.Append("    THEN sdct.CHIEU_CAO ");
            sqlBuilder.Append("    ELSE ROUND(sdct.CHIEU_CAO / 100, 2) ");
            sqlBuilder.Append("  END AS CHIEU_CAO ");
            sqlBuilder.Append("FROM SO_DO_CO_THE sdct ");
            sqlBuilder.Append("WHERE sdct.IS_ACTIVE  = 0 ");
            sqlBuilder.Append("AND sdct.DOI_TUONG_ID = :pDOI_TUONG_ID ");
            sqlBuilder.Append("ORDER BY sdct.NGAY_DO DESC");

            // ROWNUM is taken on the outer select over the already ordered inner query, so row
            // numbers follow NGAY_DO DESC. The bounds are integers built into the SQL text.
            // Example: page 3 with size 10 keeps RowNo 21 to 30. A page number of 0 gives -9 to 0,
            // an empty page.
            string paggingQueryString = "SELECT * FROM (SELECT DT3.*, ROWNUM AS RowNo FROM (" + sqlBuilder.ToString() + ") DT3) DT4 WHERE RowNo >= " + ((PageNumber - 1) * PageSize + 1) + " AND RowNo <= " + (PageSize * PageNumber);

            List<OracleParameter> oracleParameter = new List<OracleParameter>();
            // The text must follow the 'DD/MM/YYYY' mask used by every to_date in the query, or
            // Oracle cannot parse it.
            string param = ngaySinh.ToString("dd/MM/yyyy");

            // Each placeholder name appears once in the SQL, so each needs its own parameter. They
            // are added in the order they occur in the text, with pDOI_TUONG_ID last to match its
            // place in the WHERE clause.
            oracleParameter.Add(new OracleParameter("pNGAY_SINH1", param));
            oracleParameter.Add(new OracleParameter("pNGAY_SINH2", param));
            oracleParameter.Add(new OracleParameter("pNGAY_SINH3", param));
            oracleParameter.Add(new OracleParameter("pNGAY_SINH4", param));
            oracleParameter.Add(new OracleParameter("pNGAY_SINH5", param));
            oracleParameter.Add(new OracleParameter("pNGAY_SINH6", param));
            oracleParameter.Add(new OracleParameter("pNGAY_SINH7", param));
            oracleParameter.Add(new OracleParameter("pNGAY_SINH8", param));
            oracleParameter.Add(new OracleParameter("pNGAY_SINH9", param));
            oracleParameter.Add(new OracleParameter("pNGAY_SINH10", param));
            oracleParameter.Add(new OracleParameter("pNGAY_SINH11", param));
            oracleParameter.Add(new OracleParameter("pNGAY_SINH12", param));
            oracleParameter.Add(new OracleParameter("pNGAY_SINH13", param));
            oracleParameter.Add(new OracleParameter("pNGAY_SINH14", param));
            oracleParameter.Add(new OracleParameter("pNGAY_SINH15", param));
            oracleParameter.Add(new OracleParameter("pNGAY_SINH16", param));
            oracleParameter.Add(new OracleParameter("pNGAY_SINH17", param));
            oracleParameter.Add(new OracleParameter("pNGAY_SINH18", param));
            oracleParameter.Add(new OracleParameter("pDOI_TUONG_ID", doiTuongId));

            
            // Columns map to ThongTinDinhDuongBO by name. The extra RowNo column comes from the
            // paging wrapper, and NGAY_DO arrives as text formatted by TO_CHAR.
            return context.Database.SqlQuery<ThongTinDinhDuongBO>(paggingQueryString, oracleParameter.ToArray()).ToList();
        }

        public SO_DO_CO_THE GetSoDoCoTheByDoiTuongId(decimal doiTuongId)
        {
            // The 0 is joined into the text as a literal. No ORDER BY is given, so when the
            // subject has several live rows the one returned by FirstOrDefault is not fixed; null
            // means none.
            var query = @"
                                   select 
                                        *
                                    from
                                        so_do_co_the
                                    where 
                                        doi_tuong_id = :doiTuongid
                                        and is_active = " + (short)0 + @"
                                ";
            var param = new DynamicParameters();
            param.Add("doiTuongId", doiTuongId);
            var lst = Query<SO_DO_CO_THE>(query, param).FirstOrDefault();
            return lst;
        }

        public PagedList<ThongTinDinhDuongBO> GetThongTinDinhDuong(decimal doiTuongId, int pageSize, int pageNumber)
        {
            // If the subject row itself has IS_ACTIVE = 1, both queries switch to listing its
            // removed rows. A live subject lists live rows. A missing subject keeps "0", and the
            // join then returns nothing with a count of 0.
            var doiTuong = context.DOI_TUONG_2.Find(doiTuongId);
            var DeletedCode = "0";
            if (doiTuong != null)
            {
                if (doiTuong.IS_ACTIVE == 1)
                {
                    DeletedCode = "1";
                }
            }
            var result = new PagedList<ThongTinDinhDuongBO>();
            // ROW_NUMBER over NGAY_DO DESC numbers the subject's rows, and the outer filter keeps
            // one page. Example: pageSize 20, pageNumber 2 gives fromRn 21 and toRn 40.
            var sql = @"SELECT d1.*
                              FROM (SELECT d.NGAY_SINH,
                                           d.GIOI_TINH,
                                           sdct.DOI_TUONG_ID,
                                           sdct.SO_DO_CO_THE_ID,
                                           sdct.NGAY_DO,
                                           sdct.CHIEU_CAO,
                                           SDCT.CAN_NANG,
                                           sdct.DON_VI_CAN_NANG,
                                           sdct.DON_VI_CHIEU_CAO,
                                           sdct.BU_SUA_ME,
                                           sdct.UONG_VITAMIN_A,
                                           ROW_NUMBER () OVER (ORDER BY sdct.NGAY_DO DESC) AS Rn
                                      FROM DOI_TUONG_2 d
                                           JOIN SO_DO_CO_THE sdct ON d.DOI_TUONG_2_ID = sdct.DOI_TUONG_ID
                                     WHERE     d.IS_ACTIVE = " + DeletedCode + @"
                                           AND sdct.IS_ACTIVE = " + DeletedCode + @"
                                           AND d.DOI_TUONG_2_ID = :doiTuongId) d1
                             WHERE d1.Rn >= :fromRn AND d1.Rn <= :toRn ORDER BY d1.Rn";
            result.DataList = Query<ThongTinDinhDuongBO>(sql, new
            {
                doiTuongId,
                fromRn = pageSize * (pageNumber - 1) + 1,
                toRn = pageSize * pageNumber
            }).ToList();

            // The total uses the same join and filters as the page query, without row numbers, so
            // TotalItem counts every row the pages can reach.
            var countSql = @"SELECT count(*)
                                  FROM DOI_TUONG_2 d
                                       JOIN SO_DO_CO_THE sdct ON d.DOI_TUONG_2_ID = sdct.DOI_TUONG_ID
                                 WHERE     d.IS_ACTIVE = " + DeletedCode + @"
                                       AND sdct.IS_ACTIVE = " + DeletedCode + @"
                                       AND d.DOI_TUONG_2_ID = :doiTuongId";

            result.TotalItem = QueryFirst<Int32>(countSql, new
            {
                doiTuongId
            });

            // The requested paging values are echoed back unchanged, even when the page is empty.
            result.PageNumber = pageNumber;
            result.PageSize = pageSize;

            return result;
        }

        public PagedList<ThongTinDinhDuongMobile> GetThongTinDinhDuongMobile(decimal doiTuongId, int pageSize, int pageNumber)
        {
            // Same live or removed switch as GetThongTinDinhDuong.
            var doiTuong = context.DOI_TUONG_2.Find(doiTuongId);
            var DeletedCode = "0";
            if (doiTuong != null)
            {
                if (doiTuong.IS_ACTIVE == 1)
                {
                    DeletedCode = "1";
                }
            }
            var result = new PagedList<ThongTinDinhDuongMobile>();
            // Differs from GetThongTinDinhDuong in three ways. THANG_TUOI is a number: FLOOR of
            // MONTHS_BETWEEN, so 15/03/2022 to 20/04/2022 gives 1. LOAI_CAP_NHAT is returned. Rows
            // with the same NGAY_DO are also ordered by NGAY_TAO DESC.
            var sql = @"SELECT d1.*
                              FROM (SELECT d.NGAY_SINH,
                                           d.GIOI_TINH,
                                           sdct.DOI_TUONG_ID,
                                           sdct.SO_DO_CO_THE_ID,
                                           sdct.NGAY_DO,
                                           FLOOR( MONTHS_BETWEEN(sdct.NGAY_DO,d.NGAY_SINH)) as THANG_TUOI,
                                           sdct.CHIEU_CAO,
                                           SDCT.CAN_NANG,
                                           sdct.DON_VI_CAN_NANG,
                                           sdct.DON_VI_CHIEU_CAO,
                                           sdct.BU_SUA_ME,
                                           sdct.UONG_VITAMIN_A,
                                           sdct.LOAI_CAP_NHAT,
                                           ROW_NUMBER () OVER (ORDER BY sdct.NGAY_DO DESC, sdct.NGAY_TAO DESC) AS Rn
                                      FROM DOI_TUONG_2 d
                                           JOIN SO_DO_CO_THE sdct ON d.DOI_TUONG_2_ID = sdct.DOI_TUONG_ID
                                     WHERE     d.IS_ACTIVE = " + DeletedCode + @"
                                           AND sdct.IS_ACTIVE = " + DeletedCode + @"
                                           AND d.DOI_TUONG_2_ID = :doiTuongId) d1
                             WHERE d1.Rn >= :fromRn AND d1.Rn <= :toRn ORDER BY d1.Rn";
            result.DataList = Query<ThongTinDinhDuongMobile>(sql, new
            {
                doiTuongId,
                fromRn = pageSize * (pageNumber - 1) + 1,
                toRn = pageSize * pageNumber
            }).ToList();

            // Same count as in GetThongTinDinhDuong; only the row query above differs.
            var countSql = @"SELECT count(*)
                                  FROM DOI_TUONG_2 d
                                       JOIN SO_DO_CO_THE sdct ON d.DOI_TUONG_2_ID = sdct.DOI_TUONG_ID
                                 WHERE     d.IS_ACTIVE = " + DeletedCode + @"
                                       AND sdct.IS_ACTIVE = " + DeletedCode + @"
                                       AND d.DOI_TUONG_2_ID = :doiTuongId";

            result.TotalItem = QueryFirst<Int32>(countSql, new
            {
                doiTuongId
            });

            result.PageNumber = pageNumber;
            result.PageSize = pageSize;

            return result;
        }

        public List<ThongTinDinhDuongBO> GetAllThongTinDinhDuong(decimal doiTuongId)
        {
            // Unpaged and in ascending NGAY_DO order. Both IS_ACTIVE filters are fixed at 0, so a
            // removed subject gives an empty list here, unlike the paged reads.
            var sql = @"SELECT d.NGAY_SINH,
                                    d.GIOI_TINH,
                                    sdct.DOI_TUONG_ID,
                                    sdct.SO_DO_CO_THE_ID,
                                    sdct.NGAY_DO,
                                    sdct.CHIEU_CAO,
                                    sdct.CAN_NANG,
                                    sdct.DON_VI_CAN_NANG,
                                    sdct.DON_VI_CHIEU_CAO,
                                    sdct.BU_SUA_ME,
                                    sdct.UONG_VITAMIN_A
                                FROM DOI_TUONG_2 d
                                    JOIN SO_DO_CO_THE sdct ON d.DOI_TUONG_2_ID = sdct.DOI_TUONG_ID
                                WHERE     d.IS_ACTIVE = 0
                                    AND sdct.IS_ACTIVE = 0
                                    AND d.DOI_TUONG_2_ID = :doiTuongId ORDER BY sdct.NGAY_DO";
            var result = Query<ThongTinDinhDuongBO>(sql, new
            {
                doiTuongId
            }).ToList();

            return result;
        }

        /// <summary>
        /// Returns one live measurement only if it belongs to the given live subject, null when no
        /// row matches.
        /// </summary>
        public ThongTinDinhDuongBO GetThongTinDinhDuong(decimal doiTuongId, decimal soDoId)
        {
            // Both the subject and the measurement must be live. The row must also belong to
            // doiTuongId, so an ID from another subject yields no row.
            var sql = @"SELECT d.NGAY_SINH,
                               d.GIOI_TINH,
                               sdct.DOI_TUONG_ID,
                               sdct.SO_DO_CO_THE_ID,
                               sdct.NGAY_DO,
                               sdct.CHIEU_CAO,
                               SDCT.CAN_NANG,
                               sdct.DON_VI_CAN_NANG,
                               sdct.DON_VI_CHIEU_CAO,
                               sdct.BU_SUA_ME,
                               sdct.UONG_VITAMIN_A,
                               ROW_NUMBER () OVER (ORDER BY sdct.NGAY_DO DESC) AS Rn
                          FROM DOI_TUONG_2 d
                               JOIN SO_DO_CO_THE sdct ON d.DOI_TUONG_2_ID = sdct.DOI_TUONG_ID
                         WHERE     d.IS_ACTIVE = 0
                               AND sdct.IS_ACTIVE = 0
                               AND d.DOI_TUONG_2_ID = :doiTuongId
                               AND sdct.SO_DO_CO_THE_ID = :soDoId";
            // Rn comes back with the row but is computed only over the rows left after both ID
            // filters.
            var result = QueryFirst<ThongTinDinhDuongBO>(sql, new
            {
                doiTuongId,
                soDoId
            });

            return result;
        }

        public int XoaThongTinDinhDuong(decimal soDoId, decimal doiTuongId)
        {
            var UnActive = (Int16)1;
            var isActive = (Int16)0;
            // A soft removal is limited to a row that belongs to doiTuongId and is still live. A
            // row already removed, or owned by another subject, is left untouched. The number
            // returned is whatever Execute reports for this UPDATE.
            var sql = "UPDATE SO_DO_CO_THE SET IS_ACTIVE = :UnActive WHERE SO_DO_CO_THE_ID = :soDoId AND DOI_TUONG_ID = :doiTuongId AND IS_ACTIVE = :isActive";
            return Execute(sql, new
            {
                UnActive,
                soDoId,
                doiTuongId,
                isActive
            });
        }

        public int CountTongSoBanGhiDinhDuong(decimal doiTuongId)
        {
            // Counts the subject's live rows directly, without checking whether the subject itself
            // is live, unlike the paged count queries.
            var result = context.SO_DO_CO_THE.Where(o => o.DOI_TUONG_ID == doiTuongId && o.IS_ACTIVE == 0).Count();
            return result;
        }

        public void XoaSoDoCoTheSoSinh(decimal doiTuongId)
        {
            // Removes only the row GetSoDoCoTheSoSinh picks, so at most one row per call, and does
            // nothing when there is none. Update and Save are the base class methods.
            var sdct = GetSoDoCoTheSoSinh(doiTuongId);
            if(sdct != null)
            {
                sdct.IS_ACTIVE = 1;
                Update(sdct);
                Save();
            }
        }

        public void XoaSoDoCoTheBySoDoID(decimal SO_DO_ID)
        {
            // GetSoDoCoTheByID skips removed rows, so a repeated call or an unknown ID leaves
            // everything as it is.
            var sdct = GetSoDoCoTheByID(SO_DO_ID);
            if (sdct != null)
            {
                sdct.IS_ACTIVE = 1;
                Update(sdct);
                Save();
            }
        }

    }
}
