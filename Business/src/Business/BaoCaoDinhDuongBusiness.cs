/*
 * Reads and writes monthly per-facility report headers and their numeric criterion values in an
 * Oracle database through parameterized SQL, and derives counts for those criteria from the
 * registered people, pregnancy records and body measurements. A report is created by TaoBaoCao
 * under the caller's facility and has its values rewritten by LuuBaoCaoChinhSua. XoaBaoCao
 * soft-deletes it and GuiBaoCao sends it, and both act only while the report is still in its
 * editable state. Only sent reports feed the per-criterion sums that GetBaoCaoHuyen and
 * GetBaoCaoTinh roll up from lower-level facilities. PreFetchTieuChiBaoCao writes computed counts
 * onto a criterion list such as the one GetTieuChiBaoCao returns, and the paged list methods pair
 * a row-numbered query with a matching count query. GetDataBCTongHopCanDoTreTheoDoTuoi separately
 * summarises children in three age groups from each child's latest measurement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Business.CommonBusiness;
using Business.CommonHelper;
using Business.DTO;
using Dapper;
using Model.TCMR;

namespace Business.Business
{
    /// <summary>
    /// Reports are stored as one BC_DINH_DUONG_ENTITY header per facility and month, plus one
    /// BC_DINH_DUONG_VALUE row per BC_DINH_DUONG_ATTRIBUTE criterion. IS_ACTIVE 0 marks a live row
    /// and XoaBaoCao sets it to 1. TRANG_THAI 0 is the editable state, and GuiBaoCao moves it to 1.
    /// </summary>
    public class BaoCaoDinhDuongBusiness : GenericBussiness<object>
    {
        /// <summary>
        /// The base constructor receives a null Entities, and the cast fixes which base constructor
        /// overload is chosen. Every method below works through the base class's Query, QueryFirst,
        /// Execute and GetNextSEQValue with hand-written SQL and named binds. The class keeps no
        /// fields of its own between calls, so methods can be called in any order once the rows
        /// they read exist.
        /// </summary>
        public BaoCaoDinhDuongBusiness()
            : base((Entities)null)
        {
        }

        public List<BaoCaoHoatDongDinhDuongBO> GetBaoCaoTongHopTuyenXa(int? tuThang, int? tuNam, int? toiThang, int? toiNam, int? coSoId)
        {
            return null;
        }

        /// <summary>
        /// Danh sách báo cáo Hoạt động dinh dưỡng thông báo cấp tỉnh
        /// </summary>
        /// <param name="tuNam"></param>
        /// <param name="tuThang"></param>
        /// <param name="toiNam"></param>
        /// <param name="toiThang"></param>
        /// <param name="vungMienId"></param>
        /// <param name="tinhId"></param>
        /// <param name="pageSize"></param>
        /// <param name="pageNumber"></param>
        /// <returns></returns>
        public PagedList<BaoCaoHoatDongDinhDuongBO> GetDsBaoCaoXaByTinh(int tuNam, int tuThang, int toiNam, int toiThang, int vungMienId, int tinhId, int pageSize, int pageNumber)
        {
            // The result is filled in three steps: first the page rows, then the total from a
            // second query, then the paging values echoed back. Page counts that callers compute
            // from TotalItem and PageSize stay consistent with DataList only while both queries
            // keep the same WHERE conditions.
            PagedList<BaoCaoHoatDongDinhDuongBO> result = new PagedList<BaoCaoHoatDongDinhDuongBO>();

            // Months are flattened to NAM * 12 + THANG so a range can cross a year. For example,
            // 11/2023 is 24287 and 02/2024 is 24290, and both bounds are inclusive.
            string sql = @"SELECT b1.*
                              FROM (SELECT b.*,
                                           c.TENCOSO AS TEN_CO_SO, t.TENTINH as TEN_TINH, h.TENHUYEN as TEN_HUYEN,
                                           ROW_NUMBER () OVER (ORDER BY (b.NAM * b.THANG) DESC, t.TENTINH, h.TENHUYEN, c.TENCOSO) AS RN
                                      FROM BC_DINH_DUONG_ENTITY b
                                           JOIN COSOTIEMCHUNG c ON b.CO_SO_ID = c.COSO_ID
                                           JOIN HUYEN h on c.huyen_id = h.huyen_id
                                           JOIN TINH t on c.tinh_id = t.tinh_id
                                     WHERE     b.IS_ACTIVE = 0
                                           AND c.IS_ACTIVE = 0
                                           AND (b.NAM * 12 + b.THANG >= :tuNam * 12 + :tuThang)
                                           AND (b.NAM * 12 + b.THANG <= :toiNam * 12 + :toiThang)
                                           AND c.HINHTHUC = :capDonVi
                                           AND c.PHANLOAI = :loaiCoSo AND c.vung_mien_id = :vungMienId AND c.tinh_id = :tinhId) b1
                             WHERE b1.RN >= :fromRn AND b1.RN <= :toRn";
            // Each Add supplies one :name bind used in the SQL text, so renaming a placeholder in
            // the query also means renaming the matching Add. Year and month are bound separately
            // and combined in SQL, so a month of 13 or 0 is not rejected. For example, tuNam 2023
            // with tuThang 13 gives 24289, the same value as 01/2024.
            DynamicParameters param = new DynamicParameters();
            param.Add("tuNam", tuNam);
            param.Add("tuThang", tuThang);
            // A from bound later than the to bound, such as 05/2024 to 02/2024, matches no report,
            // so DataList comes back empty and TotalItem is zero.
            param.Add("toiNam", toiNam);
            param.Add("toiThang", toiThang);
            // capDonVi 4 and loaiCoSo 0 limit the list to the facilities whose reports are summed
            // upward in GetBaoCaoHuyen and GetBaoCaoTinh.
            param.Add("capDonVi", (short)4);
            param.Add("loaiCoSo", (short)0);
            // A facility must match both tinhId and vungMienId. Passing a region that does not
            // contain the province therefore returns an empty page and a zero total, rather than
            // ignoring either id.
            param.Add("tinhId", tinhId);
            param.Add("vungMienId", vungMienId);
            // Rows are paged by row number, and both bounds are inclusive. Page 3 with a size of
            // 20 reads rows 41 to 60. A pageNumber below 1 gives bounds below 1, which return
            // nothing.
            param.Add("fromRn", (pageNumber - 1) * pageSize + 1);
            param.Add("toRn", pageNumber * pageSize);
            // Each row carries the header columns from b.* plus TEN_CO_SO, TEN_TINH, TEN_HUYEN and
            // RN. Asking for a page past the last row gives an empty DataList, not an error.
            result.DataList = Query<BaoCaoHoatDongDinhDuongBO>(sql, param).ToList();

            // The count query repeats the list query's filters, minus paging and the name joins,
            // so TotalItem matches the number of rows the paged list can reach.
            string sqlCount = @"SELECT COUNT (*)
                                  FROM BC_DINH_DUONG_ENTITY b JOIN COSOTIEMCHUNG c ON b.CO_SO_ID = c.COSO_ID
                                 WHERE     b.IS_ACTIVE = 0
                                       AND c.IS_ACTIVE = 0
                                       AND (b.NAM * 12 + b.THANG >= :tuNam * 12 + :tuThang)
                                       AND (b.NAM * 12 + b.THANG <= :toiNam * 12 + :toiThang)
                                       AND c.HINHTHUC = :capDonVi
                                       AND c.PHANLOAI = :loaiCoSo AND c.vung_mien_id = :vungMienId AND c.tinh_id = :tinhId";
            // The count query gets its own parameter set without fromRn and toRn, because its text
            // has no row-number bounds.
            DynamicParameters paramCount = new DynamicParameters();
            paramCount.Add("tuNam", tuNam);
            paramCount.Add("tuThang", tuThang);
            paramCount.Add("toiNam", toiNam);
            paramCount.Add("toiThang", toiThang);
            paramCount.Add("capDonVi", (short)4);
            paramCount.Add("loaiCoSo", (short)0);
            paramCount.Add("tinhId", tinhId);
            paramCount.Add("vungMienId", vungMienId);

            // QueryFirst reads the single COUNT value. TotalItem covers every matching report
            // across all pages, so with 45 matches and a page size of 20 there are three pages,
            // and the last one holds rows 41 to 45.
            result.TotalItem = QueryFirst<int>(sqlCount, paramCount);
            // PageNumber and PageSize are copied back exactly as given, with no clamping. A caller
            // asking for page 9 of a three-page result therefore receives 9 together with an empty
            // DataList.
            result.PageNumber = pageNumber;
            result.PageSize = pageSize;

            return result;
        }

        /// <summary>
        /// Danh sách báo cáo Hoạt động dinh dưỡng thông báo cấp huyện
        /// </summary>
        /// <param name="tuNam"></param>
        /// <param name="tuThang"></param>
        /// <param name="toiNam"></param>
        /// <param name="toiThang"></param>
        /// <param name="vungMienId"></param>
        /// <param name="tinhId"></param>
        /// <param name="huyenId"></param>
        /// <param name="pageSize"></param>
        /// <param name="pageNumber"></param>
        /// <returns></returns>
        public PagedList<BaoCaoHoatDongDinhDuongBO> GetDsBaoCaoXaByHuyen(int tuNam, int tuThang, int toiNam, int toiThang, int vungMienId, int tinhId, int huyenId, int pageSize, int pageNumber)
        {
            // The flow is the same as GetDsBaoCaoXaByTinh, with one more condition: the facility's
            // huyen_id must equal huyenId as well as matching tinhId and vungMienId. A district
            // that is not in the given province yields an empty page and a zero total.
            PagedList<BaoCaoHoatDongDinhDuongBO> result = new PagedList<BaoCaoHoatDongDinhDuongBO>();

            string sql = @"SELECT b1.*
                              FROM (SELECT b.*,
                                           c.TENCOSO AS TEN_CO_SO, t.TENTINH as TEN_TINH, h.TENHUYEN as TEN_HUYEN,
                                           ROW_NUMBER () OVER (ORDER BY (b.NAM * b.THANG) DESC, t.TENTINH, h.TENHUYEN, c.TENCOSO) AS RN
                                      FROM BC_DINH_DUONG_ENTITY b
                                           JOIN COSOTIEMCHUNG c ON b.CO_SO_ID = c.COSO_ID
                                           JOIN HUYEN h on c.huyen_id = h.huyen_id
                                           JOIN TINH t on c.tinh_id = t.tinh_id
                                     WHERE     b.IS_ACTIVE = 0
                                           AND c.IS_ACTIVE = 0
                                           AND (b.NAM * 12 + b.THANG >= :tuNam * 12 + :tuThang)
                                           AND (b.NAM * 12 + b.THANG <= :toiNam * 12 + :toiThang)
                                           AND c.HINHTHUC = :capDonVi
                                           AND c.PHANLOAI = :loaiCoSo AND c.vung_mien_id = :vungMienId AND c.tinh_id = :tinhId AND c.huyen_id = :huyenId) b1
                             WHERE b1.RN >= :fromRn AND b1.RN <= :toRn";
            DynamicParameters param = new DynamicParameters();
            param.Add("tuNam", tuNam);
            param.Add("tuThang", tuThang);
            param.Add("toiNam", toiNam);
            param.Add("toiThang", toiThang);
            param.Add("capDonVi", (short)4);
            param.Add("loaiCoSo", (short)0);
            param.Add("tinhId", tinhId);
            // huyenId is bound in both the list query and the count query. The two parameter sets
            // are built separately, so any new filter has to be added to both of them.
            param.Add("huyenId", huyenId);
            param.Add("vungMienId", vungMienId);
            // The row-number window is the same inclusive one as in the province list. Page 1 with
            // a size of 10 reads rows 1 to 10, and a pageSize of 0 gives fromRn 1 and toRn 0,
            // which matches nothing.
            param.Add("fromRn", (pageNumber - 1) * pageSize + 1);
            param.Add("toRn", pageNumber * pageSize);
            result.DataList = Query<BaoCaoHoatDongDinhDuongBO>(sql, param).ToList();

            string sqlCount = @"SELECT COUNT (*)
                                  FROM BC_DINH_DUONG_ENTITY b JOIN COSOTIEMCHUNG c ON b.CO_SO_ID = c.COSO_ID
                                 WHERE     b.IS_ACTIVE = 0
                                       AND c.IS_ACTIVE = 0
                                       AND (b.NAM * 12 + b.THANG >= :tuNam * 12 + :tuThang)
                                       AND (b.NAM * 12 + b.THANG <= :toiNam * 12 + :toiThang)
                                       AND c.HINHTHUC = :capDonVi
                                       AND c.PHANLOAI = :loaiCoSo AND c.vung_mien_id = :vungMienId AND c.tinh_id = :tinhId AND c.huyen_id = :huyenId";
            DynamicParameters paramCount = new DynamicParameters();
            paramCount.Add("tuNam", tuNam);
            paramCount.Add("tuThang", tuThang);
            paramCount.Add("toiNam", toiNam);
            paramCount.Add("toiThang", toiThang);
            paramCount.Add("capDonVi", (short)4);
            paramCount.Add("loaiCoSo", (short)0);
            paramCount.Add("tinhId", tinhId);
            paramCount.Add("huyenId", huyenId);
            paramCount.Add("vungMienId", vungMienId);

            // TotalItem comes from the count query, not from DataList.Count, so it reports every
            // district report in range even though only one page was read.
            result.TotalItem = QueryFirst<int>(sqlCount, paramCount);
            result.PageNumber = pageNumber;
            result.PageSize = pageSize;

            return result;
        }

        /// <summary>
        /// Danh sách báo cáo Hoạt động dinh dưỡng thông báo cấp xã
        /// </summary>
        /// <param name="tuNam"></param>
        /// <param name="tuThang"></param>
        /// <param name="toiNam"></param>
        /// <param name="toiThang"></param>
        /// <param name="cosoId"></param>
        /// <param name="pageSize"></param>
        /// <param name="pageNumber"></param>
        /// <returns></returns>
        public PagedList<BaoCaoHoatDongDinhDuongBO> GetDsBaoCaoXa(int tuNam, int tuThang, int toiNam, int toiThang, int cosoId, int pageSize, int pageNumber)
        {
            // The only facility filter here is b.CO_SO_ID, with no HINHTHUC or PHANLOAI check, so
            // the reports of a facility at any level can be listed.
            PagedList<BaoCaoHoatDongDinhDuongBO> result = new PagedList<BaoCaoHoatDongDinhDuongBO>();

            // The name joins still apply, so every row repeats TEN_CO_SO, TEN_TINH and TEN_HUYEN
            // for the one facility.
            string sql = @"SELECT b1.*
                              FROM (SELECT b.*, c.TENCOSO as TEN_CO_SO, t.TENTINH as TEN_TINH, h.TENHUYEN as TEN_HUYEN,
                                            ROW_NUMBER () OVER (ORDER BY (b.NAM * b.THANG) DESC) as RN
                                      FROM BC_DINH_DUONG_ENTITY b JOIN COSOTIEMCHUNG c ON b.CO_SO_ID = c.COSO_ID
                                        JOIN HUYEN h on c.huyen_id = h.huyen_id
                                        JOIN TINH t on c.tinh_id = t.tinh_id
                                     WHERE     b.IS_ACTIVE = 0 AND c.IS_ACTIVE = 0
                                           AND (b.NAM * 12 + b.THANG >= :tuNam * 12 + :tuThang)
                                           AND (b.NAM * 12 + b.THANG <= :toiNam * 12 + :toiThang)
                                           AND b.CO_SO_ID = :cosoId) b1
                             WHERE b1.RN >= :fromRn AND b1.RN <= :toRn";

            // Unlike the province and district lists, no region, province or level values are
            // bound. cosoId alone selects the facility, together with the month range and the row
            // window.
            DynamicParameters param = new DynamicParameters();
            param.Add("tuNam", tuNam);
            param.Add("tuThang", tuThang);
            param.Add("toiNam", toiNam);
            param.Add("toiThang", toiThang);
            param.Add("cosoId", cosoId);
            param.Add("fromRn", (pageNumber - 1) * pageSize + 1);
            param.Add("toRn", pageNumber * pageSize);
            result.DataList = Query<BaoCaoHoatDongDinhDuongBO>(sql, param).ToList();

            // This count reads BC_DINH_DUONG_ENTITY on its own and filters on the report's live
            // flag, the flattened month range and the facility id.
            string sqlCount = @"SELECT count(*)
                            FROM BC_DINH_DUONG_ENTITY b
                            WHERE     b.IS_ACTIVE = 0
                                AND (b.NAM * 12 + b.THANG >= :tuNam * 12 + :tuThang)
                                AND (b.NAM * 12 + b.THANG <= :toiNam * 12 + :toiThang)
                                AND b.CO_SO_ID = :cosoId";

            DynamicParameters paramCount = new DynamicParameters();

            paramCount.Add("tuNam", tuNam);
            paramCount.Add("tuThang", tuThang);
            paramCount.Add("toiNam", toiNam);
            paramCount.Add("toiThang", toiThang);
            paramCount.Add("cosoId", cosoId);

            // As in the other paged lists, TotalItem is the full match count and the paging inputs
            // are echoed back unchanged.
            result.TotalItem = QueryFirst<int>(sqlCount, paramCount);
            result.PageNumber = pageNumber;
            result.PageSize = pageSize;

            return result;
        }

        /// <summary>
        /// Danh sách báo cáo Hoạt động dinh dưỡng thông báo cấp xã
        /// </summary>
        /// <param name="nam"></param>
        /// <param name="thang"></param>
        /// <param name="cosoId"></param>
        /// <returns></returns>
        public List<BaoCaoHoatDongDinhDuongBO> GetBaoCao(int nam, int thang, int cosoId)
        {
            // The query returns one row per stored criterion value, ordered by ATTRIBUTE_ID.
            // Header columns repeat on every row, and an empty list means there is no live report
            // with values for that month.
            string sql = @"SELECT e.BAO_CAO_ID,
                                   e.NAM,
                                   e.THANG,
                                   e.CO_SO_ID,
                                   e.TRANG_THAI,
                                   a.ATTRIBUTE_ID,
                                   a.TEN_THUOC_TINH,
                                   a.BAT_BUOC,
                                   a.KIEU_DU_LIEU,
                                   v.NUMBER_VAL,
                                   v.STRING_VAL,
                                   v.DATE_VAL
                              FROM BC_DINH_DUONG_ENTITY e
                                   JOIN BC_DINH_DUONG_VALUE v ON e.BAO_CAO_ID = v.BC_DINH_DUONG_ID
                                   JOIN BC_DINH_DUONG_ATTRIBUTE a ON v.ATTRIBUTE_ID = a.ATTRIBUTE_ID
                             WHERE     e.IS_ACTIVE = 0
                                   AND v.IS_ACTIVE = 0
                                   AND e.NAM = :nam
                                   AND e.THANG = :thang
                                   AND e.CO_SO_ID = :cosoId
                             ORDER BY a.ATTRIBUTE_ID";

            // Year and month are matched exactly, not as a range, so one call reads one report
            // month. A thang of 0 or 13 matches no header and returns an empty list.
            DynamicParameters param = new DynamicParameters();
            param.Add("nam", nam);
            param.Add("thang", thang);
            param.Add("cosoId", cosoId);

            // The status is not filtered, so the list may hold a draft with TRANG_THAI 0 or a sent
            // report with TRANG_THAI 1. The status is repeated on each row for the caller to
            // check.
            return Query<BaoCaoHoatDongDinhDuongBO>(sql, param).ToList();
        }

        /// <summary>
        /// Danh sách báo cáo Hoạt động dinh dưỡng thông báo cấp huyện
        /// </summary>
        /// <param name="nam"></param>
        /// <param name="thang"></param>
        /// <param name="cosoHuyenId"></param>
        /// <returns></returns>
        public List<BaoCaoHoatDongDinhDuongBO> GetBaoCaoHuyen(int nam, int thang, int cosoHuyenId)
        {
            // The query sums each criterion over reports with TRANG_THAI 1 from active HINHTHUC 4
            // facilities whose parent is cosoHuyenId. Reports still at TRANG_THAI 0 are left out
            // of the totals.
            string sql = @"SELECT e.NAM,
                                   e.THANG,
                                   e.TRANG_THAI,
                                   a.ATTRIBUTE_ID,
                                   a.TEN_THUOC_TINH,
                                   a.BAT_BUOC,
                                   a.KIEU_DU_LIEU,
                                   SUM(v.NUMBER_VAL) as NUMBER_VAL
                              FROM BC_DINH_DUONG_ENTITY e
                                   JOIN BC_DINH_DUONG_VALUE v ON e.BAO_CAO_ID = v.BC_DINH_DUONG_ID
                                   JOIN BC_DINH_DUONG_ATTRIBUTE a ON v.ATTRIBUTE_ID = a.ATTRIBUTE_ID
                                   JOIN COSOTIEMCHUNG c ON e.CO_SO_ID = c.COSO_ID
                             WHERE     e.IS_ACTIVE = 0
                                   AND v.IS_ACTIVE = 0
                                   AND c.HINHTHUC = 4 
                                   AND c.PHANLOAI = 0
                                   AND c.IS_ACTIVE = 0
                                   AND e.TRANG_THAI = :trangThai
                                   AND c.COSO_ID_CHA = :cosoHuyenId
                                   AND e.NAM = :nam
                                   AND e.THANG = :thang
                                    
                             GROUP BY e.NAM, e.THANG, e.TRANG_THAI, a.ATTRIBUTE_ID, a.TEN_THUOC_TINH, a.BAT_BUOC, a.KIEU_DU_LIEU
                             ORDER BY a.ATTRIBUTE_ID";

            // trangThai is always bound as 1, so only sent reports are summed. cosoHuyenId must be
            // the parent facility's own id, because it is compared with each child's COSO_ID_CHA.
            DynamicParameters param = new DynamicParameters();
            param.Add("trangThai", (short)1);
            param.Add("nam", nam);
            param.Add("thang", thang);
            param.Add("cosoHuyenId", cosoHuyenId);

            // One row comes back for each criterion that has at least one live value among the
            // matched reports. SUM skips null NUMBER_VAL values, and a criterion whose values are
            // all null gets a null total. BAO_CAO_ID, CO_SO_ID, STRING_VAL and DATE_VAL are not
            // selected, so only the numeric totals carry data.
            return Query<BaoCaoHoatDongDinhDuongBO>(sql, param).ToList();
        }

        /// <summary>
        /// Danh sách báo cáo Hoạt động dinh dưỡng thông báo cấp tỉnh
        /// </summary>
        /// <param name="nam"></param>
        /// <param name="thang"></param>
        /// <param name="cosoTinhId"></param>
        /// <returns></returns>
        public List<BaoCaoHoatDongDinhDuongBO> GetBaoCaoTinh(int nam, int thang, int cosoTinhId)
        {
            // The query walks up two levels: a HINHTHUC 4 facility, then its HINHTHUC 3 parent,
            // whose own parent must be cosoTinhId. Only reports with TRANG_THAI 1 are summed.
            string sql = @"SELECT e.NAM,
                                   e.THANG,
                                   e.TRANG_THAI,
                                   a.ATTRIBUTE_ID,
                                   a.TEN_THUOC_TINH,
                                   a.BAT_BUOC,
                                   a.KIEU_DU_LIEU,
                                   SUM(v.NUMBER_VAL) as NUMBER_VAL
                              FROM BC_DINH_DUONG_ENTITY e
                                   JOIN BC_DINH_DUONG_VALUE v ON e.BAO_CAO_ID = v.BC_DINH_DUONG_ID
                                   JOIN BC_DINH_DUONG_ATTRIBUTE a ON v.ATTRIBUTE_ID = a.ATTRIBUTE_ID
                                   JOIN COSOTIEMCHUNG cx ON e.CO_SO_ID = cx.COSO_ID
                                   JOIN COSOTIEMCHUNG ch ON cx.COSO_ID_CHA = ch.COSO_ID
                             WHERE     e.IS_ACTIVE = 0
                                   AND v.IS_ACTIVE = 0
                                   AND cx.IS_ACTIVE = 0 
                                   AND cx.HINHTHUC = 4 
                                   AND cx.PHANLOAI = 0

                                   AND ch.IS_ACTIVE = 0
                                   AND ch.HINHTHUC = 3 
                                   AND ch.PHANLOAI = 0

                                   AND e.TRANG_THAI = :trangThai
                                   AND ch.COSO_ID_CHA = :cosoTinhId
                                   AND e.NAM = :nam
                                   AND e.THANG = :thang
                                    
                             GROUP BY e.NAM, e.THANG, e.TRANG_THAI, a.ATTRIBUTE_ID, a.TEN_THUOC_TINH, a.BAT_BUOC, a.KIEU_DU_LIEU
                             ORDER BY a.ATTRIBUTE_ID";

            // As in GetBaoCaoHuyen, trangThai is bound as 1. cosoTinhId is matched two levels up,
            // so a HINHTHUC 4 facility whose parent is cosoTinhId directly, without a HINHTHUC 3
            // facility in between, is not counted.
            DynamicParameters param = new DynamicParameters();
            param.Add("trangThai", (short)1);
            param.Add("nam", nam);
            param.Add("thang", thang);
            param.Add("cosoTinhId", cosoTinhId);

            // Three sent reports whose values for one criterion are 10, 5 and null give a single
            // row for that criterion with NUMBER_VAL 15.
            return Query<BaoCaoHoatDongDinhDuongBO>(sql, param).ToList();
        }

        /// <summary>
        /// Danh sách báo cáo Hoạt động dinh dưỡng thông báo theo ID
        /// </summary>
        /// <param name="baoCaoId"></param>
        /// <returns></returns>
        public List<BaoCaoHoatDongDinhDuongBO> GetBaoCaoById(decimal baoCaoId)
        {
            // This lookup by id ignores year, month, facility and TRANG_THAI, so drafts and sent
            // reports are both returned. A soft-deleted header gives an empty list.
            string sql = @"SELECT e.BAO_CAO_ID,
                                   e.NAM,
                                   e.THANG,
                                   e.CO_SO_ID,
                                   e.TRANG_THAI,
                                   a.ATTRIBUTE_ID,
                                   a.TEN_THUOC_TINH,
                                   a.BAT_BUOC,
                                   a.KIEU_DU_LIEU,
                                   v.NUMBER_VAL,
                                   v.STRING_VAL,
                                   v.DATE_VAL
                              FROM BC_DINH_DUONG_ENTITY e
                                   JOIN BC_DINH_DUONG_VALUE v ON e.BAO_CAO_ID = v.BC_DINH_DUONG_ID
                                   JOIN BC_DINH_DUONG_ATTRIBUTE a ON v.ATTRIBUTE_ID = a.ATTRIBUTE_ID
                             WHERE     e.IS_ACTIVE = 0
                                   AND v.IS_ACTIVE = 0
                                   AND e.BAO_CAO_ID = :baoCaoId
                             ORDER BY a.ATTRIBUTE_ID";

            // The id is bound as a decimal, the same type that TaoBaoCao takes from the sequence
            // and that KiemTraBaoCaoTonTai returns.
            DynamicParameters param = new DynamicParameters();
            param.Add("baoCaoId", baoCaoId);

            return Query<BaoCaoHoatDongDinhDuongBO>(sql, param).ToList();
        }

        public List<BaoCaoHoatDongDinhDuongBO> GetTieuChiBaoCao()
        {
            // Inactive criteria are included, in ATTRIBUTE_ID order. This list is the full set
            // that PreFetchTieuChiBaoCao expects to find ids in.
            string sql = @"SELECT *
                              FROM BC_DINH_DUONG_ATTRIBUTE 
                             ORDER BY ATTRIBUTE_ID";

            // The query has no binds, and the empty parameter object only fills the argument that
            // Query expects.
            DynamicParameters param = new DynamicParameters();

            // Each criterion comes back as a BaoCaoHoatDongDinhDuongBO carrying the attribute
            // table's columns, so PreFetchTieuChiBaoCao can then write NUMBER_VAL onto it.
            return Query<BaoCaoHoatDongDinhDuongBO>(sql, param).ToList();
        }

        /// <summary>
        /// Each block overwrites NUMBER_VAL on the dsBaoCao entry with a fixed ATTRIBUTE_ID. First
        /// throws InvalidOperationException if that entry is missing, so dsBaoCao must already hold
        /// every attribute used for the facility's level, for example the full list from
        /// GetTieuChiBaoCao.
        /// </summary>
        public void PreFetchTieuChiBaoCao(int nam, int thang, List<BaoCaoHoatDongDinhDuongBO> dsBaoCao, COSOTIEMCHUNG cstc)
        {
            // Which counts are filled depends on the facility level. HINHTHUC 2 fills the district
            // count, 3 fills the commune count, and 4 fills the village count plus all the child
            // and woman counts below. PHANLOAI must be 0 in every branch.
            if(cstc.HINHTHUC == 2 && cstc.PHANLOAI == 0)
            {
                // For HINHTHUC 2, every HUYEN row with the facility's TINH_ID is counted, with no
                // IS_ACTIVE condition on HUYEN.
                string sqlXa = @"SELECT COUNT(*) FROM HUYEN WHERE TINH_ID = :tinhId";
                int dsHuyen = QueryFirst<int>(sqlXa, new { tinhId = cstc.TINH_ID });
                // Where(...).First() throws InvalidOperationException when dsBaoCao has no entry
                // with ATTRIBUTE_ID 1. When several entries share the id, only the first one in
                // list order is written.
                dsBaoCao.Where(x => x.ATTRIBUTE_ID == 1).First().NUMBER_VAL = dsHuyen;
            }

            if (cstc.HINHTHUC == 3 && cstc.PHANLOAI == 0)
            {
                // For HINHTHUC 3, the count is every XA row with the facility's HUYEN_ID, again
                // with no IS_ACTIVE condition.
                string sqlXa = @"SELECT COUNT(*) FROM XA WHERE HUYEN_ID = :huyenId";
                int dsXa = QueryFirst<int>(sqlXa, new { huyenId = cstc.HUYEN_ID });
                dsBaoCao.Where(x => x.ATTRIBUTE_ID == 2).First().NUMBER_VAL = dsXa;
            }

            if (cstc.HINHTHUC == 4 && cstc.PHANLOAI == 0)
            {
                // Unlike the district and commune counts, the village count keeps only THON_AP
                // rows with IS_ACTIVE 0.
                string sqlXa = @"SELECT COUNT(*) FROM THON_AP WHERE XA_ID = :xaId AND IS_ACTIVE = 0";
                int soXaTheoDoi = QueryFirst<int>(sqlXa, new { xaId = cstc.XA_ID });
                // The branches are separate ifs, not else-ifs, so for HINHTHUC 4 both this block
                // and the next one run. A facility with any other HINHTHUC, or with a nonzero
                // PHANLOAI, leaves dsBaoCao untouched.
                dsBaoCao.Where(x => x.ATTRIBUTE_ID == 3).First().NUMBER_VAL = soXaTheoDoi;
            }

            if (cstc.HINHTHUC == 4 && cstc.PHANLOAI == 0)
            {
                // The reference date is the last day of the report month. For nam 2024 and thang
                // 2, the first of the month plus one month minus one day gives 29/02/2024. An
                // invalid month makes the DateTime constructor throw.
                DateTime ngayBaoCao = new DateTime(nam, thang, 1);
                // Starting from day 1 means AddMonths works for every month. For thang 12 of 2023
                // it gives 01/01/2024, and minus one day that is 31/12/2023. Every count below
                // uses this date, so births and measurements up to the end of the month are
                // included.
                ngayBaoCao = ngayBaoCao.AddMonths(1).AddDays(-1);

                #region 0-5t
                // Age is the whole number of days between birth and the reference date, compared
                // with a strict "less than". With 1825, a child born exactly 1825 days before the
                // reference date is excluded. The same text is reused with 730, 181 and 30 days
                // and with different sex lists.
                string sqlsoTreDuoi5Tuoi = @"SELECT COUNT(*) FROM DOI_TUONG_2 WHERE IS_ACTIVE = 0 AND NVL(NGUNG_THEO_DOI, 0) != 1 AND XA_DANG_KY_ID = :xaId AND TRUNC(to_date(:ngayBaoCao,'dd/mm/yyyy')) - TRUNC(NGAY_SINH) < :soTuoi AND GIOI_TINH IN :gioiTinh";

                // The sex array holds all three GIOI_TINH values, so this is the total for both
                // sexes plus unknown. Children are found through XA_DANG_KY_ID, their registered
                // commune, rather than through the facility id. Those with NGUNG_THEO_DOI 1 are
                // skipped, and NVL treats a null NGUNG_THEO_DOI as 0.
                int soTreDuoi5Tuoi = QueryFirst<int>(sqlsoTreDuoi5Tuoi,
                        new { xaId = cstc.XA_ID, soTuoi = 1825, ngayBaoCao = ngayBaoCao.ToString("dd/MM/yyyy"), gioiTinh = new Constant.GIOI_TINH[] { Constant.GIOI_TINH.NAM, Constant.GIOI_TINH.NU, Constant.GIOI_TINH.KHONG_XAC_DINH } });
                // With reference date 31/01/2024, 1825 days back is 01/02/2019. A child born
                // 01/02/2019 is left out of attribute 5, and a child born 02/02/2019, aged 1824
                // days, is counted.
                dsBaoCao.Where(x => x.ATTRIBUTE_ID == 5).First().NUMBER_VAL = soTreDuoi5Tuoi;

                // This count repeats the under-five query but restricts it to GIOI_TINH.NU.
                int soBeGaiDuoi5Tuoi = QueryFirst<int>(sqlsoTreDuoi5Tuoi,
                        new { xaId = cstc.XA_ID, soTuoi = 1825, ngayBaoCao = ngayBaoCao.ToString("dd/MM/yyyy"), gioiTinh = new Constant.GIOI_TINH[] { Constant.GIOI_TINH.NU } });
                dsBaoCao.Where(x => x.ATTRIBUTE_ID == 6).First().NUMBER_VAL = soBeGaiDuoi5Tuoi;

                // With 730 days and reference date 31/01/2024, a child born 31/01/2022 has a
                // difference of exactly 730 and is left out. A child born 01/02/2022 is counted.
                int soTreDuoi2Tuoi = QueryFirst<int>(sqlsoTreDuoi5Tuoi,
                        new { xaId = cstc.XA_ID, soTuoi = 730, ngayBaoCao = ngayBaoCao.ToString("dd/MM/yyyy"), gioiTinh = new Constant.GIOI_TINH[] { Constant.GIOI_TINH.NAM, Constant.GIOI_TINH.NU, Constant.GIOI_TINH.KHONG_XAC_DINH } });
                dsBaoCao.Where(x => x.ATTRIBUTE_ID == 7).First().NUMBER_VAL = soTreDuoi2Tuoi;

                // With 181 days and reference date 31/01/2024, a child born 03/08/2023 is exactly
                // 181 days old and is left out. One born 04/08/2023, at 180 days, is counted.
                int soTreDuoi6Thang = QueryFirst<int>(sqlsoTreDuoi5Tuoi,
                        new { xaId = cstc.XA_ID, soTuoi = 181, ngayBaoCao = ngayBaoCao.ToString("dd/MM/yyyy"), gioiTinh = new Constant.GIOI_TINH[] { Constant.GIOI_TINH.NAM, Constant.GIOI_TINH.NU, Constant.GIOI_TINH.KHONG_XAC_DINH } });
                dsBaoCao.Where(x => x.ATTRIBUTE_ID == 8).First().NUMBER_VAL = soTreDuoi6Thang;

                // With 30 days and reference date 31/01/2024, a child born 02/01/2024 (29 days) is
                // counted and one born 01/01/2024 (30 days) is not.
                int soTreDuoi1Thang = QueryFirst<int>(sqlsoTreDuoi5Tuoi,
                        new { xaId = cstc.XA_ID, soTuoi = 30, ngayBaoCao = ngayBaoCao.ToString("dd/MM/yyyy"), gioiTinh = new Constant.GIOI_TINH[] { Constant.GIOI_TINH.NAM, Constant.GIOI_TINH.NU, Constant.GIOI_TINH.KHONG_XAC_DINH } });
                dsBaoCao.Where(x => x.ATTRIBUTE_ID == 9).First().NUMBER_VAL = soTreDuoi1Thang;
                #endregion

                #region 15-49 tuoi
                // Here age is the difference of calendar years only. A woman born in December 1975
                // counts as 49 for every report month of 2024, and the bounds 15 and 49 are both
                // inclusive.
                string sqlBaBaDanhGiaDinhDuong = @"SELECT COUNT (*)
                                                          FROM DOI_TUONG_2
                                                         WHERE     IS_ACTIVE = 0
                                                               AND NVL(NGUNG_THEO_DOI, 0) != 1
                                                               AND XA_DANG_KY_ID = :xaId
                                                               AND EXTRACT (YEAR FROM to_date(:ngayBaoCao,'dd/mm/yyyy')) - EXTRACT (YEAR FROM NGAY_SINH) >= :tuoiMin
                                                               AND EXTRACT (YEAR FROM to_date(:ngayBaoCao,'dd/mm/yyyy')) - EXTRACT (YEAR FROM NGAY_SINH) <= :tuoiMax
                                                               AND GIOI_TINH = :gioiTinh";
                // Only GIOI_TINH NU is compared here, as a single value rather than an IN list,
                // and the count goes to attribute 10. The date string is the same end-of-month
                // date, but this query uses only its year, so every month of a year gets the same
                // age bounds.
                int soBabaDanhGiaDinhDuong = QueryFirst<int>(sqlBaBaDanhGiaDinhDuong,
                        new { xaId = cstc.XA_ID, ngayBaoCao = ngayBaoCao.ToString("dd/MM/yyyy"), tuoiMin = 15, tuoiMax = 49, gioiTinh = Constant.GIOI_TINH.NU });
                dsBaoCao.Where(x => x.ATTRIBUTE_ID == 10).First().NUMBER_VAL = soBabaDanhGiaDinhDuong;
                #endregion

                #region 18 thang - sau sinh 10 thang tre duoc cho bu vi chat
                // A registered person counts when at least one active pregnancy-history record
                // with TRANG_THAI 1 has NGAY_MANG_THAI plus 10 months on or after the reference
                // date.
                string sqlSoTreChoBo = @"SELECT COUNT(*)
                                                      FROM DOI_TUONG_2 d
                                                     WHERE     d.IS_ACTIVE = 0
                                                           AND NVL(d.NGUNG_THEO_DOI, 0) != 1
                                                           AND d.XA_DANG_KY_ID = :xaId
                                                           AND EXISTS
                                                                  (SELECT *
                                                                     FROM LICH_SU_MANG_THAI lsmt
                                                                    WHERE     lsmt.IS_ACTIVE = 0
                                                                          AND lsmt.TRANG_THAI = :trangThai
                                                                          AND lsmt.DOI_TUONG_ID = d.DOI_TUONG_2_ID
                                                                          AND ADD_MONTHS(lsmt.NGAY_MANG_THAI, 10) >= to_date(:ngayBaoCao,'dd/mm/yyyy'))";
                // With reference date 29/02/2024, a record with NGAY_MANG_THAI 15/05/2023 gives
                // 15/03/2024 after ADD_MONTHS and counts. One with 15/04/2023 gives 15/02/2024 and
                // does not. EXISTS counts each registered person once, even when several of their
                // records qualify.
                int soTreChoBo = QueryFirst<int>(sqlSoTreChoBo,
                        new { xaId = cstc.XA_ID, trangThai = (short)1, ngayBaoCao = ngayBaoCao.ToString("dd/MM/yyyy") });
                dsBaoCao.Where(x => x.ATTRIBUTE_ID == 11).First().NUMBER_VAL = soTreChoBo;
                #endregion

                #region Dung Cho Create Goc
                // The query keeps only each child's latest measurement inside the report month,
                // between ngayBatDau and ngayKetThuc. It counts that measurement when the adjusted
                // weight-for-age score falls outside -2 to 2 inclusive. Children older than :tuoi
                // months, by ROUND(days / 30), are excluded.
                string sqlTCcan = @"SELECT COUNT (1)
                                                FROM (  SELECT d.doi_tuong_2_id,
                                                                d.ngay_sinh,
                                                                d.gioi_tinh,
                                                                sdct.so_do_co_the_id,
                                                                sdct.ngay_do,
                                                                (CASE sdct.don_vi_can_nang
                                                                    WHEN 1 THEN sdct.can_nang / 1000
                                                                    WHEN 2 THEN sdct.can_nang
                                                                END)
                                                                AS can_nang,
                                                                MAX (sdct.ngay_do) OVER (PARTITION BY d.doi_tuong_2_id)
                                                                AS lan_do_gan_nhat,
                                                                (  (  POWER (
                                                                        (CASE sdct.don_vi_can_nang
                                                                            WHEN 1 THEN sdct.can_nang / 1000
                                                                            WHEN 2 THEN sdct.can_nang
                                                                            ELSE sdct.can_nang
                                                                            END)
                                                                        / csdd.M,
                                                                        csdd.L)
                                                                    - 1)
                                                                / (csdd.S * csdd.L))
                                                                AS Zind,
                                                                (csdd.M * POWER (1 + csdd.L * csdd.S * 3, 1 / csdd.L)) AS SD3pos,
                                                                (csdd.M * POWER (1 + csdd.L * csdd.S * (-3), 1 / csdd.L)) AS SD3neg,
                                                                (  csdd.M * POWER (1 + csdd.L * csdd.S * 3, 1 / csdd.L) - (csdd.M * POWER (1 + csdd.L * csdd.S * 2, 1 / csdd.L))) AS SD23pos,
                                                                (  csdd.M * POWER (1 + csdd.L * csdd.S * (-2), 1 / csdd.L) - (csdd.M * POWER (1 + csdd.L * csdd.S * (-3), 1 / csdd.L))) AS SD23neg
                                                        FROM doi_tuong_2 d
                                                                JOIN so_do_co_the sdct ON d.doi_tuong_2_id = sdct.doi_tuong_id
                                                                JOIN chi_so_dinh_duong csdd
                                                                ON (    ROUND (
                                                                                (TRUNC (sdct.ngay_do) - TRUNC (d.ngay_sinh))
                                                                            / 30) = csdd.thang
                                                                    AND csdd.loai_chi_so = :loaiChiSo
                                                                    AND d.gioi_tinh = csdd.gioi_tinh)
                                                        WHERE     d.is_active = 0
                                                                AND NVL(d.NGUNG_THEO_DOI, 0) != 1
                                                                AND sdct.is_active = 0
                                                                AND d.xa_dang_ky_id = :xaId
                                                                AND ROUND (
                                                                        (  TRUNC (TO_DATE ( :ngayKetThuc, 'dd/mm/yyyy'))
                                                                        - TRUNC (d.ngay_sinh))
                                                                    / 30) <= :tuoi
                                                                AND sdct.ngay_do >= TO_DATE ( :ngayBatDau, 'dd/mm/yyyy')
                                                                AND TRUNC (sdct.ngay_do) <=
                                                                    TO_DATE ( :ngayKetThuc, 'dd/mm/yyyy')
                                                    ORDER BY d.doi_tuong_2_id) d2
                                                WHERE     d2.ngay_do = d2.lan_do_gan_nhat
                                                    AND 1 =
                                                            (CASE
                                                                WHEN (CASE
                                                                        WHEN d2.Zind > 3
                                                                        THEN
                                                                            (3 + (d2.can_nang - d2.SD3pos) / d2.SD23pos)
                                                                        WHEN d2.Zind < -3
                                                                        THEN
                                                                            (-3 + (d2.can_nang - d2.SD3neg) / SD23neg)
                                                                        ELSE
                                                                            d2.Zind
                                                                    END) NOT BETWEEN -2
                                                                                    AND 2
                                                                THEN
                                                                    1
                                                                ELSE
                                                                    0
                                                            END)";
                // ngayBatDau is the first day of the report month: AddDays(1 - Day) takes
                // 29/02/2024 back to 01/02/2024. loaiChiSo 2 selects the weight reference rows.
                int soTreCan = QueryFirst<int>(sqlTCcan,
                        new { xaId = cstc.XA_ID, ngayKetThuc = ngayBaoCao.ToString("dd/MM/yyyy"), ngayBatDau = ngayBaoCao.AddDays(1 - ngayBaoCao.Day).ToString("dd/MM/yyyy"), loaiChiSo = 2, tuoi = 60 });
                // In sqlTCcan, each measurement is matched to the reference row of the same sex
                // and loaiChiSo whose thang equals the age in days divided by 30 and rounded. A
                // measurement 45 days after birth rounds 1.5 to 2 and uses thang 2, while one at
                // 44 days uses thang 1. A measurement with no matching reference row drops out
                // before the latest date is chosen. The score is ((value / M) ^ L - 1) / (S * L),
                // and beyond 3 or -3 it is extended linearly using the gap between the 2 and 3 SD
                // values.
                dsBaoCao.Where(x => x.ATTRIBUTE_ID == 12).First().NUMBER_VAL = soTreCan;
                #endregion

                #region Dung Cho Create Goc

                // This is the same latest-in-month rule as the weight count, applied to height
                // with loaiChiSo 1. The count covers children whose adjusted score lies outside -2
                // to 2.
                string sqlSoTreDoDaiTinhTheoThang = @"SELECT COUNT (1)
                                                              FROM (  SELECT d.doi_tuong_2_id,
                                                                             d.ngay_sinh,
                                                                             d.gioi_tinh,
                                                                             sdct.so_do_co_the_id,
                                                                             sdct.ngay_do,
                                                                             (CASE sdct.don_vi_chieu_cao
                                                                                 WHEN 1 THEN sdct.chieu_cao
                                                                                 WHEN 2 THEN sdct.chieu_cao * 1000
                                                                              END)
                                                                                AS chieu_cao,
                                                                             MAX (sdct.ngay_do) OVER (PARTITION BY d.doi_tuong_2_id)
                                                                                AS lan_do_gan_nhat,
                                                                             (  (  POWER (
                                                                                        (CASE sdct.don_vi_chieu_cao
                                                                                            WHEN 1 THEN sdct.chieu_cao / 1000
                                                                                            WHEN 2 THEN sdct.chieu_cao
                                                                                            ELSE sdct.chieu_cao
                                                                                         END)
                                                                                      / csdd.M,
                                                                                      csdd.L)
                                                                                 - 1)
                                                                              / (csdd.S * csdd.L))
                                                                                AS Zind,
                                                                             (csdd.M * POWER (1 + csdd.L * csdd.S * 3, 1 / csdd.L)) AS SD3pos,
                                                                             (csdd.M * POWER (1 + csdd.L * csdd.S * (-3), 1 / csdd.L)) AS SD3neg,
                                                                             (  csdd.M * POWER (1 + csdd.L * csdd.S * 3, 1 / csdd.L) - (csdd.M * POWER (1 + csdd.L * csdd.S * 2, 1 / csdd.L))) AS SD23pos,
                                                                             (  csdd.M * POWER (1 + csdd.L * csdd.S * (-2), 1 / csdd.L) - (csdd.M * POWER (1 + csdd.L * csdd.S * (-3), 1 / csdd.L))) AS SD23neg
                                                                        FROM doi_tuong_2 d
                                                                             JOIN so_do_co_the sdct ON d.doi_tuong_2_id = sdct.doi_tuong_id
                                                                             JOIN chi_so_dinh_duong csdd
                                                                                ON (    ROUND (
                                                                                             (TRUNC (sdct.ngay_do) - TRUNC (d.ngay_sinh))
                                                                                           / 30) = csdd.thang
                                                                                    AND csdd.loai_chi_so = :loaiChiSo
                                                                                    AND d.gioi_tinh = csdd.gioi_tinh)
                                                                       WHERE     d.is_active = 0
                                                                             AND NVL(d.NGUNG_THEO_DOI, 0) != 1
                                                                             AND sdct.is_active = 0
                                                                             AND d.xa_dang_ky_id = :xaId
                                                                             AND ROUND (
                                                                                      (  TRUNC (TO_DATE ( :ngayKetThuc, 'dd/mm/yyyy'))
                                                                                       - TRUNC (d.ngay_sinh))
                                                                                    / 30) <= :tuoi
                                                                             AND sdct.ngay_do >= TO_DATE ( :ngayBatDau, 'dd/mm/yyyy')
                                                                             AND TRUNC (sdct.ngay_do) <=
                                                                                    TO_DATE ( :ngayKetThuc, 'dd/mm/yyyy')
                                                                    ORDER BY d.doi_tuong_2_id) d2
                                                             WHERE     d2.ngay_do = d2.lan_do_gan_nhat
                                                                   AND 1 =
                                                                          (CASE
                                                                              WHEN (CASE
                                                                                       WHEN d2.Zind > 3
                                                                                       THEN
                                                                                          (3 + (d2.chieu_cao - d2.SD3pos) / d2.SD23pos)
                                                                                       WHEN d2.Zind < -3
                                                                                       THEN
                                                                                          (-3 + (d2.chieu_cao - d2.SD3neg) / SD23neg)
                                                                                       ELSE
                                                                                          d2.Zind
                                                                                    END) NOT BETWEEN -2
                                                                                                 AND 2
                                                                              THEN
                                                                                 1
                                                                              ELSE
                                                                                 0
                                                                           END)";
                // The height count passes the same dates and tuoi 60 as the weight count, but with
                // loaiChiSo 1. tuoi 60 keeps children whose age at the end of the month is at most
                // 1814 days: 1814 / 30 is 60.47 and rounds to 60, while 1815 / 30 is exactly 60.5
                // and rounds to 61.
                int sotreChieuCaoTinhTheoThang = QueryFirst<int>(sqlSoTreDoDaiTinhTheoThang,
                        new { xaId = cstc.XA_ID, ngayKetThuc = ngayBaoCao.ToString("dd/MM/yyyy"), ngayBatDau = ngayBaoCao.AddDays(1 - ngayBaoCao.Day).ToString("dd/MM/yyyy"), loaiChiSo = 1, tuoi = 60 });
                // In these measurement queries the lower bound compares NGAY_DO directly with
                // midnight on the first day, while the upper bound truncates NGAY_DO first. A
                // measurement taken at any time on the last day of the month therefore falls
                // inside the window.
                dsBaoCao.Where(x => x.ATTRIBUTE_ID == 13).First().NUMBER_VAL = sotreChieuCaoTinhTheoThang;
                #endregion

                #region Dung Cho Create Goc
                // This uses the same selection as the weight count, but a child counts only when
                // the adjusted weight score is above 3.
                string sqlSoTreDuoc3Tuoi = @"SELECT COUNT (1)
                                                    FROM (  SELECT d.doi_tuong_2_id,
                                                                    d.ngay_sinh,
                                                                    d.gioi_tinh,
                                                                    sdct.so_do_co_the_id,
                                                                    sdct.ngay_do,
                                                                    (CASE sdct.don_vi_can_nang
                                                                        WHEN 1 THEN sdct.can_nang / 1000
                                                                        WHEN 2 THEN sdct.can_nang
                                                                    END)
                                                                    AS can_nang,
                                                                    MAX (sdct.ngay_do) OVER (PARTITION BY d.doi_tuong_2_id)
                                                                    AS lan_do_gan_nhat,
                                                                    (  (  POWER (
                                                                            (CASE sdct.don_vi_can_nang
                                                                                WHEN 1 THEN sdct.can_nang / 1000
                                                                                WHEN 2 THEN sdct.can_nang
                                                                                ELSE sdct.can_nang
                                                                                END)
                                                                            / csdd.M,
                                                                            csdd.L)
                                                                        - 1)
                                                                    / (csdd.S * csdd.L))
                                                                    AS Zind,
                                                                    (csdd.M * POWER (1 + csdd.L * csdd.S * 3, 1 / csdd.L)) AS SD3pos,
                                                                    (csdd.M * POWER (1 + csdd.L * csdd.S * (-3), 1 / csdd.L)) AS SD3neg,
                                                                    (  csdd.M * POWER (1 + csdd.L * csdd.S * 3, 1 / csdd.L) - (csdd.M * POWER (1 + csdd.L * csdd.S * 2, 1 / csdd.L))) AS SD23pos,
                                                                    (  csdd.M * POWER (1 + csdd.L * csdd.S * (-2), 1 / csdd.L) - (csdd.M * POWER (1 + csdd.L * csdd.S * (-3), 1 / csdd.L))) AS SD23neg
                                                            FROM doi_tuong_2 d
                                                                    JOIN so_do_co_the sdct ON d.doi_tuong_2_id = sdct.doi_tuong_id
                                                                    JOIN chi_so_dinh_duong csdd
                                                                    ON (    ROUND (
                                                                                    (TRUNC (sdct.ngay_do) - TRUNC (d.ngay_sinh))
                                                                                / 30) = csdd.thang
                                                                        AND csdd.loai_chi_so = :loaiChiSo
                                                                        AND d.gioi_tinh = csdd.gioi_tinh)
                                                            WHERE     d.is_active = 0
                                                                    AND NVL(d.NGUNG_THEO_DOI, 0) != 1
                                                                    AND sdct.is_active = 0
                                                                    AND d.xa_dang_ky_id = :xaId
                                                                    AND ROUND (
                                                                            (  TRUNC (TO_DATE ( :ngayKetThuc, 'dd/mm/yyyy'))
                                                                            - TRUNC (d.ngay_sinh))
                                                                        / 30) <= :tuoi
                                                                    AND sdct.ngay_do >= TO_DATE ( :ngayBatDau, 'dd/mm/yyyy')
                                                                    AND TRUNC (sdct.ngay_do) <=
                                                                        TO_DATE ( :ngayKetThuc, 'dd/mm/yyyy')
                                                    ORDER BY d.doi_tuong_2_id) d2
                                                WHERE     d2.ngay_do = d2.lan_do_gan_nhat
                                                    AND 1 =
                                                            (CASE
                                                                WHEN (CASE
                                                                        WHEN d2.Zind > 3
                                                                        THEN
                                                                            (3 + (d2.can_nang - d2.SD3pos) / d2.SD23pos)
                                                                        WHEN d2.Zind < -3
                                                                        THEN
                                                                            (-3 + (d2.can_nang - d2.SD3neg) / SD23neg)
                                                                        ELSE
                                                                            d2.Zind
                                                                    END) > 3
                                                                THEN
                                                                    1
                                                                ELSE
                                                                    0
                                                            END)";

                // Attribute 14 counts children whose adjusted weight score is above 3. Those
                // children are a subset of the ones counted for attribute 12, because a score
                // above 3 also lies outside -2 to 2.
                int soTreThuaCan = QueryFirst<int>(sqlSoTreDuoc3Tuoi,
                        new { xaId = cstc.XA_ID, ngayKetThuc = ngayBaoCao.ToString("dd/MM/yyyy"), ngayBatDau = ngayBaoCao.AddDays(1 - ngayBaoCao.Day).ToString("dd/MM/yyyy"), loaiChiSo = 2, tuoi = 60 });
                // Attributes 4, 15 and 16 are never written by this method, so they keep whatever
                // value the caller already put in dsBaoCao.
                dsBaoCao.Where(x => x.ATTRIBUTE_ID == 14).First().NUMBER_VAL = soTreThuaCan;


                // sqlTCcan is reused with tuoi 24, so attribute 17 is the attribute 12 count
                // limited to children 24 months or younger by rounded month.
                int soTreCan2 = QueryFirst<int>(sqlTCcan,
                        new { xaId = cstc.XA_ID, ngayKetThuc = ngayBaoCao.ToString("dd/MM/yyyy"), ngayBatDau = ngayBaoCao.AddDays(1 - ngayBaoCao.Day).ToString("dd/MM/yyyy"), loaiChiSo = 2, tuoi = 24 });
                // tuoi 24 keeps children aged up to 734 days at the end of the month: 734 / 30 is
                // 24.47 and rounds to 24, while 735 / 30 is 24.5 and rounds to 25.
                dsBaoCao.Where(x => x.ATTRIBUTE_ID == 17).First().NUMBER_VAL = soTreCan2;
                #endregion

            }
        }

        public decimal? KiemTraBaoCaoTonTai(int nam, int thang, int cosoId)
        {
            // The lookup is by facility, year and month among live headers. The first match is
            // returned, so the code relies on one live report per facility per month.
            string sql = @"SELECT BAO_CAO_ID FROM BC_DINH_DUONG_ENTITY e WHERE e.NAM = :nam AND e.THANG = :thang AND e.CO_SO_ID = :cosoId AND e.IS_ACTIVE = 0";

            // Soft-deleted headers are ignored, so after XoaBaoCao this finds no id for that
            // month, even though the old header row still exists.
            DynamicParameters param = new DynamicParameters();
            param.Add("nam", nam);
            param.Add("thang", thang);
            param.Add("cosoId", cosoId);

            // The id comes back as decimal?, the type TaoBaoCao takes from the sequence, so it can
            // be passed to GetBaoCaoById without conversion.
            return QueryFirst<decimal?>(sql, param);
        }

        /// <summary>
        /// Tạo báo cáo mới từ danh sách tiêu chí
        /// </summary>
        /// <param name="nam"></param>
        /// <param name="thang"></param>
        /// <param name="attributeIds"></param>
        /// <param name="attributeVals"></param>
        /// <param name="userInfo"></param>
        public void TaoBaoCao(int nam, int thang, int[] attributeIds, int[] attributeVals, UserInfoBO userInfo)
        {
            // The id is taken from the sequence before either insert so that the header and every
            // value row share it.
            decimal baoCaoId = GetNextSEQValue("BC_DINH_DUONG_ENTITY_SEQ");

            // them moi bang Entity
            string sqlInsertEntity = @"INSERT INTO BC_DINH_DUONG_ENTITY(BAO_CAO_ID, THANG, NAM, CO_SO_ID, TRANG_THAI, NGUOI_TAO, NGAY_TAO, IS_ACTIVE) 
                                                                  VALUES (:BAO_CAO_ID, :THANG, :NAM, :CO_SO_ID, :TRANG_THAI, :NGUOI_TAO, sysdate, :IS_ACTIVE)";

            // TaoBaoCao does not look for an existing live report for the month itself.
            // KiemTraBaoCaoTonTai and GetBaoCaoEntity perform that lookup.
            DynamicParameters paramEntity = new DynamicParameters();
            paramEntity.Add("BAO_CAO_ID", baoCaoId);
            paramEntity.Add("THANG", thang);
            paramEntity.Add("NAM", nam);
            // The facility comes from the user, not from a parameter, so a report is always filed
            // under the caller's own facility.
            paramEntity.Add("CO_SO_ID", userInfo.CoSoTiemID);
            // New reports start at TRANG_THAI 0, so they can still be edited, deleted and sent.
            paramEntity.Add("TRANG_THAI", (short)0);
            // NGUOI_TAO records the user id. NGAY_TAO is set by the database's sysdate in the SQL,
            // not by the application clock.
            paramEntity.Add("NGUOI_TAO", userInfo.UserID);
            // IS_ACTIVE 0 makes the header visible right away to every query in this class, since
            // all of them filter on it.
            paramEntity.Add("IS_ACTIVE", (short)0);
            // The header insert runs before the loop, so the row that every value row refers to
            // through BC_DINH_DUONG_ID already exists when the value inserts start.
            Execute(sqlInsertEntity, paramEntity);

            // them moi bang Value
            string sqlInsertValue = @"INSERT INTO BC_DINH_DUONG_VALUE(BC_DINH_DUONG_ID, ATTRIBUTE_ID, NUMBER_VAL, IS_ACTIVE) 
                                                                  VALUES (:BAO_CAO_ID, :ATTRIBUTE_ID, :NUMBER_VAL, :IS_ACTIVE)";
            // attributeIds and attributeVals are paired by index. A shorter attributeVals throws
            // IndexOutOfRangeException once the header has already been inserted.
            for (int i = 0; i < attributeIds.Count(); i++)
            {
                // Each pair gets a fresh parameter object, and every row carries the shared
                // baoCaoId. Duplicates in attributeIds are not removed, and each pair is inserted
                // as given.
                DynamicParameters paramValue = new DynamicParameters();
                paramValue.Add("BAO_CAO_ID", baoCaoId);
                paramValue.Add("ATTRIBUTE_ID", attributeIds[i]);
                // Values are bound as int and only NUMBER_VAL is inserted. STRING_VAL and DATE_VAL
                // are not part of the insert.
                paramValue.Add("NUMBER_VAL", attributeVals[i]);
                paramValue.Add("IS_ACTIVE", (short)0);
                Execute(sqlInsertValue, paramValue);
            }
        }

        /// <summary>
        /// Values are replaced wholesale: live value rows are deleted, then the given pairs are
        /// inserted. A criterion left out of attributeIds is lost, and the pairing rule of
        /// TaoBaoCao applies.
        /// </summary>
        public void LuuBaoCaoChinhSua(int baoCaoId, int[] attributeIds, int[] attributeVals, UserInfoBO userInfo)
        {
            // cap nhat thoi gian, nguoi sua
            string sqlUpdateEntity = @"UPDATE BC_DINH_DUONG_ENTITY SET NGAY_SUA = sysdate, NGUOI_SUA = :nguoiSua WHERE BAO_CAO_ID = :baoCaoId AND IS_ACTIVE = 0";

            // Only the modifier and the modification time change on the header. Year, month,
            // facility and TRANG_THAI stay as they are, and the filter checks the id and IS_ACTIVE
            // but not TRANG_THAI.
            Execute(sqlUpdateEntity, new { nguoiSua = userInfo.UserID, baoCaoId = baoCaoId });

            // xoa value trong bang BC_DINH_DUONG_VALUE
            string sqlDeleteValue = @"DELETE FROM BC_DINH_DUONG_VALUE WHERE BC_DINH_DUONG_ID = :BAO_CAO_ID AND IS_ACTIVE = 0";

            // This is a physical DELETE, not the IS_ACTIVE flag that headers use, and it removes
            // only value rows with IS_ACTIVE 0. It runs whether or not the header update matched a
            // row.
            Execute(sqlDeleteValue, new { BAO_CAO_ID = baoCaoId });

            // them moi bang Value
            string sqlInsertValue = @"INSERT INTO BC_DINH_DUONG_VALUE(BC_DINH_DUONG_ID, ATTRIBUTE_ID, NUMBER_VAL, IS_ACTIVE) 
                                                                  VALUES (:BAO_CAO_ID, :ATTRIBUTE_ID, :NUMBER_VAL, :IS_ACTIVE)";
            // The new value rows reuse baoCaoId. An empty attributeIds leaves the report with no
            // live values, and GetBaoCao and GetBaoCaoById then return an empty list for it.
            for (int i = 0; i < attributeIds.Count(); i++)
            {
                DynamicParameters paramValue = new DynamicParameters();
                paramValue.Add("BAO_CAO_ID", baoCaoId);
                paramValue.Add("ATTRIBUTE_ID", attributeIds[i]);
                paramValue.Add("NUMBER_VAL", attributeVals[i]);
                paramValue.Add("IS_ACTIVE", (short)0);
                Execute(sqlInsertValue, paramValue);
            }
        }


        /// <summary>
        /// Xóa báo cáo
        /// </summary>
        /// <param name="baoCaoId"></param>
        /// <param name="userInfo"></param>
        public bool XoaBaoCao(int baoCaoId, UserInfoBO userInfo)
        {
            // This is a soft delete. It only matches a live report still at TRANG_THAI 0, so it
            // returns false for a sent, already deleted or unknown id.
            string sqlDelete = @"UPDATE BC_DINH_DUONG_ENTITY SET IS_ACTIVE = 1, NGAY_SUA = sysdate, NGUOI_SUA = :NGUOI_SUA WHERE BAO_CAO_ID =:BAO_CAO_ID AND IS_ACTIVE = 0 AND TRANG_THAI = :TRANG_THAI";

            // NGUOI_SUA records who deleted the report. The value rows are left as they are, but
            // every read joins through the header's IS_ACTIVE, so they drop out of GetBaoCao,
            // GetBaoCaoById and the sums.
            DynamicParameters param = new DynamicParameters();
            param.Add("NGUOI_SUA", userInfo.UserID);
            param.Add("BAO_CAO_ID", baoCaoId);
            param.Add("TRANG_THAI", (short)0);

            // The affected-row count decides the result: it is 1 for a deleted draft and 0 in
            // every other case.
            return Execute(sqlDelete, param) > 0;
        }

        /// <summary>
        /// The arguments are ordered thang then nam, the reverse of GetBaoCao and
        /// KiemTraBaoCaoTonTai. Swapping them at a call site looks up a different month, or
        /// nothing.
        /// </summary>
        public BC_DINH_DUONG_ENTITY GetBaoCaoEntity(int thang, int nam, int cosoId)
        {
            string sql = @"SELECT * FROM BC_DINH_DUONG_ENTITY WHERE CO_SO_ID = :cosoId AND THANG = :thang AND NAM = :nam AND IS_ACTIVE = 0";

            DynamicParameters param = new DynamicParameters();
            param.Add("cosoId", cosoId);
            param.Add("thang", thang);
            param.Add("nam", nam);

            // Only the header comes back, with no criterion values. Its TRANG_THAI tells the
            // caller whether XoaBaoCao and GuiBaoCao can still act on the report.
            return QueryFirst<BC_DINH_DUONG_ENTITY>(sql, param);
        }

        public BC_DINH_DUONG_ENTITY GetBaoCaoEntityById(int baoCaoId)
        {
            // Unlike GetBaoCaoById, this takes an int id and returns the header row alone. A
            // soft-deleted report is not found.
            string sql = @"SELECT * FROM BC_DINH_DUONG_ENTITY WHERE BAO_CAO_ID = :baoCaoId AND IS_ACTIVE = 0";

            DynamicParameters param = new DynamicParameters();
            param.Add("baoCaoId", baoCaoId);

            return QueryFirst<BC_DINH_DUONG_ENTITY>(sql, param);
        }

        /// <summary>
        /// Gửi báo cáo
        /// </summary>
        /// <param name="baoCaoId"></param>
        /// <param name="userInfo"></param>
        public bool GuiBaoCao(int baoCaoId, UserInfoBO userInfo)
        {
            // The status moves from 0 to 1 only once. A second call, or a call on a deleted
            // report, updates nothing and returns false.
            string sqlUpdate = @"UPDATE BC_DINH_DUONG_ENTITY
                               SET TRANG_THAI = :TRANG_THAI1, NGAY_SUA = SYSDATE, NGUOI_SUA = :NGUOI_SUA
                             WHERE     BAO_CAO_ID = :BAO_CAO_ID
                                   AND IS_ACTIVE = 0
                                   AND TRANG_THAI = :TRANG_THAI2";

            // The SQL uses the status twice with different values, so two names carry them:
            // TRANG_THAI1 is the value written and TRANG_THAI2 is the value required beforehand.
            DynamicParameters param = new DynamicParameters();
            param.Add("TRANG_THAI1", (short)1);
            param.Add("NGUOI_SUA", userInfo.UserID);
            param.Add("BAO_CAO_ID", baoCaoId);
            param.Add("TRANG_THAI2", (short)0);

            // Once this returns true, the report enters the sums of GetBaoCaoHuyen and
            // GetBaoCaoTinh, and XoaBaoCao can no longer delete it.
            return Execute(sqlUpdate, param) > 0;
        }

        public List<BC_DINH_DUONG_ENTITY> GetDsBaoCaoEntity(int cosoId, int pageNumber = 1, int pageSize = 20)
        {
            // Rows are numbered newest month first, with the same inclusive bounds as the other
            // paged lists. The defaults of page 1 and size 20 read rows 1 to 20.
            string sql = @"SELECT *
                                FROM (SELECT b.*,
                                             ROW_NUMBER () OVER (ORDER BY b.NAM DESC, b.THANG DESC) AS Rn
                                        FROM BC_DINH_DUONG_ENTITY b
                                       WHERE b.CO_SO_ID = :CO_SO_ID AND b.IS_ACTIVE = 0)
                                WHERE Rn >= :fromRn AND Rn <= :toRn
                            ORDER BY Rn";

            // Page 2 at the default size of 20 reads rows 21 to 40. The ordering is by year and
            // then month, both descending, so 01/2024 comes before 12/2023.
            DynamicParameters param = new DynamicParameters();
            param.Add("CO_SO_ID", cosoId);
            param.Add("fromRn", (pageNumber - 1) * pageSize + 1);
            param.Add("toRn", pageNumber * pageSize);

            // Drafts and sent reports are listed alike, because only the facility and IS_ACTIVE
            // filter the rows.
            return Query<BC_DINH_DUONG_ENTITY>(sql, param).ToList();
        }

        public int GetDsBaoCaoEntityCount(int cosoId)
        {
            // This applies the same filter as GetDsBaoCaoEntity, so it gives the total for its
            // paging.
            string sql = @"SELECT COUNT (1)
                              FROM BC_DINH_DUONG_ENTITY b
                             WHERE CO_SO_ID = :CO_SO_ID AND IS_ACTIVE = 0";

            DynamicParameters param = new DynamicParameters();
            param.Add("CO_SO_ID", cosoId);

            // With 45 live reports and the default size of 20, GetDsBaoCaoEntity has three pages,
            // and the last one holds rows 41 to 45.
            return QueryFirst<int>(sql, param);
        }
        public List<COSOTIEMCHUNG> GetDsCoSoCapDuoiChuaGuiBaoCao(int cosoId, int nam, int thang)
        {
            // The report conditions sit in the ON clause, and only active PHANLOAI 0 child
            // facilities of cosoId with no matching report row are returned.
            string sql = @"SELECT c.*
                              FROM cosotiemchung c
                                   LEFT JOIN bc_dinh_duong_entity e
                                      ON (    c.coso_id = e.co_so_id
                                          AND e.is_active = 0
                                          AND e.nam = :nam
                                          AND e.thang = :thang)
                             WHERE c.is_active = 0 AND c.phanloai = 0 AND c.coso_id_cha = :cosoIdCha AND e.bao_cao_id IS NULL";

            // A child facility with either a draft or a sent report for the month is excluded,
            // because any live header satisfies the join. If child A has a draft, B a sent report
            // and C none, only C is returned. Moving the e conditions into WHERE would turn the
            // join into an inner one, and the IS NULL test would then match nothing.
            return Query<COSOTIEMCHUNG>(sql, new
            {
                cosoIdCha = cosoId,
                nam = nam,
                thang = thang
            }).ToList();
        }

        public List<BCTongHopCanDoTreTheoDoTuoi> GetDataBCTongHopCanDoTreTheoDoTuoi(SearchParamBCTongHopCanDoTreTheoDoTuoi SearchParam)
        {
            // The text stays empty when XaId is not positive and CapId is outside 0 to 3, and
            // cs_temp is then built from an empty string. Callers must pass one of those values.
            string sqlFillterInCS = "";
            // The commune filter wins whenever XaId is positive, whatever CapId holds. Otherwise
            // CapId 3, 2, 1 and 0 narrow the facility set to a district, a province, a region or
            // everything active. The chosen text becomes the cs_temp subquery, so it must select
            // exactly one column named COSO_ID.
            if (SearchParam.XaId > 0)
            {
                // The commune branch keeps every active facility with that XA_ID, with no PHANLOAI
                // or HINHTHUC condition. It binds only P_XA_ID.
                sqlFillterInCS = @"SELECT COSO_ID
                              FROM COSOTIEMCHUNG
                              WHERE IS_ACTIVE =0
                              AND COSOTIEMCHUNG.XA_ID = :P_XA_ID";
            }
            else if (SearchParam.CapId == 3)
            {
                // The district level binds both P_HUYEN_ID and P_TINH_ID and keeps only HINHTHUC
                // 4, PHANLOAI 0 facilities.
                sqlFillterInCS = @"SELECT COSO_ID
                              FROM COSOTIEMCHUNG
                              WHERE IS_ACTIVE =0
                              AND HUYEN_ID    = :P_HUYEN_ID
                              AND TINH_ID = :P_TINH_ID
                              AND PHANLOAI    = 0
                              AND HINHTHUC = 4
                              ";
            }
            else if (SearchParam.CapId == 2)
            {
                // The province level keeps all PHANLOAI 0 facilities of the province, at any
                // HINHTHUC, as long as their district row is active. The district must also belong
                // to the same province as the facility.
                sqlFillterInCS = @"SELECT COSOTIEMCHUNG.COSO_ID
                              FROM COSOTIEMCHUNG, HUYEN
                              WHERE COSOTIEMCHUNG.HUYEN_ID    = HUYEN.HUYEN_ID
                              AND COSOTIEMCHUNG.TINH_ID    = HUYEN.TINH_ID
                              AND COSOTIEMCHUNG.IS_ACTIVE =0
                              AND HUYEN.IS_ACTIVE =0
                              AND COSOTIEMCHUNG.PHANLOAI    = 0
                              AND HUYEN.TINH_ID    = :P_TINH_ID";
            }
            else if (SearchParam.CapId == 1)
            {
                // The region level keeps PHANLOAI 0 facilities whose active province row has
                // VUNG_MIEN equal to P_VUNG_MIEN_ID.
                sqlFillterInCS = @"SELECT COSOTIEMCHUNG.COSO_ID
                            FROM COSOTIEMCHUNG, TINH
                            WHERE COSOTIEMCHUNG.IS_ACTIVE =0
                                AND COSOTIEMCHUNG.TINH_ID    = TINH.TINH_ID
                                and TINH.IS_ACTIVE = 0
                              AND COSOTIEMCHUNG.PHANLOAI    = 0
                                AND TINH.VUNG_MIEN = :P_VUNG_MIEN_ID";
            }
            else if (SearchParam.CapId == 0)
            {
                // The national level has no bind at all. It keeps every active PHANLOAI 0 facility
                // in an active province.
                sqlFillterInCS = @"SELECT COSOTIEMCHUNG.COSO_ID
                            FROM COSOTIEMCHUNG, TINH
                            WHERE COSOTIEMCHUNG.IS_ACTIVE =0
                                AND COSOTIEMCHUNG.TINH_ID    = TINH.TINH_ID
                              AND COSOTIEMCHUNG.PHANLOAI    = 0
                                and TINH.IS_ACTIVE = 0";
            }

            // The CTEs share one row per child from SO_DO_CO_THE_TEMP: the most recent active
            // measurement, with ties on NGAY_DO broken by the higher SO_DO_CO_THE_ID. Because of
            // this, the LEFT JOINs in sqlThuc add at most one measurement row per child, and the
            // COUNT(*) per age group stays a count of children.
            string sqlWith = @"WITH cs_temp AS
                          (" + sqlFillterInCS + @"
                          ), 

                SO_DO_CO_THE_TEMP AS (
                SELECT * FROM (
                    SELECT sdct.*,
                        ROW_NUMBER() OVER (PARTITION BY sdct.DOI_TUONG_ID ORDER BY sdct.NGAY_DO DESC, sdct.SO_DO_CO_THE_ID DESC) rnk
                    FROM SO_DO_CO_THE sdct WHERE sdct.IS_ACTIVE = 0 ) where rnk = 1 
                ),
                  SoTreSDDCanNang AS
                  (SELECT doi_tuong_2_id AS DoiTuongSDDCanNang,
                    (CASE
                        WHEN d2.Zind > 3
                        THEN (3        + (d2.can_nang - d2.SD3pos) / d2.SD23pos)
                        WHEN d2.Zind < -3
                        THEN (         -3 + (d2.can_nang - d2.SD3neg) / SD23neg)
                        ELSE d2.Zind end) as WAZ
                  FROM
                    (SELECT d.doi_tuong_2_id,
                      d.ngay_sinh,
                      d.gioi_tinh,
                      sdct.so_do_co_the_id,
                      sdct.ngay_do,
                      (
                      CASE sdct.don_vi_can_nang
                        WHEN 1
                        THEN sdct.can_nang / 1000
                        WHEN 2
                        THEN sdct.can_nang
                      END)                                                    AS can_nang,
                      MAX (sdct.ngay_do) OVER (PARTITION BY d.doi_tuong_2_id) AS lan_do_gan_nhat,
                      ( ( POWER ( (
                      CASE sdct.don_vi_can_nang
                        WHEN 1
                        THEN sdct.can_nang / 1000
                        WHEN 2
                        THEN sdct.can_nang
                        ELSE sdct.can_nang
                      END)     / csdd.M, csdd.L) - 1) / (csdd.S * csdd.L))                                                                   AS Zind,
                      (csdd.M  * POWER (1 + csdd.L * csdd.S * 3, 1 / csdd.L))                                                                AS SD3pos,
                      (csdd.M  * POWER (1 + csdd.L * csdd.S * (-3), 1 / csdd.L))                                                             AS SD3neg,
                      (csdd.M * POWER (1 + csdd.L * csdd.S * 3, 1 / csdd.L) - (csdd.M * POWER (1 + csdd.L * csdd.S * 2, 1 / csdd.L)))       AS SD23pos,
                      (csdd.M * POWER (1 + csdd.L * csdd.S * (-2), 1 / csdd.L) - (csdd.M * POWER (1 + csdd.L * csdd.S * (-3), 1 / csdd.L))) AS SD23neg
                    FROM doi_tuong_2 d
                    JOIN cs_temp cs
                    ON d.CO_SO_ID = cs.COSO_ID
                    JOIN SO_DO_CO_THE_TEMP sdct
                    ON d.doi_tuong_2_id = sdct.doi_tuong_id
                    JOIN chi_so_dinh_duong csdd
                    ON ( Floor((TRUNC (sdct.ngay_do) - TRUNC (d.ngay_sinh)) / 30) = csdd.thang
                    AND csdd.loai_chi_so                                            = 2 -- 2 la can nang
                    AND d.gioi_tinh                                                 = csdd.gioi_tinh)
                    WHERE d.is_active                                               = 0
                    AND NVL(d.NGUNG_THEO_DOI, 0)                                           != 1
                    AND sdct.is_active                                              = 0
                    ORDER BY d.doi_tuong_2_id
                    ) d2
                  WHERE d2.ngay_do = d2.lan_do_gan_nhat
                  AND 1            = (
                    CASE
                      WHEN (
                        CASE
                          WHEN d2.Zind > 3
                          THEN (3        + (d2.can_nang - d2.SD3pos) / d2.SD23pos)
                          WHEN d2.Zind < -3
                          THEN (         -3 + (d2.can_nang - d2.SD3neg) / SD23neg)
                          ELSE d2.Zind
                        END) < -2
                      THEN 1
                      ELSE 0
                    END)
                  ),
                  SoTreSDDChieuCao AS
                  (SELECT doi_tuong_2_id AS DoiTuongSDDChieuCao
                  FROM
                    (SELECT d.doi_tuong_2_id,
                      d.ngay_sinh,
                      d.gioi_tinh,
                      sdct.so_do_co_the_id,
                      sdct.ngay_do,
                      (
                      CASE sdct.don_vi_chieu_cao
                        WHEN 1
                        THEN sdct.chieu_cao
                        WHEN 2
                        THEN sdct.chieu_cao * 1000
                      END)                                                    AS chieu_cao,
                      MAX (sdct.ngay_do) OVER (PARTITION BY d.doi_tuong_2_id) AS lan_do_gan_nhat,
                      ( ( POWER ( (
                      CASE sdct.don_vi_chieu_cao
                        WHEN 1
                        THEN sdct.chieu_cao / 1000
                        WHEN 2
                        THEN sdct.chieu_cao
                        ELSE sdct.chieu_cao
                      END)     / csdd.M, csdd.L) - 1) / (csdd.S * csdd.L))                                                                   AS Zind,
                      (csdd.M  * POWER (1 + csdd.L * csdd.S * 3, 1 / csdd.L))                                                                AS SD3pos,
                      (csdd.M  * POWER (1 + csdd.L * csdd.S * (-3), 1 / csdd.L))                                                             AS SD3neg,
                      ( csdd.M * POWER (1 + csdd.L * csdd.S * 3, 1 / csdd.L) - (csdd.M * POWER (1 + csdd.L * csdd.S * 2, 1 / csdd.L)))       AS SD23pos,
                      ( csdd.M * POWER (1 + csdd.L * csdd.S * (-2), 1 / csdd.L) - (csdd.M * POWER (1 + csdd.L * csdd.S * (-3), 1 / csdd.L))) AS SD23neg
                    FROM doi_tuong_2 d
                    JOIN cs_temp cs
                    ON d.CO_SO_ID = cs.COSO_ID
                    JOIN SO_DO_CO_THE_TEMP sdct
                    ON d.doi_tuong_2_id = sdct.doi_tuong_id
                    JOIN chi_so_dinh_duong csdd
                    ON ( Floor((TRUNC (sdct.ngay_do) - TRUNC (d.ngay_sinh)) / 30) = csdd.thang
                    AND csdd.loai_chi_so                                            = 1 -- 1 la chieu cao
                    AND d.gioi_tinh                                                 = csdd.gioi_tinh)
                    WHERE d.is_active                                               = 0
                    AND NVL(d.NGUNG_THEO_DOI, 0)                                           != 1
                    AND sdct.is_active                                              = 0
                    ORDER BY d.doi_tuong_2_id
                    ) d2
                  WHERE d2.ngay_do = d2.lan_do_gan_nhat
                  AND 1            = (
                    CASE
                      WHEN (
                        CASE
                          WHEN d2.Zind > 3
                          THEN (3        + (d2.chieu_cao - d2.SD3pos) / d2.SD23pos)
                          WHEN d2.Zind < -3
                          THEN (         -3 + (d2.chieu_cao - d2.SD3neg) / SD23neg)
                          ELSE d2.Zind
                        END) < -2
                      THEN 1
                      ELSE 0
                    END)
                  ),
                  SoTreThuaCan AS
                    (SELECT doi_tuong_2_id AS DoiTuongThuaCan
                    FROM
                        (SELECT d.doi_tuong_2_id,
                        d.ngay_sinh,
                        d.gioi_tinh,
                        sdct.so_do_co_the_id,
                        sdct.ngay_do,
                        (
                        CASE sdct.don_vi_can_nang
                            WHEN 1
                            THEN sdct.can_nang / 1000
                            WHEN 2
                            THEN sdct.can_nang
                        END)                                                    AS can_nang,
                        MAX (sdct.ngay_do) OVER (PARTITION BY d.doi_tuong_2_id) AS lan_do_gan_nhat,
                        ( ( POWER ( (
                        CASE sdct.don_vi_can_nang
                            WHEN 1
                            THEN sdct.can_nang / 1000
                            WHEN 2
                            THEN sdct.can_nang
                            ELSE sdct.can_nang
                        END)     / csdd.M, csdd.L) - 1) / (csdd.S * csdd.L))                                                                   AS Zind,
                        (csdd.M  * POWER (1 + csdd.L * csdd.S * 3, 1 / csdd.L))                                                                AS SD3pos,
                        (csdd.M  * POWER (1 + csdd.L * csdd.S * (-3), 1 / csdd.L))                                                             AS SD3neg,
                        ( csdd.M * POWER (1 + csdd.L * csdd.S * 3, 1 / csdd.L) - (csdd.M * POWER (1 + csdd.L * csdd.S * 2, 1 / csdd.L)))       AS SD23pos,
                        ( csdd.M * POWER (1 + csdd.L * csdd.S * (-2), 1 / csdd.L) - (csdd.M * POWER (1 + csdd.L * csdd.S * (-3), 1 / csdd.L))) AS SD23neg
                        FROM doi_tuong_2 d
                        JOIN SO_DO_CO_THE_TEMP sdct
                        ON d.doi_tuong_2_id = sdct.doi_tuong_id
                        JOIN CHI_SO_DINH_DUONG_LMS csdd
                        ON (csdd.loai_chi_so                                            = 
                        (Case when Floor((TRUNC(sdct.ngay_do) - TRUNC (d.ngay_sinh)) / 30) <= 24 then 1 else 2 end)
                        AND d.gioi_tinh                                                 = csdd.gioi_tinh
                        AND sdct.chieu_cao * 10 = csdd.LH10)
                        WHERE 
  
                        d.is_active                                               = 0
                        and d.CO_SO_ID IN (SELECT COSO_ID FROM cs_temp)
                        AND NVL(d.NGUNG_THEO_DOI, 0)                                           != 1
                        AND sdct.is_active                                              = 0
                        ORDER BY d.doi_tuong_2_id
                        ) d2
                    WHERE 
                    d2.ngay_do = d2.lan_do_gan_nhat
                    AND 1            = (
                        CASE
                        WHEN (
                            CASE
                            WHEN d2.Zind > 3
                            THEN (3        + (d2.can_nang - d2.SD3pos) / d2.SD23pos)
                            WHEN d2.Zind < -3
                            THEN (         -3 + (d2.can_nang - d2.SD3neg) / SD23neg)
                            ELSE d2.Zind
                            END) > 2
                        THEN 1
                        ELSE 0
                        END)
                  )
";

            // The three age groups are half-open in months and do not overlap. Group 1 is a birth
            // date plus 13 months after the reference date. Group 2 is 13 to 24 completed months,
            // and group 3 is 25 to 60. A child born 15/01/2023 with reference date 31/01/2024 has
            // ADD_MONTHS(birth, 13) = 15/02/2024, which is later, so the child lands in group 1.
            string sqlThuc = @"

                SELECT STT,
                  NHOM_TUOI,
                  TS_TRE_QUAN_LY,
                  TS_TRE_DUOC_CAN,
                  ROUND((TS_TRE_DUOC_CAN * 100) / TS_TRE_QUAN_LY,2) AS TL_CAN,
                  TS_TRE_DUOC_DO,
                  ROUND((TS_TRE_DUOC_DO * 100) / TS_TRE_QUAN_LY,2) AS TL_DO,
                  THUA_CAN_TS,
                  ROUND((THUA_CAN_TS * 100) / TS_TRE_QUAN_LY,2) AS THUA_CAN_TL,
                  SDD_CHIEUCAO_TUOI_TS,
                  ROUND((SDD_CHIEUCAO_TUOI_TS * 100) / TS_TRE_QUAN_LY,2) AS SDD_CHIEUCAO_TUOI_TL,
                  SDD_CANNANG_TUOI_TS,
                  ROUND((SDD_CANNANG_TUOI_TS * 100) / TS_TRE_QUAN_LY,2) AS SDD_CANNANG_TUOI_TL,
                  SDD_CANNANG_TUOI_DO_1_TS,
                  ROUND((SDD_CANNANG_TUOI_DO_1_TS * 100) / TS_TRE_QUAN_LY,2)  AS SDD_CANNANG_TUOI_DO_1_TL,
                  SDD_CANNANG_TUOI_DO_2_TS,
                  ROUND((SDD_CANNANG_TUOI_DO_2_TS * 100) / TS_TRE_QUAN_LY,2) AS SDD_CANNANG_TUOI_DO_2_TL,
                  SDD_CANNANG_TUOI_DO_3_TS,
                  ROUND((SDD_CANNANG_TUOI_DO_3_TS * 100) / TS_TRE_QUAN_LY,2)  AS SDD_CANNANG_TUOI_DO_3_TL
                FROM
                  (SELECT 1           AS STT,
                    'Từ 0 - 12 tháng' AS NHOM_TUOI,
                    COUNT(*)          AS TS_TRE_QUAN_LY,
                    SUM(
                    CASE
                      WHEN sd.CAN_NANG > 0
                      THEN 1
                      ELSE 0
                    END ) AS TS_TRE_DUOC_CAN,
                    SUM(
                    CASE
                      WHEN sd.CHIEU_CAO > 0
                      THEN 1
                      ELSE 0
                    END ) AS TS_TRE_DUOC_DO,
                    SUM(
                    CASE
                      WHEN thuacan.DoiTuongThuaCan > 0
                      THEN 1
                      ELSE 0
                    END )     AS THUA_CAN_TS,
                    SUM(
                    CASE
                      WHEN sddchieucao.DoiTuongSDDChieuCao > 0
                      THEN 1
                      ELSE 0
                    END ) AS SDD_CHIEUCAO_TUOI_TS,
                    SUM(
                    CASE
                      WHEN sddcannang.DoiTuongSDDCanNang > 0
                      THEN 1
                      ELSE 0
                    END ) AS SDD_CANNANG_TUOI_TS,

                    SUM(
                    CASE
                      WHEN sddcannang.DoiTuongSDDCanNang > 0
                       and sddcannang.WAZ >= -3
                      THEN 1
                      ELSE 0
                    END ) AS SDD_CANNANG_TUOI_DO_1_TS,
                     SUM(
                    CASE
                      WHEN sddcannang.DoiTuongSDDCanNang > 0
                       and sddcannang.WAZ > -6 and sddcannang.WAZ < -3
                      THEN 1
                      ELSE 0
                    END ) AS SDD_CANNANG_TUOI_DO_2_TS,
                    SUM(
                    CASE
                      WHEN sddcannang.DoiTuongSDDCanNang > 0
                       and sddcannang.WAZ <= -6
                      THEN 1
                      ELSE 0
                    END ) AS SDD_CANNANG_TUOI_DO_3_TS
                  FROM DOI_TUONG_2 dt
                  JOIN cs_temp cs
                  ON dt.CO_SO_ID = cs.COSO_ID
                  LEFT JOIN SO_DO_CO_THE_TEMP sd
                  ON dt.DOI_TUONG_2_ID = sd.DOI_TUONG_ID
                  LEFT JOIN SoTreSDDCanNang sddcannang
                  ON dt.DOI_TUONG_2_ID = sddcannang.DoiTuongSDDCanNang
                  LEFT JOIN SoTreSDDChieuCao sddchieucao
                  ON dt.DOI_TUONG_2_ID             = sddchieucao.DoiTuongSDDChieuCao
                  LEFT JOIN SoTreThuaCan thuacan
                  ON dt.DOI_TUONG_2_ID             = thuacan.DoiTuongThuaCan
  
  
                  WHERE dt.IS_ACTIVE               = 0
                  AND NVL(dt.NGUNG_THEO_DOI, 0)           != 1
                  AND ADD_MONTHS(dt.NGAY_SINH, 13) > to_date(:P_NgayBaoCao1, 'dd/MM/yyyy')
                  AND dt.NGAY_SINH                 < to_date(:P_NgayBaoCao11, 'dd/MM/yyyy') + 1
                  UNION ALL
                  SELECT 2             AS STT,
                    'Từ 13 - 24 tháng' AS NHOM_TUOI,
                    COUNT(*)           AS TS_TRE_QUAN_LY,
                    SUM(
                    CASE
                      WHEN sd.CAN_NANG > 0
                      THEN 1
                      ELSE 0
                    END ) AS TS_TRE_DUOC_CAN,
                    SUM(
                    CASE
                      WHEN sd.CHIEU_CAO > 0
                      THEN 1
                      ELSE 0
                    END ) AS TS_TRE_DUOC_DO,
                     SUM(
                    CASE
                      WHEN thuacan.DoiTuongThuaCan > 0
                      THEN 1
                      ELSE 0
                    END )     AS THUA_CAN_TS,
                    SUM(
                    CASE
                      WHEN sddchieucao.DoiTuongSDDChieuCao > 0
                      THEN 1
                      ELSE 0
                    END ) AS SDD_CHIEUCAO_TUOI_TS,
                    SUM(
                    CASE
                      WHEN sddcannang.DoiTuongSDDCanNang > 0
                      THEN 1
                      ELSE 0
                    END ) AS SDD_CANNANG_TUOI_TS,
                    SUM(
                    CASE
                      WHEN sddcannang.DoiTuongSDDCanNang > 0
                       and sddcannang.WAZ >= -3
                      THEN 1
                      ELSE 0
                    END ) AS SDD_CANNANG_TUOI_DO_1_TS,
                     SUM(
                    CASE
                      WHEN sddcannang.DoiTuongSDDCanNang > 0
                       and sddcannang.WAZ > -6 and sddcannang.WAZ < -3
                      THEN 1
                      ELSE 0
                    END ) AS SDD_CANNANG_TUOI_DO_2_TS,
                    SUM(
                    CASE
                      WHEN sddcannang.DoiTuongSDDCanNang > 0
                       and sddcannang.WAZ <= -6
                      THEN 1
                      ELSE 0
                    END ) AS SDD_CANNANG_TUOI_DO_3_TS
                  FROM DOI_TUONG_2 dt
                  JOIN cs_temp cs
                  ON dt.CO_SO_ID = cs.COSO_ID
                  LEFT JOIN SO_DO_CO_THE_TEMP sd
                  ON dt.DOI_TUONG_2_ID = sd.DOI_TUONG_ID
                  LEFT JOIN SoTreSDDCanNang sddcannang
                  ON dt.DOI_TUONG_2_ID = sddcannang.DoiTuongSDDCanNang
                  LEFT JOIN SoTreSDDChieuCao sddchieucao
                  ON dt.DOI_TUONG_2_ID             = sddchieucao.DoiTuongSDDChieuCao
                  LEFT JOIN SoTreThuaCan thuacan
                  ON dt.DOI_TUONG_2_ID             = thuacan.DoiTuongThuaCan
                  WHERE dt.IS_ACTIVE               = 0
                  AND NVL(dt.NGUNG_THEO_DOI, 0)           != 1
                  AND ADD_MONTHS(dt.NGAY_SINH, 25) > to_date(:P_NgayBaoCao2, 'dd/MM/yyyy')
                  AND ADD_MONTHS(dt.NGAY_SINH, 13) <= to_date(:P_NgayBaoCao21, 'dd/MM/yyyy')
                  UNION ALL
                  SELECT 3             AS STT,
                    'Từ 25 - 60 tháng' AS NHOM_TUOI,
                    COUNT(*)           AS TS_TRE_QUAN_LY,
                    SUM(
                    CASE
                      WHEN sd.CAN_NANG > 0
                      THEN 1
                      ELSE 0
                    END ) AS TS_TRE_DUOC_CAN,
                    SUM(
                    CASE
                      WHEN sd.CHIEU_CAO > 0
                      THEN 1
                      ELSE 0
                    END ) AS TS_TRE_DUOC_DO,
                     SUM(
                    CASE
                      WHEN thuacan.DoiTuongThuaCan > 0
                      THEN 1
                      ELSE 0
                    END )     AS THUA_CAN_TS,
                    SUM(
                    CASE
                      WHEN sddchieucao.DoiTuongSDDChieuCao > 0
                      THEN 1
                      ELSE 0
                    END ) AS SDD_CHIEUCAO_TUOI_TS,
                    SUM(
                    CASE
                      WHEN sddcannang.DoiTuongSDDCanNang > 0
                      THEN 1
                      ELSE 0
                    END ) AS SDD_CANNANG_TUOI_TS,
                   SUM(
                    CASE
                      WHEN sddcannang.DoiTuongSDDCanNang > 0
                       and sddcannang.WAZ >= -3
                      THEN 1
                      ELSE 0
                    END ) AS SDD_CANNANG_TUOI_DO_1_TS,
                     SUM(
                    CASE
                      WHEN sddcannang.DoiTuongSDDCanNang > 0
                       and sddcannang.WAZ > -6 and sddcannang.WAZ < -3
                      THEN 1
                      ELSE 0
                    END ) AS SDD_CANNANG_TUOI_DO_2_TS,
                    SUM(
                    CASE
                      WHEN sddcannang.DoiTuongSDDCanNang > 0
                       and sddcannang.WAZ <= -6
                      THEN 1
                      ELSE 0
                    END ) AS SDD_CANNANG_TUOI_DO_3_TS
                  FROM DOI_TUONG_2 dt
                  JOIN cs_temp cs
                  ON dt.CO_SO_ID = cs.COSO_ID
                  LEFT JOIN SO_DO_CO_THE_TEMP sd
                  ON dt.DOI_TUONG_2_ID = sd.DOI_TUONG_ID
                  LEFT JOIN SoTreSDDCanNang sddcannang
                  ON dt.DOI_TUONG_2_ID = sddcannang.DoiTuongSDDCanNang
                  LEFT JOIN SoTreSDDChieuCao sddchieucao
                  ON dt.DOI_TUONG_2_ID             = sddchieucao.DoiTuongSDDChieuCao
                  LEFT JOIN SoTreThuaCan thuacan
                  ON dt.DOI_TUONG_2_ID             = thuacan.DoiTuongThuaCan
                  WHERE dt.IS_ACTIVE               = 0
                  AND NVL(dt.NGUNG_THEO_DOI, 0)           != 1
                  AND ADD_MONTHS(dt.NGAY_SINH, 61) > to_date(:P_NgayBaoCao3, 'dd/MM/yyyy')
                  AND ADD_MONTHS(dt.NGAY_SINH, 25) <= to_date(:P_NgayBaoCao31, 'dd/MM/yyyy')
                  )
                ORDER BY stt
                        
            ";



            // All four location binds are added whichever branch was chosen, although each branch
            // text uses at most two of them. Children are linked to the chosen facilities through
            // DOI_TUONG_2.CO_SO_ID, not through the registered commune that PreFetchTieuChiBaoCao
            // uses.
            Dapper.DynamicParameters param = new Dapper.DynamicParameters();
            param.Add("P_XA_ID", SearchParam.XaId);
            param.Add("P_HUYEN_ID", SearchParam.HuyenId);
            param.Add("P_TINH_ID", SearchParam.TinhId);
            param.Add("P_VUNG_MIEN_ID", SearchParam.VungMienId);


            // The reference date is today when the requested month is the current month. Otherwise
            // it is the last day of that month, so February 2024 gives "29/02/2024". The string
            // must stay in day/month/four-digit-year order because every to_date in sqlThuc parses
            // it with 'dd/MM/yyyy'.
            string ngayBatDau = "";
            // Month and year are compared against the application's clock. For the current month
            // the reference date is today, so a child's age group can change from one day to the
            // next within the month.
            if (DateTime.Now.Month == SearchParam.Thang && DateTime.Now.Year == SearchParam.Nam)
            {
                ngayBatDau = DateTime.Now.ToString("dd/MM/yyyy");
            }
            else
            {
                // Months below 10 are zero-padded by hand, so month 3 of 2023 becomes
                // "31/03/2023". DaysInMonth throws ArgumentOutOfRangeException for a month outside
                // 1 to 12.
                ngayBatDau = DateTime.DaysInMonth(SearchParam.Nam, SearchParam.Thang) +
                             "/" + (SearchParam.Thang <= 9 ? "0" + SearchParam.Thang : SearchParam.Thang.ToString()) +
                             "/" + SearchParam.Nam;
            }

            // All six binds carry the same date string, and each age-group condition reads it
            // under its own name. With reference date 31/01/2024, a child born 10/03/2021 has
            // ADD_MONTHS(birth, 25) of 10/04/2023, on or before the date, and ADD_MONTHS(birth,
            // 61) of 10/04/2026, after it, so the child falls in group 3. A child born on the
            // reference date itself is in group 1, because the birth-date bound adds one day.
            param.Add("P_NgayBaoCao1", ngayBatDau);
            param.Add("P_NgayBaoCao11", ngayBatDau);
            param.Add("P_NgayBaoCao2", ngayBatDau);
            param.Add("P_NgayBaoCao21", ngayBatDau);
            param.Add("P_NgayBaoCao3", ngayBatDau);
            // In the SoTreThuaCan CTE, the reference row is found in CHI_SO_DINH_DUONG_LMS by sex
            // and by LH10 equal to the height times 10, so a height of 75.5 needs a row with LH10
            // 755. loai_chi_so is 1 up to 24 completed months and 2 beyond that, and only scores
            // above 2 are kept.
            param.Add("P_NgayBaoCao31", ngayBatDau);

            // sqlWith must come first, because sqlThuc reads cs_temp, SO_DO_CO_THE_TEMP and the
            // score CTEs by name. No CTE uses the reference date, so each child's latest
            // measurement is taken from all dates, including ones after the report month.
            // SoTreSDDCanNang and SoTreSDDChieuCao keep children whose adjusted score is strictly
            // below -2. They find the reference row by FLOOR of days / 30, so 45 days uses thang 1
            // here, where PreFetchTieuChiBaoCao rounds it to 2.
            string sql = sqlWith + sqlThuc;
            // The list comes back in STT order, one row per age group. An empty list is returned
            // rather than null when the query gives nothing back.
            var lstData = Query<BCTongHopCanDoTreTheoDoTuoi>(sql, param, buffered: true)?.ToList();

            // Each of the three UNION ALL branches is an aggregate without GROUP BY, so it yields
            // one row even when no child falls in the group. Rates are the count times 100 divided
            // by the managed total, rounded to two places, so 7 weighed out of 45 managed gives
            // 15.56. A child counts as weighed or measured when the latest measurement's value is
            // above 0. The severity columns split the weight-score list: -3 or above is level 1,
            // between -6 and -3 exclusive is level 2, and -6 or below is level 3.
            if (lstData != null)
                return lstData;
            else
                return new List<BCTongHopCanDoTreTheoDoTuoi>();
        }

    }
}
