/*
 * Builds and runs two paged Oracle reports over rows of a ..._LICH_SU_NAP_TIEN_VTPAY table that
 * have a VT_TRANSACTION_ID, each paired with its matching ..._LICH_SU_DB_BCCS_NT_VTPAY row: one
 * method reads the TCMR tables and the other the TCDV tables. Each method builds a list query and
 * a count query side by side in two StringBuilders. It appends the same optional filters to both
 * and binds the values through two separate Dapper parameter sets. The list query numbers the
 * filtered rows by NGAY_NAP, newest first, and keeps one page's row range, while the count query
 * wraps the same inner select to get the total. Both results are returned together in one
 * PagedList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Dapper;
using Oracle.ManagedDataAccess.Client;
using Business.CommonBusiness;
using Newtonsoft.Json;
using log4net;
namespace Business.Business
{
    public partial class DaiLyBusiness : GenericBussiness<Model.TCMR.DAI_LY>
    {
        /// <summary>
        /// Returns one page of TCMR_LICH_SU_NAP_TIEN_VTPAY rows, each left-joined by TRANSCODE to
        /// TCMR_LICH_SU_DB_BCCS_NT_VTPAY, so a row with no sync record still appears with null sync
        /// columns. The DAI_LY, COSOTIEMCHUNG, TINH, HUYEN and XA joins are all inner joins here,
        /// so a row whose facility has no matching HUYEN or XA is dropped from both the list and
        /// the count.
        /// </summary>
        public DTO.PagedList<BaoCaoGiaoDichDongBo> GetGiaoDichDongBoBCCS(BaoCaoSearchBO SearchParam)
        {
            // param1 serves the list query and param2 the count query. Every filter value is added
            // to both so the two statements see the same conditions, but only param1 gets the
            // paging bounds, because the count SQL has no :FromRn or :ToRn placeholders.
            DynamicParameters param1 = new DynamicParameters();
            // The list SQL is an inner select wrapped in an outer select. Filters are appended
            // inside the inner WHERE, so ROW_NUMBER numbers only rows that pass them, and the
            // outer WHERE then slices by RowNo. TRANG_THAI_TS maps RESPONSECODE 0 to 'Thành công',
            // null (including the case where no sync row joined) to 'Chưa đồng bộ', and any other
            // code to 'Thất bại'. NGUYEN_NHAN gives 'Sai mã CTV' for 1, no text for null or 0, and
            // 'Lỗi BCCS' otherwise. Oracle DECODE treats null as matching null.
            StringBuilder queryForList = new StringBuilder();
            DynamicParameters param2 = new DynamicParameters();
            // The count SQL repeats the list's inner select and wraps it in count(*). A change to
            // the joins or the base WHERE in one string has to be made in the other as well, or
            // TotalItem will not match the rows that paging can reach.
            StringBuilder rowCountQuery = new StringBuilder();

            //query cho câu select danh sách chính
            queryForList.Append(@"SELECT * from (
                            SELECT e.TENTINH TEN_TINH,
                              f.TENHUYEN TEN_HUYEN,
                              g.TENXA TEN_XA,
                              d.TENCOSO TEN_CO_SO,
                              a.BILLCODE MA_TIEM_CHUNG,
                              a.AMOUNT SO_TIEN,
                              TO_CHAR(a.NGAY_NAP,'dd/mm/yyyy') NGAY_NAP_TIEN_TS,
                              a.MA_CONG_TAC_VIEN,
                              b.TRANSACTIONID MA_DONG_BO_BCCS,
                              TO_CHAR(b.CREATEDATE,'dd/mm/yyyy') NGAY_DONG_BO_TS,
                              DECODE(b.RESPONSECODE, 0, 'Thành công', NULL, 'Chưa đồng bộ', 'Thất bại') TRANG_THAI_TS,
                              DECODE(b.RESPONSECODE, 1, 'Sai mã CTV', null, '', 0,'', 'Lỗi BCCS') NGUYEN_NHAN,
                              b.ID ,
                              ROW_NUMBER () OVER ( ORDER BY a.NGAY_NAP DESC) RowNo
                            FROM TCMR_LICH_SU_NAP_TIEN_VTPAY a
                            LEFT JOIN TCMR_LICH_SU_DB_BCCS_NT_VTPAY b
                            ON a.VT_TRANSACTION_ID = b.TRANSCODE
                            JOIN DAI_LY c
                            ON c.DAI_LY_ID = a.DAI_LY_ID
                            JOIN COSOTIEMCHUNG d
                            ON d.COSO_ID = c.CO_SO_ID
                            JOIN TINH e
                            ON e.TINH_ID = d.TINH_ID
                            JOIN HUYEN f
                            ON f.HUYEN_ID = d.HUYEN_ID
                            JOIN XA g
                            ON d.XA_ID                 = g.XA_ID
                            WHERE a.VT_TRANSACTION_ID IS NOT NULL
                            ");
            //query cho câu select đếm số dòng dữ liệu
            rowCountQuery.Append(@"SELECT count(*) from (
                            SELECT e.TENTINH TEN_TINH,
                              f.TENHUYEN TEN_HUYEN,
                              g.TENXA TEN_XA,
                              d.TENCOSO TEN_CO_SO,
                              a.BILLCODE MA_TIEM_CHUNG,
                              a.AMOUNT SO_TIEN,
                              TO_CHAR(a.NGAY_NAP,'dd/mm/yyyy') NGAY_NAP_TIEN_TS,
                              a.MA_CONG_TAC_VIEN,
                              b.TRANSACTIONID MA_DONG_BO_BCCS,
                              TO_CHAR(b.CREATEDATE,'dd/mm/yyyy') NGAY_DONG_BO_TS,
                              DECODE(b.RESPONSECODE, 0, 'Thành công', NULL, 'Chưa đồng bộ', 'Thất bại') TRANG_THAI_TS,
                              DECODE(b.RESPONSECODE, 1, 'Sai mã CTV', null, '', 0,'', 'Lỗi BCCS') NGUYEN_NHAN,
                              b.ID ,
                              ROW_NUMBER () OVER ( ORDER BY a.NGAY_NAP DESC) RowNo
                            FROM TCMR_LICH_SU_NAP_TIEN_VTPAY a
                            LEFT JOIN TCMR_LICH_SU_DB_BCCS_NT_VTPAY b
                            ON a.VT_TRANSACTION_ID = b.TRANSCODE
                            JOIN DAI_LY c
                            ON c.DAI_LY_ID = a.DAI_LY_ID
                            JOIN COSOTIEMCHUNG d
                            ON d.COSO_ID = c.CO_SO_ID
                            JOIN TINH e
                            ON e.TINH_ID = d.TINH_ID
                            JOIN HUYEN f
                            ON f.HUYEN_ID = d.HUYEN_ID
                            JOIN XA g
                            ON d.XA_ID                 = g.XA_ID
                            WHERE a.VT_TRANSACTION_ID IS NOT NULL ");
            //set params và mệnh đề where: trạng thái đồng bộ BCCS, mã tiêm chủng VTpay, mã CTV

            if (SearchParam.CAP_ID == 2 && SearchParam.TINH_ID != 0 && SearchParam.TINH_ID != -1)
            {
                // The province filter applies only when CAP_ID is 2, and TINH_ID 0 or -1 means no
                // province filter. It tests the facility's TINH_ID. The clause and its value go
                // into both builders so that list and count stay aligned.
                queryForList.Append(" AND d.tinh_id = :P_TINH_ID_1 ");
                param1.Add("P_TINH_ID_1", SearchParam.TINH_ID);

                rowCountQuery.Append(" AND d.tinh_id = :P_TINH_ID_1 ");
                param2.Add("P_TINH_ID_1", SearchParam.TINH_ID);
            }

            // When CAP_ID is 3, the district filter applies instead. CAP_ID holds a single value,
            // so at most one of these two blocks runs. HUYEN_ID 0 or -1 again skips the filter.
            if (SearchParam.CAP_ID == 3 && SearchParam.HUYEN_ID != 0 && SearchParam.HUYEN_ID != -1)
            {
                queryForList.Append(" AND d.huyen_id = :P_HUYEN_ID_1 ");
                param1.Add("P_HUYEN_ID_1", SearchParam.HUYEN_ID);

                rowCountQuery.Append(" AND d.huyen_id = :P_HUYEN_ID_1 ");
                param2.Add("P_HUYEN_ID_1", SearchParam.HUYEN_ID);
            }

            // The facility filter does not depend on CAP_ID, so it can combine with the province
            // or district filter. CO_SO_ID 0 or -1 skips it.
            if (SearchParam.CO_SO_ID != 0 && SearchParam.CO_SO_ID != -1)
            {
                queryForList.Append(" AND  d.COSO_ID = :P_COSO_ID_1 ");
                param1.Add("P_COSO_ID_1", SearchParam.CO_SO_ID);
                rowCountQuery.Append(" AND  d.COSO_ID = :P_COSO_ID_1 ");
                param2.Add("P_COSO_ID_1", SearchParam.CO_SO_ID);
            }

            // TRANG_THAI selects the sync status. 1 keeps rows with a null response code, which
            // also covers rows with no joined sync row; 2 keeps code 0; 3 keeps any other non-null
            // code. These three cases line up with the TRANG_THAI_TS labels. Any other value, such
            // as 0, adds no status condition.
            if (SearchParam.TRANG_THAI == 1)
            {
                queryForList.Append(" AND b.responsecode is null ");
                rowCountQuery.Append(" AND b.responsecode is null ");
            }
            else if (SearchParam.TRANG_THAI == 2)
            {
                queryForList.Append(" AND b.responsecode = 0 ");
                rowCountQuery.Append(" AND b.responsecode = 0 ");
            }
            else if (SearchParam.TRANG_THAI == 3)
            {
                queryForList.Append(" AND (b.responsecode is not null and b.responsecode <> 0) ");
                rowCountQuery.Append(" AND (b.responsecode is not null and b.responsecode <> 0) ");
            }

            // Null, empty or whitespace-only input adds no filter. The trimmed value is bound and
            // wrapped in '%' on the SQL side, so it matches anywhere in BILLCODE. For example,
            // "123" matches "A1234".
            if (SearchParam.MA_TIEM_CHUNG_VTPAY != null && SearchParam.MA_TIEM_CHUNG_VTPAY.Trim() != "")
            {
                queryForList.Append(" AND a.billcode like '%'||:billcode||'%'  ");
                param1.Add("billcode", SearchParam.MA_TIEM_CHUNG_VTPAY.Trim());
                rowCountQuery.Append(" AND a.billcode like '%'||:billcode||'%' ");
                param2.Add("billcode", SearchParam.MA_TIEM_CHUNG_VTPAY.Trim());
            }
            // MA_CONG_TAC_VIEN uses the same substring match, with the same trimming and blank
            // check as the billcode filter.
            if (SearchParam.MA_CONG_TAC_VIEN != null && SearchParam.MA_CONG_TAC_VIEN.Trim() != "")
            {
                queryForList.Append(" AND a.ma_cong_tac_vien like '%'||:ma_cong_tac_vien||'%'  ");
                param1.Add("ma_cong_tac_vien", SearchParam.MA_CONG_TAC_VIEN.Trim());
                rowCountQuery.Append(" AND a.ma_cong_tac_vien like '%'||:ma_cong_tac_vien||'%'  ");
                param2.Add("ma_cong_tac_vien", SearchParam.MA_CONG_TAC_VIEN.Trim());
            }
            // The start bound is inclusive from midnight of TU_NGAY, which Oracle parses with
            // 'dd/mm/rrrr'. Both date names are added here and again in the next block. Dapper's
            // DynamicParameters keeps one entry per name, so a second Add with the same name
            // replaces the first.
            if (SearchParam.TU_NGAY != null && SearchParam.TU_NGAY.Trim() != "")
            {
                queryForList.Append(" AND a.ngay_nap >= To_Date(:tu_ngay_1, 'dd/mm/rrrr')");
                param1.Add("tu_ngay_1", SearchParam.TU_NGAY);
                param1.Add("toi_ngay_1", SearchParam.TOI_NGAY);
                rowCountQuery.Append(" AND a.ngay_nap >= To_Date(:tu_ngay_1, 'dd/mm/rrrr')");
                param2.Add("tu_ngay_1", SearchParam.TU_NGAY);
                param2.Add("toi_ngay_1", SearchParam.TOI_NGAY);
            }
            if (SearchParam.TOI_NGAY != null && SearchParam.TOI_NGAY.Trim() != "")
            {
                // The end bound is exclusive at the day after TOI_NGAY, so any time during
                // TOI_NGAY itself passes: for an end day D, a NGAY_NAP late in the evening of D is
                // kept. The clause ends in an SQL line comment (--), which hides everything after
                // it on the same line, so any later text must start on a new line.
                queryForList.Append(" AND a.ngay_nap < To_Date(:toi_ngay_1, 'dd/mm/rrrr') + Interval '1' Day --đủ từ ngày - tới ngày ");
                param1.Add("tu_ngay_1", SearchParam.TU_NGAY);
                param1.Add("toi_ngay_1", SearchParam.TOI_NGAY);
                rowCountQuery.Append(" AND a.ngay_nap < To_Date(:toi_ngay_1, 'dd/mm/rrrr') + Interval '1' Day --đủ từ ngày - tới ngày ");
                param2.Add("tu_ngay_1", SearchParam.TU_NGAY);
                param2.Add("toi_ngay_1", SearchParam.TOI_NGAY);
            }

            // This closes the inner select and keeps only RowNo from :FromRn to :ToRn. The text
            // begins with a line break, which ends any line comment left open by the TOI_NGAY
            // clause. Without it, the parenthesis and the paging condition would be commented out.
            // The outer ORDER BY RowNo sets the output order, because ROW_NUMBER's ordering does
            // not order the outer result.
            queryForList.Append(@" 
                        )
                            WHERE RowNo >= :FromRn AND RowNo <= :ToRn ORDER BY RowNo");
            // This turns a 1-based page into an inclusive row range. For example, PageNumber 3
            // with PageSize 20 gives FromRn 41 and ToRn 60. PageNumber 0 gives ToRn 0, and no row
            // matches because RowNo starts at 1.
            param1.Add("FromRn", (SearchParam.PageNumber - 1) * SearchParam.PageSize + 1);
            param1.Add("ToRn", SearchParam.PageNumber * SearchParam.PageSize);
            // The count query gets only the closing parenthesis, so it counts all filtered rows
            // across every page. It also begins with a line break, for the same line-comment
            // reason as the list query.
            rowCountQuery.Append(@" 
                                )");
            // The list rows are materialized into a List before the count query runs as a separate
            // statement with its own parameter set.
            List<BaoCaoGiaoDichDongBo> users = Query<BaoCaoGiaoDichDongBo>(queryForList.ToString(), param1).ToList();
            // count(*) always returns exactly one row, so QueryFirst<int> reads the total, which
            // is 0 when no row passes the filters.
            int totalCount = QueryFirst<int>(rowCountQuery.ToString(), param2);
            // PageNumber and PageSize are copied from the request rather than derived from the
            // data. TotalItem is the filtered count across all pages.
            return new DTO.PagedList<BaoCaoGiaoDichDongBo>
            {
                PageNumber = SearchParam.PageNumber,
                PageSize = SearchParam.PageSize,
                DataList = users,
                TotalItem = totalCount
            };
        }
        /// <summary>
        /// Works like GetGiaoDichDongBoBCCS but reads TCDV_LICH_SU_NAP_TIEN_VTPAY,
        /// TCDV_LICH_SU_DB_BCCS_NT_VTPAY and TCDV_DAI_LY. HUYEN and XA are left-joined here, so a
        /// row whose facility has no matching district or commune still appears, with a null
        /// TEN_HUYEN or TEN_XA. Filters, paging and status labels otherwise behave the same, and a
        /// change to the shared filter logic has to be made in both methods.
        /// </summary>
        public DTO.PagedList<BaoCaoGiaoDichDongBo> GetGiaoDichDongBoBCCSTCDV(BaoCaoSearchBO SearchParam)
        {
            // As in the TCMR method, param1 belongs to the list query and param2 to the count
            // query, and only param1 receives the paging bounds.
            DynamicParameters param1 = new DynamicParameters();
            StringBuilder queryForList = new StringBuilder();
            DynamicParameters param2 = new DynamicParameters();
            // The count SQL below repeats the list's inner select, including the left joins, and
            // has to stay in step with it for TotalItem to match the pages.
            StringBuilder rowCountQuery = new StringBuilder();

            //query cho câu select danh sách chính
            queryForList.Append(@"SELECT * from (
                            SELECT e.TENTINH TEN_TINH,
                                  f.TENHUYEN TEN_HUYEN,
                                  g.TENXA TEN_XA,
                                  d.TENCOSO TEN_CO_SO,
                                  a.BILLCODE MA_TIEM_CHUNG,
                                  a.AMOUNT SO_TIEN,
                                  TO_CHAR(a.NGAY_NAP,'dd/mm/yyyy') NGAY_NAP_TIEN_TS,
                                  a.MA_CONG_TAC_VIEN,
                                  b.TRANSACTIONID MA_DONG_BO_BCCS,
                                  TO_CHAR(b.CREATEDATE,'dd/mm/yyyy') NGAY_DONG_BO_TS,
                                  DECODE(b.RESPONSECODE, 0, 'Thành công', NULL, 'Chưa đồng bộ', 'Thất bại') TRANG_THAI_TS,
                                  DECODE(b.RESPONSECODE, 1, 'Sai mã CTV', NULL, '', 0,'', 'Lỗi BCCS') NGUYEN_NHAN,
                                  b.ID ,
                                  ROW_NUMBER () OVER ( ORDER BY a.NGAY_NAP DESC) RowNo
                                FROM TCDV_LICH_SU_NAP_TIEN_VTPAY a
                                LEFT JOIN TCDV_LICH_SU_DB_BCCS_NT_VTPAY b
                                ON a.VT_TRANSACTION_ID = b.TRANSCODE
                                JOIN TCDV_DAI_LY c
                                ON c.DAI_LY_ID = a.DAI_LY_ID
                                JOIN COSOTIEMCHUNG d
                                ON d.COSO_ID = c.CO_SO_ID
                                JOIN TINH e
                                ON e.TINH_ID = d.TINH_ID
                                left JOIN HUYEN f
                                ON f.HUYEN_ID = d.HUYEN_ID
                                left JOIN XA g
                                ON d.XA_ID                 = g.XA_ID
                                WHERE a.VT_TRANSACTION_ID IS NOT NULL
                            ");
            //query cho câu select đếm số dòng dữ liệu
            rowCountQuery.Append(@"SELECT count(*) from (
                                SELECT e.TENTINH TEN_TINH,
                                      f.TENHUYEN TEN_HUYEN,
                                      g.TENXA TEN_XA,
                                      d.TENCOSO TEN_CO_SO,
                                      a.BILLCODE MA_TIEM_CHUNG,
                                      a.AMOUNT SO_TIEN,
                                      TO_CHAR(a.NGAY_NAP,'dd/mm/yyyy') NGAY_NAP_TIEN_TS,
                                      a.MA_CONG_TAC_VIEN,
                                      b.TRANSACTIONID MA_DONG_BO_BCCS,
                                      TO_CHAR(b.CREATEDATE,'dd/mm/yyyy') NGAY_DONG_BO_TS,
                                      DECODE(b.RESPONSECODE, 0, 'Thành công', NULL, 'Chưa đồng bộ', 'Thất bại') TRANG_THAI_TS,
                                      DECODE(b.RESPONSECODE, 1, 'Sai mã CTV', NULL, '', 0,'', 'Lỗi BCCS') NGUYEN_NHAN,
                                      b.ID ,
                                      ROW_NUMBER () OVER ( ORDER BY a.NGAY_NAP DESC) RowNo
                                    FROM TCDV_LICH_SU_NAP_TIEN_VTPAY a
                                    LEFT JOIN TCDV_LICH_SU_DB_BCCS_NT_VTPAY b
                                    ON a.VT_TRANSACTION_ID = b.TRANSCODE
                                    JOIN TCDV_DAI_LY c
                                    ON c.DAI_LY_ID = a.DAI_LY_ID
                                    JOIN COSOTIEMCHUNG d
                                    ON d.COSO_ID = c.CO_SO_ID
                                    JOIN TINH e
                                    ON e.TINH_ID = d.TINH_ID
                                    left JOIN HUYEN f
                                    ON f.HUYEN_ID = d.HUYEN_ID
                                    left JOIN XA g
                                    ON d.XA_ID                 = g.XA_ID
                                    WHERE a.VT_TRANSACTION_ID IS NOT NULL ");
            //set params và mệnh đề where: trạng thái đồng bộ BCCS, mã tiêm chủng VTpay, mã CTV

            if (SearchParam.CAP_ID == 2 && SearchParam.TINH_ID != 0 && SearchParam.TINH_ID != -1)
            {
                // The province filter applies only when CAP_ID is 2, and TINH_ID 0 or -1 skips it.
                queryForList.Append(" AND d.tinh_id = :P_TINH_ID_1 ");
                param1.Add("P_TINH_ID_1", SearchParam.TINH_ID);

                rowCountQuery.Append(" AND d.tinh_id = :P_TINH_ID_1 ");
                param2.Add("P_TINH_ID_1", SearchParam.TINH_ID);
            }

            // The district filter tests the facility's HUYEN_ID, so it works even when the
            // left-joined HUYEN row is missing. It applies only when CAP_ID is 3.
            if (SearchParam.CAP_ID == 3 && SearchParam.HUYEN_ID != 0 && SearchParam.HUYEN_ID != -1)
            {
                queryForList.Append(" AND d.huyen_id = :P_HUYEN_ID_1 ");
                param1.Add("P_HUYEN_ID_1", SearchParam.HUYEN_ID);

                rowCountQuery.Append(" AND d.huyen_id = :P_HUYEN_ID_1 ");
                param2.Add("P_HUYEN_ID_1", SearchParam.HUYEN_ID);
            }

            // The facility filter combines with either level filter. CO_SO_ID 0 or -1 skips it.
            if (SearchParam.CO_SO_ID != 0 && SearchParam.CO_SO_ID != -1)
            {
                queryForList.Append(" AND  d.COSO_ID = :P_COSO_ID_1 ");
                param1.Add("P_COSO_ID_1", SearchParam.CO_SO_ID);
                rowCountQuery.Append(" AND  d.COSO_ID = :P_COSO_ID_1 ");
                param2.Add("P_COSO_ID_1", SearchParam.CO_SO_ID);
            }

            // The status codes mean the same as in the TCMR method: 1 for a null response code or
            // no sync row, 2 for code 0, and 3 for any other code. Other values add no condition.
            if (SearchParam.TRANG_THAI == 1)
            {
                queryForList.Append(" AND b.responsecode is null ");
                rowCountQuery.Append(" AND b.responsecode is null ");
            }
            else if (SearchParam.TRANG_THAI == 2)
            {
                queryForList.Append(" AND b.responsecode = 0 ");
                rowCountQuery.Append(" AND b.responsecode = 0 ");
            }
            else if (SearchParam.TRANG_THAI == 3)
            {
                queryForList.Append(" AND (b.responsecode is not null and b.responsecode <> 0) ");
                rowCountQuery.Append(" AND (b.responsecode is not null and b.responsecode <> 0) ");
            }

            // Trimmed substring match on BILLCODE. Blank input adds no condition.
            if (SearchParam.MA_TIEM_CHUNG_VTPAY != null && SearchParam.MA_TIEM_CHUNG_VTPAY.Trim() != "")
            {
                queryForList.Append(" AND a.billcode like '%'||:billcode||'%'  ");
                param1.Add("billcode", SearchParam.MA_TIEM_CHUNG_VTPAY.Trim());
                rowCountQuery.Append(" AND a.billcode like '%'||:billcode||'%' ");
                param2.Add("billcode", SearchParam.MA_TIEM_CHUNG_VTPAY.Trim());
            }
            if (SearchParam.MA_CONG_TAC_VIEN != null && SearchParam.MA_CONG_TAC_VIEN.Trim() != "")
            {
                queryForList.Append(" AND a.ma_cong_tac_vien like '%'||:ma_cong_tac_vien||'%'  ");
                param1.Add("ma_cong_tac_vien", SearchParam.MA_CONG_TAC_VIEN.Trim());
                rowCountQuery.Append(" AND a.ma_cong_tac_vien like '%'||:ma_cong_tac_vien||'%'  ");
                param2.Add("ma_cong_tac_vien", SearchParam.MA_CONG_TAC_VIEN.Trim());
            }
            // Inclusive start bound from midnight of TU_NGAY. Repeated Adds of the same name
            // replace earlier values.
            if (SearchParam.TU_NGAY != null && SearchParam.TU_NGAY.Trim() != "")
            {
                queryForList.Append(" AND a.ngay_nap >= To_Date(:tu_ngay_1, 'dd/mm/rrrr')");
                param1.Add("tu_ngay_1", SearchParam.TU_NGAY);
                param1.Add("toi_ngay_1", SearchParam.TOI_NGAY);
                rowCountQuery.Append(" AND a.ngay_nap >= To_Date(:tu_ngay_1, 'dd/mm/rrrr')");
                param2.Add("tu_ngay_1", SearchParam.TU_NGAY);
                param2.Add("toi_ngay_1", SearchParam.TOI_NGAY);
            }
            if (SearchParam.TOI_NGAY != null && SearchParam.TOI_NGAY.Trim() != "")
            {
                // Exclusive end bound at the day after TOI_NGAY. The trailing SQL line comment
                // means the next appended text must start on a new line.
                queryForList.Append(" AND a.ngay_nap < To_Date(:toi_ngay_1, 'dd/mm/rrrr') + Interval '1' Day --đủ từ ngày - tới ngày ");
                param1.Add("tu_ngay_1", SearchParam.TU_NGAY);
                param1.Add("toi_ngay_1", SearchParam.TOI_NGAY);
                rowCountQuery.Append(" AND a.ngay_nap < To_Date(:toi_ngay_1, 'dd/mm/rrrr') + Interval '1' Day --đủ từ ngày - tới ngày ");
                param2.Add("tu_ngay_1", SearchParam.TU_NGAY);
                param2.Add("toi_ngay_1", SearchParam.TOI_NGAY);
            }

            // The leading line break ends the possible line comment before the closing parenthesis
            // and the RowNo range. ORDER BY RowNo fixes the output order.
            queryForList.Append(@" 
                        )
                            WHERE RowNo >= :FromRn AND RowNo <= :ToRn ORDER BY RowNo");
            // For example, PageNumber 1 with PageSize 10 gives rows 1 to 10, and PageNumber 2
            // gives rows 11 to 20.
            param1.Add("FromRn", (SearchParam.PageNumber - 1) * SearchParam.PageSize + 1);
            param1.Add("ToRn", SearchParam.PageNumber * SearchParam.PageSize);
            rowCountQuery.Append(@" 
                                )");
            List<BaoCaoGiaoDichDongBo> users = Query<BaoCaoGiaoDichDongBo>(queryForList.ToString(), param1).ToList();
            // The single count(*) row supplies the total for all pages of the filtered TCDV rows.
            int totalCount = QueryFirst<int>(rowCountQuery.ToString(), param2);
            return new DTO.PagedList<BaoCaoGiaoDichDongBo>
            {
                PageNumber = SearchParam.PageNumber,
                PageSize = SearchParam.PageSize,
                DataList = users,
                TotalItem = totalCount
            };
        }

    }
}
