/*
 * Looks up top-up history records in an Oracle database through Dapper and returns them either as
 * one page with a total count or as a full list for export. Each method builds its SQL from a
 * fixed base query, then appends an AND clause and binds a named parameter for each filter the
 * input actually supplies. The paged methods build a matching COUNT query next to the data query,
 * number rows with ROW_NUMBER in an inner query, and keep only the requested row range in an outer
 * query. The export methods apply the same kind of filters but return every matching row, with no
 * count.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Dapper;
using System.Collections.Generic;
using Business.DTO;
using Business.CommonBusiness.DichVuTCDV;


namespace Business.Business.DichVuTCDV
{
	/// <summary>
	/// All queries run on a connection that is created, opened and disposed inside each method
	/// through GetDbConnection from the base class, so no connection or other state is kept between
	/// calls and the methods do not depend on one another.
	/// </summary>
	public class TcdvLichSuNapTienBusiness : GenericBussiness<dynamic>
    {
        /// <summary>
        /// Hàm tìm kiếm thông tin thẻ cào
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public async Task<PagedList<TcdvLichSuNapTienBO>> TimKiem(GetTcdvLichSuNapTienInput input)
        {
            // The data builder and the count builder must receive identical filter clauses, or
            // TotalItem will disagree with the rows that can actually be paged through.
            var sqlBuilder = new StringBuilder();

            var sqlBuilderCount = new StringBuilder();

            // Rows are numbered newest first, and the id breaks ties between equal ngay_nap
            // values. This gives every row a fixed RowNo, so consecutive pages neither overlap nor
            // skip rows when several top-ups share a timestamp.
            sqlBuilder.Append(@"SELECT lich_su_nap_tien_id                             AS LichSuNapTienId,
                                    ma_the_cao                                           AS MaTheCao,
                                    so_seri                                              AS SoSeri,
                                    ngay_nap                                             AS NgayNap,
                                    code                                                 AS Code,
                                    MESSAGE                                              AS MESSAGE,
                                    so_tien                                              AS SoTien,
                                    ten_dang_nhap                                        AS TenDangNhap,
                                    ma_cong_tac_vien                                     AS MaCongTacVien,
                                    ROW_NUMBER() OVER(ORDER BY ngay_nap DESC, lich_su_nap_tien_id DESC) AS RowNo
                                FROM tcdv_lich_su_nap_tien lsnt
                                WHERE 1         = 1");
            // The count query has no ROW_NUMBER and no range filter. It counts every row that
            // matches the filters, which is the total across all pages.
            sqlBuilderCount.Append(@"SELECT COUNT(*)
                                FROM tcdv_lich_su_nap_tien lsnt
                                WHERE 1         = 1");
            // Two parameter sets are kept because only the data query binds FromRn and ToRn. Each
            // filter therefore has to be added to both sets under the same name.
            var parameters = new DynamicParameters();
            var countParameters = new DynamicParameters();

            //Theo mã thẻ cào
            if (!string.IsNullOrWhiteSpace(input.MaTheCao))
            {
                // This is an exact match, not a pattern match, on the trimmed card code.
                // Whitespace-only input is treated as absent and adds no clause.
                sqlBuilder.Append(" AND ma_the_cao = :MaTheCao");
                sqlBuilderCount.Append(" AND ma_the_cao = :MaTheCao");
                parameters.Add("MaTheCao", input.MaTheCao.Trim());
                countParameters.Add("MaTheCao", input.MaTheCao.Trim());
            }

            //Theo số seri
            if (!string.IsNullOrWhiteSpace(input.SoSeri))
            {
                sqlBuilder.Append(" AND so_seri     = :SoSeri");
                sqlBuilderCount.Append(" AND so_seri     = :SoSeri");
                parameters.Add("SoSeri", input.SoSeri.Trim());
                countParameters.Add("SoSeri", input.SoSeri.Trim());
            }



            //Theo ngày nạp
            if (!string.IsNullOrWhiteSpace(input.NgayNapTuNgay))
            {
                // The start date is a string in dd/mm/yyyy form that Oracle's to_date turns into
                // midnight of that day, so records from the whole start day are included.
                sqlBuilder.Append(" AND ngay_nap   >= to_date(:TuNgay, 'dd/mm/yyyy')");
                sqlBuilderCount.Append(" AND ngay_nap   >= to_date(:TuNgay, 'dd/mm/yyyy')");
                parameters.Add("TuNgay", input.NgayNapTuNgay.Trim());
                countParameters.Add("TuNgay", input.NgayNapTuNgay.Trim());
            }

            if (!string.IsNullOrWhiteSpace(input.NgayNapToiNgay))
            {
                // Adding 1 to the to_date result moves the bound to midnight of the next day, and
                // the strict less-than then keeps every record up to the end of the given end day,
                // whatever its time of day.
                sqlBuilder.Append(" AND ngay_nap    < to_date(:ToiNgay, 'dd/mm/yyyy') + 1");
                sqlBuilderCount.Append(" AND ngay_nap    < to_date(:ToiNgay, 'dd/mm/yyyy') + 1");
                parameters.Add("ToiNgay", input.NgayNapToiNgay.Trim());
                countParameters.Add("ToiNgay", input.NgayNapToiNgay.Trim());
            }


            // The filtered and numbered query becomes an inline view, so RowNo is assigned only
            // after all WHERE filters are applied. The outer range then picks one page from the
            // filtered set.
            var sql = "SELECT * FROM (" + sqlBuilder + ") p WHERE p.RowNo >= :FromRn AND p.RowNo <= :ToRn";

            // For PageNumber 3 and PageSize 20, FromRn is 2*20+1 = 41 and ToRn is 60, so rows 41
            // to 60 are returned. For PageNumber 0 and PageSize 10, the range is -9 to 0, which
            // matches no row and yields an empty page.
            parameters.Add("FromRn", (input.PageNumber - 1) * input.PageSize + 1);
            parameters.Add("ToRn", input.PageNumber * input.PageSize);

            var countQuery = sqlBuilderCount.ToString();

            // The using block disposes the connection even if a query throws, so the explicit
            // Close only matters on the success path.
            using (var connection = GetDbConnection())
            {
                connection.Open();

                // The data query and the count query are awaited one after the other on the same
                // open connection. They are not run concurrently.
                var result = await connection.QueryAsync<TcdvLichSuNapTienBO>(sql, parameters);

                // COUNT(*) always returns exactly one row, so the default of 0 is only reached if
                // no row comes back at all.
                var total = await connection.QueryFirstOrDefaultAsync<int>(countQuery, countParameters);

                connection.Close();

                // PageNumber and PageSize are echoed from the input rather than corrected, so a
                // caller sees the values it asked for even when the page is empty.
                return new PagedList<TcdvLichSuNapTienBO>
                {
                    TotalItem = total,
                    PageNumber = input.PageNumber,
                    PageSize = input.PageSize,
                    DataList = result.ToList()
                };
            }
        }


        /// <summary>
        /// Hàm tìm kiếm thông tin nạp tiền vtpay
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public async Task<PagedList<TcdvLichSuNapTienBO>> TimKiemLichSuNapVTPay(GetTcdvLichSuNapTienInput input)
        {
            var sqlBuilder = new StringBuilder();

            var sqlBuilderCount = new StringBuilder();

            // This path reads the TCDV wallet table and keeps only rows with error code '00', so
            // the MESSAGE column always evaluates to 'Thành công' here. The inner joins drop any
            // top-up whose agent or facility row is missing. TENDANGNHAP is a constant literal
            // because no user table is joined.
            sqlBuilder.Append(@"  SELECT 
                                          nt.ID  AS LichSuNapTienId,
                                          nt.CUST_MSISDN as SoDienThoai,
                                          nt.BILLCODE as BillCode,
                                          nt.NGAY_NAP AS NgayNap,
                                          TO_CHAR(nt.NGAY_NAP,'dd/MM/yyyy hh24:mi') AS NgayGioNapSTR,
                                          nt.ERROR_CODE as CODE,
                                          Case when nt.ERROR_CODE = '00' then 'Thành công' else 'Không thành công' end as MESSAGE,
                                          nt.AMOUNT as SoTien,
                                         -- nd.TENDANGNHAP,
                                        '' TENDANGNHAP,
                                          nt.MA_CONG_TAC_VIEN as MaCongTacVien,
                                          cs.TENCOSO as TenCoSo,
                                          ROW_NUMBER() OVER(ORDER BY nt.ngay_nap DESC, nt.ID DESC) AS RowNo
                                        FROM TCDV_LICH_SU_NAP_TIEN_VTPAY nt
                                        JOIN TCDV_DAI_LY dl on nt.DAI_LY_ID = dl.DAI_LY_ID
                                        JOIN COSOTIEMCHUNG cs on dl.CO_SO_ID = cs.COSO_ID
                                        --JOIN DM_NGUOIDUNG nd on cs.COSO_ID = nd.COSO_ID
                                    WHERE nt.ERROR_CODE = '00' ");

            // The count query repeats both inner joins so that rows dropped by a missing agent or
            // facility are also left out of the total.
            sqlBuilderCount.Append(@"SELECT COUNT(*)
                                FROM TCDV_LICH_SU_NAP_TIEN_VTPAY nt
                                JOIN TCDV_DAI_LY dl on nt.DAI_LY_ID = dl.DAI_LY_ID
                                JOIN COSOTIEMCHUNG cs on dl.CO_SO_ID = cs.COSO_ID
                                WHERE nt.ERROR_CODE = '00' ");
            var parameters = new DynamicParameters();
            var countParameters = new DynamicParameters();

            if (!string.IsNullOrWhiteSpace(input.SoDienThoai))
            {
                // Both sides are upper-cased and the input is wrapped in % signs, so this is a
                // case-insensitive substring match. For example, input "abc" becomes the pattern
                // "%ABC%" and matches any phone number containing it.
                sqlBuilder.Append(" AND UPPER(nt.CUST_MSISDN) like :SoDienThoai ");
                sqlBuilderCount.Append(" AND UPPER(nt.CUST_MSISDN) like :SoDienThoai ");
                parameters.Add("SoDienThoai", $"%{input.SoDienThoai.ToUpper()}%");
                countParameters.Add("SoDienThoai", $"%{input.SoDienThoai.ToUpper()}%");
            }

            if (!string.IsNullOrWhiteSpace(input.BillCode))
            {
                // BillCode uses the same case-insensitive substring matching as the phone filter,
                // bound under the name BILLCODE.
                sqlBuilder.Append(" AND UPPER(nt.BILLCODE) like :BILLCODE ");
                sqlBuilderCount.Append(" AND UPPER(nt.BILLCODE) like :BILLCODE ");
                parameters.Add("BILLCODE", $"%{input.BillCode.ToUpper()}%");
                countParameters.Add("BILLCODE", $"%{input.BillCode.ToUpper()}%");
            }

            if (!string.IsNullOrWhiteSpace(input.NgayNapTuNgay))
            {
                sqlBuilder.Append(" AND nt.ngay_nap   >= to_date(:TuNgay, 'dd/mm/yyyy')");
                sqlBuilderCount.Append(" AND nt.ngay_nap   >= to_date(:TuNgay, 'dd/mm/yyyy')");
                parameters.Add("TuNgay", input.NgayNapTuNgay.Trim());
                countParameters.Add("TuNgay", input.NgayNapTuNgay.Trim());
            }

            if (!string.IsNullOrWhiteSpace(input.NgayNapToiNgay))
            {
                sqlBuilder.Append(" AND nt.ngay_nap    < to_date(:ToiNgay, 'dd/mm/yyyy') + 1");
                sqlBuilderCount.Append(" AND nt.ngay_nap    < to_date(:ToiNgay, 'dd/mm/yyyy') + 1");
                parameters.Add("ToiNgay", input.NgayNapToiNgay.Trim());
                countParameters.Add("ToiNgay", input.NgayNapToiNgay.Trim());
            }

      

            // Paging works as in TimKiem. RowNo is computed after the '00' filter and all optional
            // filters, so the page range applies only to successful top-ups.
            var sql = "SELECT * FROM (" + sqlBuilder + ") p WHERE p.RowNo >= :FromRn AND p.RowNo <= :ToRn";

            parameters.Add("FromRn", (input.PageNumber - 1) * input.PageSize + 1);
            parameters.Add("ToRn", input.PageNumber * input.PageSize);

            var countQuery = sqlBuilderCount.ToString();

            using (var connection = GetDbConnection())
            {
                connection.Open();

                var result = await connection.QueryAsync<TcdvLichSuNapTienBO>(sql, parameters);

                var total = await connection.QueryFirstOrDefaultAsync<int>(countQuery, countParameters);

                connection.Close();

                return new PagedList<TcdvLichSuNapTienBO>
                {
                    TotalItem = total,
                    PageNumber = input.PageNumber,
                    PageSize = input.PageSize,
                    DataList = result.ToList()
                };
            }
        }

        /// <summary>
        /// Export variant of TimKiemLichSuNapVTPay. It is synchronous, has no paging and no count
        /// query, and returns every successful TCDV top-up that matches the same phone, bill code
        /// and date filters.
        /// </summary>
        public List<TcdvLichSuNapTienBO> XuatExcelLichSuNapVTPay(GetTcdvLichSuNapTienInput input)
        {
            var sqlBuilder = new StringBuilder();

            // RowNo is still computed in this query, but nothing filters on it. Every matching row
            // is returned regardless of its number.
            sqlBuilder.Append(@"  SELECT 
                                          nt.ID  AS LichSuNapTienId,
                                          nt.CUST_MSISDN as SoDienThoai,
                                          nt.BILLCODE as BillCode,
                                          nt.NGAY_NAP AS NgayNap,
                                          TO_CHAR(nt.NGAY_NAP,'dd/MM/yyyy hh24:mi') AS NgayGioNapSTR,
                                          nt.ERROR_CODE as CODE,
                                          Case when nt.ERROR_CODE = '00' then 'Thành công' else 'Không thành công' end as MESSAGE,
                                          nt.AMOUNT as SoTien,
                                        --  nd.TENDANGNHAP,
                                          '' TENDANGNHAP,
                                          cs.TENCOSO as TenCoSo,
                                          nt.MA_CONG_TAC_VIEN as MaCongTacVien,
                                          ROW_NUMBER() OVER(ORDER BY nt.ngay_nap DESC, nt.ID DESC) AS RowNo
                                        FROM TCDV_LICH_SU_NAP_TIEN_VTPAY nt
                                        JOIN TCDV_DAI_LY dl on nt.DAI_LY_ID = dl.DAI_LY_ID
                                        JOIN COSOTIEMCHUNG cs on dl.CO_SO_ID = cs.COSO_ID
                                     --    JOIN DM_NGUOIDUNG nd on cs.COSO_ID = nd.COSO_ID
                                    WHERE nt.ERROR_CODE = '00' ");

            // A single parameter set is enough because this method runs only one query.
            var parameters = new DynamicParameters();

            if (!string.IsNullOrWhiteSpace(input.SoDienThoai))
            {
                sqlBuilder.Append(" AND UPPER(nt.CUST_MSISDN) like :SoDienThoai ");
                parameters.Add("SoDienThoai", $"%{input.SoDienThoai.ToUpper()}%");
            }

            if (!string.IsNullOrWhiteSpace(input.BillCode))
            {
                sqlBuilder.Append(" AND UPPER(nt.BILLCODE) like :BILLCODE ");
                parameters.Add("BILLCODE", $"%{input.BillCode.ToUpper()}%");
            }

            if (!string.IsNullOrWhiteSpace(input.NgayNapTuNgay))
            {
                sqlBuilder.Append(" AND nt.ngay_nap   >= to_date(:TuNgay, 'dd/mm/yyyy')");
                parameters.Add("TuNgay", input.NgayNapTuNgay.Trim());
            }

            if (!string.IsNullOrWhiteSpace(input.NgayNapToiNgay))
            {
                sqlBuilder.Append(" AND nt.ngay_nap    < to_date(:ToiNgay, 'dd/mm/yyyy') + 1");
                parameters.Add("ToiNgay", input.NgayNapToiNgay.Trim());
            }


            using (var connection = GetDbConnection())
            {
                connection.Open();

                // The synchronous Query is materialised with ToList before the connection is
                // closed, so the returned list does not depend on the connection staying open.
                var result = connection.Query<TcdvLichSuNapTienBO>(sqlBuilder.ToString(), parameters).ToList();

                connection.Close();

                return result;
            }
        }

        /// <summary>
        /// Pages successful wallet top-ups from the TCMR_ table. It can optionally be limited to
        /// one agent, and it joins one login of the facility from DM_NGUOIDUNG to fill TENDANGNHAP,
        /// so a facility with several users still yields one row for each top-up.
        /// </summary>
        public async Task<PagedList<TcdvLichSuNapTienBO>> TimKiemLichSuNapVTPay_TCMR(GetTcdvLichSuNapTienInput input, Decimal? DaiLyId)
        {
            var sqlBuilder = new StringBuilder();
            // pak is 1 and is used only as a multiplier in the agent check further down.
            var pak = 1;
            var sqlBuilderCount = new StringBuilder();

            // The grouped subquery reduces DM_NGUOIDUNG to one row per facility, taking the
            // alphabetically smallest TENDANGNHAP. Because it is an inner join, top-ups from a
            // facility that has no user rows are left out of both the page and the count.
            sqlBuilder.Append(@"  SELECT 
                                          nt.ID  AS LichSuNapTienId,
                                          nt.CUST_MSISDN as SoDienThoai,
                                          nt.BILLCODE as BillCode,
                                          nt.NGAY_NAP AS NgayNap,
                                          TO_CHAR(nt.NGAY_NAP,'dd/MM/yyyy hh24:mi') AS NgayGioNapSTR,
                                          nt.ERROR_CODE as CODE,
                                          Case when nt.ERROR_CODE = '00' then 'Thành công' else 'Không thành công' end as MESSAGE,
                                          nt.AMOUNT as SoTien,
                                          nd.TENDANGNHAP,
                                          cs.TENCOSO as TenCoSo,
                                          nt.MA_CONG_TAC_VIEN as MaCongTacVien,
                                          ROW_NUMBER() OVER(ORDER BY nt.ngay_nap DESC, nt.ID DESC) AS RowNo
                                        FROM TCMR_LICH_SU_NAP_TIEN_VTPAY nt
                                        JOIN DAI_LY dl on nt.DAI_LY_ID = dl.DAI_LY_ID
                                        JOIN COSOTIEMCHUNG cs on dl.CO_SO_ID = cs.COSO_ID
                                        JOIN (SELECT COSO_ID, MIN(TENDANGNHAP) TENDANGNHAP FROM DM_NGUOIDUNG GROUP BY COSO_ID) nd on cs.COSO_ID = nd.COSO_ID
                                    WHERE nt.ERROR_CODE = '00' ");

            // The count repeats the grouped user join so that facilities without users are
            // excluded from the total in the same way as from the data query.
            sqlBuilderCount.Append(@"SELECT COUNT(*)
                                FROM TCMR_LICH_SU_NAP_TIEN_VTPAY nt
                                JOIN DAI_LY dl on nt.DAI_LY_ID = dl.DAI_LY_ID
                                JOIN COSOTIEMCHUNG cs on dl.CO_SO_ID = cs.COSO_ID
                                JOIN (SELECT COSO_ID, MIN(TENDANGNHAP) TENDANGNHAP FROM DM_NGUOIDUNG GROUP BY COSO_ID) nd on cs.COSO_ID = nd.COSO_ID
                                WHERE nt.ERROR_CODE = '00' ");
            var parameters = new DynamicParameters();
            var countParameters = new DynamicParameters();

            if (!string.IsNullOrWhiteSpace(input.SoDienThoai))
            {
                sqlBuilder.Append(" AND UPPER(nt.CUST_MSISDN) like :SoDienThoai ");
                sqlBuilderCount.Append(" AND UPPER(nt.CUST_MSISDN) like :SoDienThoai ");
                parameters.Add("SoDienThoai", $"%{input.SoDienThoai.ToUpper()}%");
                countParameters.Add("SoDienThoai", $"%{input.SoDienThoai.ToUpper()}%");
            }

            if (!string.IsNullOrWhiteSpace(input.BillCode))
            {
                sqlBuilder.Append(" AND UPPER(nt.BILLCODE) like :BILLCODE ");
                sqlBuilderCount.Append(" AND UPPER(nt.BILLCODE) like :BILLCODE ");
                parameters.Add("BILLCODE", $"%{input.BillCode.ToUpper()}%");
                countParameters.Add("BILLCODE", $"%{input.BillCode.ToUpper()}%");
            }

            if (!string.IsNullOrWhiteSpace(input.NgayNapTuNgay))
            {
                sqlBuilder.Append(" AND nt.ngay_nap   >= to_date(:TuNgay, 'dd/mm/yyyy')");
                sqlBuilderCount.Append(" AND nt.ngay_nap   >= to_date(:TuNgay, 'dd/mm/yyyy')");
                parameters.Add("TuNgay", input.NgayNapTuNgay.Trim());
                countParameters.Add("TuNgay", input.NgayNapTuNgay.Trim());
            }

            if (!string.IsNullOrWhiteSpace(input.NgayNapToiNgay))
            {
                sqlBuilder.Append(" AND nt.ngay_nap    < to_date(:ToiNgay, 'dd/mm/yyyy') + 1");
                sqlBuilderCount.Append(" AND nt.ngay_nap    < to_date(:ToiNgay, 'dd/mm/yyyy') + 1");
                parameters.Add("ToiNgay", input.NgayNapToiNgay.Trim());
                countParameters.Add("ToiNgay", input.NgayNapToiNgay.Trim());
            }

            // DaiLyId is nullable. Multiplying it by pak (1) leaves the value unchanged, a null
            // value lifts to null, and null > 0 is false. So a null, zero or negative id adds no
            // agent filter, and only a positive id restricts results to that agent.
            if (DaiLyId * pak > 0)
            {
                sqlBuilder.Append(" AND dl.DAI_LY_ID   = :DAI_LY_ID ");
                sqlBuilderCount.Append(" AND dl.DAI_LY_ID   = :DAI_LY_ID ");
                parameters.Add("DAI_LY_ID", DaiLyId);
                countParameters.Add("DAI_LY_ID", DaiLyId);
            }


            // This ORDER BY sits inside the inline view. Which rows fall on a page is decided by
            // RowNo from the ROW_NUMBER window, not by this clause.
            sqlBuilder.Append(" Order by nt.NGAY_NAP DESC ");

            var sql = "SELECT * FROM (" + sqlBuilder + ") p WHERE p.RowNo >= :FromRn AND p.RowNo <= :ToRn";

            // The range arithmetic is the same as in TimKiem. For example, page 2 of size 50 gives
            // rows 51 to 100.
            parameters.Add("FromRn", (input.PageNumber - 1) * input.PageSize + 1);
            parameters.Add("ToRn", input.PageNumber * input.PageSize);

            var countQuery = sqlBuilderCount.ToString();

            using (var connection = GetDbConnection())
            {
                connection.Open();

                var result = await connection.QueryAsync<TcdvLichSuNapTienBO>(sql, parameters);

                var total = await connection.QueryFirstOrDefaultAsync<int>(countQuery, countParameters);

                connection.Close();

                return new PagedList<TcdvLichSuNapTienBO>
                {
                    TotalItem = total,
                    PageNumber = input.PageNumber,
                    PageSize = input.PageSize,
                    DataList = result.ToList()
                };
            }
        }

        /// <summary>
        /// Paged search of TCMR wallet top-ups by region, with a payment status switch. Unlike the
        /// other VTPay searches, the base query has no error code filter, so failed top-ups appear
        /// unless TrangThai narrows the results.
        /// </summary>
        public async Task<PagedList<TcdvLichSuNapTienBO>> TimKiemLichSuNapVTPay_TCMR_TheoDiaBan(GetTcdvLichSuNapTienInput input, Decimal? DaiLyId)
        {
            var sqlBuilder = new StringBuilder();
            // pco is 1 and serves only as the multiplier in the agent check, which works the same
            // way as in TimKiemLichSuNapVTPay_TCMR.
            var pco = 1;
            var sqlBuilderCount = new StringBuilder();

            // The base WHERE 1 = 1 lets every optional clause start with AND. Because no error
            // code is fixed here, MESSAGE can evaluate to either text depending on each row.
            // TENDANGNHAP is a constant because the user join is not used.
            sqlBuilder.Append(@"  SELECT 
                                          nt.ID  AS LichSuNapTienId,
                                          nt.CUST_MSISDN as SoDienThoai,
                                          nt.BILLCODE as BillCode,
                                          nt.NGAY_NAP AS NgayNap,
                                          TO_CHAR(nt.NGAY_NAP,'dd/MM/yyyy hh24:mi') AS NgayGioNapSTR,
                                          nt.ERROR_CODE as CODE,
                                          Case when nt.ERROR_CODE = '00' then 'Thành công' else 'Không thành công' end as MESSAGE,
                                          nt.AMOUNT as SoTien,
                                        --  nd.TENDANGNHAP,
                                          '' TENDANGNHAP,
                                          cs.TENCOSO as TenCoSo,
                                          nt.MA_CONG_TAC_VIEN as MaCongTacVien,
                                          ROW_NUMBER() OVER(ORDER BY nt.ngay_nap DESC, nt.ID DESC) AS RowNo
                                        FROM TCMR_LICH_SU_NAP_TIEN_VTPAY nt
                                        JOIN DAI_LY dl on nt.DAI_LY_ID = dl.DAI_LY_ID
                                        JOIN COSOTIEMCHUNG cs on dl.CO_SO_ID = cs.COSO_ID
                                     --   JOIN DM_NGUOIDUNG nd on cs.COSO_ID = nd.COSO_ID
                                    WHERE 1 = 1 ");

            // Like the data query, the count joins only agent and facility. Both therefore drop
            // the same rows whose agent or facility is missing.
            sqlBuilderCount.Append(@"SELECT COUNT(*)
                                FROM TCMR_LICH_SU_NAP_TIEN_VTPAY nt
                                JOIN DAI_LY dl on nt.DAI_LY_ID = dl.DAI_LY_ID
                                JOIN COSOTIEMCHUNG cs on dl.CO_SO_ID = cs.COSO_ID
                                WHERE 1 = 1 ");

            var parameters = new DynamicParameters();
            var countParameters = new DynamicParameters();

            // Each region level filters on the facility row and is skipped when its id is zero or
            // negative. The levels combine with AND. For example, TinhId 5 with HuyenId 0 and XaId
            // 0 filters by province only.
            if (input.TinhId > 0)
            {
                sqlBuilder.Append(" AND cs.TINH_ID = :TinhId ");
                sqlBuilderCount.Append(" AND cs.TINH_ID = :TinhId ");
                parameters.Add("TinhId", input.TinhId);
                countParameters.Add("TinhId", input.TinhId);
            }

            if (input.HuyenId > 0)
            {
                sqlBuilder.Append(" AND cs.HUYEN_ID = :HuyenId ");
                sqlBuilderCount.Append(" AND cs.HUYEN_ID = :HuyenId ");
                parameters.Add("HuyenId", input.HuyenId);
                countParameters.Add("HuyenId", input.HuyenId);
            }

            if (input.XaId > 0)
            {
                sqlBuilder.Append(" AND cs.XA_ID = :XaId ");
                sqlBuilderCount.Append(" AND cs.XA_ID = :XaId ");
                parameters.Add("XaId", input.XaId);
                countParameters.Add("XaId", input.XaId);
            }

            // TrangThai 1 requires both a '00' error code and a PAYMENT_STATUS equal to the bound
            // value 1.
            if (input.TrangThai == 1)
            {
                sqlBuilder.Append(" AND nt.ERROR_CODE = '00' AND nt.PAYMENT_STATUS = :TrangThai ");
                sqlBuilderCount.Append(" AND nt.ERROR_CODE = '00' AND nt.PAYMENT_STATUS = :TrangThai ");
                parameters.Add("TrangThai", input.TrangThai);
                countParameters.Add("TrangThai", input.TrangThai);
            }

            // TrangThai 2 selects rows with no payment status and binds no parameter. It does not
            // filter on error code, so both successful and failed top-ups can appear. Any value
            // other than 1 or 2 adds no status clause at all.
            if (input.TrangThai == 2)
            {
                sqlBuilder.Append(" AND nt.PAYMENT_STATUS is null ");
                sqlBuilderCount.Append(" AND nt.PAYMENT_STATUS is null ");
            }

            // The phone and bill code filters use the same case-insensitive substring matching as
            // in the other VTPay searches.
            if (!string.IsNullOrWhiteSpace(input.SoDienThoai))
            {
                sqlBuilder.Append(" AND UPPER(nt.CUST_MSISDN) like :SoDienThoai ");
                sqlBuilderCount.Append(" AND UPPER(nt.CUST_MSISDN) like :SoDienThoai ");
                parameters.Add("SoDienThoai", $"%{input.SoDienThoai.ToUpper()}%");
                countParameters.Add("SoDienThoai", $"%{input.SoDienThoai.ToUpper()}%");
            }

            if (!string.IsNullOrWhiteSpace(input.BillCode))
            {
                sqlBuilder.Append(" AND UPPER(nt.BILLCODE) like :BILLCODE ");
                sqlBuilderCount.Append(" AND UPPER(nt.BILLCODE) like :BILLCODE ");
                parameters.Add("BILLCODE", $"%{input.BillCode.ToUpper()}%");
                countParameters.Add("BILLCODE", $"%{input.BillCode.ToUpper()}%");
            }

            if (!string.IsNullOrWhiteSpace(input.NgayNapTuNgay))
            {
                sqlBuilder.Append(" AND nt.ngay_nap   >= to_date(:TuNgay, 'dd/mm/yyyy')");
                sqlBuilderCount.Append(" AND nt.ngay_nap   >= to_date(:TuNgay, 'dd/mm/yyyy')");
                parameters.Add("TuNgay", input.NgayNapTuNgay.Trim());
                countParameters.Add("TuNgay", input.NgayNapTuNgay.Trim());
            }

            if (!string.IsNullOrWhiteSpace(input.NgayNapToiNgay))
            {
                sqlBuilder.Append(" AND nt.ngay_nap    < to_date(:ToiNgay, 'dd/mm/yyyy') + 1");
                sqlBuilderCount.Append(" AND nt.ngay_nap    < to_date(:ToiNgay, 'dd/mm/yyyy') + 1");
                parameters.Add("ToiNgay", input.NgayNapToiNgay.Trim());
                countParameters.Add("ToiNgay", input.NgayNapToiNgay.Trim());
            }

            // A null or non-positive DaiLyId leaves out the agent clause, so the results cover
            // every agent within the selected region.
            if (DaiLyId * pco > 0)
            {
                sqlBuilder.Append(" AND dl.DAI_LY_ID   = :DAI_LY_ID ");
                sqlBuilderCount.Append(" AND dl.DAI_LY_ID   = :DAI_LY_ID ");
                parameters.Add("DAI_LY_ID", DaiLyId);
                countParameters.Add("DAI_LY_ID", DaiLyId);
            }


            // As in the other TCMR search, page membership comes from RowNo, and this inner ORDER
            // BY does not decide which rows fall on a page.
            sqlBuilder.Append(" Order by nt.NGAY_NAP DESC ");

            // The page range is applied after the region, status, text, date and agent filters.
            // TotalItem comes from the count query carrying the same clauses.
            var sql = "SELECT * FROM (" + sqlBuilder + ") p WHERE p.RowNo >= :FromRn AND p.RowNo <= :ToRn";

            parameters.Add("FromRn", (input.PageNumber - 1) * input.PageSize + 1);
            parameters.Add("ToRn", input.PageNumber * input.PageSize);

            var countQuery = sqlBuilderCount.ToString();

            using (var connection = GetDbConnection())
            {
                connection.Open();

                var result = await connection.QueryAsync<TcdvLichSuNapTienBO>(sql, parameters);

                var total = await connection.QueryFirstOrDefaultAsync<int>(countQuery, countParameters);

                connection.Close();

                return new PagedList<TcdvLichSuNapTienBO>
                {
                    TotalItem = total,
                    PageNumber = input.PageNumber,
                    PageSize = input.PageSize,
                    DataList = result.ToList()
                };
            }
        }


        /// <summary>
        /// Unpaged export matching TimKiemLichSuNapVTPay_TCMR_TheoDiaBan. It applies the same set
        /// of filters, appended in a different order, which does not change the result, and it
        /// returns all matching rows at once.
        /// </summary>
        public List<TcdvLichSuNapTienBO> XuatExcelLichSuNapVTPay_TCMR_TheoDiaBan(GetTcdvLichSuNapTienInput input, Decimal? DaiLyId)
        {
            var pco = 1;
            var sqlBuilder = new StringBuilder();

            // This query computes no RowNo because nothing is paged. Like the paged version, it
            // fixes no error code, so TrangThai alone decides whether failed top-ups are exported.
            sqlBuilder.Append(@"  SELECT 
                                          nt.ID  AS LichSuNapTienId,
                                          nt.CUST_MSISDN as SoDienThoai,
                                          nt.BILLCODE as BillCode,
                                          nt.NGAY_NAP AS NgayNap,
                                          TO_CHAR(nt.NGAY_NAP,'dd/MM/yyyy hh24:mi') AS NgayGioNapSTR,
                                          nt.ERROR_CODE as CODE,
                                          Case when nt.ERROR_CODE = '00' then 'Thành công' else 'Không thành công' end as MESSAGE,
                                          nt.AMOUNT as SoTien,
                                          '' TENDANGNHAP,                                          
                                        --nd.TENDANGNHAP,
                                          cs.TENCOSO as TenCoSo,
                                          nt.MA_CONG_TAC_VIEN as MaCongTacVien
                                        FROM TCMR_LICH_SU_NAP_TIEN_VTPAY nt
                                        JOIN DAI_LY dl on nt.DAI_LY_ID = dl.DAI_LY_ID
                                        JOIN COSOTIEMCHUNG cs on dl.CO_SO_ID = cs.COSO_ID
                                     --   JOIN DM_NGUOIDUNG nd on cs.COSO_ID = nd.COSO_ID
                                    WHERE 1 = 1 ");

            var parameters = new DynamicParameters();

            if (input.TinhId > 0)
            {
                sqlBuilder.Append(" AND cs.TINH_ID = :TinhId ");
                parameters.Add("TinhId", input.TinhId);
            }

            if (input.HuyenId > 0)
            {
                sqlBuilder.Append(" AND cs.HUYEN_ID = :HuyenId ");
                parameters.Add("HuyenId", input.HuyenId);
            }

            if (input.XaId > 0)
            {
                sqlBuilder.Append(" AND cs.XA_ID = :XaId ");
                parameters.Add("XaId", input.XaId);
            }

            // TrangThai 1 and 2 behave exactly as in the paged method, and any other value exports
            // rows of every status.
            if (input.TrangThai == 1)
            {
                sqlBuilder.Append(" AND nt.ERROR_CODE = '00' AND nt.PAYMENT_STATUS = :TrangThai ");
                parameters.Add("TrangThai", input.TrangThai);
            }

            if (input.TrangThai == 2)
            {
                sqlBuilder.Append(" AND nt.PAYMENT_STATUS is null ");
            }

            if (!string.IsNullOrWhiteSpace(input.NgayNapTuNgay))
            {
                sqlBuilder.Append(" AND nt.ngay_nap   >= to_date(:TuNgay, 'dd/mm/yyyy')");
                parameters.Add("TuNgay", input.NgayNapTuNgay.Trim());
            }

            if (!string.IsNullOrWhiteSpace(input.NgayNapToiNgay))
            {
                sqlBuilder.Append(" AND nt.ngay_nap    < to_date(:ToiNgay, 'dd/mm/yyyy') + 1");
                parameters.Add("ToiNgay", input.NgayNapToiNgay.Trim());
            }

            if (!string.IsNullOrWhiteSpace(input.SoDienThoai))
            {
                sqlBuilder.Append(" AND UPPER(nt.CUST_MSISDN) like :SoDienThoai ");
                parameters.Add("SoDienThoai", $"%{input.SoDienThoai.ToUpper()}%");
            }

            if (!string.IsNullOrWhiteSpace(input.BillCode))
            {
                sqlBuilder.Append(" AND UPPER(nt.BILLCODE) like :BILLCODE ");
                parameters.Add("BILLCODE", $"%{input.BillCode.ToUpper()}%");
            }

            // As elsewhere, the agent clause is added only for a positive DaiLyId, so null or zero
            // exports every agent in the selected region.
            if (DaiLyId * pco > 0)
            {
                sqlBuilder.Append(" AND dl.DAI_LY_ID   = :DAI_LY_ID ");
                parameters.Add("DAI_LY_ID", DaiLyId);
            }

            // Here the ORDER BY is the outermost clause, so the exported list really is sorted
            // newest first. Rows with equal timestamps keep no defined order among themselves.
            sqlBuilder.Append(" Order by nt.NGAY_NAP DESC ");

            using (var connection = GetDbConnection())
            {
                connection.Open();

                var result = connection.Query<TcdvLichSuNapTienBO>(sqlBuilder.ToString(), parameters).ToList();

                connection.Close();

                return result;
            }
        }

        /// <summary>
        /// Full export of successful TCMR_ wallet top-ups, with no region or status filters.
        /// One login of the facility is joined from DM_NGUOIDUNG, so each top-up gives one row.
        /// </summary>
        public List<TcdvLichSuNapTienBO> XuatExcelLichSuNapVTPay_TCMR(GetTcdvLichSuNapTienInput input, Decimal? DaiLyId)
        {
            // tp is 1 and acts only as the multiplier in the agent check below, with the same null
            // and non-positive behaviour as pak and pco.
            var tp = 1;
            var sqlBuilder = new StringBuilder();

            // Error code '00' is fixed in the base query, so only successful top-ups are exported,
            // and MESSAGE is always 'Thành công'. The grouped user join supplies one login per
            // facility and drops top-ups from facilities that have no users.
            sqlBuilder.Append(@"  SELECT 
                                          nt.ID  AS LichSuNapTienId,
                                          nt.CUST_MSISDN as SoDienThoai,
                                          nt.BILLCODE as BillCode,
                                          nt.NGAY_NAP AS NgayNap,
                                          TO_CHAR(nt.NGAY_NAP,'dd/MM/yyyy hh24:mi') AS NgayGioNapSTR,
                                          nt.ERROR_CODE as CODE,
                                          Case when nt.ERROR_CODE = '00' then 'Thành công' else 'Không thành công' end as MESSAGE,
                                          nt.AMOUNT as SoTien,
                                          nd.TENDANGNHAP,
                                          cs.TENCOSO as TenCoSo,
                                          nt.MA_CONG_TAC_VIEN as MaCongTacVien
                                        FROM TCMR_LICH_SU_NAP_TIEN_VTPAY nt
                                        JOIN DAI_LY dl on nt.DAI_LY_ID = dl.DAI_LY_ID
                                        JOIN COSOTIEMCHUNG cs on dl.CO_SO_ID = cs.COSO_ID
                                        JOIN (SELECT COSO_ID, MIN(TENDANGNHAP) TENDANGNHAP FROM DM_NGUOIDUNG GROUP BY COSO_ID) nd on cs.COSO_ID = nd.COSO_ID
                                    WHERE nt.ERROR_CODE = '00' ");

            var parameters = new DynamicParameters();

            // The date, phone and bill code filters match those of TimKiemLichSuNapVTPay_TCMR, so
            // this export returns the same rows that paged search would list across all of its
            // pages.
            if (!string.IsNullOrWhiteSpace(input.NgayNapTuNgay))
            {
                sqlBuilder.Append(" AND nt.ngay_nap   >= to_date(:TuNgay, 'dd/mm/yyyy')");
                parameters.Add("TuNgay", input.NgayNapTuNgay.Trim());
            }

            if (!string.IsNullOrWhiteSpace(input.NgayNapToiNgay))
            {
                sqlBuilder.Append(" AND nt.ngay_nap    < to_date(:ToiNgay, 'dd/mm/yyyy') + 1");
                parameters.Add("ToiNgay", input.NgayNapToiNgay.Trim());
            }

            if (!string.IsNullOrWhiteSpace(input.SoDienThoai))
            {
                sqlBuilder.Append(" AND UPPER(nt.CUST_MSISDN) like :SoDienThoai ");
                parameters.Add("SoDienThoai", $"%{input.SoDienThoai.ToUpper()}%");
            }

            if (!string.IsNullOrWhiteSpace(input.BillCode))
            {
                sqlBuilder.Append(" AND UPPER(nt.BILLCODE) like :BILLCODE ");
                parameters.Add("BILLCODE", $"%{input.BillCode.ToUpper()}%");
            }

            // A positive DaiLyId limits the export to one agent. A null or non-positive value
            // exports all agents.
            if (DaiLyId * tp > 0)
            {
                sqlBuilder.Append(" AND dl.DAI_LY_ID   = :DAI_LY_ID ");
                parameters.Add("DAI_LY_ID", DaiLyId);
            }

            // This ORDER BY is outermost and applies directly to the returned list, which is why
            // the export does not need a RowNo column.
            sqlBuilder.Append(" Order by nt.NGAY_NAP DESC ");

            using (var connection = GetDbConnection())
            {
                connection.Open();

                // The rows are read and materialised in one synchronous call, and the list is
                // returned after the connection is closed.
                var result = connection.Query<TcdvLichSuNapTienBO>(sqlBuilder.ToString(), parameters).ToList();

                connection.Close();

                return result;
            }
        }

    }
}
