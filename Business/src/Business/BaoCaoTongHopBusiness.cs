/*
 * Builds province-level summary tables for a report by running fixed Oracle SQL through the
 * inherited Query method and returning the mapped rows as lists. Each method sends one SQL text,
 * with at most one bound parameter for facility type, and copies the result into a List of the row
 * type named in the call. Most methods return rows keyed by province id and name with a single
 * count column, and two return detail rows per facility or per commune. Methods in the CNN region
 * send the same SQL texts but pass cnn.NIIS_VALUE to Query to choose the database. No method here
 * calls another, and none keeps state of its own.
 */
using Model.TCMR;
using Business;
using Dapper;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using Business.CommonBusiness;
using System.Data.OleDb;
using Oracle.ManagedDataAccess.Client;
using DAL.Repository;
using System.Web.UI;
using System.Web.UI.WebControls;
using Newtonsoft.Json;

namespace Business.Business
{
    /// <summary>
    /// Every report method below hands its SQL to the inherited Query and materialises the mapped
    /// rows with ToList, so the row type named in each call decides which result columns are read.
    /// </summary>
    public class BaoCaoTongHopBusiness : GenericBussiness<BaoCaoTongHopBO>
    {
        /// <summary>
        /// The base class receives no context, and the repository takes the one passed in, which
        /// may be null.
        /// </summary>
        public BaoCaoTongHopBusiness(Entities context = null) : base((Entities)null) {
            // Whether or not the context argument is null, it goes only to the repository. The
            // report methods in this class never use the repository and run their SQL through the
            // inherited Query instead.
            repository = new GenericRepository<BaoCaoTongHopBO>(context);
        }
        /// <summary>
        /// The repository is built from the context field, which the base constructor is expected
        /// to set from the connection string.
        /// </summary>
        public BaoCaoTongHopBusiness(string connectionString) : base(connectionString) {
            // Reading the context field here relies on the base constructor having already run,
            // which C# guarantees before this body executes.
            repository = new GenericRepository<BaoCaoTongHopBO>(context);
        }
      
