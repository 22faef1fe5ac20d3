/*
 * Reads vaccination schedules from an Oracle database for subjects whose follow-up flag is 1,
 * shaping each row into a Lich_Tiem_BO with formatted dates, registered and temporary address
 * names and a vaccine summary sentence. LayDanhSachLichTiem builds one large grouped query, adds
 * an optional date filter into its {0} slot, pages the result with ROWNUM, and then runs a second
 * query with the same body and filter to count all matching rows for the out parameter.
 * LichTiemCuaDoiTuong runs the same select for one subject and one schedule, with no paging or
 * date filter. Both methods go through the Query and QueryFirst methods that the class inherits
 * from GenericBussiness<object>.
 */
using Business.CommonBusiness.API;
using Dapper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
namespace Business.Business
{
    /// <summary>
    /// Keeps no state of its own: each method builds its SQL text and a fresh DynamicParameters
    /// object, then sends them to the inherited Query or QueryFirst. Any change to the shared
    /// select body or joins has to be made in all three SQL strings, or list rows, totals and
    /// single lookups stop matching.
    /// </summary>
    public class ApiLichTiemChungBussiness:GenericBussiness<object>
    {

        public ApiLichTiemChungBussiness():base()
        {

        }
        /// <summary>
        /// Returns one page of schedule rows for the given subject ids, with tong set to the number
        /// of matching rows before paging. trang_thai picks day filters: 1 keeps planned times
        /// before now, 2 keeps those on today's date, 3 keeps those after now, and any other value
        /// is ignored. page_number is 1-based; with page_number 3 and page_size 20, rows 41 to 60
        /// of the ordered result come back.
        /// </summary>
        public List<Lich_Tiem_BO> LayDanhSachLichTiem(int[] doi_tuong_ids, int[] trang_thai, int page_number, int page_size, out int tong)
        {

            string viewQuery = @" SELECT *
                            FROM
                              (SELECT x.*,
                                ROWNUM rn
                              FROM
                                (SELECT kht.KE_HOACH_TIEM_ID                          AS lich_tiem_id,
                                  dt.DOI_TUONG_2_ID                                   AS doi_tuong_id,
                                  dt.MA_DOI_TUONG                                     AS ma_doi_tuong,
                                  dt.HO_TEN                                           AS ho_ten,
                                  TO_CHAR(dt.NGAY_SINH, 'dd/MM/yyyy')                 AS ngay_sinh,
                                  dt.GIOI_TINH                                        AS gioi_tinh,
                                  dtoc.TEN_DAN_TOC                                    AS dan_toc,
                                  dt.SO_DIEN_THOAI                                    AS dien_thoai,
                                  thk.TENTINH                                         AS ho_khau_tinh,
                                  thk.TINH_ID                                         AS ho_khau_tinh_id,
                                  hhk.TENHUYEN                                        AS ho_khau_huyen,
                                  hhk.HUYEN_ID                                        AS ho_khau_huyen_id,
                                  xhk.TENXA                                           AS ho_khau_xa,
                                  xhk.XA_ID                                           AS ho_khau_xa_id,
                                  tahk.TEN_THON_AP                                    AS ho_khau_thon_ap,
                                  tahk.THON_AP_ID                                     AS ho_khau_thon_ap_id,
                                  ttt.TENTINH                                         AS tam_tru_tinh,
                                  ttt.TINH_ID                                         AS tam_tru_tinh_id,
                                  htt.TENHUYEN                                        AS tam_tru_huyen,
                                  htt.HUYEN_ID                                        AS tam_tru_huyen_id,
                                  xtt.TENXA                                           AS tam_tru_xa,
                                  xtt.XA_ID                                           AS tam_tru_xa_id,
                                  tatt.TEN_THON_AP                                    AS tam_tru_thon_ap,
                                  tatt.THON_AP_ID                                     AS tam_tru_thon_ap_id,
                                  dttd.DANG_THEO_DOI                                  AS theo_doi,
                                  dttd.HIEN_THI_MAC_DINH                              AS hien_thi_mac_dinh,
                                  dttd.AVATAR_URL                                     AS avatar,
                                  TO_CHAR(khct.NGAY_DU_DINH_TIEM, 'dd/MM/yyyy HH:mi') AS ngay_tiem,
                                  dstt.THOI_GIAN_TIEM                                 AS buoi_tiem,
                                  TO_CHAR(dstt.NGAY_GIO_HEN_TIEM, 'dd/MM/yyyy HH:mi') AS ngay_gio_hen_tiem,
                                  dstt.LOAI_GIO_HEN_TIEM                              AS loai_gio_hen_tiem,
                                  kht.DIA_DIEM_TIEM                                   AS dia_diem,
                                  cs.DIENTHOAI                                        AS so_dien_thoai_lien_he,
                                  NULL                                                AS longitude,
                                  NULL                                                AS latitude,
                                  'Tiêm vacxin '
                                  || (LISTAGG(TO_CHAR(vx.TEN_VACXIN), ', ') WITHIN GROUP (
                                ORDER BY vx.VACXIN_ID, vx.TEN_VACXIN))
                                  || ' để phòng bệnh '
                                  || (LISTAGG(TO_CHAR(vx.KHANG_NGUYEN), ', ') WITHIN GROUP (
                                ORDER BY vx.VACXIN_ID, vx.TEN_VACXIN)) AS noi_dung
                                FROM DOI_TUONG_2 dt
                                JOIN DOI_TUONG_THEO_DOI dttd
                                ON dt.DOI_TUONG_2_ID   = dttd.DOI_TUONG_ID
                                AND dttd.DANG_THEO_DOI = 1
                                JOIN DANH_SACH_TRE_TIEM dstt
                                ON dt.DOI_TUONG_2_ID = dstt.DOI_TUONG_ID
                                JOIN KE_HOACH_TIEM_CHI_TIET khct
                                ON dstt.KE_HOACH_TIEM_CHI_TIET_ID = khct.KE_HOACH_TIEM_CHI_TIET_ID
                                JOIN KE_HOACH_TIEM kht
                                ON khct.KE_HOACH_TIEM_ID = kht.KE_HOACH_TIEM_ID
                                JOIN COSOTIEMCHUNG cs
                                ON kht.CO_SO_ID = cs.COSO_ID
                                LEFT JOIN DANH_SACH_VACXIN_TIEM dsvx
                                ON khct.KE_HOACH_TIEM_CHI_TIET_ID = dsvx.KE_HOACH_TIEM_CHI_TIET_ID
                                LEFT JOIN VACXIN_2 vx
                                ON dsvx.VACXIN_ID = vx.VACXIN_ID
                                LEFT JOIN DAN_TOC dtoc
                                ON dtoc.DAN_TOC_ID = dt.DAN_TOC_ID
                                AND dtoc.IS_ACTIVE =0
                                JOIN TINH ttt
                                ON ttt.TINH_ID    = dt.TINH_DANG_KY_ID
                                AND ttt.IS_ACTIVE =0
                                JOIN HUYEN htt
                                ON htt.HUYEN_ID   = dt.HUYEN_DANG_KY_ID
                                AND htt.IS_ACTIVE =0
                                JOIN XA xtt
                                ON xtt.XA_ID      = dt.XA_DANG_KY_ID
                                AND xtt.IS_ACTIVE =0
                                LEFT JOIN THON_AP tatt
                                ON tatt.THON_AP_ID = dt.THON_AP_DANG_KY_ID
                                AND tatt.IS_ACTIVE =0
                                JOIN TINH thk
                                ON thk.TINH_ID    = dt.TINH_ID
                                AND thk.IS_ACTIVE =0
                                JOIN HUYEN hhk
                                ON hhk.HUYEN_ID   = dt.HUYEN_ID
                                AND hhk.IS_ACTIVE =0
                                JOIN XA xhk
                                ON xhk.XA_ID      = dt.XA_ID
                                AND xhk.IS_ACTIVE =0
                                LEFT JOIN THON_AP tahk
                                ON tahk.THON_AP_ID    = dt.THON_AP_ID
                                AND tahk.IS_ACTIVE    =0
                                WHERE dt.IS_ACTIVE    = 0
                                AND dstt.IS_ACTIVE    = 0
                                AND khct.IS_ACTIVE    = 0
                                AND kht.IS_ACTIVE     = 0
                                AND dt.DOI_TUONG_2_ID in :P_doi_tuong_ids
                                {0}
                                GROUP BY kht.KE_HOACH_TIEM_ID,
                                  kht.NGAY_TAO,
                                  dt.DOI_TUONG_2_ID ,
                                  dt.MA_DOI_TUONG ,
                                  dt.HO_TEN ,
                                  TO_CHAR(dt.NGAY_SINH, 'dd/MM/yyyy') ,
                                  dt.GIOI_TINH ,
                                  dtoc.TEN_DAN_TOC ,
                                  dt.SO_DIEN_THOAI ,
                                  thk.TENTINH ,
                                  thk.TINH_ID ,
                                  hhk.TENHUYEN ,
                                  hhk.HUYEN_ID ,
                                  xhk.TENXA ,
                                  xhk.XA_ID ,
                                  tahk.TEN_THON_AP ,
                                  tahk.THON_AP_ID ,
                                  ttt.TENTINH ,
                                  ttt.TINH_ID ,
                                  htt.TENHUYEN,
                                  htt.HUYEN_ID,
                                  xtt.TENXA ,
                                  xtt.XA_ID ,
                                  tatt.TEN_THON_AP ,
                                  tatt.THON_AP_ID ,
                                  dttd.DANG_THEO_DOI,
                                  dttd.HIEN_THI_MAC_DINH ,
                                  dttd.AVATAR_URL ,
                                  TO_CHAR(khct.NGAY_DU_DINH_TIEM, 'dd/MM/yyyy HH:mi') ,
                                  dstt.THOI_GIAN_TIEM ,
                                  TO_CHAR(dstt.NGAY_GIO_HEN_TIEM, 'dd/MM/yyyy HH:mi') ,
                                  dstt.LOAI_GIO_HEN_TIEM ,
                                  kht.DIA_DIEM_TIEM,
                                  cs.DIENTHOAI
                                ORDER BY dt.DOI_TUONG_2_ID,
                                  kht.NGAY_TAO
                                )x
                              )
                            WHERE rn > (:page_number - 1) * :page_size
                            AND rn  <= :page_number  * :page_size  ";
          
            // These parameters match the binds of the paged query. The count query takes its own
            // set because it has no page binds.
            var parameters = new DynamicParameters();

            // Both queries use this array for the IN list, and it is the only filter on which
            // subjects can appear.
            parameters.Add("P_doi_tuong_ids", doi_tuong_ids);
            // page_number and page_size are used only in the outer rn range, as (page_number - 1)
            // * page_size < rn <= page_number * page_size. Page 1 with size 10 gives 0 < rn <= 10.
            parameters.Add("page_number", page_number);
            parameters.Add("page_size", page_size);
     
            // Holds a single space when no filter applies, so the {0} slot always receives text.
            // Only the fixed fragments below are ever appended, and the trang_thai numbers
            // themselves never go into the SQL.
            string timeQuery = " ";
            // An empty trang_thai array leaves the filter blank, so every schedule is returned. A
            // null array makes Count() throw ArgumentNullException before any query runs.
            if (trang_thai.Count() > 0)
            {
                timeQuery = " AND ( ";
                // Each element adds at most one condition, and conditions are joined with OR. A
                // repeated value such as {1, 1} repeats a condition but returns the same rows.
                for (int i = 0; i < trang_thai.Count(); i++)
                {
                    // Status 1 compares the full planned date and time with the current time. A
                    // schedule for today at 08:00, checked at 10:00, matches 1.
                    if (trang_thai[i] == 1)
                    {
                        // The text still equals the bare opening " AND ( " only while nothing has
                        // been appended, so the first condition goes in without a leading OR.
                        if (timeQuery != " AND ( ")
                        {
                            timeQuery += " OR khct.NGAY_DU_DINH_TIEM < sysdate ";
                        }
                        else
                        {
                            timeQuery += " khct.NGAY_DU_DINH_TIEM < sysdate ";
                        }
                    }
                    // Status 2 truncates both sides to the day. A schedule for today at 15:00,
                    // checked at 10:00, matches both 2 and 3. Because the conditions are ORed
                    // inside one WHERE, that row still appears once.
                    if (trang_thai[i] == 2)
                    {
                        if (timeQuery != " AND ( ")
                        {
                            timeQuery += " OR trunc(khct.NGAY_DU_DINH_TIEM) = trunc(sysdate) ";
                        }
                        else
                        {
                            timeQuery += " trunc(khct.NGAY_DU_DINH_TIEM) = trunc(sysdate) ";
                        }
                        
                    }
                    // Status 3 is the mirror of status 1. A planned time exactly equal to sysdate
                    // matches neither 1 nor 3, only 2.
                    if (trang_thai[i] == 3)
                    {
                        if (timeQuery != " AND ( ")
                        {
                            timeQuery += " OR khct.NGAY_DU_DINH_TIEM > sysdate ";
                        }
                        else
                        {
                            timeQuery += " khct.NGAY_DU_DINH_TIEM > sysdate ";
                        }
                    }
                }
                // Example: trang_thai {3, 1} gives " AND (  khct.NGAY_DU_DINH_TIEM > sysdate  OR
                // khct.NGAY_DU_DINH_TIEM < sysdate  ) " after this closing parenthesis is added.
                if (timeQuery != " AND ( ")
                {
                    timeQuery += " ) ";
                }
                else
                {
                    // Reached when every element was an unrecognised value such as 0 or 4.
                    // Dropping the bare " AND ( " avoids an opened but empty parenthesis in the
                    // SQL, and the result is the same as passing no filter.
                    timeQuery = " ";
                }
            }
            // String.Format treats every brace in viewQuery as a format item, so any literal brace
            // added to the SQL must be written as {{ or }}, or the call throws FormatException.
            var sql = String.Format(viewQuery, timeQuery);
            // This gives the requested page only, and the rows come back in the order set by
            // DOI_TUONG_2_ID then NGAY_TAO.
            var response = Query<Lich_Tiem_BO>(sql, parameters, null, true, null, CommandType.Text).ToList();


            // This query has the same joins, WHERE and GROUP BY as the inner level of viewQuery,
            // with no ORDER BY or ROWNUM, so count(*) gives the number of grouped rows across all
            // pages. If the two bodies drift apart, tong no longer matches the paged list.
            var countQuery = @" SELECT count(*) FROM (
                                  SELECT kht.KE_HOACH_TIEM_ID                          AS lich_tiem_id,
                                  dt.DOI_TUONG_2_ID                                   AS doi_tuong_id,
                                  dt.MA_DOI_TUONG                                     AS ma_doi_tuong,
                                  dt.HO_TEN                                           AS ho_ten,
                                  TO_CHAR(dt.NGAY_SINH, 'dd/MM/yyyy')                 AS ngay_sinh,
                                  dt.GIOI_TINH                                        AS gioi_tinh,
                                  dtoc.TEN_DAN_TOC                                    AS dan_toc,
                                  dt.SO_DIEN_THOAI                                    AS dien_thoai,
                                  thk.TENTINH                                         AS ho_khau_tinh,
                                  thk.TINH_ID                                         AS ho_khau_tinh_id,
                                  hhk.TENHUYEN                                        AS ho_khau_huyen,
                                  hhk.HUYEN_ID                                        AS ho_khau_huyen_id,
                                  xhk.TENXA                                           AS ho_khau_xa,
                                  xhk.XA_ID                                           AS ho_khau_xa_id,
                                  tahk.TEN_THON_AP                                    AS ho_khau_thon_ap,
                                  tahk.THON_AP_ID                                     AS ho_khau_thon_ap_id,
                                  ttt.TENTINH                                         AS tam_tru_tinh,
                                  ttt.TINH_ID                                         AS tam_tru_tinh_id,
                                  htt.TENHUYEN                                        AS tam_tru_huyen,
                                  htt.HUYEN_ID                                        AS tam_tru_huyen_id,
                                  xtt.TENXA                                           AS tam_tru_xa,
                                  xtt.XA_ID                                           AS tam_tru_xa_id,
                                  tatt.TEN_THON_AP                                    AS tam_tru_thon_ap,
                                  tatt.THON_AP_ID                                     AS tam_tru_thon_ap_id,
                                  dttd.DANG_THEO_DOI                                  AS theo_doi,
                                  dttd.HIEN_THI_MAC_DINH                              AS hien_thi_mac_dinh,
                                  dttd.AVATAR_URL                                     AS avatar,
                                  TO_CHAR(khct.NGAY_DU_DINH_TIEM, 'dd/MM/yyyy HH:mi') AS ngay_tiem,
                                  dstt.THOI_GIAN_TIEM                                 AS buoi_tiem,
                                  TO_CHAR(dstt.NGAY_GIO_HEN_TIEM, 'dd/MM/yyyy HH:mi') AS ngay_gio_hen_tiem,
                                  dstt.LOAI_GIO_HEN_TIEM                              AS loai_gio_hen_tiem,
                                  kht.DIA_DIEM_TIEM                                   AS dia_diem,
                                  cs.DIENTHOAI                                        AS so_dien_thoai_lien_he,
                                  NULL                                                AS longitude,
                                  NULL                                                AS latitude,
                                  'Tiêm vacxin '
                                  || (LISTAGG(TO_CHAR(vx.TEN_VACXIN), ', ') WITHIN GROUP (
                                ORDER BY vx.VACXIN_ID, vx.TEN_VACXIN))
                                  || ' để phòng bệnh '
                                  || (LISTAGG(TO_CHAR(vx.KHANG_NGUYEN), ', ') WITHIN GROUP (
                                ORDER BY vx.VACXIN_ID, vx.TEN_VACXIN)) AS noi_dung
                                FROM DOI_TUONG_2 dt
                                JOIN DOI_TUONG_THEO_DOI dttd
                                ON dt.DOI_TUONG_2_ID   = dttd.DOI_TUONG_ID
                                AND dttd.DANG_THEO_DOI = 1
                                JOIN DANH_SACH_TRE_TIEM dstt
                                ON dt.DOI_TUONG_2_ID = dstt.DOI_TUONG_ID
                                JOIN KE_HOACH_TIEM_CHI_TIET khct
                                ON dstt.KE_HOACH_TIEM_CHI_TIET_ID = khct.KE_HOACH_TIEM_CHI_TIET_ID
                                JOIN KE_HOACH_TIEM kht
                                ON khct.KE_HOACH_TIEM_ID = kht.KE_HOACH_TIEM_ID
                                JOIN COSOTIEMCHUNG cs
                                ON kht.CO_SO_ID = cs.COSO_ID
                                LEFT JOIN DANH_SACH_VACXIN_TIEM dsvx
                                ON khct.KE_HOACH_TIEM_CHI_TIET_ID = dsvx.KE_HOACH_TIEM_CHI_TIET_ID
                                LEFT JOIN VACXIN_2 vx
                                ON dsvx.VACXIN_ID = vx.VACXIN_ID
                                LEFT JOIN DAN_TOC dtoc
                                ON dtoc.DAN_TOC_ID = dt.DAN_TOC_ID
                                AND dtoc.IS_ACTIVE =0
                                JOIN TINH ttt
                                ON ttt.TINH_ID    = dt.TINH_DANG_KY_ID
                                AND ttt.IS_ACTIVE =0
                                JOIN HUYEN htt
                                ON htt.HUYEN_ID   = dt.HUYEN_DANG_KY_ID
                                AND htt.IS_ACTIVE =0
                                JOIN XA xtt
                                ON xtt.XA_ID      = dt.XA_DANG_KY_ID
                                AND xtt.IS_ACTIVE =0
                                LEFT JOIN THON_AP tatt
                                ON tatt.THON_AP_ID = dt.THON_AP_DANG_KY_ID
                                AND tatt.IS_ACTIVE =0
                                JOIN TINH thk
                                ON thk.TINH_ID    = dt.TINH_ID
                                AND thk.IS_ACTIVE =0
                                JOIN HUYEN hhk
                                ON hhk.HUYEN_ID   = dt.HUYEN_ID
                                AND hhk.IS_ACTIVE =0
                                JOIN XA xhk
                                ON xhk.XA_ID      = dt.XA_ID
                                AND xhk.IS_ACTIVE =0
                                LEFT JOIN THON_AP tahk
                                ON tahk.THON_AP_ID    = dt.THON_AP_ID
                                AND tahk.IS_ACTIVE    =0
                                WHERE dt.IS_ACTIVE    = 0
                                AND dstt.IS_ACTIVE    = 0
                                AND khct.IS_ACTIVE    = 0
                                AND kht.IS_ACTIVE     = 0
                                AND dt.DOI_TUONG_2_ID in :P_doi_tuong_ids
                                {0}
                                GROUP BY kht.KE_HOACH_TIEM_ID,
                                  kht.NGAY_TAO,
                                  dt.DOI_TUONG_2_ID ,
                                  dt.MA_DOI_TUONG ,
                                  dt.HO_TEN ,
                                  TO_CHAR(dt.NGAY_SINH, 'dd/MM/yyyy') ,
                                  dt.GIOI_TINH ,
                                  dtoc.TEN_DAN_TOC ,
                                  dt.SO_DIEN_THOAI ,
                                  thk.TENTINH ,
                                  thk.TINH_ID ,
                                  hhk.TENHUYEN ,
                                  hhk.HUYEN_ID ,
                                  xhk.TENXA ,
                                  xhk.XA_ID ,
                                  tahk.TEN_THON_AP ,
                                  tahk.THON_AP_ID ,
                                  ttt.TENTINH ,
                                  ttt.TINH_ID ,
                                  htt.TENHUYEN,
                                  htt.HUYEN_ID,
                                  xtt.TENXA ,
                                  xtt.XA_ID ,
                                  tatt.TEN_THON_AP ,
                                  tatt.THON_AP_ID ,
                                  dttd.DANG_THEO_DOI,
                                  dttd.HIEN_THI_MAC_DINH ,
                                  dttd.AVATAR_URL ,
                                  TO_CHAR(khct.NGAY_DU_DINH_TIEM, 'dd/MM/yyyy HH:mi') ,
                                  dstt.THOI_GIAN_TIEM ,
                                  TO_CHAR(dstt.NGAY_GIO_HEN_TIEM, 'dd/MM/yyyy HH:mi') ,
                                  dstt.LOAI_GIO_HEN_TIEM ,
                                  kht.DIA_DIEM_TIEM,
                                  cs.DIENTHOAI
                                  )";
            // The count query binds only P_doi_tuong_ids. Adding the page binds here would supply
            // names that do not appear in its text.
            var parameters_count = new DynamicParameters();

