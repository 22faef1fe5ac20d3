/*
 * Reads, pages, exports and updates rows of two Oracle tables with the same column set,
 * tcmr_lich_su_db_bccs_nt_vtpay and tcdv_lich_su_db_bccs_nt_vtpay, and each operation is written
 * once per table. Single-row reads go through the inherited Entity Framework context with an
 * OracleParameter. Updates, searches and exports open their own connection from GetDbConnection
 * and run Dapper. A search builds a filtered SELECT and a matching COUNT in step, numbers the rows
 * newest first and keeps one page by row number; an export runs the same filters with no paging
 * and adds a label for the response code. The methods share no state beyond inherited members, so
 * they can be called in any order.
 */
using Business.CommonBusiness;
using Business.CommonBusiness.DichVuTCDV;
using Business.DTO;
using Model.TCMR;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Dapper;
using Oracle.ManagedDataAccess.Client;

namespace Business.Business.DichVuTCDV
{
    /// <summary>
    /// Each public operation exists as a TCMR copy and a TCDV copy that differ only in the table
    /// name. A change to a column, filter or format therefore has to be made in both copies of
    /// every query, or the two screens will drift apart.
    /// </summary>
    public class LichSuDongBoVTPAYLenBCCSBusiness : GenericBussiness<object>
    {
        /// <summary>
        /// Passes a null Entities to the base constructor. getById and TCDVGetById still read
        /// through the inherited context, and the other methods use the inherited GetDbConnection.
        /// </summary>
        public LichSuDongBoVTPAYLenBCCSBusiness() : base((Entities)null)
        {
        }

        /// <summary>
        /// Loads one row of the TCMR table by primary key and maps it onto
        /// LichSuDongBoVtpayLenBCCSBO by column name. Returns null when no row has that id, so
        /// callers must check before they use the result.
        /// </summary>
        public LichSuDongBoVtpayLenBCCSBO getById(decimal id)
        {
            List<OracleParameter> parameters = new List<OracleParameter>();
            // Dates come back as display text, not DateTime. createdate is formatted in Oracle as
            // dd/MM/yyyy. When saletransdate is longer than nine characters, it is rebuilt from
            // character 9 (two characters), character 6 (two) and character 1 (four), so text
            // shaped like yyyy-MM-dd... becomes dd/MM/yyyy. A null value, or one of nine
            // characters or fewer, passes through unchanged.
            var sqlSelect = @"   SELECT
                                        id,
                                        createusercode,
                                        custname,
                                        companyname,
                                        address,
                                        tin,
                                        telnumber,
                                        transcode,
                                        paymethod,
                                        email,
                                        paymethodtype,
                                        stockmodelcode,
                                        amount,
                                        (case when saletransdate is not null and LENGTH(saletransdate) > 9 then
                                        SUBSTR(saletransdate,9,2) || '/' || SUBSTR(saletransdate,6,2) || '/' || SUBSTR(saletransdate,1,4)
                                        else  saletransdate end ) as saletransdate,
                                        revenueobjectcode,
                                        transtype,
                                        saletranstype,
                                        return,
                                        to_char(createdate, 'dd/MM/yyyy') AS createdate,
                                        responsecode,
                                        transactionid
                                    FROM
                                        tcmr_lich_su_db_bccs_nt_vtpay
                                    WHERE id = :id ";
            // The parameter name must match the :id placeholder in the WHERE clause. Without it
            // the statement fails instead of returning every row.
            parameters.Add(new OracleParameter("id", id));
            // FirstOrDefault takes only the first mapped row. Because id is matched exactly, at
            // most one row is expected, and an empty result gives null.
            var entities = context.Database.SqlQuery<LichSuDongBoVtpayLenBCCSBO>(sqlSelect.ToString(), parameters.ToArray()).FirstOrDefault();
            return entities;
        }