        /// <summary>
        /// This is the master province list that the count reports are keyed against. Every query
        /// here sorts with Vietnamese linguistic collation so rows line up by position with the
        /// same order. Changing the sort in one query breaks that alignment.
        /// </summary>
        public List<BaoCaoTongHopBO> GetDSBcTHCapTrungUong() {
            // NLSSORT with the vietnamese sort orders names by the Vietnamese alphabet. A plain
            // ORDER BY on tentinh would compare binary codes, and a name starting with Đ would
            // then come after every name starting with a plain Latin letter such as Y.
            string sql = @" SELECT t.TENTINH as TINH, t.TINH_ID FROM tinh t ORDER BY NLSSORT(t.tentinh, 'NLS_SORT=vietnamese') ";
            // No bind parameters are needed, so only the SQL text is passed. The columns are
            // aliased TINH and TINH_ID.
            var lstResult = Query<BaoCaoTongHopBO>(sql).ToList();
            if (lstResult != null)
            {
                return lstResult;
            }
            else
            {
                return new List<BaoCaoTongHopBO>();
            }
        }
        /// <summary>
        /// This counts districts per province. The inner join leaves out provinces with no district
        /// rows.
        /// </summary>
        public List<SO_LUONG_BO> lstHuyenThuocTinh() {
            // Grouping by tinh_id as well as tentinh keeps two provinces with the same name apart.
            // COUNT on HUYEN_ID counts only joined rows where that id is not null, so a province
            // with 12 district rows returns SO_LUONG 12.
            string sql = @" SELECT t.TINH_ID,
                                  t.tentinh      AS TINH,
                                  COUNT(h.HUYEN_ID) AS SO_LUONG
                                FROM tinh t
                                JOIN HUYEN h
                                ON t.TINH_ID = h.TINH_ID
                                GROUP BY t.tinh_id,
                                  t.tentinh
                                ORDER BY NLSSORT(t.tentinh, 'NLS_SORT=vietnamese')
                 ";
            var lstResult=Query<SO_LUONG_BO>(sql).ToList();
            if (lstResult != null)
            {
                return lstResult;
            }
            else {
                return new List<SO_LUONG_BO>();
            }
        }
        /// <summary>
        /// Rows are grouped by facility name within a province. Two facilities sharing a name in
        /// one province are merged into one row, and their counts add together. Rows come back only
        /// when the count is above zero. Within a province, the order of facilities is not fixed.
        /// </summary>
        public List<DV_BV_TRIENKHAI_BO> GetDSCSTrienKhai(int loaics) {
            // A row counts only where the facility, the user and the record all have is_active 0
            // and the facility's phanloai equals the bound value. A record reaches a facility
            // through the user who created it (nguoi_tao), not through where the person is
            // registered. Facility A with 4 such records and facility B with none give one row for
            // A with so_doi_tuong 4, and B drops out at the inner join.
            string sql = @" SELECT
                          t.TINH_ID,
                          t.tentinh as TINH,
                          c.tencoso as TEN_CO_SO,
                          COUNT(d.doi_tuong_2_id) AS so_doi_tuong
                        FROM dm_nguoidung dm
                        JOIN cosotiemchung c
                        ON dm.coso_id = c.coso_id
                        JOIN tinh t
                        ON c.tinh_id = t.tinh_id
                        JOIN doi_tuong_2 d
                        ON dm.dm_nguoidung_id = d.nguoi_tao
                        WHERE c.is_active     = 0
                        AND d.is_active       = 0
                        AND dm.is_active      = 0
                        AND c.phanloai        = :P_LOAI_CO_SO
                        GROUP BY t.TINH_ID, t.tentinh,
                          c.tencoso
                        HAVING COUNT(d.doi_tuong_2_id) > 0
                        ORDER BY NLSSORT(t.tentinh, 'NLS_SORT=vietnamese')
            ";
            DynamicParameters param = new DynamicParameters();
            // The name given to Add has no colon and pairs with :P_LOAI_CO_SO in the SQL. loaics
            // travels as a bound value, so the comparison with c.phanloai is done in the database
            // and no SQL text is built from input.
            param.Add("P_LOAI_CO_SO",loaics);
            // Here the parameter set is the second argument to Query. The CNN version of this
            // query passes the database choice second and the parameter set third.
            var lstResult = Query<DV_BV_TRIENKHAI_BO>(sql,param).ToList();
            if (lstResult != null)
            {
                return lstResult;
            }
            else
            {
                return new List<DV_BV_TRIENKHAI_BO>();
            }
        }
        /// <summary>
        /// The result lists one row per commune with active facilities of phanloai 0 and hinhthuc
        /// 4. Rows are sorted by province in Vietnamese collation, then by district and commune
        /// name in the database default order.
        /// </summary>
        public List<XA_TRIENKHAI_BO> GetDSXaTrienKhai() {
            // Province, district and commune come from the facility's own location columns
            // (c.tinh_id, c.huyen_id, c.xa_id), so each record counts toward the commune of the
            // facility whose user created it. Take two matching facilities in one commune holding
            // 3 and 5 records. They give a single row with so_doi_tuong 8. No province id is
            // selected, so these rows can be tied to provinces only by name.
            string sql = @" SELECT t.tentinh as TINH,
                      h.tenhuyen as HUYEN,
                      x.tenxa as XA,
                      COUNT(d.doi_tuong_2_id) AS so_doi_tuong
                    FROM dm_nguoidung dm
                    JOIN cosotiemchung c
                    ON dm.coso_id = c.coso_id
                    JOIN tinh t
                    ON c.tinh_id = t.tinh_id
                    JOIN huyen h
                    ON c.huyen_id = h.huyen_id
                    JOIN xa x
                    ON c.xa_id = x.xa_id
                    JOIN doi_tuong_2 d
                    ON dm.dm_nguoidung_id = d.nguoi_tao
                    WHERE c.is_active     = 0
                    AND d.is_active       = 0
                    AND c.phanloai        = 0
                    AND c.hinhthuc        = 4
                    AND dm.is_active      = 0
                    GROUP BY t.tentinh,
                      h.tenhuyen,
                      x.tenxa
                    HAVING COUNT(d.doi_tuong_2_id) > 0
                    ORDER BY NLSSORT(t.tentinh,'NLS_SORT=vietnamese'),
                      h.tenhuyen,
                      x.tenxa
                 ";
            var lstResult = Query<XA_TRIENKHAI_BO>(sql).ToList();
            if (lstResult != null)
            {
                return lstResult;
            }
            else
            {
                return new List<XA_TRIENKHAI_BO>();
            }
        }
        /// <summary>
        /// A commune counts once per province when at least one active facility there matches
        /// phanloai 0 and hinhthuc 4 and has an active user who created an active record. Names are
        /// used for grouping, not ids, so two communes with the same name in one district merge
        /// into one. Provinces without any matching commune show 0 through NVL.
        /// </summary>
        public List<SO_LUONG_BO> lstXaTuTaoDoiTuong() {
            // The inner query yields one row per named commune with qualifying records, and the
            // middle query counts those rows per province. Communes X with 4 records and Y with 1
            // give so_xa 2. COUNT on p.tenxa skips a group whose commune name is null. The outer
            // left join keeps every province, and NVL turns a missing count into 0.
            string sql = @" SELECT 
                        t.TINH_ID,
                        t.tentinh as TINH,
                        NVL(p.so_xa,0) as SO_LUONG
                    FROM tinh t
                    LEFT JOIN
                        (SELECT p.tinh_id, p.tentinh,
                        COUNT(p.tenxa) AS so_xa
                        FROM
                        (SELECT t.tinh_id, t.tentinh,
                            h.tenhuyen,
                            x.tenxa,
                            COUNT(d.doi_tuong_2_id) AS sl
                        FROM dm_nguoidung dm
                        JOIN cosotiemchung c
                        ON dm.coso_id = c.coso_id
                        JOIN tinh t
                        ON c.tinh_id = t.tinh_id
                        JOIN huyen h
                        ON c.huyen_id = h.huyen_id
                        JOIN xa x
                        ON c.xa_id = x.xa_id
                        JOIN doi_tuong_2 d
                        ON dm.dm_nguoidung_id = d.nguoi_tao
                        WHERE c.is_active     = 0
                        AND d.is_active       = 0
                        AND c.phanloai        = 0
                        AND c.hinhthuc        = 4
                        AND dm.is_active      = 0
                        GROUP BY t.tinh_id, t.tentinh,
                            h.tenhuyen,
                            x.tenxa
                        HAVING COUNT(d.doi_tuong_2_id) > 0
                        ) p
                        GROUP BY p.tinh_id, p.tentinh
                        ) p ON t.tinh_id = p.tinh_id
                    ORDER BY NLSSORT(t.tentinh, 'NLS_SORT=vietnamese')
                 ";
            var lstResult = Query<SO_LUONG_BO>(sql).ToList();
            if (lstResult != null)
            {
                return lstResult;
            }
            else
            {
                return new List<SO_LUONG_BO>();
            }
        }
        /// <summary>
        /// Communes are counted by where the person is registered, through xa_dang_ky_id, not by
        /// which facility's user created the record. No is_active filter applies here, so inactive
        /// records also make a commune count. Provinces with none show 0.
        /// </summary>
        public List<SO_LUONG_BO> lstXaCoDoiTuongQuanLy() {
            // The chain from tinh to huyen to xa follows the registration geography by id.
            // Grouping by xa_id keeps communes with the same name apart. A commune with 10
            // registered records still counts once, so a province with three such communes shows
            // 3.
            string sql = @" SELECT t.tentinh,
                        t.tinh_id,
                          NVL(t2.so_luong,0) as so_luong
                        FROM tinh t
                        LEFT JOIN
                          (SELECT 
                          tinh_id,
                          tentinh,
                            COUNT(xa_id) AS so_luong
                          FROM
                            (SELECT
                            t.tinh_id,
                            t.tentinh,
                              x.xa_id,
                              COUNT(d.doi_tuong_2_id) AS sl
                            FROM tinh t
                            JOIN huyen h
                            ON t.tinh_id = h.tinh_id
                            JOIN xa x
                            ON h.huyen_id = x.huyen_id
                            JOIN doi_tuong_2 d
                            ON d.xa_dang_ky_id = x.xa_id
                            GROUP BY t.tinh_id, t.tentinh,
                              x.xa_id
                            HAVING COUNT(d.doi_tuong_2_Id) > 0
                            )
                          GROUP BY tinh_id, tentinh
                          ) t2 ON t.tinh_id = t2.tinh_id
                        ORDER BY NLSSORT(t.tentinh, 'NLS_SORT=vietnamese')
                 ";
            var lstResult = Query<SO_LUONG_BO>(sql).ToList();
            if (lstResult != null)
            {
                return lstResult;
            }
            else
            {
                return new List<SO_LUONG_BO>();
            }
        }
        /// <summary>
        /// This counts facilities of the given phanloai that have at least one active user who
        /// created an active record. Facilities are counted by coso_id, so two facilities with the
        /// same name stay distinct. Provinces with none show 0.
        /// </summary>
        public List<SO_LUONG_BO> lstBenhVienOrDichVu(int loaics) {
            // The inner query yields one row per facility id that has qualifying records, and the
            // outer COUNT(*) counts those rows. Three facilities of the bound type holding 1, 7
            // and 20 records give so_luong 3.
            string sql = @" SELECT t.tentinh,
                      t.tinh_id,
                      NVL(p.so_luong,0) AS so_luong
                    FROM tinh t
                    LEFT JOIN
                      (SELECT p.tentinh,
                        p.tinh_id,
                        COUNT(*) AS so_luong
                      FROM
                        (SELECT t.tinh_id,
                          t.tentinh,
                          c.coso_id,
                          COUNT(d.doi_tuong_2_id)
                        FROM dm_nguoidung dm
                        JOIN cosotiemchung c
                        ON dm.coso_id = c.coso_id
                        JOIN tinh t
                        ON c.tinh_id = t.tinh_id
                        JOIN doi_tuong_2 d
                        ON dm.dm_nguoidung_id = d.nguoi_tao
                        WHERE c.is_active     = 0
                        AND d.is_active       = 0
                        AND dm.is_active      = 0
                        AND c.phanloai        = :P_LOAI_CO_SO
                        GROUP BY t.tinh_id,
                          t.tentinh,
                          c.coso_id
                        HAVING COUNT(d.doi_tuong_2_id) > 0
                        ) p
                      GROUP BY p.tinh_id,
                        p.tentinh
                      ) p ON t.tinh_id = p.tinh_id
                    ORDER BY NLSSORT(t.tentinh, 'NLS_SORT=vietnamese')
                 ";
            DynamicParameters param = new DynamicParameters();
            // This uses the same parameter name and value type as GetDSCSTrienKhai, so both
            // queries filter facility type the same way for a given loaics.
            param.Add("P_LOAI_CO_SO", loaics);
            var lstResult = Query<SO_LUONG_BO>(sql,param).ToList();
            if (lstResult != null)
            {
                return lstResult;
            }
            else
            {
                return new List<SO_LUONG_BO>();
            }
        }
        /// <summary>
        /// This uses an inner join to the per-province totals. Provinces with no active registered
        /// records are left out rather than shown as 0, so NVL never applies. Callers that line
        /// these rows up with the full province list must match them by TINH_ID.
        /// </summary>
        public List<SO_LUONG_BO> lstTongSoDTTrenHT() {
            // Records are placed by tinh_dang_ky_id, the province of registration. Only records
            // with is_active 0 count, and users and facilities play no part. A province with 250
            // such records returns so_luong 250.
            string sql = @" SELECT t.tentinh, t.tinh_id,
                          NVL(t2.sl, 0) as so_luong
                        FROM tinh t
                        JOIN
                          (SELECT t.tentinh, t.tinh_id,
                            COUNT(d.doi_tuong_2_id) AS sl
                          FROM tinh t
                          JOIN doi_tuong_2 d
                          ON d.tinh_dang_ky_id = t.tinh_id
                          WHERE d.is_active    =0
                          GROUP BY t.tentinh, t.tinh_id
                          ) t2 ON t.tinh_id = t2.tinh_id
                        ORDER BY NLSSORT(t.tentinh, 'NLS_SORT=vietnamese')
                 ";
            var lstResult = Query<SO_LUONG_BO>(sql).ToList();
            if (lstResult != null)
            {
                return lstResult;
            }
            else
            {
                return new List<SO_LUONG_BO>();
            }
        }
        /// <summary>
        /// Birthdays are compared as days elapsed from the current moment, time of day included, to
        /// the start of the birth date. A child born exactly 365 days ago gives 365 plus the
        /// fraction of today already past, so it falls outside the limit unless the report runs at
        /// midnight.
        /// </summary>
        public List<SO_LUONG_BO> lstTongSoDTTrenHT_Duoi1T() {
            // A record with no birth date makes the difference null, so it fails the test and is
            // not counted. A birth date later than the current day gives a negative difference and
            // is counted.
            string sql = @" SELECT t.tentinh, t.tinh_id,
                          NVL(t2.sl, 0) as so_luong
                        FROM tinh t
                        JOIN
                          (SELECT t.tentinh, t.tinh_id,
                            COUNT(d.doi_tuong_2_id) AS sl
                          FROM tinh t
                          JOIN doi_tuong_2 d
                          ON d.tinh_dang_ky_id                = t.tinh_id
                          WHERE d.is_active                   = 0
                          AND (sysdate - TRUNC(d.ngay_sinh)) <= 365
                          GROUP BY t.tentinh, t.tinh_id
                          ) t2 ON t.tinh_id = t2.tinh_id
                        ORDER BY NLSSORT(t.tentinh, 'NLS_SORT=vietnamese')
                 ";
            var lstResult = Query<SO_LUONG_BO>(sql).ToList();
            if (lstResult != null)
            {
                return lstResult;
            }
            else
            {
                return new List<SO_LUONG_BO>();
            }
        }
        /// <summary>
        /// The 730-day limit stands for two years and follows the same time-of-day rule as the
        /// under-one total. The inner join also leaves out provinces with no matching records here.
        /// </summary>
        public List<SO_LUONG_BO> lstTongSoDTTrenHT_Duoi2T() {
            // Run at 18:00, a child born 729 days ago gives 729.75 and counts, while one born 730
            // days ago gives 730.75 and does not.
            string sql = @" SELECT t.tentinh, t.tinh_id,
                          NVL(t2.sl, 0) as so_luong
                        FROM tinh t
                        JOIN
                          (SELECT t.tentinh, t.tinh_id,
                            COUNT(d.doi_tuong_2_id) AS sl
                          FROM tinh t
                          JOIN doi_tuong_2 d
                          ON d.tinh_dang_ky_id                = t.tinh_id
                          WHERE d.is_active                   = 0
                          AND (sysdate - TRUNC(d.ngay_sinh)) <= 730
                          GROUP BY t.tentinh, t.tinh_id
                          ) t2 ON t.tinh_id = t2.tinh_id
                        ORDER BY NLSSORT(t.tentinh, 'NLS_SORT=vietnamese')
                 ";
            var lstResult = Query<SO_LUONG_BO>(sql).ToList();
            if (lstResult != null)
            {
                return lstResult;
            }
            else
            {
                return new List<SO_LUONG_BO>();
            }
        }
        /// <summary>
        /// This counts duplicate groups per province, using the same key as the record count. Two
        /// groups of 2 and 3 records give 2. The count runs over matched groups only, so a province
        /// with no groups shows 0.
        /// </summary>
        public List<SO_LUONG_BO> lstNhomDTTrung() {
            // The count is taken on dt_trung.tinh_dang_ky_id rather than with COUNT(*). The left
            // join gives an unmatched province one row of nulls, which COUNT(*) would report as 1.
            // Nulls in the key columns group together, so records in one district that lack a name
            // form a group of their own. Groups whose tinh_dang_ky_id is null join no province and
            // appear nowhere.
            string sql = @" SELECT t.tentinh,
                          t.tinh_id,
                          COUNT(dt_trung.tinh_dang_ky_id) AS so_luong
                        FROM tinh t
                        LEFT JOIN
                          (SELECT d.tinh_dang_ky_id,
                            d.huyen_dang_ky_id,
                            d.ho_ten,
                            TRUNC(d.ngay_sinh) AS ngay_sinh,
                            d.gioi_tinh,
                            COUNT(*) AS sl
                          FROM doi_tuong_2 d
                          WHERE d.is_active = 0
                          GROUP BY d.tinh_dang_ky_id,
                            d.huyen_dang_ky_id,
                            d.ho_ten,
                            TRUNC(d.ngay_sinh) ,
                            d.gioi_tinh
                          HAVING COUNT(*) > 1
                          ) dt_trung
                        ON t.tinh_id = dt_trung.tinh_dang_ky_id
                        GROUP BY t.tentinh,
                          t.tinh_id
                        ORDER BY NLSSORT(t.tentinh, 'NLS_SORT=vietnamese')
                 ";
            var lstResult = Query<SO_LUONG_BO>(sql).ToList();
            if (lstResult != null)
            {
                return lstResult;
            }
            else
            {
                return new List<SO_LUONG_BO>();
            }
        }
        /// <summary>
        /// Two records count as likely duplicates when they share province, district, full name,
        /// sex and birth date. The birth date is truncated, so a different time of day on the same
        /// date still matches. The result is the number of such records, not groups. Two groups of
        /// 2 and 3 records give 5.
        /// </summary>
        public List<SO_LUONG_BO> lstSoDTTrung() {
            // Unlike the NVL-wrapped counts, this SUM returns null for a province with no
            // duplicate group, because that province's only joined row carries a null sl. Records
            // whose province of registration is null group among themselves but join no tinh row.
            string sql = @" SELECT t.tentinh, t.tinh_id,
                      SUM(dt_trung.sl) AS so_luong
                    FROM tinh t
                    LEFT JOIN
                      (SELECT d.tinh_dang_ky_id,
                        d.huyen_dang_ky_id,
                        d.ho_ten,
                        TRUNC(d.ngay_sinh) AS ngay_sinh,
                        d.gioi_tinh,
                        COUNT(*) AS sl
                      FROM doi_tuong_2 d
                      WHERE d.is_active = 0
                      GROUP BY d.tinh_dang_ky_id,
                        d.huyen_dang_ky_id,
                        d.ho_ten,
                        TRUNC(d.ngay_sinh) ,
                        d.gioi_tinh
                      HAVING COUNT(*) > 1
                      ) dt_trung
                    ON t.tinh_id = dt_trung.tinh_dang_ky_id
                    GROUP BY t.tentinh, t.tinh_id
                    ORDER BY NLSSORT(t.tentinh, 'NLS_SORT=vietnamese')
                 ";
            var lstResult = Query<SO_LUONG_BO>(sql).ToList();
            if (lstResult != null)
            {
                return lstResult;
            }
            else
            {
                return new List<SO_LUONG_BO>();
            }
        }
        /// <summary>
        /// The age filter runs before grouping, so a group needs at least two records aged 365 days
        /// or less. One young record and one older record with the same key do not form a group
        /// here. The key and the zero result for provinces without groups follow lstNhomDTTrung.
        /// </summary>
        public List<SO_LUONG_BO> lstNhomDTTrungDuoi1T() {
            // Ages here count whole calendar days, because both sides are truncated. A child born
            // exactly 365 days ago gives a difference of 365 and is counted, unlike the
            // time-of-day comparison used by the under-one totals.
            string sql = @" SELECT t.tentinh,
                          t.tinh_id,
                          COUNT(dt_trung.tinh_dang_ky_id) AS so_luong
                        FROM tinh t
                        LEFT JOIN
                          (SELECT d.tinh_dang_ky_id,
                            d.huyen_dang_ky_id,
                            d.ho_ten,
                            TRUNC(d.ngay_sinh) AS ngay_sinh,
                            d.gioi_tinh,
                            COUNT(*) AS sl
                          FROM doi_tuong_2 d
                          WHERE d.is_active = 0
                          AND TRUNC(sysdate) - TRUNC(d.ngay_sinh) <= 365
                          GROUP BY d.tinh_dang_ky_id,
                            d.huyen_dang_ky_id,
                            d.ho_ten,
                            TRUNC(d.ngay_sinh) ,
                            d.gioi_tinh
                          HAVING COUNT(*) > 1
                          ) dt_trung
                        ON t.tinh_id = dt_trung.tinh_dang_ky_id
                        GROUP BY t.tentinh,
                          t.tinh_id
                        ORDER BY NLSSORT(t.tentinh, 'NLS_SORT=vietnamese')
                 ";
            var lstResult = Query<SO_LUONG_BO>(sql).ToList();
            if (lstResult != null)
            {
                return lstResult;
            }
            else
            {
                return new List<SO_LUONG_BO>();
            }
        }
        /// <summary>
        /// This returns, per province, the number of under-one records that share a duplicate key.
        /// Three matching records add 3, not 1. Provinces with no such group get a null total
        /// instead of 0 because SUM sees only null rows.
        /// </summary>
        public List<SO_LUONG_BO> lstSoDTTrungDuoi1T() {
            // The age test sits in WHERE, before GROUP BY, so sl counts only the young records
            // under each key. A key with two young records and one older record adds 2 to its
            // province.
            string sql = @" SELECT t.tentinh, t.tinh_id,
                      SUM(dt_trung.sl) AS so_luong
                    FROM tinh t
                    LEFT JOIN
                      (SELECT d.tinh_dang_ky_id,
                        d.huyen_dang_ky_id,
                        d.ho_ten,
                        TRUNC(d.ngay_sinh) AS ngay_sinh,
                        d.gioi_tinh,
                        COUNT(*) AS sl
                      FROM doi_tuong_2 d
                      WHERE d.is_active = 0
                      AND TRUNC(sysdate) - TRUNC(d.ngay_sinh) <= 365
                      GROUP BY d.tinh_dang_ky_id,
                        d.huyen_dang_ky_id,
                        d.ho_ten,
                        TRUNC(d.ngay_sinh) ,
                        d.gioi_tinh
                      HAVING COUNT(*) > 1
                      ) dt_trung
                    ON t.tinh_id = dt_trung.tinh_dang_ky_id
                    GROUP BY t.tentinh, t.tinh_id
                    ORDER BY NLSSORT(t.tentinh, 'NLS_SORT=vietnamese')
                 ";
            var lstResult = Query<SO_LUONG_BO>(sql).ToList();
            if (lstResult != null)
            {
                return lstResult;
            }
            else
            {
                return new List<SO_LUONG_BO>();
            }
        }
        #region CNN
        /// <summary>
        /// The queries in this region repeat the ones above, but run on the database selected by
        /// cnn.NIIS_VALUE. Any change to one SQL text must be made in its twin as well, or the
        /// default and regional reports will disagree.
        /// </summary>
        public List<BaoCaoTongHopBO> GetDSBcTHCapTrungUong_cnn(TCMR_TYPE cnn)
        {
            string sql = @" SELECT t.TENTINH as TINH, t.TINH_ID FROM tinh t ORDER BY NLSSORT(t.tentinh, 'NLS_SORT=vietnamese') ";
            // The SQL text is the same as in GetDSBcTHCapTrungUong. Only the second argument,
            // which chooses the database, differs.
            var lstResult = Query<BaoCaoTongHopBO>(sql, cnn.NIIS_VALUE).ToList();
            if (lstResult != null)
            {
                return lstResult;
            }
            else
            {
                return new List<BaoCaoTongHopBO>();
            }
        }
        /// <summary>
        /// This is the same district count as lstHuyenThuocTinh, run on the database chosen by
        /// cnn.NIIS_VALUE. Provinces without district rows in that database are left out.
        /// </summary>
        public List<SO_LUONG_BO> lstHuyenThuocTinh_cnn(TCMR_TYPE cnn)
        {
            string sql = @" SELECT t.TINH_ID,
                                  t.tentinh      AS TINH,
                                  COUNT(h.HUYEN_ID) AS SO_LUONG
                                FROM tinh t
                                JOIN HUYEN h
                                ON t.TINH_ID = h.TINH_ID
                                GROUP BY t.tinh_id,
                                  t.tentinh
                                ORDER BY NLSSORT(t.tentinh, 'NLS_SORT=vietnamese')
                 ";
            var lstResult = Query<SO_LUONG_BO>(sql, cnn.NIIS_VALUE).ToList();
            if (lstResult != null)
            {
                return lstResult;
            }
            else
            {
                return new List<SO_LUONG_BO>();
            }
        }
        /// <summary>
        /// This repeats lstXaTuTaoDoiTuong on the selected database. Communes are found through the
        /// creating user's facility and counted per province by name, and NVL gives 0 where none
        /// match.
        /// </summary>
        public List<SO_LUONG_BO> lstXaTuTaoDoiTuong_cnn(TCMR_TYPE cnn)
        {
            string sql = @" SELECT 
                        t.TINH_ID,
                        t.tentinh as TINH,
                        NVL(p.so_xa,0) as SO_LUONG
                    FROM tinh t
                    LEFT JOIN
                        (SELECT p.tinh_id, p.tentinh,
                        COUNT(p.tenxa) AS so_xa
                        FROM
                        (SELECT t.tinh_id, t.tentinh,
                            h.tenhuyen,
                            x.tenxa,
                            COUNT(d.doi_tuong_2_id) AS sl
                        FROM dm_nguoidung dm
                        JOIN cosotiemchung c
                        ON dm.coso_id = c.coso_id
                        JOIN tinh t
                        ON c.tinh_id = t.tinh_id
                        JOIN huyen h
                        ON c.huyen_id = h.huyen_id
                        JOIN xa x
                        ON c.xa_id = x.xa_id
                        JOIN doi_tuong_2 d
                        ON dm.dm_nguoidung_id = d.nguoi_tao
                        WHERE c.is_active     = 0
                        AND d.is_active       = 0
                        AND c.phanloai        = 0
                        AND c.hinhthuc        = 4
                        AND dm.is_active      = 0
                        GROUP BY t.tinh_id, t.tentinh,
                            h.tenhuyen,
                            x.tenxa
                        HAVING COUNT(d.doi_tuong_2_id) > 0
                        ) p
                        GROUP BY p.tinh_id, p.tentinh
                        ) p ON t.tinh_id = p.tinh_id
                    ORDER BY NLSSORT(t.tentinh, 'NLS_SORT=vietnamese')
                 ";
            var lstResult = Query<SO_LUONG_BO>(sql, cnn.NIIS_VALUE).ToList();
            if (lstResult != null)
            {
                return lstResult;
            }
            else
            {
                return new List<SO_LUONG_BO>();
            }
        }
        /// <summary>
        /// This counts communes by registration id on the selected database. As in the default
        /// version, no is_active test applies, so every record linked through xa_dang_ky_id makes
        /// its commune count.
        /// </summary>
        public List<SO_LUONG_BO> lstXaCoDoiTuongQuanLy_cnn(TCMR_TYPE cnn)
        {
            string sql = @" SELECT t.tentinh,
                        t.tinh_id,
                          NVL(t2.so_luong,0) as so_luong
                        FROM tinh t
                        LEFT JOIN
                          (SELECT 
                          tinh_id,
                          tentinh,
                            COUNT(xa_id) AS so_luong
                          FROM
                            (SELECT
                            t.tinh_id,
                            t.tentinh,
                              x.xa_id,
                              COUNT(d.doi_tuong_2_id) AS sl
                            FROM tinh t
                            JOIN huyen h
                            ON t.tinh_id = h.tinh_id
                            JOIN xa x
                            ON h.huyen_id = x.huyen_id
                            JOIN doi_tuong_2 d
                            ON d.xa_dang_ky_id = x.xa_id
                            GROUP BY t.tinh_id, t.tentinh,
                              x.xa_id
                            HAVING COUNT(d.doi_tuong_2_Id) > 0
                            )
                          GROUP BY tinh_id, tentinh
                          ) t2 ON t.tinh_id = t2.tinh_id
                        ORDER BY NLSSORT(t.tentinh, 'NLS_SORT=vietnamese')
                 ";
            var lstResult = Query<SO_LUONG_BO>(sql, cnn.NIIS_VALUE).ToList();
            if (lstResult != null)
            {
                return lstResult;
            }
            else
            {
                return new List<SO_LUONG_BO>();
            }
        }
        /// <summary>
        /// The facility type is bound as a parameter, not concatenated, and its name must match
        /// :P_LOAI_CO_SO in the SQL.
        /// </summary>
        public List<SO_LUONG_BO> lstBenhVienOrDichVu_cnn(TCMR_TYPE cnn,int loaics)
        {
            string sql = @" SELECT t.tentinh,
                      t.tinh_id,
                      NVL(p.so_luong,0) AS so_luong
                    FROM tinh t
                    LEFT JOIN
                      (SELECT p.tentinh,
                        p.tinh_id,
                        COUNT(*) AS so_luong
                      FROM
                        (SELECT t.tinh_id,
                          t.tentinh,
                          c.coso_id,
                          COUNT(d.doi_tuong_2_id)
                        FROM dm_nguoidung dm
                        JOIN cosotiemchung c
                        ON dm.coso_id = c.coso_id
                        JOIN tinh t
                        ON c.tinh_id = t.tinh_id
                        JOIN doi_tuong_2 d
                        ON dm.dm_nguoidung_id = d.nguoi_tao
                        WHERE c.is_active     = 0
                        AND d.is_active       = 0
                        AND dm.is_active      = 0
                        AND c.phanloai        = :P_LOAI_CO_SO
                        GROUP BY t.tinh_id,
                          t.tentinh,
                          c.coso_id
                        HAVING COUNT(d.doi_tuong_2_id) > 0
                        ) p
                      GROUP BY p.tinh_id,
                        p.tentinh
                      ) p ON t.tinh_id = p.tinh_id
                    ORDER BY NLSSORT(t.tentinh, 'NLS_SORT=vietnamese')
                 ";
            DynamicParameters param = new DynamicParameters();
            param.Add("P_LOAI_CO_SO", loaics);
            // The second argument picks the database and the third carries the bound facility
            // type, an order that differs from the two-argument call in lstBenhVienOrDichVu.
            var lstResult = Query<SO_LUONG_BO>(sql,cnn.NIIS_VALUE, param).ToList();
            if (lstResult != null)
            {
                return lstResult;
            }
            else
            {
                return new List<SO_LUONG_BO>();
            }
        }
        /// <summary>
        /// Because of the inner join to the totals, this list can be shorter than the one from
        /// GetDSBcTHCapTrungUong_cnn, just as its default twin can.
        /// </summary>
        public List<SO_LUONG_BO> lstTongSoDTTrenHT_cnn(TCMR_TYPE cnn)
        {
            string sql = @" SELECT t.tentinh, t.tinh_id,
                          NVL(t2.sl, 0) as so_luong
                        FROM tinh t
                        JOIN
                          (SELECT t.tentinh, t.tinh_id,
                            COUNT(d.doi_tuong_2_id) AS sl
                          FROM tinh t
                          JOIN doi_tuong_2 d
                          ON d.tinh_dang_ky_id = t.tinh_id
                          WHERE d.is_active    =0
                          GROUP BY t.tentinh, t.tinh_id
                          ) t2 ON t.tinh_id = t2.tinh_id
                        ORDER BY NLSSORT(t.tentinh, 'NLS_SORT=vietnamese')
                 ";
            var lstResult = Query<SO_LUONG_BO>(sql, cnn.NIIS_VALUE).ToList();
            if (lstResult != null)
            {
                return lstResult;
            }
            else
            {
                return new List<SO_LUONG_BO>();
            }
        }
        /// <summary>
        /// The time-of-day comparison here matches the default under-one total, so both databases
        /// apply the same boundary.
        /// </summary>
        public List<SO_LUONG_BO> lstTongSoDTTrenHT_Duoi1T_cnn(TCMR_TYPE cnn)
        {
            // Run at 06:00, a child born 365 days ago gives 365.25 and is left out, while one born
            // 364 days ago gives 364.25 and counts.
            string sql = @" SELECT t.tentinh, t.tinh_id,
                          NVL(t2.sl, 0) as so_luong
                        FROM tinh t
                        JOIN
                          (SELECT t.tentinh, t.tinh_id,
                            COUNT(d.doi_tuong_2_id) AS sl
                          FROM tinh t
                          JOIN doi_tuong_2 d
                          ON d.tinh_dang_ky_id                = t.tinh_id
                          WHERE d.is_active                   = 0
                          AND (sysdate - TRUNC(d.ngay_sinh)) <= 365
                          GROUP BY t.tentinh, t.tinh_id
                          ) t2 ON t.tinh_id = t2.tinh_id
                        ORDER BY NLSSORT(t.tentinh, 'NLS_SORT=vietnamese')
                 ";
            var lstResult = Query<SO_LUONG_BO>(sql,cnn.NIIS_VALUE).ToList();
            if (lstResult != null)
            {
                return lstResult;
            }
            else
            {
                return new List<SO_LUONG_BO>();
            }
        }
        public List<SO_LUONG_BO> lstTongSoDTTrenHT_Duoi2T_cnn(TCMR_TYPE cnn)
        {
            // The 730-day window is measured from the selected database's sysdate, so that
            // server's clock and time zone set the cut-off.
            string sql = @" SELECT t.tentinh, t.tinh_id,
                          NVL(t2.sl, 0) as so_luong
                        FROM tinh t
                        JOIN
                          (SELECT t.tentinh, t.tinh_id,
                            COUNT(d.doi_tuong_2_id) AS sl
                          FROM tinh t
                          JOIN doi_tuong_2 d
                          ON d.tinh_dang_ky_id                = t.tinh_id
                          WHERE d.is_active                   = 0
                          AND (sysdate - TRUNC(d.ngay_sinh)) <= 730
                          GROUP BY t.tentinh, t.tinh_id
                          ) t2 ON t.tinh_id = t2.tinh_id
                        ORDER BY NLSSORT(t.tentinh, 'NLS_SORT=vietnamese')
                 ";
            var lstResult = Query<SO_LUONG_BO>(sql,cnn.NIIS_VALUE).ToList();
            if (lstResult != null)
            {
                return lstResult;
            }
            else
            {
                return new List<SO_LUONG_BO>();
            }
        }
        public List<SO_LUONG_BO> lstNhomDTTrung_cnn(TCMR_TYPE cnn)
        {
            // Only groups of two or more records sharing province, district, name, truncated birth
            // date and sex are counted. Counting the joined id column rather than rows keeps
            // provinces without groups at 0.
            string sql = @" SELECT t.tentinh,
                          t.tinh_id,
                          COUNT(dt_trung.tinh_dang_ky_id) AS so_luong
                        FROM tinh t
                        LEFT JOIN
                          (SELECT d.tinh_dang_ky_id,
                            d.huyen_dang_ky_id,
                            d.ho_ten,
                            TRUNC(d.ngay_sinh) AS ngay_sinh,
                            d.gioi_tinh,
                            COUNT(*) AS sl
                          FROM doi_tuong_2 d
                          WHERE d.is_active = 0
                          GROUP BY d.tinh_dang_ky_id,
                            d.huyen_dang_ky_id,
                            d.ho_ten,
                            TRUNC(d.ngay_sinh) ,
                            d.gioi_tinh
                          HAVING COUNT(*) > 1
                          ) dt_trung
                        ON t.tinh_id = dt_trung.tinh_dang_ky_id
                        GROUP BY t.tentinh,
                          t.tinh_id
                        ORDER BY NLSSORT(t.tentinh, 'NLS_SORT=vietnamese')
                 ";
            var lstResult = Query<SO_LUONG_BO>(sql ,cnn.NIIS_VALUE).ToList();
            if (lstResult != null)
            {
                return lstResult;
            }
            else
            {
                return new List<SO_LUONG_BO>();
            }
        }
        public List<SO_LUONG_BO> lstSoDTTrung_cnn(TCMR_TYPE cnn)
        {
            // Records in duplicate groups on the selected database are summed. Groups of 2 and 4
            // records give 6, and a province with no group shows null.
            string sql = @" SELECT t.tentinh, t.tinh_id,
                      SUM(dt_trung.sl) AS so_luong
                    FROM tinh t
                    LEFT JOIN
                      (SELECT d.tinh_dang_ky_id,
                        d.huyen_dang_ky_id,
                        d.ho_ten,
                        TRUNC(d.ngay_sinh) AS ngay_sinh,
                        d.gioi_tinh,
                        COUNT(*) AS sl
                      FROM doi_tuong_2 d
                      WHERE d.is_active = 0
                      GROUP BY d.tinh_dang_ky_id,
                        d.huyen_dang_ky_id,
                        d.ho_ten,
                        TRUNC(d.ngay_sinh) ,
                        d.gioi_tinh
                      HAVING COUNT(*) > 1
                      ) dt_trung
                    ON t.tinh_id = dt_trung.tinh_dang_ky_id
                    GROUP BY t.tentinh, t.tinh_id
                    ORDER BY NLSSORT(t.tentinh, 'NLS_SORT=vietnamese')
                 ";
            var lstResult = Query<SO_LUONG_BO>(sql, cnn.NIIS_VALUE).ToList();
            if (lstResult != null)
            {
                return lstResult;
            }
            else
            {
                return new List<SO_LUONG_BO>();
            }
        }
        public List<SO_LUONG_BO> lstNhomDTTrungDuoi1T_cnn(TCMR_TYPE cnn)
        {
            // Both sides are truncated to whole days, so a child born exactly 365 days ago stays
            // inside the window on the selected database too.
            string sql = @" SELECT t.tentinh,
                          t.tinh_id,
                          COUNT(dt_trung.tinh_dang_ky_id) AS so_luong
                        FROM tinh t
                        LEFT JOIN
                          (SELECT d.tinh_dang_ky_id,
                            d.huyen_dang_ky_id,
                            d.ho_ten,
                            TRUNC(d.ngay_sinh) AS ngay_sinh,
                            d.gioi_tinh,
                            COUNT(*) AS sl
                          FROM doi_tuong_2 d
                          WHERE d.is_active = 0
                          AND TRUNC(sysdate) - TRUNC(d.ngay_sinh) <= 365
                          GROUP BY d.tinh_dang_ky_id,
                            d.huyen_dang_ky_id,
                            d.ho_ten,
                            TRUNC(d.ngay_sinh) ,
                            d.gioi_tinh
                          HAVING COUNT(*) > 1
                          ) dt_trung
                        ON t.tinh_id = dt_trung.tinh_dang_ky_id
                        GROUP BY t.tentinh,
                          t.tinh_id
                        ORDER BY NLSSORT(t.tentinh, 'NLS_SORT=vietnamese')
                 ";
            var lstResult = Query<SO_LUONG_BO>(sql, cnn.NIIS_VALUE).ToList();
            if (lstResult != null)
            {
                return lstResult;
            }
            else
            {
                return new List<SO_LUONG_BO>();
            }
        }
        /// <summary>
        /// This twin uses the same truncated-date rule as the default under-one duplicate count,
        /// and null SUM totals still occur for provinces with no groups.
        /// </summary>
        public List<SO_LUONG_BO> lstSoDTTrungDuoi1T_cnn(TCMR_TYPE cnn)
        {
            // Groups of 2 and 3 young records in one province give 5.
            string sql = @" SELECT t.tentinh, t.tinh_id,
                      SUM(dt_trung.sl) AS so_luong
                    FROM tinh t
                    LEFT JOIN
                      (SELECT d.tinh_dang_ky_id,
                        d.huyen_dang_ky_id,
                        d.ho_ten,
                        TRUNC(d.ngay_sinh) AS ngay_sinh,
                        d.gioi_tinh,
                        COUNT(*) AS sl
                      FROM doi_tuong_2 d
                      WHERE d.is_active = 0
                      AND TRUNC(sysdate) - TRUNC(d.ngay_sinh) <= 365
                      GROUP BY d.tinh_dang_ky_id,
                        d.huyen_dang_ky_id,
                        d.ho_ten,
                        TRUNC(d.ngay_sinh) ,
                        d.gioi_tinh
                      HAVING COUNT(*) > 1
                      ) dt_trung
                    ON t.tinh_id = dt_trung.tinh_dang_ky_id
                    GROUP BY t.tentinh, t.tinh_id
                    ORDER BY NLSSORT(t.tentinh, 'NLS_SORT=vietnamese')
                 ";
            var lstResult = Query<SO_LUONG_BO>(sql, cnn.NIIS_VALUE).ToList();
            if (lstResult != null)
            {
                return lstResult;
            }
            else
            {
                return new List<SO_LUONG_BO>();
            }
        }
        public List<XA_TRIENKHAI_BO> GetDSXaTrienKhai_cnn(TCMR_TYPE cnn)
        {
            // The rows come back ordered by province in Vietnamese collation, then by district and
            // commune names in the default order. As in the default version, no province id is
            // returned.
            string sql = @" SELECT t.tentinh as TINH,
                      h.tenhuyen as HUYEN,
                      x.tenxa as XA,
                      COUNT(d.doi_tuong_2_id) AS so_doi_tuong
                    FROM dm_nguoidung dm
                    JOIN cosotiemchung c
                    ON dm.coso_id = c.coso_id
                    JOIN tinh t
                    ON c.tinh_id = t.tinh_id
                    JOIN huyen h
                    ON c.huyen_id = h.huyen_id
                    JOIN xa x
                    ON c.xa_id = x.xa_id
                    JOIN doi_tuong_2 d
                    ON dm.dm_nguoidung_id = d.nguoi_tao
                    WHERE c.is_active     = 0
                    AND d.is_active       = 0
                    AND c.phanloai        = 0
                    AND c.hinhthuc        = 4
                    AND dm.is_active      = 0
                    GROUP BY t.tentinh,
                      h.tenhuyen,
                      x.tenxa
                    HAVING COUNT(d.doi_tuong_2_id) > 0
                    ORDER BY NLSSORT(t.tentinh,'NLS_SORT=vietnamese'),
                      h.tenhuyen,
                      x.tenxa
                 ";
            var lstResult = Query<XA_TRIENKHAI_BO>(sql, cnn.NIIS_VALUE).ToList();
            if (lstResult != null)
            {
                return lstResult;
            }
            else
            {
                return new List<XA_TRIENKHAI_BO>();
            }
        }
        /// <summary>
        /// Grouping by facility name merges same-named facilities within a province, as in the
        /// default version.
        /// </summary>
        public List<DV_BV_TRIENKHAI_BO> GetDSCSTrienKhai_cnn(TCMR_TYPE cnn, int loaics)
        {
            // The facility name, not its id, is the grouping key. A province with two facilities
            // both named X, holding 2 and 3 records, returns one X row with so_doi_tuong 5.
            string sql = @" SELECT
                          t.TINH_ID,
                          t.tentinh as TINH,
                          c.tencoso as TEN_CO_SO,
                          COUNT(d.doi_tuong_2_id) AS so_doi_tuong
                        FROM dm_nguoidung dm
                        JOIN cosotiemchung c
                        ON dm.coso_id = c.coso_id
                        JOIN tinh t
                        ON c.tinh_id = t.tinh_id
                        JOIN doi_tuong_2 d
                        ON dm.dm_nguoidung_id = d.nguoi_tao
                        WHERE c.is_active     = 0
                        AND d.is_active       = 0
                        AND dm.is_active      = 0
                        AND c.phanloai        = :P_LOAI_CO_SO
                        GROUP BY t.TINH_ID, t.tentinh,
                          c.tencoso
                        HAVING COUNT(d.doi_tuong_2_id) > 0
                        ORDER BY NLSSORT(t.tentinh, 'NLS_SORT=vietnamese')
            ";
            DynamicParameters param = new DynamicParameters();
            param.Add("P_LOAI_CO_SO", loaics);
            // As in lstBenhVienOrDichVu_cnn, the database choice comes second and the parameter
            // set third.
            var lstResult = Query<DV_BV_TRIENKHAI_BO>(sql, cnn.NIIS_VALUE, param).ToList();
            if (lstResult != null)
            {
                return lstResult;
            }
            else
            {
                return new List<DV_BV_TRIENKHAI_BO>();
            }
        }
        #endregion
    }
}
