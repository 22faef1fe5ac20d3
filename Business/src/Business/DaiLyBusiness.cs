/*
 * Reads and writes agent (DAI_LY) data in an Oracle database, mixing the generic Entity Framework
 * base class with hand-built SQL run through Dapper. It looks up one active agent, returns a paged
 * report of top-up transactions joined to facility and location names, lists the sync attempts
 * recorded for one order, sends the top-ups of one bill code to an external revenue call and
 * stores each reply, and counts agents matching search filters. Most methods take an int switch
 * that chooses between two parallel table sets with tcmr and tcdv prefixes. Table names picked by
 * that switch are spliced into the SQL text, while user-supplied values are bound as parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using Model.TCMR;
using System.Threading.Tasks;
using System.ServiceModel;
using System.Text;
using System.Data.Entity;
using Business.DTO;
using Oracle.ManagedDataAccess.Client;
using Dapper;
using Business.CommonBusiness;
using System.Data;
using MongoDB.Driver;

namespace Business.Business
{
    public partial class DaiLyBusiness : GenericBussiness<DAI_LY>
    {
        /// <summary>
        /// Passes the optional context to the base class; how a null context is handled is decided
        /// there.
        /// </summary>
        public DaiLyBusiness(Entities context = null) : base(context)
        {
        }

        /// <summary>
        /// The active agent with this id, or null.
        /// </summary>
        public DAI_LY GetDaiLyByID(decimal DaiLyID)
        {
            return All.Where(o => o.DAI_LY_ID == DaiLyID && o.IS_ACTIVE == IS_ACTIVE.ACTIVE).FirstOrDefault();
        }

        /// <summary>
        /// Builds two SQL texts side by side: a paged data query and a count query with the same
        /// joins and filters, each with its own parameter bag, because only the data query needs
        /// FromRn and ToRn. Every filter must be appended to both texts and both bags, or TotalItem
        /// will not match the rows that can be paged through.
        /// </summary>
        public PagedList<BaoCaoGiaoDichDongBo> GetKetQuaDongBoGiaoDichVTPayTCMR_TCDV(BaoCaoSearchBO SearchParam, int Loai)
        {
            // Defaults used for any Loai other than 2, including 1: tcmr history table, facility
            // type 0 and the dai_ly agent table.
            string tableName = "tcmr_lich_su_nap_tien_vtpay";
            string StrP_DS_LOAI = " = 0 ";
            string StrLevel = " dai_ly ";

            // Loai 2 switches to the tcdv history and agent tables and facility types 1 and 2;
            // these strings go into the SQL text itself, so they must stay fixed literals.
            if (Loai == 2)
            {
                tableName = "tcdv_lich_su_nap_tien_vtpay";
                StrP_DS_LOAI = " in (1,2) ";
                StrLevel = " tcdv_dai_ly ";
            }

            // dic feeds the data query; dicValue below feeds the count query.
            var dic = new DynamicParameters();
            var q = new StringBuilder();
            DynamicParameters dicValue = new DynamicParameters();
            StringBuilder strSQLCount = new StringBuilder();

            // The inner select yields one row per top-up joined to its agent, facility, region,
            // province, district and commune, all required to have is_active = 0. ROW_NUMBER
            // orders by province, district, commune and facility name, which keeps paging stable.
            // The text is left open on purpose: the filters appended below land in the inner
            // WHERE, and the closing parentheses are added after them.
            q.Append(@"select *
                        from
                            (select tc.*,  
                                ROW_NUMBER() OVER(ORDER BY tc.tinh_id, tc.huyen_id, tc.xa_id, tc.ten_co_so) AS RowNo
                            from (
                        --Tiem chung dich vu, benh vien(phan loai = 0)
                        SELECT
                            cstc.vung_mien_id     AS vung_mien_id,
                            vm.ten_vung_mien      AS ten_vung_mien,
                            cstc.tinh_id          AS tinh_id,
                            t.tentinh             AS ten_tinh,
                            cstc.huyen_id         AS huyen_id,
                            h.tenhuyen            AS ten_huyen,
                            cstc.xa_id            AS xa_id,
                            x.tenxa               AS ten_xa,
                            cstc.phanloai         AS phanloai,
                            cstc.coso_id          AS co_so_id,
                            cstc.tencoso          AS ten_co_so,
                            dl.ma_cong_tac_vien   AS ma_cong_tac_vien,
                            vtp.billcode          AS ma_tiem_chung,
                            vtp.amount            AS so_tien,
                            vtp.ngay_nap          AS ngay_nap_tien,
                            vtp.order_id          AS ORDER_ID
                        FROM
                            cosotiemchung cstc
                            INNER JOIN vung_mien vm ON vm.vung_mien_id = cstc.vung_mien_id
                            INNER JOIN tinh t ON t.tinh_id = cstc.tinh_id
                            INNER JOIN huyen h ON h.huyen_id = cstc.huyen_id
                            INNER JOIN xa x ON x.xa_id = cstc.xa_id
                            INNER JOIN " + StrLevel + @" dl ON dl.co_so_id = cstc.coso_id
                            INNER JOIN " + tableName + @" vtp ON vtp.dai_ly_id = dl.dai_ly_id
                        WHERE
                            cstc.is_active = 0
                            AND vtp.error_code is null --chỉ lấy những giao dịch thất bại
                            AND vm.is_active = 0
                            AND t.is_active = 0
                            AND h.is_active = 0
                            AND x.is_active = 0
                            AND dl.is_active = 0 
                            AND cstc.phanloai " + StrP_DS_LOAI + @" --CSYT 
                        ");

            // Same FROM and WHERE as the data query but returns only the row count, with no
            // numbering or paging.
            strSQLCount.Append(@"
                        --Tiem chung dich vu, benh vien(phan loai = 0)
                        SELECT
                            count(*) as tong
                        FROM
                            cosotiemchung cstc
                            INNER JOIN vung_mien vm ON vm.vung_mien_id = cstc.vung_mien_id
                            INNER JOIN tinh t ON t.tinh_id = cstc.tinh_id
                            INNER JOIN huyen h ON h.huyen_id = cstc.huyen_id
                            INNER JOIN xa x ON x.xa_id = cstc.xa_id
                            INNER JOIN " + StrLevel + @" dl ON dl.co_so_id = cstc.coso_id
                            INNER JOIN " + tableName + @" vtp ON vtp.dai_ly_id = dl.dai_ly_id
                        WHERE
                            cstc.is_active = 0
                            AND vtp.error_code is null --chỉ lấy những giao dịch thất bại
                            AND vm.is_active = 0
                            AND t.is_active = 0
                            AND h.is_active = 0
                            AND x.is_active = 0
                            AND dl.is_active = 0 
                            AND cstc.phanloai " + StrP_DS_LOAI + @" --CSYT 
                        ");


            // Only the id that matches the unit level in CAP_ID is applied, and 0 or -1 means no
            // filter. For example, CAP_ID = HUYEN with HUYEN_ID 15 adds huyen_id = 15 and ignores
            // any TINH_ID, because the province branch needs CAP_ID = TINH.
            if ((SearchParam.CAP_ID == (int)CommonConstants.CAP_DON_VI.TINH) && SearchParam.TINH_ID != 0 && SearchParam.TINH_ID != -1)
            {
                q.Append(" AND cstc.tinh_id = :P_TINH_ID_1 ");
                dic.Add("P_TINH_ID_1", SearchParam.TINH_ID);
                strSQLCount.Append(" AND cstc.tinh_id = :P_TINH_ID_1 ");
                dicValue.Add("P_TINH_ID_1", SearchParam.TINH_ID);
            }
            if ((SearchParam.CAP_ID == (int)CommonConstants.CAP_DON_VI.HUYEN) && SearchParam.HUYEN_ID != 0 && SearchParam.HUYEN_ID != -1)
            {
                q.Append(" AND cstc.huyen_id = :P_HUYEN_ID_1 ");
                dic.Add("P_HUYEN_ID_1", SearchParam.HUYEN_ID);
                strSQLCount.Append(" AND cstc.huyen_id = :P_HUYEN_ID_1 ");
                dicValue.Add("P_HUYEN_ID_1", SearchParam.HUYEN_ID);
            }
            if ((SearchParam.CAP_ID == (int)CommonConstants.CAP_DON_VI.CO_SO) && SearchParam.CO_SO_ID != 0 && SearchParam.CO_SO_ID != -1)
            {
                q.Append(" AND  cstc.COSO_ID = :P_COSO_ID_1 ");
                dic.Add("P_COSO_ID_1", SearchParam.CO_SO_ID);
                strSQLCount.Append(" AND  cstc.COSO_ID = :P_COSO_ID_1 ");
                dicValue.Add("P_COSO_ID_1", SearchParam.CO_SO_ID);
            }


            // Substring match on the trimmed bill code. Null or whitespace-only input adds no
            // filter, and the '%' wildcards are joined in SQL around the bound value.
            if (SearchParam.MA_TIEM_CHUNG_VTPAY != null && SearchParam.MA_TIEM_CHUNG_VTPAY.Trim() != "")
            {
                q.Append(" AND vtp.billcode like '%' || :P_MA_TIEM_CHUNG_VTPAY || '%' ");
                dic.Add("P_MA_TIEM_CHUNG_VTPAY", SearchParam.MA_TIEM_CHUNG_VTPAY.Trim());
                strSQLCount.Append(" AND vtp.billcode like '%' || :P_MA_TIEM_CHUNG_VTPAY || '%' ");
                dicValue.Add("P_MA_TIEM_CHUNG_VTPAY", SearchParam.MA_TIEM_CHUNG_VTPAY.Trim());
            }
            // Same substring rule for the collaborator code.
            if (SearchParam.MA_CONG_TAC_VIEN != null && SearchParam.MA_CONG_TAC_VIEN.Trim() != "")
            {
                q.Append(" AND dl.ma_cong_tac_vien like '%' || :P_MA_CONG_TAC_VIEN || '%' ");
                dic.Add("P_MA_CONG_TAC_VIEN", SearchParam.MA_CONG_TAC_VIEN.Trim());
                strSQLCount.Append(" AND dl.ma_cong_tac_vien like '%' || :P_MA_CONG_TAC_VIEN || '%' ");
                dicValue.Add("P_MA_CONG_TAC_VIEN", SearchParam.MA_CONG_TAC_VIEN.Trim());
            }

            // With both bounds present, the range runs from the start day to the end day plus one
            // day, so every transaction on the end day is included, and a row stamped exactly at
            // midnight of the following day is included too. The strings are passed unparsed, and
            // Oracle converts them with the dd/mm/rrrr mask.
            if (SearchParam.TU_NGAY != null && SearchParam.TU_NGAY.Trim() != "" && SearchParam.TOI_NGAY != null && SearchParam.TOI_NGAY.Trim() != "")
            {
                q.Append(" AND vtp.ngay_nap >= To_Date(:tu_ngay_1, 'dd/mm/rrrr') AND vtp.ngay_nap <= To_Date(:toi_ngay_1, 'dd/mm/rrrr') + Interval '1' Day --đủ từ ngày - tới ngày ");
                dic.Add("tu_ngay_1", SearchParam.TU_NGAY);
                dic.Add("toi_ngay_1", SearchParam.TOI_NGAY);
                strSQLCount.Append(" AND vtp.ngay_nap >= To_Date(:tu_ngay_1, 'dd/mm/rrrr') AND vtp.ngay_nap <= To_Date(:toi_ngay_1, 'dd/mm/rrrr') + Interval '1' Day --đủ từ ngày - tới ngày ");
                dicValue.Add("tu_ngay_1", SearchParam.TU_NGAY);
                dicValue.Add("toi_ngay_1", SearchParam.TOI_NGAY);
            }
            else
            {
                // Start date only: no upper bound.
                if (SearchParam.TU_NGAY != null && SearchParam.TU_NGAY.Trim() != "")
                {
                    if (SearchParam.TOI_NGAY == null || SearchParam.TOI_NGAY.Trim() == "")
                    {
                        q.Append(" AND vtp.ngay_nap >= To_Date(:tu_ngay_1, 'dd/mm/rrrr') -- từ ngày ");
                        dic.Add("tu_ngay_1", SearchParam.TU_NGAY);
                        strSQLCount.Append(" AND vtp.ngay_nap >= To_Date(:tu_ngay_1, 'dd/mm/rrrr') -- từ ngày ");
                        dicValue.Add("tu_ngay_1", SearchParam.TU_NGAY);
                    }
                }
            }

            // End date only. The three date branches exclude each other, so each date parameter is
            // added at most once per bag.
            if (SearchParam.TOI_NGAY != null && SearchParam.TOI_NGAY.Trim() != "")
            {
                if (SearchParam.TU_NGAY == null || SearchParam.TU_NGAY.Trim() == "")
                {
                    q.Append(" AND vtp.ngay_nap <= To_Date(:toi_ngay_1, 'dd/mm/rrrr') + Interval '1' Day -- tới ngày ");
                    dic.Add("toi_ngay_1", SearchParam.TOI_NGAY);
                    strSQLCount.Append(" AND vtp.ngay_nap <= To_Date(:toi_ngay_1, 'dd/mm/rrrr') + Interval '1' Day -- tới ngày ");
                    dicValue.Add("toi_ngay_1", SearchParam.TOI_NGAY);
                }
            }

            // Closes the inner select and the numbered subquery, then keeps only the RowNo window
            // of the requested page.
            q.Append(@" 
                        ) tc)
                            WHERE RowNo >= :FromRn AND RowNo <= :ToRn ORDER BY RowNo");
            // PageNumber is 1-based: PageNumber 3 with PageSize 20 gives FromRn 41 and ToRn 60.
            // PageNumber 0 gives the range -19 to 0, which matches no rows.
            dic.Add("FromRn", (SearchParam.PageNumber - 1) * SearchParam.PageSize + 1);
            dic.Add("ToRn", (SearchParam.PageNumber * SearchParam.PageSize));

            // The page rows and the total are fetched by two separate queries through the base
            // helpers.
            List<BaoCaoGiaoDichDongBo> listData = Query<BaoCaoGiaoDichDongBo>(q.ToString(), dic).ToList();

            int totalRow = QueryFirst<int>(strSQLCount.ToString(), dicValue);

            // Fills the text form of the top-up date as dd/MM/yyyy, or an empty string when the
            // date is null.
            listData.ForEach(tt =>
            {
                tt.NGAY_NAP_TIEN_TS = tt.NGAY_NAP_TIEN.HasValue ? tt.NGAY_NAP_TIEN.Value.ToString("dd/MM/yyyy") : "";
            });

            // TotalItem comes from the count query, not from listData.Count, so callers can work
            // out the number of pages.
            return new PagedList<BaoCaoGiaoDichDongBo>()
            {
                PageNumber = SearchParam.PageNumber,
                PageSize = SearchParam.PageSize,
                DataList = listData,
                TotalItem = totalRow
            };
        }

        /// <summary>
        /// Returns the sync attempts recorded for one order id, newest first, with the user's login
        /// name in place of the user id. Loai 2 reads the tcdv table and any other value reads the
        /// tcmr table. The inner join drops attempts whose user id has no dm_nguoidung row, and an
        /// order with no attempts gives an empty list.
        /// </summary>
        public List<LICH_SU_DB_VTPAY_TC> ChiTietLichSuDongBoVTPay(string VTPayId, int Loai)
        {
            string tableName = "tcmr_lich_su_db_vtpay_tc";
            if (Loai == 2)
            {
                tableName = "tcdv_lich_su_db_vtpay_tc";
            }

            DynamicParameters dic = new DynamicParameters();
            StringBuilder q = new StringBuilder();
            q.Append(@"SELECT
                            ls.id,
                            ls.ngay_dong_bo,
                            nd.tendangnhap as nguoi_dong_bo,
                            ls.payment_status,
                            ls.error_code
                        FROM
                            " + tableName + @" ls
                            inner join dm_nguoidung nd on nd.dm_nguoidung_id = ls.nguoi_dong_bo
                        WHERE
                            ls.order_id = :P_ORDER_ID
                        ORDER BY ls.ngay_dong_bo DESC");
            dic.Add("P_ORDER_ID", VTPayId);

            return Query<LICH_SU_DB_VTPAY_TC>(q.ToString(), dic).ToList();
        }

        /// <summary>
        /// Sends every top-up row whose BILLCODE equals order_Id to the revenue call and writes one
        /// history row per reply. v == 1 uses the tcmr tables and
        /// callServiceDoReceiveRevenueGeneralOnBCCSFull, and any other v uses the tcdv tables and
        /// the TCDV variant of that call. When no top-up row matches, nothing is deleted, called or
        /// inserted.
        /// </summary>
        public async Task DongBoKetQuaGiaoDichVTPay(string order_Id, decimal? iD, decimal userID, int v)
        {
            if (v == 1)
            {
                using (IDbConnection connection = GetDbConnection())
                {
                    connection.Open();

                    string query = @"
                       SELECT *
                        FROM TCMR_LICH_SU_NAP_TIEN_VTPAY
                        WHERE BILLCODE    = :BILLCODE
                    ";
                    // This lookup goes through the base class Query helper; the delete, the
                    // lookups and the inserts below run on the connection opened above.
                    var results = Query<TCMRLICHSUNAPTIENVTPAYSMS>(query, new { BILLCODE = order_Id }).ToList();
                    if (results != null && results.Count > 0)
                    {
                        // A non-null iD removes that earlier history row before the new attempts
                        // are written. A null iD keeps all earlier rows.
                        if (iD != null)
                        {
                            var queryDelete = "delete from TCMR_LICH_SU_DB_BCCS_NT_VTPAY where id = :id ";
                            await connection.ExecuteAsync(queryDelete, new { id = iD });
                        }
                        for (int i = 0; i < results.Count; i++)
                        {
                            decimal? DaiLyId = results[i].DAI_LY_ID;

                            // Finds the login name of an active user at the agent's facility. With
                            // several matches the first returned row is used, and with no ORDER BY
                            // that choice is not fixed; with none, createUserCode becomes an empty
                            // string.
                            var query3 = @"SELECT dm.tendangnhap
                                                    FROM dm_nguoidung dm
                                                    JOIN cosotiemchung c
                                                    ON dm.coso_id = c.coso_id
                                                    JOIN dai_ly dl
                                                    ON c.coso_id       = dl.co_so_id
                                                    WHERE dm.is_active = 0
                                                    AND c.is_active    =0
                                                    AND dl.is_active   = 0
                                                    AND dl.dai_ly_id   = :DaiLyId";
                            string tenDangNhap = connection.QueryFirstOrDefault<string>(query3, new { DaiLyId = DaiLyId }) ?? "";

                            // Customer fields come from the agent and its facility. DECODE falls
                            // back to the facility name when DIACHI is null, and the column
                            // aliases match RevenueInforDTO property names so Dapper can map them.
                            var query2 = @" SELECT b.TENCOSO as custName, b.TENCOSO as companyName, DECODE (b.DIACHI, null, b.TENCOSO, b.DIACHI) address, a.SO_DIEN_THOAI telNumber, a.MA_CONG_TAC_VIEN revenueObjectCode, b.MA_SO_THUE tin FROM DAI_LY a
                                    join COSOTIEMCHUNG b on a.CO_SO_ID = b.COSO_ID WHERE DAI_LY_ID = :DAI_LY_ID ";
                            var resultData = await connection.QueryFirstOrDefaultAsync<RevenueInforDTO>(query2, new { DAI_LY_ID = DaiLyId });

                            // Transaction code and amount come from the current top-up row, and
                            // payMethodType is always "1".
                            resultData.transCode = results[i].VT_TRANSACTION_ID;
                            resultData.payMethodType = "1";
                            resultData.amount = results[i].AMOUNT.ToString() ?? "";
                            resultData.createUserCode = tenDangNhap;

                            // The object returned by the call, not resultData, is what gets
                            // stored, so the history row holds whatever the call hands back,
                            // including its response code and transaction id.
                            var response = callServiceDoReceiveRevenueGeneralOnBCCSFull(resultData);
                            RevenueInforDTO resultDTO = response;

                            // One history row per top-up attempt. Each bind name maps to one DTO
                            // property, and the property for RETURN is _return because return is a
                            // C# keyword.
                            string queryInsertTable = @"INSERT INTO TCMR_LICH_SU_DB_BCCS_NT_VTPAY
                                                            (CREATEUSERCODE,CUSTNAME,COMPANYNAME,ADDRESS,TIN,TELNUMBER,TRANSCODE,PAYMETHOD,EMAIL,PAYMETHODTYPE,STOCKMODELCODE,AMOUNT,SALETRANSDATE,REVENUEOBJECTCODE,TRANSTYPE,SALETRANSTYPE,RETURN,RESPONSECODE,TRANSACTIONID)
                                                            VALUES
                                                            (:CREATEUSERCODE,:CUSTNAME,:COMPANYNAME,:ADDRESS,:TIN,:TELNUMBER,:TRANSCODE,:PAYMETHOD,:EMAIL,:PAYMETHODTYPE,:STOCKMODELCODE,:AMOUNT,:SALETRANSDATE,:REVENUEOBJECTCODE,:TRANSTYPE,:SALETRANSTYPE,:RETURN,:RESPONSECODE,:TRANSACTIONID)
                                                        ";
                            await connection.ExecuteAsync(queryInsertTable, new
                            {
                                CREATEUSERCODE = resultDTO.createUserCode,
                                CUSTNAME = resultDTO.custName,
                                COMPANYNAME = resultDTO.companyName,
                                ADDRESS = resultDTO.address,
                                TIN = resultDTO.tin,
                                TELNUMBER = resultDTO.telNumber,
                                TRANSCODE = resultDTO.transCode,
                                PAYMETHOD = resultDTO.payMethod,
                                EMAIL = resultDTO.email,
                                PAYMETHODTYPE = resultDTO.payMethodType,
                                STOCKMODELCODE = resultDTO.stockModelCode,
                                AMOUNT = resultDTO.amount,
                                SALETRANSDATE = resultDTO.saleTransDate,
                                REVENUEOBJECTCODE = resultDTO.revenueObjectCode,
                                TRANSTYPE = resultDTO.transType,
                                SALETRANSTYPE = resultDTO.saleTransType,
                                RETURN = resultDTO._return,
                                RESPONSECODE = resultDTO.responseCode,
                                TRANSACTIONID = resultDTO.transactionId
                            });
                        }
                    }
                    connection.Close();
                }
            }
            else
            {
                // Mirrors the branch above with tcdv tables, the TCDV_DAI_LY agent table and the
                // TCDV variant of the revenue call.
                using (IDbConnection connection = GetDbConnection())
                {
                    connection.Open();

                    string query = @"
                       SELECT *
                        FROM TCDV_LICH_SU_NAP_TIEN_VTPAY
                        WHERE BILLCODE    = :BILLCODE
                    ";
                    var results = Query<TCMRLICHSUNAPTIENVTPAYSMS>(query, new { BILLCODE = order_Id }).ToList();
                    if (results != null && results.Count > 0)
                    {
                        if (iD != null)
                        {
                            var queryDelete = "delete from TCDV_LICH_SU_DB_BCCS_NT_VTPAY where id = :id ";
                            await connection.ExecuteAsync(queryDelete, new { id = iD });
                        }
                        for (int i = 0; i < results.Count; i++)
                        {
                            decimal? DaiLyId = results[i].DAI_LY_ID;
                            var query3 = @"SELECT dm.tendangnhap
                                                    FROM dm_nguoidung dm
                                                    JOIN cosotiemchung c
                                                    ON dm.coso_id = c.coso_id
                                                    JOIN TCDV_DAI_LY dl
                                                    ON c.coso_id       = dl.co_so_id
                                                    WHERE dm.is_active = 0
                                                    AND c.is_active    =0
                                                    AND dl.is_active   = 0
                                                    AND dl.dai_ly_id   = :DaiLyId";
                            string tenDangNhap = connection.QueryFirstOrDefault<string>(query3, new { DaiLyId = DaiLyId }) ?? "";

                            // Unlike the tcmr branch, no MA_SO_THUE column is selected, so this
                            // query leaves tin unset.
                            var query2 = @" SELECT b.TENCOSO as custName, b.TENCOSO as companyName, DECODE (b.DIACHI, null, b.TENCOSO, b.DIACHI) address, a.SO_DIEN_THOAI telNumber, a.MA_CONG_TAC_VIEN revenueObjectCode FROM TCDV_DAI_LY a
                                    join COSOTIEMCHUNG b on a.CO_SO_ID = b.COSO_ID WHERE DAI_LY_ID = :DAI_LY_ID ";
                            var resultData = await connection.QueryFirstOrDefaultAsync<RevenueInforDTO>(query2, new { DAI_LY_ID = DaiLyId });

                            resultData.transCode = results[i].VT_TRANSACTION_ID;
                            resultData.payMethodType = "1";
                            resultData.amount = results[i].AMOUNT.ToString() ?? "";
                            resultData.createUserCode = tenDangNhap;

                            // The tcdv counterpart of the revenue call, and its returned object is
                            // what gets inserted.
                            var response = callServiceDoReceiveRevenueGeneralOnBCCSFullTCDV(resultData);
                            RevenueInforDTO resultDTO = response;

                            string queryInsertTable = @"INSERT INTO TCDV_LICH_SU_DB_BCCS_NT_VTPAY
                                                            (CREATEUSERCODE,CUSTNAME,COMPANYNAME,ADDRESS,TIN,TELNUMBER,TRANSCODE,PAYMETHOD,EMAIL,PAYMETHODTYPE,STOCKMODELCODE,AMOUNT,SALETRANSDATE,REVENUEOBJECTCODE,TRANSTYPE,SALETRANSTYPE,RETURN,RESPONSECODE,TRANSACTIONID)
                                                            VALUES
                                                            (:CREATEUSERCODE,:CUSTNAME,:COMPANYNAME,:ADDRESS,:TIN,:TELNUMBER,:TRANSCODE,:PAYMETHOD,:EMAIL,:PAYMETHODTYPE,:STOCKMODELCODE,:AMOUNT,:SALETRANSDATE,:REVENUEOBJECTCODE,:TRANSTYPE,:SALETRANSTYPE,:RETURN,:RESPONSECODE,:TRANSACTIONID)
                                                        ";
                            await connection.ExecuteAsync(queryInsertTable, new
                            {
                                CREATEUSERCODE = resultDTO.createUserCode,
                                CUSTNAME = resultDTO.custName,
                                COMPANYNAME = resultDTO.companyName,
                                ADDRESS = resultDTO.address,
                                TIN = resultDTO.tin,
                                TELNUMBER = resultDTO.telNumber,
                                TRANSCODE = resultDTO.transCode,
                                PAYMETHOD = resultDTO.payMethod,
                                EMAIL = resultDTO.email,
                                PAYMETHODTYPE = resultDTO.payMethodType,
                                STOCKMODELCODE = resultDTO.stockModelCode,
                                AMOUNT = resultDTO.amount,
                                SALETRANSDATE = resultDTO.saleTransDate,
                                REVENUEOBJECTCODE = resultDTO.revenueObjectCode,
                                TRANSTYPE = resultDTO.transType,
                                SALETRANSTYPE = resultDTO.saleTransType,
                                RETURN = resultDTO._return,
                                RESPONSECODE = resultDTO.responseCode,
                                TRANSACTIONID = resultDTO.transactionId
                            });
                        }
                    }
                    connection.Close();
                }
            }
        }

        /// <summary>
        /// Counts active agents whose facility is active. Province, district and commune are LEFT
        /// JOINed, so a missing or inactive location does not drop the facility. This query runs
        /// through Entity Framework's SqlQuery with OracleParameter objects instead of Dapper.
        /// </summary>
        public int GetTongSoDaiLyByParams(DaiLySearchBO SearchParams)
        {
            List<OracleParameter> listParam = new List<OracleParameter>();
            var query = new StringBuilder();
            query.Append("SELECT COUNT(1) ");
            query.Append(" FROM DAI_LY dl");
            query.Append(" JOIN ");
            query.Append("(SELECT cs.COSO_ID, cs.TENCOSO,cs.TEN_CO_SO_EN, t.TENTINH, h.TENHUYEN, x.TENXA, t.TINH_ID, h.HUYEN_ID,  x.XA_ID, cs.PHANLOAI ");
            query.Append(" FROM COSOTIEMCHUNG cs ");
            // The ACTIVE constant is written into the text as a number, not bound.
            query.Append(" LEFT JOIN TINH t  ON t.TINH_ID  = cs.TINH_ID  AND t.IS_ACTIVE = " + (short)CommonConstants.ACTIVE);
            query.Append(" LEFT JOIN HUYEN h  ON h.HUYEN_ID   = cs.HUYEN_ID  AND h.IS_ACTIVE = " + (short)CommonConstants.ACTIVE);
            query.Append(" LEFT JOIN Xa x  ON x.XA_ID         = cs.XA_ID  AND x.IS_ACTIVE    = " + (short)CommonConstants.ACTIVE);
            query.Append(" WHERE cs.IS_ACTIVE = " + (short)CommonConstants.ACTIVE);
            query.Append(") tt ON tt.COSO_ID = dl.CO_SO_ID ");
            query.Append(" WHERE dl.IS_ACTIVE = " + (short)CommonConstants.ACTIVE);

            // Appends the location condition built from the same search object. Parameters are
            // added to listParam in the same order as their placeholders appear in the text.
            query.Append(BuildQueryWhereLocations(SearchParams));

            // pLOCATION_ID is bound only when a province is chosen, so the appended location text
            // and this condition need to agree on when that placeholder appears.
            if (SearchParams.TINH_ID > 0)
            {
                listParam.Add(new OracleParameter("pLOCATION_ID", BuildQueryGetLocationId(SearchParams)));
            }

            // TAT_CA means all facility types, so no filter is added.
            if (SearchParams.LOAI_CO_SO != (int)CommonConstants.PHAN_LOAI_CO_SO.TAT_CA)
            {
                query.Append(" AND tt.PHANLOAI    = :pLOAI_CO_SO ");
                listParam.Add(new OracleParameter("pLOAI_CO_SO", SearchParams.LOAI_CO_SO));
            }
            if (!string.IsNullOrEmpty(SearchParams.TEN_CO_SO))
            {
                // INSTR > 0 is a substring test. The search text is trimmed and lowercased first,
                // and the column is compared as stored.
                query.Append(" AND INSTR(tt.TEN_CO_SO_EN,:pTEN_CO_SO) > 0 ");
                listParam.Add(new OracleParameter("pTEN_CO_SO", SearchParams.TEN_CO_SO.Trim().ToLower()));
            }
            // TAT_CA means every agent status, so no filter is added.
            if (SearchParams.TRANG_THAI != (int)CommonConstants.TRANG_THAI_DAI_LY.TAT_CA)
            {
                query.Append(" AND dl.TRANG_THAI    = :pTRANG_THAI ");
                listParam.Add(new OracleParameter("pTRANG_THAI", SearchParams.TRANG_THAI));
            }
            query.Append(" ORDER BY 1");

            // COUNT always yields one row here, and FirstOrDefault returns 0 only if no row comes
            // back.
            return context.Database.SqlQuery<int>(query.ToString(), listParam.ToArray()).FirstOrDefault();
        }
    }
}