        /// <summary>
        /// Same query and same date reformatting as getById, but it reads the TCDV table. Null
        /// comes back for an unknown id.
        /// </summary>
        public LichSuDongBoVtpayLenBCCSBO TCDVGetById(decimal id)
        {
            List<OracleParameter> parameters = new List<OracleParameter>();
            // The column list and the saletransdate CASE must stay identical to getById, so that
            // both tables fill the BO in the same shape.
            var sqlSelect = @"   SELECT
                                        id,
                                        createusercode,
                                        custname,
                                        companyname,
                                        address,
                                        tin,
                                        telnumber,
                                        transcode,
                                        paymethod,
                                        email,
                                        paymethodtype,
                                        stockmodelcode,
                                        amount,
                                        (case when saletransdate is not null and LENGTH(saletransdate) > 9 then
                                        SUBSTR(saletransdate,9,2) || '/' || SUBSTR(saletransdate,6,2) || '/' || SUBSTR(saletransdate,1,4)
                                        else  saletransdate end ) as saletransdate,
                                        revenueobjectcode,
                                        transtype,
                                        saletranstype,
                                        return,
                                        to_char(createdate, 'dd/MM/yyyy') AS createdate,
                                        responsecode,
                                        transactionid
                                    FROM
                                        tcdv_lich_su_db_bccs_nt_vtpay
                                    WHERE id = :id ";
            // Bound by name to :id, as in getById.
            parameters.Add(new OracleParameter("id", id));
            var entities = context.Database.SqlQuery<LichSuDongBoVtpayLenBCCSBO>(sqlSelect.ToString(), parameters.ToArray()).FirstOrDefault();
            return entities;
        }

        /// <summary>
        /// Overwrites every synced column of one TCDV row with the values carried by result. The
        /// row is located by id, which is itself never changed.
        /// </summary>
        public void UpdateLichSuDongBoTCDV(decimal id, RevenueInforDTO result)
        {
            // Nineteen columns are set. createdate is not in the list, so the row keeps its
            // original creation time. Every listed column is written even when the DTO property is
            // null, which clears that column.
            string updateQuery = @"Update TCDV_LICH_SU_DB_BCCS_NT_VTPAY SET 
                                                            CREATEUSERCODE = :CREATEUSERCODE,
                                                            CUSTNAME = :CUSTNAME,
                                                            COMPANYNAME = :COMPANYNAME,
                                                            ADDRESS = :ADDRESS,
                                                            TIN = :TIN,
                                                            TELNUMBER = :TELNUMBER,
                                                            TRANSCODE = :TRANSCODE,
                                                            PAYMETHOD = :PAYMETHOD,
                                                            EMAIL = :EMAIL,
                                                            PAYMETHODTYPE = :PAYMETHODTYPE,
                                                            STOCKMODELCODE = :STOCKMODELCODE,
                                                            AMOUNT = :AMOUNT,
                                                            SALETRANSDATE = :SALETRANSDATE,
                                                            REVENUEOBJECTCODE = :REVENUEOBJECTCODE,
                                                            TRANSTYPE = :TRANSTYPE,
                                                            SALETRANSTYPE = :SALETRANSTYPE,
                                                            RETURN = :RETURN,
                                                            RESPONSECODE = :RESPONSECODE,
                                                            TRANSACTIONID = :TRANSACTIONID
                                                        Where ID = :id
                                                        ";

            // Each call gets its own connection. The using block disposes it even if Execute
            // throws, and in that case the explicit Close below is skipped.
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();
                // Dapper binds each property of this anonymous object to the placeholder with the
                // same name, so a renamed placeholder needs a renamed property. The DTO field is
                // called _return because return is a C# keyword. The count of affected rows is
                // discarded, so an id that matches nothing changes nothing and raises no error.
                connection.Execute(updateQuery, new
                {
                    CREATEUSERCODE  = result.createUserCode    ,
                    CUSTNAME = result.custName     ,
                    COMPANYNAME = result.companyName  ,
                    ADDRESS = result.address      ,
                    TIN = result.tin          ,
                    TELNUMBER = result.telNumber    ,
                    TRANSCODE = result.transCode    ,
                    PAYMETHOD = result.payMethod    ,
                    EMAIL           = result.email        ,
                    PAYMETHODTYPE   = result.payMethodType,
                    STOCKMODELCODE = result.stockModelCode,
                    AMOUNT = result.amount       ,
                    SALETRANSDATE =result.saleTransDate  ,
                    REVENUEOBJECTCODE =result.revenueObjectCode  ,
                    TRANSTYPE = result.transType    ,
                    SALETRANSTYPE = result.saleTransType,
                    RETURN =result._return            ,
                    RESPONSECODE =result.responseCode      ,
                    TRANSACTIONID =result.transactionId     ,
                    id = id
                });
                connection.Close();
            }
        }