            parameters_count.Add("P_doi_tuong_ids", doi_tuong_ids);
            // The same timeQuery fills the {0} slot here, so the total counts exactly the rows
            // that the date filter lets through.
            var sql_count = String.Format(countQuery, timeQuery);
            // count(*) without GROUP BY at its own level always yields one row, so this read
            // always has a value. Zero means no schedule matched.
            tong = QueryFirst<int>(sql_count, parameters_count, null, null, CommandType.Text);


            // The list can be empty while tong is positive when page_number points beyond the last
            // page. For example, 15 rows with page_size 10 and page_number 3 give rn 21 to 30,
            // which is no rows.
            return response;
        }

        /// <summary>
        /// Fetches one schedule row for the given subject and schedule id, using the same columns
        /// and active and follow-up rules as the list query. Neither the date filter nor paging
        /// applies here.
        /// </summary>
        public Lich_Tiem_BO LichTiemCuaDoiTuong(decimal doi_tuong_id, decimal lich_tiem_id)
        {



             // This is the same select and GROUP BY as the list query, limited to one subject and
             // one KE_HOACH_TIEM_ID. Grouping also keys on detail and list columns such as the
             // planned date and appointment time. If the subject has several detail rows under one
             // plan with different values, several rows match. The query has no ORDER BY, so the
             // row that comes first is not fixed.
             string viewQuery = @"
                SELECT kht.KE_HOACH_TIEM_ID                          AS lich_tiem_id,
                    dt.DOI_TUONG_2_ID                                   AS doi_tuong_id,
                    dt.MA_DOI_TUONG                                     AS ma_doi_tuong,
                    dt.HO_TEN                                           AS ho_ten,
                    TO_CHAR(dt.NGAY_SINH, 'dd/MM/yyyy')                 AS ngay_sinh,
                    dt.GIOI_TINH                                        AS gioi_tinh,
                    dtoc.TEN_DAN_TOC                                    AS dan_toc,
                    dt.SO_DIEN_THOAI                                    AS dien_thoai,
                    thk.TENTINH                                         AS ho_khau_tinh,
                    thk.TINH_ID                                         AS ho_khau_tinh_id,
                    hhk.TENHUYEN                                        AS ho_khau_huyen,
                    hhk.HUYEN_ID                                        AS ho_khau_huyen_id,
                    xhk.TENXA                                           AS ho_khau_xa,
                    xhk.XA_ID                                           AS ho_khau_xa_id,
                    tahk.TEN_THON_AP                                    AS ho_khau_thon_ap,
                    tahk.THON_AP_ID                                     AS ho_khau_thon_ap_id,
                    ttt.TENTINH                                         AS tam_tru_tinh,
                    ttt.TINH_ID                                         AS tam_tru_tinh_id,
                    htt.TENHUYEN                                        AS tam_tru_huyen,
                    htt.HUYEN_ID                                        AS tam_tru_huyen_id,
                    xtt.TENXA                                           AS tam_tru_xa,
                    xtt.XA_ID                                           AS tam_tru_xa_id,
                    tatt.TEN_THON_AP                                    AS tam_tru_thon_ap,
                    tatt.THON_AP_ID                                     AS tam_tru_thon_ap_id,
                    dttd.DANG_THEO_DOI                                  AS theo_doi,
                    dttd.HIEN_THI_MAC_DINH                              AS hien_thi_mac_dinh,
                    dttd.AVATAR_URL                                     AS avatar,
                    TO_CHAR(khct.NGAY_DU_DINH_TIEM, 'dd/MM/yyyy HH:mi') AS ngay_tiem,
                    dstt.THOI_GIAN_TIEM                                 AS buoi_tiem,
                    TO_CHAR(dstt.NGAY_GIO_HEN_TIEM, 'dd/MM/yyyy HH:mi') AS ngay_gio_hen_tiem,
                    dstt.LOAI_GIO_HEN_TIEM                              AS loai_gio_hen_tiem,
                    kht.DIA_DIEM_TIEM                                   AS dia_diem,
                    cs.DIENTHOAI                                        AS so_dien_thoai_lien_he,
                    NULL                                                AS longitude,
                    NULL                                                AS latitude,
                    'Tiêm vacxin '
                    || (LISTAGG(TO_CHAR(vx.TEN_VACXIN), ', ') WITHIN GROUP (
                ORDER BY vx.VACXIN_ID, vx.TEN_VACXIN))
                    || ' để phòng bệnh '
                    || (LISTAGG(TO_CHAR(vx.KHANG_NGUYEN), ', ') WITHIN GROUP (
                ORDER BY vx.VACXIN_ID, vx.TEN_VACXIN)) AS noi_dung
                FROM DOI_TUONG_2 dt
                JOIN DOI_TUONG_THEO_DOI dttd
                ON dt.DOI_TUONG_2_ID   = dttd.DOI_TUONG_ID
                AND dttd.DANG_THEO_DOI = 1
                JOIN DANH_SACH_TRE_TIEM dstt
                ON dt.DOI_TUONG_2_ID = dstt.DOI_TUONG_ID
                JOIN KE_HOACH_TIEM_CHI_TIET khct
                ON dstt.KE_HOACH_TIEM_CHI_TIET_ID = khct.KE_HOACH_TIEM_CHI_TIET_ID
                JOIN KE_HOACH_TIEM kht
                ON khct.KE_HOACH_TIEM_ID = kht.KE_HOACH_TIEM_ID
                JOIN COSOTIEMCHUNG cs
                ON kht.CO_SO_ID = cs.COSO_ID
                LEFT JOIN DANH_SACH_VACXIN_TIEM dsvx
                ON khct.KE_HOACH_TIEM_CHI_TIET_ID = dsvx.KE_HOACH_TIEM_CHI_TIET_ID
                LEFT JOIN VACXIN_2 vx
                ON dsvx.VACXIN_ID = vx.VACXIN_ID
                LEFT JOIN DAN_TOC dtoc
                ON dtoc.DAN_TOC_ID = dt.DAN_TOC_ID
                AND dtoc.IS_ACTIVE =0
                JOIN TINH ttt
                ON ttt.TINH_ID    = dt.TINH_DANG_KY_ID
                AND ttt.IS_ACTIVE =0
                JOIN HUYEN htt
                ON htt.HUYEN_ID   = dt.HUYEN_DANG_KY_ID
                AND htt.IS_ACTIVE =0
                JOIN XA xtt
                ON xtt.XA_ID      = dt.XA_DANG_KY_ID
                AND xtt.IS_ACTIVE =0
                LEFT JOIN THON_AP tatt
                ON tatt.THON_AP_ID = dt.THON_AP_DANG_KY_ID
                AND tatt.IS_ACTIVE =0
                JOIN TINH thk
                ON thk.TINH_ID    = dt.TINH_ID
                AND thk.IS_ACTIVE =0
                JOIN HUYEN hhk
                ON hhk.HUYEN_ID   = dt.HUYEN_ID
                AND hhk.IS_ACTIVE =0
                JOIN XA xhk
                ON xhk.XA_ID      = dt.XA_ID
                AND xhk.IS_ACTIVE =0
                LEFT JOIN THON_AP tahk
                ON tahk.THON_AP_ID    = dt.THON_AP_ID
                AND tahk.IS_ACTIVE    =0
                WHERE dt.IS_ACTIVE    = 0
                AND dstt.IS_ACTIVE    = 0
                AND khct.IS_ACTIVE    = 0
                AND kht.IS_ACTIVE     = 0
                AND dt.DOI_TUONG_2_ID = :P_doi_tuong_id
                AND kht.KE_HOACH_TIEM_ID = :P_lich_tiem_id
                GROUP BY kht.KE_HOACH_TIEM_ID,
                    kht.NGAY_TAO,
                    dt.DOI_TUONG_2_ID ,
                    dt.MA_DOI_TUONG ,
                    dt.HO_TEN ,
                    TO_CHAR(dt.NGAY_SINH, 'dd/MM/yyyy') ,
                    dt.GIOI_TINH ,
                    dtoc.TEN_DAN_TOC ,
                    dt.SO_DIEN_THOAI ,
                    thk.TENTINH ,
                    thk.TINH_ID ,
                    hhk.TENHUYEN ,
                    hhk.HUYEN_ID ,
                    xhk.TENXA ,
                    xhk.XA_ID ,
                    tahk.TEN_THON_AP ,
                    tahk.THON_AP_ID ,
                    ttt.TENTINH ,
                    ttt.TINH_ID ,
                    htt.TENHUYEN,
                    htt.HUYEN_ID,
                    xtt.TENXA ,
                    xtt.XA_ID ,
                    tatt.TEN_THON_AP ,
                    tatt.THON_AP_ID ,
                    dttd.DANG_THEO_DOI,
                    dttd.HIEN_THI_MAC_DINH ,
                    dttd.AVATAR_URL ,
                    TO_CHAR(khct.NGAY_DU_DINH_TIEM, 'dd/MM/yyyy HH:mi') ,
                    dstt.THOI_GIAN_TIEM ,
                    TO_CHAR(dstt.NGAY_GIO_HEN_TIEM, 'dd/MM/yyyy HH:mi') ,
                    dstt.LOAI_GIO_HEN_TIEM ,
                    kht.DIA_DIEM_TIEM,
                    cs.DIENTHOAI
            ";

            // These are decimal values bound by name to :P_doi_tuong_id and :P_lich_tiem_id. The
            // text has no {0} slot and is not passed through String.Format.
            var parameters = new DynamicParameters();

            parameters.Add("P_doi_tuong_id", doi_tuong_id);
            parameters.Add("P_lich_tiem_id", lich_tiem_id);

            // Only the first grouped row is mapped into Lich_Tiem_BO. The caller gets the same
            // fields as one list entry, including noi_dung built from every vaccine linked to that
            // detail row.
            return QueryFirst<Lich_Tiem_BO>(viewQuery, parameters, null, null, CommandType.Text);
        }
 
        public List<DAT_TIEM_DOI_TUONG_BO> GetDanhSachDatTiemByDoiTuong(int[] doi_tuong_ids, int[] trang_thai, int page_number, int page_size, out int tong)
        {
            tong = 0;
            return new List<DAT_TIEM_DOI_TUONG_BO>();
        }
    }
}
