/*
 * Reads and writes vaccination-booking data with SQL strings run through Dapper against an
 * Oracle-style database (colon bind parameters, SYSDATE, window functions). It lists facilities
 * and their weekly time slots, searches vaccines, scores a subject's latest body measurement, and
 * creates, lists, reads and cancels a subscriber's bookings. Optional filters are appended to a
 * base query string, each with a matching named parameter. Paged reads wrap that string in a
 * ROW_NUMBER or DENSE_RANK window bounded by 1-based from/to row numbers. The class declares no
 * fields, so its methods need no particular call order, and the booking reads fold joined rows
 * back into one object per booking with its vaccine list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dapper;
using Business.Exceptions;
using Business.DTO;
using System.Data;
using Business.CommonBusiness.API;
using Business.CommonBusiness.NiisBO;

namespace Business.Business
{
    /// <summary>
    /// Serves the booking API: facilities, time slots, bookings, vaccine search and nutrition
    /// scores. Each method opens its own connection through the base class.
    /// </summary>
    public class ApiDatTiemBussiness : GenericBussiness<Object>
    {
        /// <summary>
        /// Takes no arguments and passes null to the base constructor. Every query below names its
        /// own tables and maps to an explicit result type rather than using the base's Object type
        /// argument.
        /// </summary>
        public ApiDatTiemBussiness() : base(null)
        {
        }

        #region public methods

        /// <summary>
        /// Returns one page of facilities plus the total number that match. page_number is 1-based,
        /// and rows are numbered in co_so_id order, so the same inputs give the same page each
        /// time.
        /// </summary>
        public Co_So_Dat_Tiem_BO DanhSachCoSoDatTiem(string keyword, int? tinh_id, int? huyen_id, int? xa_id, int page_number, int page_size)
        {
            // Only facilities whose agent and facility rows are both active (IS_ACTIVE = 0) and
            // whose agent has DAT_TIEM = 1 are listed.
            string sql = @" SELECT
                                cs.COSO_ID as co_so_id,
                                cs.TENCOSO as ten_co_so,
                                cs.TINH_ID,
                                t.TENTINH as ten_tinh,
                                cs.HUYEN_ID,
                                h.TENHUYEN as ten_huyen,
                                cs.XA_ID,
                                x.TENXA as ten_xa,
                                cs.PHANLOAI as loai_co_so,
                                cs.HINHTHUC as cap_co_so,
                                cs.DIACHI as dia_chi,
                                cs.EMAIL,
                                cs.DIENTHOAI as so_dien_thoai,
                                cs.LATITUDE as latitude,
                                cs.LONGITUDE as longitude,
                                cs.LOGO_URL as logo_url
                                FROM TCDV_DAI_LY dl
                                JOIN COSOTIEMCHUNG cs on dl.CO_SO_ID = cs.COSO_ID
                                LEFT JOIN TINH t on t.TINH_ID = cs.TINH_ID
                                LEFT JOIN HUYEN h on h.HUYEN_ID = cs.HUYEN_ID
                                LEFT JOIN XA x on x.XA_ID = cs.XA_ID
                                
                                where dl.IS_ACTIVE = 0 and cs.IS_ACTIVE = 0
                                and dl.DAT_TIEM = 1 ";
            // One parameter bag serves both the count query and the page query. Filter parameters
            // go in first, and the row bounds are added only after the count has run.
            DynamicParameters dp = new DynamicParameters();
            // Each area filter is added only for a value above zero. A null id compares as false
            // under lifted comparison and is skipped.
            if (tinh_id > 0)
            {
                // Each appended clause starts with a space so it joins the previous text cleanly.
                // It uses AND because the base query already ends in a WHERE clause.
                sql += " AND cs.TINH_ID = :P_TINH_ID ";
                dp.Add("P_TINH_ID", tinh_id);
            }
            if (huyen_id > 0)
            {
                sql += " AND cs.HUYEN_ID = :P_HUYEN_ID ";
                dp.Add("P_HUYEN_ID", huyen_id);
            }
            if (xa_id > 0)
            {
                sql += " AND cs.XA_ID = :P_XA_ID ";
                dp.Add("P_XA_ID", xa_id);
            }
            if (!string.IsNullOrEmpty(keyword))
            {
                // The keyword is upper-cased on both sides, so the match ignores case. It is
                // matched against TEN_CO_SO_EN and DIACHI, not against TENCOSO.
                sql += " AND ( UPPER(cs.TEN_CO_SO_EN) LIKE :P_KEY_WORD OR UPPER(cs.DIACHI) LIKE :P_KEY_WORD )";
                // Wrapping in % turns LIKE into a "contains" test. For example, keyword "ha"
                // becomes "%HA%" and matches any upper-cased name or address holding HA.
                dp.Add("P_KEY_WORD", string.Format("%{0}%", keyword.ToUpper()));
            }
            // The count wraps the already filtered query and shares its parameters, so total_items
            // always reflects the same filters.
            string sqlCount = $@" SELECT COUNT(*) FROM ( " + sql + " )";

            // This runs before pFromRn and pToRn are added, so the count statement is bound only
            // with the filter parameters it actually references.
            int count = QueryFirst<int>(sqlCount, dp);
            // First row of the requested page. For example, page_number 2 with page_size 15 gives
            // (2-1)*15+1 = 16.
            dp.Add("pFromRn", (page_number - 1) * page_size + 1);
            // Last row of the page, inclusive. Page 2 of size 15 gives 30, so rows 16 through 30
            // are kept. A page past the end returns an empty list while total_items still reports
            // the full count.
            dp.Add("pToRn", page_size * page_number);
            // The window numbers the filtered rows inside a subquery because Rn cannot be filtered
            // in the same SELECT that computes it. The outer WHERE then keeps only the requested
            // slice.
            string sqlData2 = "SELECT * FROM (SELECT q.*, ROW_NUMBER() OVER(ORDER BY q.co_so_id) AS Rn FROM (" + sql + ") q) p WHERE p.Rn >= :pFromRn AND p.Rn <= :pToRn";
            // The column aliases in the base query, such as ten_co_so and loai_co_so, are what let
            // Dapper fill CO_SO_DAT_TIEM by name. Renaming one breaks the mapping silently,
            // leaving that property empty.
            List<CO_SO_DAT_TIEM> lstData = Query<CO_SO_DAT_TIEM>(sqlData2, dp, buffered: true).ToList();
            // page_number and page_size are echoed back as given, so a client can rebuild the
            // paging state from the response alone.
            return new Co_So_Dat_Tiem_BO()
            {
                data = lstData,
                page_number = page_number,
                page_size = page_size,
                total_items = count
            };
        }
        /// <summary>
        /// Only slots of an active agent whose facility is also active are returned. A facility
        /// with no slots on that weekday yields an empty list.
        /// </summary>
        public List<KHOANG_THOI_GIAN> DanhSachKhungThoiGianByCoSo(decimal co_so_id, DateTime ngay_tiem, int DayOfWeek)
        {
            // Returns the facility's slots for one weekday, ordered by start time. The weekday
            // value is passed through unchanged and must use the same numbering as
            // NGAY_TRONG_TUAN.
            string sql = $@" SELECT ktg.THOI_GIAN_BAT_DAU, ktg.THOI_GIAN_KET_THUC, ktg.KHOANG_THOI_GIAN
                            FROM KHUNG_THOI_GIAN_DAT_TIEM ktg
                            JOIN TCDV_DAI_LY dl on ktg.DAI_LY_ID = dl.DAI_LY_ID
                            JOIN COSOTIEMCHUNG cs on dl.CO_SO_ID = cs.COSO_ID
                            where cs.IS_ACTIVE = 0
                            and dl.IS_ACTIVE = 0 
                            and cs.COSO_ID = :P_COSO_ID
                            and ktg.NGAY_TRONG_TUAN = :P_NGAY_TRONG_TUAN
                            order by ktg.THOI_GIAN_BAT_DAU
                        ";
            DynamicParameters dp = new DynamicParameters();
            // co_so_id is compared with COSOTIEMCHUNG.COSO_ID, the facility id, not with the agent
            // id held in DAI_LY_ID.
            dp.Add("P_COSO_ID", co_so_id);
            dp.Add("P_NGAY_TRONG_TUAN", DayOfWeek);
            // Dapper fills KHOANG_THOI_GIAN from the three selected columns by name, and ToList
            // materialises the rows before the method returns.
            var result = Query<KHOANG_THOI_GIAN>(sql, dp).ToList();
            return result;
        }

        /// <summary>
        /// API thêm mới đặt tiêm
        /// </summary>
        /// <param name="dattiem"></param>
        /// <param name="dattiemvacxin"></param>
        public void ThemMoiDatTiem(LichDatTiemBO dattiem, List<LichDatTiemVacXinBO> dattiemvacxin)
        {
            // The booking row and its vaccine rows are written on one connection inside one
            // transaction. A failure on any vaccine insert therefore leaves no partial booking
            // behind.
            using (IDbConnection connection = GetDbConnection())
            {
                // The connection must be open before BeginTransaction. Every insert of the booking
                // and its vaccines then runs on this same connection.
                connection.Open();
                // The transaction spans the booking insert and every vaccine insert. Commit
                // happens only after the last child row, and each failure path calls Rollback.
                var transaction = connection.BeginTransaction();
                try
                {
                    // The id is taken from the sequence before the insert so the child rows can
                    // reference it. A rolled-back booking still uses up its sequence value.
                    decimal Id = GetNextSEQValue("LICH_DAT_TIEM_SEQ");
                    // GHI_CHU is written as an empty string, IS_ACTIVE as 0 (the value every read
                    // here treats as active) and NGAY_TAO as the database clock. The caller cannot
                    // set these three values.
                    var sql = $@" INSERT INTO LICH_DAT_TIEM (LICH_DAT_TIEM_ID,
                                                        THUE_BAO_ID,
                                                        DOI_TUONG_ID,
                                                        SO_DIEN_THOAI,
                                                        NGAY_DAT_TIEM,
                                                        NGAY_DAT_TIEM_TEXT,
                                                        KHUNG_THOI_GIAN,
                                                        TRANG_THAI,
                                                        GHI_CHU,
                                                        IS_ACTIVE,
                                                        NGAY_TAO,
                                                        CO_SO_ID)
                                                 VALUES (:LICH_DAT_TIEM_ID,
                                                        :THUE_BAO_ID,
                                                        :DOI_TUONG_ID,
                                                        :SO_DIEN_THOAI,
                                                        :NGAY_DAT_TIEM,
                                                        :NGAY_DAT_TIEM_TEXT,
                                                        :KHUNG_THOI_GIAN,
                                                        :TRANG_THAI,
                                                        '',
                                                        0,
                                                        SYSDATE,
                                                        :CO_SO_ID)  ";
                    var dp = new DynamicParameters();
                    dp.Add("LICH_DAT_TIEM_ID", Id);
                    dp.Add("THUE_BAO_ID", dattiem.THUE_BAO_ID);
                    dp.Add("DOI_TUONG_ID", dattiem.DOI_TUONG_ID);
                    dp.Add("SO_DIEN_THOAI", dattiem.SO_DIEN_THOAI);
                    // Both the typed date and its text form are stored. The booking list later
                    // orders by NGAY_DAT_TIEM but returns NGAY_DAT_TIEM_TEXT as ngay_dat_tiem, so
                    // the two should describe the same day.
                    dp.Add("NGAY_DAT_TIEM", dattiem.NGAY_DAT_TIEM);
                    dp.Add("NGAY_DAT_TIEM_TEXT", dattiem.NGAY_DAT_TIEM_STRING);
                    dp.Add("KHUNG_THOI_GIAN", dattiem.KHUNG_THOI_GIAN);
                    dp.Add("TRANG_THAI", dattiem.TRANG_THAI);
                    dp.Add("CO_SO_ID", dattiem.CO_SO_ID);

                    // Vaccine rows are written only when the booking insert affected exactly one
                    // row. An empty vaccine list commits a booking with no vaccines.
                    if (connection.Execute(sql, dp) == 1)
                    {
                        // A null vaccine list throws here, inside the try. The catch then rolls
                        // back the booking insert and rethrows.
                        for (int i = 0; i < dattiemvacxin.Count; i++)
                        {
                            // Each vaccine row takes its own value from a second sequence and
                            // carries the parent Id. The same VACXIN_ID listed twice produces two
                            // rows, and the booking list will then show that vaccine twice.
                            decimal Id_VacXin = GetNextSEQValue("LICH_DAT_TIEM_VACXIN_SEQ");
                            var sql_VacXin = $@" INSERT INTO LICH_DAT_TIEM_VACXIN (LICH_DAT_TIEM_VACXIN_ID,
                                                        LICH_DAT_TIEM_ID,
                                                        VACXIN_ID,
                                                        IS_ACTIVE,
                                                        NGAY_TAO)
                                                 VALUES (:LICH_DAT_TIEM_VACXIN_ID,
                                                        :LICH_DAT_TIEM_ID,
                                                        :VACXIN_ID,
                                                        0,
                                                        SYSDATE)  ";
                            var dpVacXin = new DynamicParameters();
                            dpVacXin.Add("LICH_DAT_TIEM_VACXIN_ID", Id_VacXin);
                            dpVacXin.Add("LICH_DAT_TIEM_ID", Id);
                            dpVacXin.Add("VACXIN_ID", dattiemvacxin[i].VACXIN_ID);
                            // The affected-row count of each child insert is not inspected. Only
                            // an exception stops the loop and reaches the rollback in the catch.
                            connection.Execute(sql_VacXin, dpVacXin);
                        }
                        // Reached only after every vaccine row was written without an exception,
                        // so the booking and all its vaccines become visible together.
                        transaction.Commit();
                    }
                    else
                    {
                        // Taken when the booking insert reports a row count other than one. The
                        // booking is undone before the user-facing exception is raised.
                        transaction.Rollback();
                        throw new UserFriendlyException("Đặt tiêm không thành công");
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from the sequence calls, the inserts or the commit lands here.
                    // The open work is undone and the exception object goes back to the caller.
                    transaction.Rollback();
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Note the argument order: page_size comes before page_number here, unlike
        /// DanhSachCoSoDatTiem. Only active rows with loai_vat_tu = 1 are searched.
        /// </summary>
        public List<VacxinBO> TimKiem(string keyword, int page_size, int page_number)
        {
            // The keyword is not upper-cased, so this match depends on the column's case. A null
            // keyword formats to "%%" and matches every active vaccine.
            string query = @"SELECT
                                 vacxin_id,
                                 ten_vacxin,
                                 khang_nguyen
                             FROM
                                 (
                                     SELECT
                                         vacxin_id,
                                         ten_vacxin,
                                         khang_nguyen,
                                         ROW_NUMBER() OVER(
                                             ORDER BY
                                                 ten_vacxin,khang_nguyen,vacxin_id
                                         ) AS rn
                                     FROM
                                         vacxin_2
                                     WHERE
                                         is_active = 0
                                         AND loai_vat_tu = 1
                                         AND ( ten_vacxin LIKE :keyword
                                               OR khang_nguyen LIKE :keyword )
                                 )
                             WHERE
                                 rn >=:fromRn
                                 AND rn <=:toRn";
            // Rows are numbered by name, then antigen, then vaccine id. The id tie-breaker gives
            // every row a fixed position, so consecutive pages neither overlap nor skip rows.
            using (IDbConnection db = GetDbConnection())
            {
                db.Open();
                DynamicParameters dp = new DynamicParameters();
                // This pattern must stay identical to the one in TimKiemCount, or the total shown
                // to a client will disagree with the pages it can fetch.
                dp.Add("keyword", string.Format("%{0}%", keyword));
                // Same 1-based bounds as the other paged methods. For example, page_number 4 with
                // page_size 5 gives rows 16 to 20.
                dp.Add("fromRn", (page_number - 1) * page_size + 1);
                dp.Add("toRn", page_size * page_number);
                // The three selected columns map to VacxinBO by name, and a page past the last
                // match yields an empty list.
                List<VacxinBO> list = db.Query<VacxinBO>(query, dp).ToList();
                // The list is fully built before the connection is closed, and the using block
                // disposes the connection on return.
                db.Close();
                return list;
            }
        }

        /// <summary>
        /// Uses the same filter as TimKiem, so the total matches the paged search.
        /// </summary>
        public int TimKiemCount(string keyword)
        {
            // COUNT(*) always returns exactly one row, so QueryFirst below receives 0 rather than
            // an empty result when nothing matches.
            string query = @"SELECT
                                 COUNT(*)
                             FROM
                                 vacxin_2
                             WHERE
                                 is_active = 0
                                 AND loai_vat_tu = 1
                                 AND ( ten_vacxin LIKE :keyword
                                       OR khang_nguyen LIKE :keyword )";
            using (IDbConnection db = GetDbConnection())
            {
                db.Open();
                DynamicParameters dp = new DynamicParameters();
                // The keyword is wrapped the same way as in TimKiem, without upper-casing, so both
                // methods see the same case-sensitive match.
                dp.Add("keyword", string.Format("%{0}%", keyword));
                int count = QueryFirst<int>(query, dp);
                db.Close();
                return count;
            }
        }

        /// <summary>
        /// API tính chỉ số dinh dưỡng theo đối tượng
        /// </summary>
        /// <param name="doi_tuong_id"></param>
        /// <returns></returns>
        public CHI_SO_DINH_DUONG_DOI_TUONG ChiSoDinhDuong(decimal doi_tuong_id)
        {
            // Rates the subject's latest body measurement against growth reference tables using
            // the LMS method: Z = ((X/M)^L - 1) / (L*S). Beyond ±3 the score is not read off the
            // curve. It is extended linearly by the gap between the SD3 and SD2 points. Worked
            // example with L=1, S=0.1, M=10: SD3pos = (1+0.3)*10 = 13 and SD2pos = 12, so SD23pos
            // = 1. A value of 14 gives Zind = (1.4-1)/0.1 = 4, which is above 3, so the score is 3
            // + (14-13)/1 = 4.
            var sql = $@" WITH lan1 AS
                  (SELECT dt.DOI_TUONG_2_ID,
                    dt.ma_doi_tuong,
                    dt.GIOI_TINH,
                    dt.NGAY_SINH,
                    sdct.SO_DO_CO_THE_ID,
                    sdct.NGAY_DO,
                    MAX(sdct.SO_DO_CO_THE_ID) over(PARTITION BY dt.DOI_TUONG_2_ID) lan_do_gan_nhat,
                    (
                    CASE sdct.don_vi_can_nang
                      WHEN 1
                      THEN sdct.can_nang / 1000
                      WHEN 2
                      THEN sdct.can_nang
                    END) AS can_nang,
                    (
                    CASE sdct.don_vi_chieu_cao
                      WHEN 1
                      THEN sdct.chieu_cao
                      WHEN 2
                      THEN sdct.chieu_cao * 100
                    END) AS chieu_cao
                  FROM DOI_TUONG_2 dt
                  JOIN SO_DO_CO_THE sdct
                  ON sdct.DOI_TUONG_ID    = dt.DOI_TUONG_2_ID
                  WHERE dt.DOI_TUONG_2_ID = :P_DOI_TUONG_ID
                  AND dt.IS_ACTIVE        = 0
                  AND (sdct.CAN_NANG     IS NOT NULL
                  OR sdct.chieu_cao      IS NOT NULL)
                  AND sdct.IS_ACTIVE      = 0
                  ),
                  lan2 AS
                  (SELECT lan1.DOI_TUONG_2_ID,
                    lan1.ma_doi_tuong,
                    lan1.can_nang,
                    lan1.chieu_cao,
                    lan1.GIOI_TINH,
                    lan1.NGAY_SINH,
                    lan1.ngay_do
                  FROM lan1
                  WHERE lan1.SO_DO_CO_THE_ID = lan1.lan_do_gan_nhat
                  ),
                  cannang_chieucao AS
                  (SELECT lan3.DOI_TUONG_2_ID AS doi_tuong_id,
                    lan3.ma_doi_tuong,
                    lan3.can_nang,
                    lan3.chieu_cao,
                    lan3.GIOI_TINH,
                    TO_CHAR(lan3.NGAY_SINH,'dd/MM/yyyy') AS NGAY_SINH,
                    TO_CHAR(lan3.NGAY_DO, 'dd/MM/yyyy')  AS NGAY_DO,
                    ROUND(
                    CASE
                      WHEN ABS(zind)<3
                      THEN zind
                      WHEN zind>3
                      THEN 3    + (lan3.can_nang-lan3.sd3pos)/lan3.sd23pos
                      WHEN zind<-3
                      THEN      -3+ (lan3.can_nang-lan3.sd3neg)/lan3.sd23neg
                    END, 2) AS z_score,
                    ROUND(MONTHS_BETWEEN(Sysdate, lan3.NGAY_SINH) )    AS so_thang
                  FROM
                    (SELECT lan2.DOI_TUONG_2_ID,
                      lan2.ma_doi_tuong,
                      lan2.can_nang,
                      lan2.chieu_cao,
                      lan2.GIOI_TINH,
                      lan2.NGAY_SINH,
                      lan2.NGAY_DO,
                      csdd.loai_chi_so,
                      ( power((lan2.can_nang/csdd.M),csdd.L)-1)/(csdd.L*csdd.S) Zind,
                      power(1               +3*csdd.L*csdd.S,1/csdd.L)*csdd.M SD3pos,
                      power(1               -3*csdd.L*csdd.S,1/csdd.L)*csdd.M SD3neg,
                      ( power(1             +3*csdd.L*csdd.S,1/csdd.L) - power(1+2*csdd.L*csdd.S,1/csdd.L))*csdd.M SD23pos,
                      ( power(1             -2*csdd.L*csdd.S,1/csdd.L) - power(1-3*csdd.L*csdd.S,1/csdd.L))*csdd.M SD23neg
                    FROM lan2
                    LEFT JOIN CHI_SO_DINH_DUONG_LMS csdd
                    ON csdd.gioi_tinh   =lan2.gioi_tinh
                    AND csdd.lh10       =lan2.chieu_cao*10
                    AND csdd.loai_chi_so=(
                      CASE
                        WHEN floor ( (TRUNC (lan2.ngay_do) - TRUNC (lan2.ngay_sinh)) / 30)<=24
                        THEN 1
                        ELSE 2
                      END )
                    ) lan3
                  ),
                  chieucaotuoi AS
                  (SELECT lan4.DOI_TUONG_2_ID AS doi_tuong_id,
                    ROUND(
                    CASE
                      WHEN lan4.Zind > 3
                      THEN (3          + (lan4.chieu_cao - lan4.SD3pos) / SD23pos)
                      WHEN lan4.Zind < -3
                      THEN (           -3 + (lan4.chieu_cao - lan4.SD3neg) / SD23neg)
                      ELSE lan4.Zind
                    END , 2) AS chieucaotuoi
                  FROM
                    (SELECT lan2.DOI_TUONG_2_ID,
                      lan2.ma_doi_tuong,
                      lan2.can_nang,
                      lan2.chieu_cao,
                      lan2.GIOI_TINH,
                      lan2.NGAY_SINH,
                      lan2.NGAY_DO,
                      csdd.loai_chi_so,
                      ( power((lan2.chieu_cao/csdd.M),csdd.L)-1)/(csdd.L*csdd.S) Zind,
                      power(1               +3*csdd.L*csdd.S,1/csdd.L)*csdd.M SD3pos,
                      power(1               -3*csdd.L*csdd.S,1/csdd.L)*csdd.M SD3neg,
                      ( power(1             +3*csdd.L*csdd.S,1/csdd.L) - power(1+2*csdd.L*csdd.S,1/csdd.L))*csdd.M SD23pos,
                      ( power(1             -2*csdd.L*csdd.S,1/csdd.L) - power(1-3*csdd.L*csdd.S,1/csdd.L))*csdd.M SD23neg
                    FROM lan2
                    LEFT JOIN chi_so_dinh_duong csdd
                    ON (csdd.gioi_tinh                                                =lan2.gioi_tinh
                    AND ( Floor((TRUNC (lan2.ngay_do) - TRUNC (lan2.ngay_sinh)) / 30) = csdd.thang
                    AND csdd.loai_chi_so                                              = 1) )
                    ) lan4
                  ),
                  cangnantuoi AS
                  (SELECT lan5.DOI_TUONG_2_ID AS doi_tuong_id,
                    ROUND(
                    CASE
                      WHEN lan5.Zind > 3
                      THEN (3          + (lan5.can_nang - lan5.SD3pos) / SD23pos)
                      WHEN lan5.Zind < -3
                      THEN (           -3 + (lan5.can_nang - lan5.SD3neg) / SD23neg)
                      ELSE lan5.Zind
                    END , 2) AS cangnantuoi
                  FROM
                    (SELECT lan2.DOI_TUONG_2_ID,
                      lan2.ma_doi_tuong,
                      lan2.can_nang,
                      lan2.chieu_cao,
                      lan2.GIOI_TINH,
                      lan2.NGAY_SINH,
                      lan2.NGAY_DO,
                      csdd.loai_chi_so,
                      ( power((lan2.can_nang/csdd.M),csdd.L)-1)/(csdd.L*csdd.S) Zind,
                      power(1               +3*csdd.L*csdd.S,1/csdd.L)*csdd.M SD3pos,
                      power(1               -3*csdd.L*csdd.S,1/csdd.L)*csdd.M SD3neg,
                      ( power(1             +3*csdd.L*csdd.S,1/csdd.L) - power(1+2*csdd.L*csdd.S,1/csdd.L))*csdd.M SD23pos,
                      ( power(1             -2*csdd.L*csdd.S,1/csdd.L) - power(1-3*csdd.L*csdd.S,1/csdd.L))*csdd.M SD23neg
                    FROM lan2
                    LEFT JOIN chi_so_dinh_duong csdd
                    ON (csdd.gioi_tinh                                                =lan2.gioi_tinh
                    AND ( Floor((TRUNC (lan2.ngay_do) - TRUNC (lan2.ngay_sinh)) / 30) = csdd.thang
                    AND csdd.loai_chi_so                                              = 2) )
                    ) lan5
                  )
                SELECT cannang_chieucao.* ,
                  cangnantuoi.cangnantuoi as chi_so_nang_theo_tuoi,
                  (CASE when cangnantuoi.cangnantuoi <= -6 
                  then 'Cảnh báo trẻ quá nhẹ so với tuổi'
                  when cangnantuoi.cangnantuoi < -3
                  then 'Trẻ suy dinh dưỡng thể nhẹ cân (nặng)'
                  when cangnantuoi.cangnantuoi < -2
                  then 'Trẻ suy dinh dưỡng thể nhẹ cân'
                  when cangnantuoi.cangnantuoi > 5
                  then 'Cảnh báo trẻ quá nặng so với tuổi'
                  when cangnantuoi.cangnantuoi > 3
                  then 'Trẻ thừa cân (béo phì)'
                   when cangnantuoi.cangnantuoi > 2
                  then 'Trẻ thừa cân'
                  else 'Trẻ bình thường' end) as nang_theo_tuoi_str,
  
                  chieucaotuoi.chieucaotuoi as chi_so_cao_theo_tuoi,
                  (CASE when chieucaotuoi.chieucaotuoi <= -6 
                  then 'Cảnh báo trẻ quá thấp so với tuổi'
                  when chieucaotuoi.chieucaotuoi < -3
                  then 'Trẻ suy dinh dưỡng thể thấp còi (nặng)'
                  when chieucaotuoi.chieucaotuoi < -2
                  then 'Trẻ suy dinh dưỡng thể thấp còi'
                  when chieucaotuoi.chieucaotuoi > 6
                  then 'Cảnh báo trẻ quá cao sơ với tuổi'
                  when chieucaotuoi.chieucaotuoi > 2
                  then 'Trẻ cao hơn so với trẻ cùng tuổi'
                  else 'Trẻ bình thường' end) as cao_theo_tuoi_str
  
                FROM cannang_chieucao
                JOIN chieucaotuoi
                ON cannang_chieucao.doi_tuong_id = chieucaotuoi.doi_tuong_id 
                JOIN cangnantuoi
                ON cannang_chieucao.doi_tuong_id = cangnantuoi.doi_tuong_id 
                        ";
            // The first step normalises units: weight unit 1 is divided by 1000, and height unit 2
            // is multiplied by 100. The measurement with the highest SO_DO_CO_THE_ID is treated as
            // the latest, whatever its NGAY_DO. Age in months is floor(days/30), so 745 days gives
            // 24 and 750 gives 25. The weight-against-height score picks LMS rows with loai_chi_so
            // 1 up to 24 months and 2 after, matched by lh10 = height*10 (85.5 cm gives 855). The
            // two age scores match chi_so_dinh_duong by month, with type 1 for height and type 2
            // for weight. Each score is then banded by fixed cut-offs, and so_thang is measured up
            // to today, not to the measurement date.
            var dp = new DynamicParameters();
            // Only this subject's rows are read, and only rows whose subject and measurement both
            // have IS_ACTIVE = 0.
            dp.Add("P_DOI_TUONG_ID", doi_tuong_id);
            // The three parts are joined with inner joins on the subject id, so a subject with no
            // active measurement carrying a weight or height yields no row. When several reference
            // rows match, only the first result row is used.
            return QueryFirst<CHI_SO_DINH_DUONG_DOI_TUONG>(sql, dp);
        }

        /// <summary>
        /// API Danh sách lịch đặt tiêm gần đây
        /// </summary>
        public PagedList<LICH_DAT_TIEM> GetDanhSachDatTiemByDoiTuong(TimKiemDatTiemBO timKiemInput, string userId)
        {
            // DENSE_RANK gives every joined row of a booking the same number, so the paging bounds
            // below count bookings. count_sql counts the bookings that have an active vaccine row.
            string sql = @"SELECT ldt.LICH_DAT_TIEM_ID AS dat_tiem_id,
                                ldt.NGAY_DAT_TIEM_TEXT    AS ngay_dat_tiem,
                                ldt.DOI_TUONG_ID,
                                dt.MA_DOI_TUONG,
                                ldt.KHUNG_THOI_GIAN AS thoi_gian,
                                ldt.TRANG_THAI,
                                cs.COSO_ID AS co_so_id,
                                cs.TENCOSO AS ten_co_so,
                                cs.TINH_ID,
                                cs.HUYEN_ID,
                                cs.XA_ID,
                                cs.DIACHI,
                                cs.PHANLOAI  AS loai_co_so,
                                cs.HINHTHUC  AS cap_co_so,
                                cs.latitude  AS latitude,
                                cs.longitude AS longitude,
                                cs.DIENTHOAI AS so_dien_thoai,
                                cs.EMAIL,
                                v.vacxin_id,
                                v.ten_vacxin,
                                v.khang_nguyen,
                                DENSE_RANK() OVER(ORDER BY ldt.NGAY_DAT_TIEM DESC, ldt.KHUNG_THOI_GIAN DESC, ldt.LICH_DAT_TIEM_ID DESC) AS Rn
                            FROM LICH_DAT_TIEM ldt
                            JOIN DOI_TUONG_2 dt
                            ON ldt.DOI_TUONG_ID = dt.DOI_TUONG_2_ID
                            JOIN LICH_DAT_TIEM_VACXIN ldtvx
                            ON ldt.LICH_DAT_TIEM_ID = ldtvx.LICH_DAT_TIEM_ID
                            JOIN COSOTIEMCHUNG cs
                            ON ldt.CO_SO_ID = cs.COSO_ID
                            JOIN VACXIN_2 v
                            ON ldtvx.vacxin_id  = v.vacxin_id
                            WHERE ldt.IS_ACTIVE = 0
                            AND dt.IS_ACTIVE    = 0
                            AND cs.IS_ACTIVE    = 0
                            AND ldtvx.IS_ACTIVE = 0
                            AND ldt.thue_bao_id = :P_THUE_BAO_ID
                            ";
            string count_sql = @"SELECT COUNT(*)
                            FROM LICH_DAT_TIEM ldt
                            JOIN DOI_TUONG_2 dt
                            ON ldt.DOI_TUONG_ID = dt.DOI_TUONG_2_ID
                            JOIN COSOTIEMCHUNG cs
                            ON ldt.CO_SO_ID = cs.COSO_ID
                            WHERE ldt.IS_ACTIVE = 0
                            AND dt.IS_ACTIVE = 0
                            AND cs.IS_ACTIVE = 0
                            AND EXISTS (SELECT 1 FROM LICH_DAT_TIEM_VACXIN ldtvx
                                        JOIN VACXIN_2 v ON ldtvx.vacxin_id = v.vacxin_id
                                        WHERE ldtvx.LICH_DAT_TIEM_ID = ldt.LICH_DAT_TIEM_ID
                                        AND ldtvx.IS_ACTIVE = 0)
                            AND ldt.thue_bao_id = :P_THUE_BAO_ID";
            // Two parameter bags are kept because the count statement must not be bound with
            // FromRn and ToRn, which it does not reference.
            DynamicParameters dp = new DynamicParameters();
            DynamicParameters dpCount = new DynamicParameters();
            // userId is compared with THUE_BAO_ID in both statements, so a subscriber only ever
            // sees their own bookings.
            dp.Add("P_THUE_BAO_ID", userId);
            dpCount.Add("P_THUE_BAO_ID", userId);
            // A list filter is applied only when it has items. Dapper expands the array into an IN
            // list, and the same clause and value go to both queries so the count matches the
            // filter.
            if (timKiemInput.DoiTuongIds != null && timKiemInput.DoiTuongIds.Count() > 0)
            {
                sql += $" AND ldt.DOI_TUONG_ID in :P_DOI_TUONG_ID ";
                count_sql += $" AND ldt.DOI_TUONG_ID in :P_DOI_TUONG_ID ";
                dp.Add("P_DOI_TUONG_ID", timKiemInput.DoiTuongIds.ToArray());
                dpCount.Add("P_DOI_TUONG_ID", timKiemInput.DoiTuongIds.ToArray());
            }
            if (timKiemInput.TrangThai != null && timKiemInput.TrangThai.Count() > 0)
            {
                sql += $" AND ldt.TRANG_THAI in :P_TRANG_THAI ";
                count_sql += $" AND ldt.TRANG_THAI in :P_TRANG_THAI ";
                dp.Add("P_TRANG_THAI", timKiemInput.TrangThai.ToArray());
                dpCount.Add("P_TRANG_THAI", timKiemInput.TrangThai.ToArray());
            }
            // Example: PageNumber 3 with PageSize 10 keeps rows 21 through 30. PageNumber must be
            // 1 or more for the range to start at row 1.
            string sqlData = $@"SELECT * FROM (" + sql + ") p WHERE p.Rn >= :FromRn AND p.Rn <= :ToRn";
            // Because Rn comes from DENSE_RANK, these bounds count bookings, not rows. With
            // PageSize 2 and three vaccines per booking, page 1 returns up to six rows that fold
            // into two bookings.
            dp.Add("FromRn", (timKiemInput.PageNumber - 1) * timKiemInput.PageSize + 1);
            dp.Add("ToRn", timKiemInput.PageNumber * timKiemInput.PageSize);
            // The page rows are read first. The total is taken separately below, so it covers
            // every matching booking, not just this page.
            var data = Query<LICH_DAT_TIEM>(sqlData, dp, buffered: true).ToList();
            // dpCount carries the same subscriber, subject and status filters as dp, which keeps
            // TotalItem consistent with the pages.
            var datacout = QueryFirst<int>(count_sql, dpCount);
            // When no booking matches, DataList is null rather than an empty list.
            if (datacout > 0)
            {
                // The rows are folded back into one entry per booking. Every booking and facility
                // column is part of the key, so rows from the same booking with differing values
                // would split into separate entries.
                var group = data.GroupBy(x =>
                   new
                   {
                       x.dat_tiem_id,
                       x.ngay_dat_tiem,
                       x.doi_tuong_id,
                       x.ma_doi_tuong,
                       x.co_so_id,
                       x.ten_co_so,
                       x.tinh_id,
                       x.huyen_id,
                       x.xa_id,
                       x.dia_chi,
                       x.loai_co_so,
                       x.cap_co_so,
                       x.email,
                       x.so_dien_thoai,
                       x.latitude,
                       x.longitude,
                       x.thoi_gian,
                       x.trang_thai
                   });
                // LINQ GroupBy yields groups in the order each key first appears in data, so the
                // list follows the order in which the rows were read.
                List<LICH_DAT_TIEM> lst = new List<LICH_DAT_TIEM>();
                foreach (var item in group)
                {
                    // The flat booking columns stay on LICH_DAT_TIEM, while the facility columns
                    // are moved into a nested DAT_TIEM_CO_SO under co_so.
                    LICH_DAT_TIEM lich = new LICH_DAT_TIEM()
                    {
                        dat_tiem_id = item.Key.dat_tiem_id,
                        ngay_dat_tiem = item.Key.ngay_dat_tiem,
                        doi_tuong_id = item.Key.doi_tuong_id,
                        ma_doi_tuong = item.Key.ma_doi_tuong,
                        co_so = new DAT_TIEM_CO_SO()
                        {
                            co_so_id = item.Key.co_so_id,
                            ten_co_so = item.Key.ten_co_so,
                            tinh_id = item.Key.tinh_id,
                            huyen_id = item.Key.huyen_id,
                            xa_id = item.Key.xa_id,
                            dia_chi = item.Key.dia_chi,
                            loai_co_so = item.Key.loai_co_so,
                            cap_co_so = item.Key.cap_co_so,
                            email = item.Key.email,
                            so_dien_thoai = item.Key.so_dien_thoai,
                            latitude = item.Key.latitude,
                            longitude = item.Key.longitude
                        },
                        thoi_gian = item.Key.thoi_gian,
                        trang_thai = item.Key.trang_thai
                    };
                    // Each row in a group contributes exactly one vaccine, because the query joins
                    // one LICH_DAT_TIEM_VACXIN row per result row.
                    lich.ds_vacxin = new List<DS_VACXIN>();
                    foreach (var i in item)
                    {
                        // vacxin_id is cast to decimal for DS_VACXIN. The rows come from an inner
                        // join on VACXIN_2, so each carries a vaccine id.
                        DS_VACXIN vacxin = new DS_VACXIN
                        {
                            vacxin_id = (decimal)i.vacxin_id,
                            ten_vacxin = i.ten_vacxin,
                            khang_nguyen = i.khang_nguyen
                        };
                        lich.ds_vacxin.Add(vacxin);
                    }
                    lst.Add(lich);
                }
                // TotalItem counts all matching bookings. When PageNumber is past the last page,
                // DataList is an empty list while TotalItem stays above zero.
                return new PagedList<LICH_DAT_TIEM>()
                {
                    TotalItem = datacout,
                    PageNumber = timKiemInput.PageNumber,
                    PageSize = timKiemInput.PageSize,
                    DataList = lst
                };
            }
            else
            {
                return new PagedList<LICH_DAT_TIEM>()
                {
                    TotalItem = 0,
                    PageNumber = timKiemInput.PageNumber,
                    PageSize = timKiemInput.PageSize,
                    DataList = null
                };
            }
        }

        /// <summary>
        /// Looks up one vaccine by id among active rows only, so an inactive or unknown id finds no
        /// row.
        /// </summary>
        public DS_VACXIN GetVacXinByVacXinId(decimal vacxin_id)
        {
            string sql = $@"SELECT VACXIN_ID, TEN_VACXIN, KHANG_NGUYEN FROM VACXIN_2 where VACXIN_ID = :P_vacxin_id and IS_ACTIVE = 0 ";
            DynamicParameters dp = new DynamicParameters();
            dp.Add("P_vacxin_id", vacxin_id);
            // Only the three selected columns are mapped, so other DS_VACXIN properties keep their
            // defaults.
            return QueryFirst<DS_VACXIN>(sql, dp);
        }

        /// <summary>
        /// The current status is not read first, so any active booking of this subscriber, whatever
        /// its status, is set to the cancelled value.
        /// </summary>
        public void HuyLichDatTiem(decimal dat_tiem_id, string userId)
        {
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();
                try
                {
                    // Status 4 is written as the cancelled state. The update touches only an
                    // active booking owned by this subscriber. If no row matches, nothing changes
                    // and no error is raised.
                    string sqlHuyTiem = $"" +
                   $" UPDATE LICH_DAT_TIEM SET TRANG_THAI = :TrangThaiHuy WHERE LICH_DAT_TIEM_ID = :DatTiemId AND  IS_ACTIVE = 0 " +
                   $" AND THUE_BAO_ID = :ThueBaoId";
                    DynamicParameters dp = new DynamicParameters();
                    dp.Add("TrangThaiHuy", 4);
                    dp.Add("DatTiemId", dat_tiem_id);
                    dp.Add("ThueBaoId", userId);
                    // Autocommit applies here, since no transaction is opened, so the status
                    // change is final once Execute returns.
                    connection.Execute(sqlHuyTiem, dp);
                    connection.Close();
                }
                catch (Exception ex)
                {
                    // The original exception is only logged. The caller receives a
                    // UserFriendlyException with a fixed message and no inner exception.
                    log.Error(ex);
                    connection.Close();
                    throw new UserFriendlyException("Hủy lịch đặt tiêm không thành công");
                }
                finally
                {
                    // Runs on both the success and the failure path, after the explicit Close
                    // calls above, before the using block disposes the connection.
                    connection.Close();
                }
            }
        }

        /// <summary>
        /// Thông tin lịch đặt tiêm
        /// </summary>
        /// <param name="dat_tiem_id"></param>
        /// <returns></returns>
        public LICH_DAT_TIEM ThongTinDatTiem(decimal dat_tiem_id, string userId)
        {
            // Selects the same columns as the booking list so the rows map to LICH_DAT_TIEM the
            // same way. A booking with no active vaccine row, or with an inactive subject or
            // facility, is not found.
            string sql = "SELECT ldt.LICH_DAT_TIEM_ID AS dat_tiem_id,\r\n                                ldt.NGAY_DAT_TIEM_TEXT    AS ngay_dat_tiem,\r\n                                ldt.DOI_TUONG_ID,\r\n                                dt.MA_DOI_TUONG,\r\n                                ldt.KHUNG_THOI_GIAN AS thoi_gian,\r\n                                ldt.TRANG_THAI,\r\n                                cs.COSO_ID AS co_so_id,\r\n                                cs.TENCOSO AS ten_co_so,\r\n                                cs.TINH_ID,\r\n                                cs.HUYEN_ID,\r\n                                cs.XA_ID,\r\n                                cs.DIACHI,\r\n                                cs.PHANLOAI  AS loai_co_so,\r\n                                cs.HINHTHUC  AS cap_co_so,\r\n                                cs.latitude  AS latitude,\r\n                                cs.longitude AS longitude,\r\n                                cs.DIENTHOAI AS so_dien_thoai,\r\n                                cs.EMAIL,\r\n                                v.vacxin_id,\r\n                                v.ten_vacxin,\r\n                                v.khang_nguyen,\r\n                                ROW_NUMBER() OVER(ORDER BY ldt.NGAY_DAT_TIEM DESC, ldt.KHUNG_THOI_GIAN DESC) AS Rn\r\n                            FROM LICH_DAT_TIEM ldt\r\n                            JOIN DOI_TUONG_2 dt\r\n                            ON ldt.DOI_TUONG_ID = dt.DOI_TUONG_2_ID\r\n                            JOIN LICH_DAT_TIEM_VACXIN ldtvx\r\n                            ON ldt.LICH_DAT_TIEM_ID = ldtvx.LICH_DAT_TIEM_ID\r\n                            JOIN COSOTIEMCHUNG cs\r\n                            ON ldt.CO_SO_ID = cs.COSO_ID\r\n                            JOIN VACXIN_2 v\r\n                            ON ldtvx.vacxin_id  = v.vacxin_id\r\n                            WHERE ldt.IS_ACTIVE = 0\r\n                            AND dt.IS_ACTIVE    = 0\r\n                            AND cs.IS_ACTIVE    = 0\r\n                            AND ldtvx.IS_ACTIVE = 0\r\n                            AND ldt.thue_bao_id = :P_THUE_BAO_ID";
            DynamicParameters dp = new DynamicParameters();
            // The subscriber filter comes first, and the booking id clause is appended to the same
            // WHERE below.
            dp.Add("P_THUE_BAO_ID", userId);
            // The single id is bound to IN, which Dapper sends as a plain value here. The
            // subscriber filter keeps other subscribers' bookings from being returned.
            sql += $" AND ldt.LICH_DAT_TIEM_ID in :P_DAT_TIEM_ID ";
            dp.Add("P_DAT_TIEM_ID", dat_tiem_id);
            // buffered: true reads all rows before the grouping, so the enumeration below runs
            // over data already in memory.
            var data = Query<LICH_DAT_TIEM>(sql, dp, buffered: true);
            if (data != null)
            {
                // The grouping gives one entry for the requested booking. Only the first group is
                // returned, and null comes back when no row matched.
                var lstData = data.GroupBy(x =>
                   new
                   {
                       x.dat_tiem_id,
                       x.ngay_dat_tiem,
                       x.doi_tuong_id,
                       x.ma_doi_tuong,
                       x.co_so_id,
                       x.ten_co_so,
                       x.tinh_id,
                       x.huyen_id,
                       x.xa_id,
                       x.dia_chi,
                       x.loai_co_so,
                       x.cap_co_so,
                       x.email,
                       x.so_dien_thoai,
                       x.latitude,
                       x.longitude,
                       x.thoi_gian,
                       x.trang_thai
                   });
                // The loop returns on its first group, so at most one booking object comes back,
                // with all of its vaccines.
                foreach (var item in lstData)
                {
                    // Built the same way as in GetDanhSachDatTiemByDoiTuong, with the facility
                    // fields nested under co_so, so both methods return the same shape.
                    LICH_DAT_TIEM lich = new LICH_DAT_TIEM()
                    {
                        dat_tiem_id = item.Key.dat_tiem_id,
                        ngay_dat_tiem = item.Key.ngay_dat_tiem,
                        doi_tuong_id = item.Key.doi_tuong_id,
                        ma_doi_tuong = item.Key.ma_doi_tuong,
                        co_so = new DAT_TIEM_CO_SO()
                        {
                            co_so_id = item.Key.co_so_id,
                            ten_co_so = item.Key.ten_co_so,
                            tinh_id = item.Key.tinh_id,
                            huyen_id = item.Key.huyen_id,
                            xa_id = item.Key.xa_id,
                            dia_chi = item.Key.dia_chi,
                            loai_co_so = item.Key.loai_co_so,
                            cap_co_so = item.Key.cap_co_so,
                            email = item.Key.email,
                            so_dien_thoai = item.Key.so_dien_thoai,
                            latitude = item.Key.latitude,
                            longitude = item.Key.longitude
                        },
                        thoi_gian = item.Key.thoi_gian,
                        trang_thai = item.Key.trang_thai
                    };
                    // Every row in the group adds one vaccine, in the order the rows were read.
                    lich.ds_vacxin = new List<DS_VACXIN>();
                    foreach (var i in item)
                    {
                        DS_VACXIN vacxin = new DS_VACXIN
                        {
                            vacxin_id = (decimal)i.vacxin_id,
                            ten_vacxin = i.ten_vacxin,
                            khang_nguyen = i.khang_nguyen
                        };
                        lich.ds_vacxin.Add(vacxin);
                    }
                    return lich;
                }
            }
            // Reached when no row matched the id for this subscriber, including when the booking
            // belongs to someone else.
            return null;
        }

        #endregion
    }
}