        /// <summary>
        /// Mirror of UpdateLichSuDongBoTCDV for the TCMR table. It uses the same nineteen columns
        /// and the same id lookup, and createdate again stays untouched.
        /// </summary>
        public void UpdateLichSuDongBoTCMR(decimal id, RevenueInforDTO result)
        {
            // The SET list must stay in step with the TCDV update and with the anonymous parameter
            // object below.
            string updateQuery = @"Update TCMR_LICH_SU_DB_BCCS_NT_VTPAY SET 
                                                            CREATEUSERCODE = :CREATEUSERCODE,
                                                            CUSTNAME = :CUSTNAME,
                                                            COMPANYNAME = :COMPANYNAME,
                                                            ADDRESS = :ADDRESS,
                                                            TIN = :TIN,
                                                            TELNUMBER = :TELNUMBER,
                                                            TRANSCODE = :TRANSCODE,
                                                            PAYMETHOD = :PAYMETHOD,
                                                            EMAIL = :EMAIL,
                                                            PAYMETHODTYPE = :PAYMETHODTYPE,
                                                            STOCKMODELCODE = :STOCKMODELCODE,
                                                            AMOUNT = :AMOUNT,
                                                            SALETRANSDATE = :SALETRANSDATE,
                                                            REVENUEOBJECTCODE = :REVENUEOBJECTCODE,
                                                            TRANSTYPE = :TRANSTYPE,
                                                            SALETRANSTYPE = :SALETRANSTYPE,
                                                            RETURN = :RETURN,
                                                            RESPONSECODE = :RESPONSECODE,
                                                            TRANSACTIONID = :TRANSACTIONID
                                                        Where ID = :id
                                                        ";

            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();
                // Property names match the :NAME placeholders one for one, and id matches :id.
                // Nothing checks how many rows changed, so a missing id passes silently.
                connection.Execute(updateQuery, new
                {
                    CREATEUSERCODE = result.createUserCode,
                    CUSTNAME = result.custName,
                    COMPANYNAME = result.companyName,
                    ADDRESS = result.address,
                    TIN = result.tin,
                    TELNUMBER = result.telNumber,
                    TRANSCODE = result.transCode,
                    PAYMETHOD = result.payMethod,
                    EMAIL = result.email,
                    PAYMETHODTYPE = result.payMethodType,
                    STOCKMODELCODE = result.stockModelCode,
                    AMOUNT = result.amount,
                    SALETRANSDATE = result.saleTransDate,
                    REVENUEOBJECTCODE = result.revenueObjectCode,
                    TRANSTYPE = result.transType,
                    SALETRANSTYPE = result.saleTransType,
                    RETURN = result._return,
                    RESPONSECODE = result.responseCode,
                    TRANSACTIONID = result.transactionId,
                    id = id
                });
                connection.Close();
            }
        }

        /// <summary>
        /// Pages through TCMR history. It builds the data query and the count query side by side,
        /// adds the same optional filters to both, then runs them one after the other on one
        /// connection. It returns one page together with the total number of matching rows.
        /// </summary>
        public async Task<PagedList<LichSuDongBoVtpayLenBCCSBO>> TimKiemLichSuNapVTPay_TCMR(GetTcdvLichSuDongBoVTPAYLenBCCSInput input)
        {
            StringBuilder strQuery = new StringBuilder();
            StringBuilder strQueryCount = new StringBuilder();

            // ROW_NUMBER orders by createdate descending, so row 1 is the newest matching record.
            // Rows that share a createdate have no fixed order among themselves. WHERE 1 = 1 lets
            // every optional filter below start with AND, whichever filters are present.
            strQuery.Append($@"  SELECT
                                        id,
                                        createusercode,
                                        custname,
                                        companyname,
                                        address,
                                        tin,
                                        telnumber,
                                        transcode,
                                        paymethod,
                                        email,
                                        paymethodtype,
                                        stockmodelcode,
                                        amount,
                                        saletransdate,
                                        revenueobjectcode,
                                        transtype,
                                        saletranstype,
                                        return,
                                        to_char(createdate, 'dd/MM/yyyy') AS createdate,
                                        responsecode,
                                        transactionid,
                                        ROW_NUMBER() OVER(ORDER BY createdate DESC) AS RowNo
                                    FROM
                                        tcmr_lich_su_db_bccs_nt_vtpay
                                    WHERE 1 = 1 ");
            // The count query reads the same table with no row numbering and no paging, so
            // TotalItem counts every match and not only the current page.
            strQueryCount.Append(@"SELECT COUNT(*)
                                FROM tcmr_lich_su_db_bccs_nt_vtpay nt
                                WHERE 1 = 1 ");

            // The two parameter bags are kept apart because only the data query has the FromRn and
            // ToRn placeholders. Each filter adds an equal value to both bags so that the two
            // queries match the same rows.
            DynamicParameters queryParameters = new DynamicParameters();
            DynamicParameters countParameters = new DynamicParameters();

            // Blank, whitespace-only or null input skips the filter. Otherwise the match is a
            // case-insensitive substring match: both the column and the input are upper-cased and
            // the input is wrapped in %, so "an" becomes "%AN%" and matches any name containing
            // AN. A % or _ typed by the user also acts as a LIKE wildcard.
            if (!string.IsNullOrWhiteSpace(input.TenKhachHang))
            {
                strQuery.Append(" AND UPPER(custname) like :TenKhachHang ");
                strQueryCount.Append(" AND UPPER(custname) like :TenKhachHang ");

                queryParameters.Add("TenKhachHang", $"%{input.TenKhachHang.ToUpper()}%");
                countParameters.Add("TenKhachHang", $"%{input.TenKhachHang.ToUpper()}%");
            }

            // Same substring rule, applied to createusercode.
            if (!string.IsNullOrWhiteSpace(input.TenNguoiTao))
            {
                strQuery.Append(" AND UPPER(createusercode) like :TenNguoiTao ");
                strQueryCount.Append(" AND UPPER(createusercode) like :TenNguoiTao ");

                queryParameters.Add("TenNguoiTao", $"%{input.TenNguoiTao.ToUpper()}%");
                countParameters.Add("TenNguoiTao", $"%{input.TenNguoiTao.ToUpper()}%");
            }
            // Same substring rule, applied to the transcode column.
            if (!string.IsNullOrWhiteSpace(input.Transcode))
            {
                strQuery.Append(" AND UPPER(Transcode) like :Transcode ");
                strQueryCount.Append(" AND UPPER(Transcode) like :Transcode ");

                queryParameters.Add("Transcode", $"%{input.Transcode.ToUpper()}%");
                countParameters.Add("Transcode", $"%{input.Transcode.ToUpper()}%");
            }

            // telnumber is upper-cased too, so the rule matches the text filters. A partial number
            // finds every phone containing it.
            if (!string.IsNullOrWhiteSpace(input.SoDienThoai))
            {
                strQuery.Append(" AND UPPER(telnumber) like :SoDienThoai ");
                strQueryCount.Append(" AND UPPER(telnumber) like :SoDienThoai ");

                queryParameters.Add("SoDienThoai", $"%{input.SoDienThoai.ToUpper()}%");
                countParameters.Add("SoDienThoai", $"%{input.SoDienThoai.ToUpper()}%");
            }

            // Lower bound on createdate, inclusive. The text is trimmed and parsed by Oracle as
            // dd/mm/yyyy, and text in any other shape makes the to_date call raise an error when
            // the query runs.
            if (!string.IsNullOrWhiteSpace(input.NgayTaoTuNgay))
            {
                strQuery.Append(" AND createdate   >= to_date(:TuNgay, 'dd/mm/yyyy')");
                strQueryCount.Append(" AND createdate   >= to_date(:TuNgay, 'dd/mm/yyyy')");

                queryParameters.Add("TuNgay", input.NgayTaoTuNgay.Trim());
                countParameters.Add("TuNgay", input.NgayTaoTuNgay.Trim());
            }

            // Upper bound on createdate. Adding 1 to the parsed date and comparing with < takes in
            // the whole end day, up to just before the following midnight. Used with the lower
            // bound, equal from and to dates select exactly that one day.
            if (!string.IsNullOrWhiteSpace(input.NgayTaoToiNgay))
            {
                strQuery.Append(" AND createdate    < to_date(:ToiNgay, 'dd/mm/yyyy') + 1");
                strQueryCount.Append(" AND createdate   < to_date(:ToiNgay, 'dd/mm/yyyy') + 1");

                queryParameters.Add("ToiNgay", input.NgayTaoToiNgay.Trim());
                countParameters.Add("ToiNgay", input.NgayTaoToiNgay.Trim());
            }

            // Filtering happens inside the subquery before the outer WHERE, so row numbers are
            // given to filtered rows only and the page edges stay consistent with TotalItem.
            var queryStr = $@"SELECT * FROM ({strQuery.ToString()}) p WHERE p.RowNo >= :FromRn AND p.RowNo <= :ToRn";
            // Row bounds are inclusive. PageNumber 3 with PageSize 20 gives FromRn 41 and ToRn 60.
            // A PageNumber below 1 makes ToRn 0 or less, and then no rows come back.
            queryParameters.Add("FromRn", ((input.PageNumber - 1) * input.PageSize) + 1);
            queryParameters.Add("ToRn", input.PageNumber * input.PageSize);
            var countQuery = strQueryCount.ToString();
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();
                // The page and the count are awaited one after the other on the same open
                // connection, so the connection is never used by two commands at once.
                var result = await connection.QueryAsync<LichSuDongBoVtpayLenBCCSBO>(queryStr, (object)queryParameters);
                var count = await connection.QueryFirstOrDefaultAsync<int>(countQuery, (object)countParameters);
                connection.Close();
                // DataList is filled with ToList while the connection is still open. PageNumber
                // and PageSize are echoed from the input unchanged.
                return new PagedList<LichSuDongBoVtpayLenBCCSBO>()
                {
                    TotalItem = count,
                    PageNumber = input.PageNumber,
                    PageSize = input.PageSize,
                    DataList = result.ToList()
                };
            }
        }
        /// <summary>
        /// Mirror of TimKiemLichSuNapVTPay_TCMR for the TCDV table. It has the same filters, the
        /// same newest-first numbering and the same inclusive page bounds.
        /// </summary>
        public async Task<PagedList<LichSuDongBoVtpayLenBCCSBO>> TimKiemLichSuNapVTPay_TCDV(GetTcdvLichSuDongBoVTPAYLenBCCSInput input)
        {
            StringBuilder strQuery = new StringBuilder();
            StringBuilder strQueryCount = new StringBuilder();

            // Only the table name differs from the TCMR search. saletransdate is returned raw
            // here, unlike the single-row reads that reformat it.
            strQuery.Append($@"  SELECT
                                        id,
                                        createusercode,
                                        custname,
                                        companyname,
                                        address,
                                        tin,
                                        telnumber,
                                        transcode,
                                        paymethod,
                                        email,
                                        paymethodtype,
                                        stockmodelcode,
                                        amount,
                                        saletransdate,
                                        revenueobjectcode,
                                        transtype,
                                        saletranstype,
                                        return,
                                        to_char(createdate, 'dd/MM/yyyy') AS createdate,
                                        responsecode,
                                        transactionid,
                                        ROW_NUMBER() OVER(ORDER BY createdate DESC) AS RowNo
                                    FROM
                                        tcdv_lich_su_db_bccs_nt_vtpay
                                    WHERE 1 = 1 ");
            // Counts all TCDV rows that match the filters, for TotalItem.
            strQueryCount.Append(@"SELECT COUNT(*)
                                FROM tcdv_lich_su_db_bccs_nt_vtpay nt
                                WHERE 1 = 1 ");

            DynamicParameters queryParameters = new DynamicParameters();
            DynamicParameters countParameters = new DynamicParameters();

            // Filters from here to the paging step are identical to the TCMR search and must be
            // added to both builders and both parameter bags together.
            if (!string.IsNullOrWhiteSpace(input.TenKhachHang))
            {
                strQuery.Append(" AND UPPER(custname) like :TenKhachHang ");
                strQueryCount.Append(" AND UPPER(custname) like :TenKhachHang ");

                queryParameters.Add("TenKhachHang", $"%{input.TenKhachHang.ToUpper()}%");
                countParameters.Add("TenKhachHang", $"%{input.TenKhachHang.ToUpper()}%");
            }

            if (!string.IsNullOrWhiteSpace(input.TenNguoiTao))
            {
                strQuery.Append(" AND UPPER(createusercode) like :TenNguoiTao ");
                strQueryCount.Append(" AND UPPER(createusercode) like :TenNguoiTao ");

                queryParameters.Add("TenNguoiTao", $"%{input.TenNguoiTao.ToUpper()}%");
                countParameters.Add("TenNguoiTao", $"%{input.TenNguoiTao.ToUpper()}%");
            }
            if (!string.IsNullOrWhiteSpace(input.Transcode))
            {
                strQuery.Append(" AND UPPER(Transcode) like :Transcode ");
                strQueryCount.Append(" AND UPPER(Transcode) like :Transcode ");

                queryParameters.Add("Transcode", $"%{input.Transcode.ToUpper()}%");
                countParameters.Add("Transcode", $"%{input.Transcode.ToUpper()}%");
            }

            if (!string.IsNullOrWhiteSpace(input.SoDienThoai))
            {
                strQuery.Append(" AND UPPER(telnumber) like :SoDienThoai ");
                strQueryCount.Append(" AND UPPER(telnumber) like :SoDienThoai ");

                queryParameters.Add("SoDienThoai", $"%{input.SoDienThoai.ToUpper()}%");
                countParameters.Add("SoDienThoai", $"%{input.SoDienThoai.ToUpper()}%");
            }

            // Inclusive lower bound on createdate, parsed as dd/mm/yyyy after trimming.
            if (!string.IsNullOrWhiteSpace(input.NgayTaoTuNgay))
            {
                strQuery.Append(" AND createdate   >= to_date(:TuNgay, 'dd/mm/yyyy')");
                strQueryCount.Append(" AND createdate   >= to_date(:TuNgay, 'dd/mm/yyyy')");

                queryParameters.Add("TuNgay", input.NgayTaoTuNgay.Trim());
                countParameters.Add("TuNgay", input.NgayTaoTuNgay.Trim());
            }

            // Exclusive bound at the day after ToiNgay, so the whole end day is included.
            if (!string.IsNullOrWhiteSpace(input.NgayTaoToiNgay))
            {
                strQuery.Append(" AND createdate    < to_date(:ToiNgay, 'dd/mm/yyyy') + 1");
                strQueryCount.Append(" AND createdate   < to_date(:ToiNgay, 'dd/mm/yyyy') + 1");

                queryParameters.Add("ToiNgay", input.NgayTaoToiNgay.Trim());
                countParameters.Add("ToiNgay", input.NgayTaoToiNgay.Trim());
            }

            var queryStr = $@"SELECT * FROM ({strQuery.ToString()}) p WHERE p.RowNo >= :FromRn AND p.RowNo <= :ToRn";
            // Same arithmetic as the TCMR search: page n of size s covers rows (n-1)*s+1 to n*s.
            queryParameters.Add("FromRn", ((input.PageNumber - 1) * input.PageSize) + 1);
            queryParameters.Add("ToRn", input.PageNumber * input.PageSize);
            var countQuery = strQueryCount.ToString();
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();
                // The data query and then the count run sequentially on one connection, and both
                // finish before it closes.
                var result = await connection.QueryAsync<LichSuDongBoVtpayLenBCCSBO>(queryStr, (object)queryParameters);
                var count = await connection.QueryFirstOrDefaultAsync<int>(countQuery, (object)countParameters);
                connection.Close();
                return new PagedList<LichSuDongBoVtpayLenBCCSBO>()
                {
                    TotalItem = count,
                    PageNumber = input.PageNumber,
                    PageSize = input.PageSize,
                    DataList = result.ToList()
                };
            }
        }

        /// <summary>
        /// Returns every TCDV row that matches the search filters, with no paging, for export. It
        /// adds a numeric copy of amount and a text label for responsecode.
        /// </summary>
        public List<LichSuDongBoVtpayLenBCCSBO> XuatExcelLichSuDongBoVTPay_TCDV(GetTcdvLichSuDongBoVTPAYLenBCCSInput input)
        {
            StringBuilder strQuery = new StringBuilder();
            // amount is selected twice, the second time as amount_number, so the BO can receive
            // the same value under both names. responsename maps the codes 0, 1, -1 and 2000 to
            // fixed labels. Any other value, including null, falls to the ELSE label, because
            // comparing null with = never matches. No ORDER BY is given, so the order of exported
            // rows is not fixed.
            strQuery.Append($@"  SELECT
                                        id,
                                        createusercode,
                                        custname,
                                        companyname,
                                        address,
                                        tin,
                                        telnumber,
                                        transcode,
                                        paymethod,
                                        email,
                                        paymethodtype,
                                        stockmodelcode,
                                        amount,
                                        amount as amount_number,
                                        saletransdate,
                                        revenueobjectcode,
                                        transtype,
                                        saletranstype,
                                        return,
                                        to_char(createdate, 'dd/MM/yyyy') AS createdate,
                                        responsecode,
                                        (Case when responsecode = '0' then 'Thành công'
                                              when responsecode = '1' then 'Sai mã CTV'
                                              when responsecode = '-1' then 'Thiếu địa chỉ'
                                              when responsecode = '2000' then 'Lỗi hệ thống'
                                              else 'Chưa đồng bộ' end) as responsename,
                                        transactionid
                                    FROM
                                        tcdv_lich_su_db_bccs_nt_vtpay
                                    WHERE 1 = 1 ");

            // One parameter bag only, since no count query and no paging bounds are built here.
            DynamicParameters queryParameters = new DynamicParameters();

            // The filters use the same text, phone and date rules as the paged search, so an
            // export holds exactly the rows the search pages over.
            if (!string.IsNullOrWhiteSpace(input.TenKhachHang))
            {
                strQuery.Append(" AND UPPER(custname) like :TenKhachHang ");


                queryParameters.Add("TenKhachHang", $"%{input.TenKhachHang.ToUpper()}%");
            }

            if (!string.IsNullOrWhiteSpace(input.TenNguoiTao))
            {
                strQuery.Append(" AND UPPER(createusercode) like :TenNguoiTao ");


                queryParameters.Add("TenNguoiTao", $"%{input.TenNguoiTao.ToUpper()}%");
            }
            if (!string.IsNullOrWhiteSpace(input.Transcode))
            {
                strQuery.Append(" AND UPPER(Transcode) like :Transcode ");

                queryParameters.Add("Transcode", $"%{input.Transcode.ToUpper()}%");
            }

            if (!string.IsNullOrWhiteSpace(input.SoDienThoai))
            {
                strQuery.Append(" AND UPPER(telnumber) like :SoDienThoai ");

                queryParameters.Add("SoDienThoai", $"%{input.SoDienThoai.ToUpper()}%");
            }

            // Same inclusive dd/mm/yyyy lower bound as the search.
            if (!string.IsNullOrWhiteSpace(input.NgayTaoTuNgay))
            {
                strQuery.Append(" AND createdate   >= to_date(:TuNgay, 'dd/mm/yyyy')");

                queryParameters.Add("TuNgay", input.NgayTaoTuNgay.Trim());
            }

            // Same exclusive next-day upper bound as the search.
            if (!string.IsNullOrWhiteSpace(input.NgayTaoToiNgay))
            {
                strQuery.Append(" AND createdate    < to_date(:ToiNgay, 'dd/mm/yyyy') + 1");

                queryParameters.Add("ToiNgay", input.NgayTaoToiNgay.Trim());
            }

            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();
                // buffered: true together with ToList reads every matching row into memory before
                // the connection closes, so a wide filter can return a large list.
                List<LichSuDongBoVtpayLenBCCSBO> result = connection.Query<LichSuDongBoVtpayLenBCCSBO>(strQuery.ToString(), (object)queryParameters, buffered: true).ToList();
                connection.Close();
                return result;
            }
        }

        /// <summary>
        /// Mirror of XuatExcelLichSuDongBoVTPay_TCDV for the TCMR table. It uses the same filters,
        /// the same extra columns and the same unpaged, unordered result.
        /// </summary>
        public List<LichSuDongBoVtpayLenBCCSBO> XuatExcelLichSuDongBoVTPay_TCMR(GetTcdvLichSuDongBoVTPAYLenBCCSInput input)
        {
            StringBuilder strQuery = new StringBuilder();
            // Only the table name differs from the TCDV export. The responsename CASE must stay in
            // step with it so that both exports label codes the same way.
            strQuery.Append($@"  SELECT
                                        id,
                                        createusercode,
                                        custname,
                                        companyname,
                                        address,
                                        tin,
                                        telnumber,
                                        transcode,
                                        paymethod,
                                        email,
                                        paymethodtype,
                                        stockmodelcode,
                                        amount,
                                        amount as amount_number,
                                        saletransdate,
                                        revenueobjectcode,
                                        transtype,
                                        saletranstype,
                                        return,
                                        to_char(createdate, 'dd/MM/yyyy') AS createdate,
                                        responsecode,
                                        (Case when responsecode = '0' then 'Thành công'
                                              when responsecode = '1' then 'Sai mã CTV'
                                              when responsecode = '-1' then 'Thiếu địa chỉ'
                                              when responsecode = '2000' then 'Lỗi hệ thống'
                                              else 'Chưa đồng bộ' end) as responsename,
                                        transactionid
                                    FROM
                                        tcmr_lich_su_db_bccs_nt_vtpay
                                    WHERE 1 = 1 ");

            // A single bag, because there is no count query or paging in an export.
            DynamicParameters queryParameters = new DynamicParameters();

            // A blank filter is skipped, and a filled one is an upper-cased %...% substring match,
            // exactly as in the searches.
            if (!string.IsNullOrWhiteSpace(input.TenKhachHang))
            {
                strQuery.Append(" AND UPPER(custname) like :TenKhachHang ");


                queryParameters.Add("TenKhachHang", $"%{input.TenKhachHang.ToUpper()}%");
            }

            if (!string.IsNullOrWhiteSpace(input.TenNguoiTao))
            {
                strQuery.Append(" AND UPPER(createusercode) like :TenNguoiTao ");


                queryParameters.Add("TenNguoiTao", $"%{input.TenNguoiTao.ToUpper()}%");
            }
            if (!string.IsNullOrWhiteSpace(input.Transcode))
            {
                strQuery.Append(" AND UPPER(Transcode) like :Transcode ");

                queryParameters.Add("Transcode", $"%{input.Transcode.ToUpper()}%");
            }

            if (!string.IsNullOrWhiteSpace(input.SoDienThoai))
            {
                strQuery.Append(" AND UPPER(telnumber) like :SoDienThoai ");

                queryParameters.Add("SoDienThoai", $"%{input.SoDienThoai.ToUpper()}%");
            }

            // Inclusive lower date bound, parsed as dd/mm/yyyy.
            if (!string.IsNullOrWhiteSpace(input.NgayTaoTuNgay))
            {
                strQuery.Append(" AND createdate   >= to_date(:TuNgay, 'dd/mm/yyyy')");

                queryParameters.Add("TuNgay", input.NgayTaoTuNgay.Trim());
            }

            // The next-day exclusive bound keeps the whole ToiNgay day.
            if (!string.IsNullOrWhiteSpace(input.NgayTaoToiNgay))
            {
                strQuery.Append(" AND createdate    < to_date(:ToiNgay, 'dd/mm/yyyy') + 1");

                queryParameters.Add("ToiNgay", input.NgayTaoToiNgay.Trim());
            }
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();
                // Loads every matching row into a list before the connection closes, and the list
                // is returned to the caller.
                List<LichSuDongBoVtpayLenBCCSBO> result = connection.Query<LichSuDongBoVtpayLenBCCSBO>(strQuery.ToString(), (object)queryParameters, buffered: true).ToList();
                connection.Close();
                return result;
            }
        }

    }
}
