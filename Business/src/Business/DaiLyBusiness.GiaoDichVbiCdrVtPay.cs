/*
 * Reads VTPay top-up history and related agent and facility data from Oracle through Dapper, for
 * two parallel table sets: the TCMR set (DAI_LY, TCMR_LICH_SU_NAP_TIEN_VTPAY) and the TCDV set
 * (TCDV_DAI_LY, TCDV_LICH_SU_NAP_TIEN_VTPAY). Most methods come in pairs that differ only in which
 * set they read and in a few constant labels. Each method builds its SQL text and a
 * DynamicParameters object in locals and passes both to the inherited Query or QueryFirst. Results
 * are mapped by column alias onto DTOs: date-ranged transaction lists, facility customer rows in a
 * fixed CDR layout, a paged status report with a separate count query, a single-row lookup, and
 * the current day's successful payments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Model;
using Business.DTO;
using Dapper;
using AutoMapper;
using AutoMapper.Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Oracle.ManagedDataAccess.Client;
using System.Web;
using Business.CommonBusiness;

namespace Business.Business
{
    public partial class DaiLyBusiness : GenericBussiness<Model.TCMR.DAI_LY>
    {

        /// <summary>
        /// Lists distinct TCDV transactions in the date range and tags every row with the constants
        /// 'YTE_TCDV' and 'ICMS'. Province and district are returned as their MA_BCCS codes, not
        /// their ids.
        /// </summary>
        public List<CHI_PHI_VBI> GetDSGiaoDichVBI_TCDV_PM(BaoCaoSearchBO SearchParam)
        {
            DynamicParameters parameters = new DynamicParameters();
            // The strict < against TO_DATE(:TOI_NGAY)+1 makes the end day inclusive. For example,
            // TOI_NGAY of day D gives an upper bound of midnight starting D+1, so a row at 23:59
            // on D is kept. Inner joins drop any transaction whose agent, facility, province or
            // district row is missing. A null date string makes TO_DATE return NULL, and the
            // comparison then matches no rows.
            string sql = @"  SELECT DISTINCT a.BILLCODE,
                                  TO_CHAR(a.NGAY_NAP,'yyyyMMddHHmmss') NGAY_NAP,
                                  'YTE_TCDV' MA_MAT_HANG,
                                  'ICMS' MA_HE_THONG,
                                  a.MA_CONG_TAC_VIEN,
                                  d.MA_BCCS MATINH,
                                  e.MA_BCCS MAHUYEN,
                                  a.AMOUNT
                                FROM TCDV_LICH_SU_NAP_TIEN_VTPAY a
                                JOIN TCDV_DAI_LY b
                                ON a.DAI_LY_ID = b.DAI_LY_ID
                                JOIN COSOTIEMCHUNG c
                                ON c.COSO_ID = b.CO_SO_ID
                                JOIN tinh d
                                ON d.TINH_ID = c.TINH_ID
                                JOIN huyen e
                                ON e.HUYEN_ID            = c.HUYEN_ID
                                WHERE a.NGAY_NAP        >= TO_DATE(:TU_NGAY,'DD/MM/YYYY')
                                AND a.NGAY_NAP           < TO_DATE(:TOI_NGAY,'DD/MM/YYYY') + 1
                                AND a.VT_TRANSACTION_ID IS NOT NULL
            ";
            // Both dates are bound without checks and must be in DD/MM/YYYY form, or Oracle raises
            // a conversion error.
            parameters.Add("TU_NGAY", SearchParam.TU_NGAY);
            parameters.Add("TOI_NGAY", SearchParam.TOI_NGAY);

            // Only -1 disables the province filter. A TINH_ID of 0 is still applied and filters on
            // province 0, unlike the district check below.
            if (SearchParam.TINH_ID != -1)
            {
                sql += " AND c.TINH_ID   = :P_TINH_ID ";
                parameters.Add("P_TINH_ID", SearchParam.TINH_ID);
            }
            // The district filter is skipped for both 0 and -1.
            if (SearchParam.HUYEN_ID != 0 && SearchParam.HUYEN_ID != -1)
            {
                sql += " AND c.HUYEN_ID   = :P_HUYEN_ID ";
                parameters.Add("P_HUYEN_ID", SearchParam.HUYEN_ID);
            }


            // Dapper maps columns to CHI_PHI_VBI by alias. NGAY_NAP arrives as a yyyyMMddHHmmss
            // string, not a date.
            return Query<CHI_PHI_VBI>(sql, parameters).ToList();
        }
        /// <summary>
        /// Same query and filters as the TCDV version, but reads the TCMR tables and tags rows
        /// 'YTE_SMSTC' and 'NIIS'. A change to one method's filters usually has to be copied to the
        /// other.
        /// </summary>
        public List<CHI_PHI_VBI> GetDSGiaoDichVBI_SMSTC_PM(BaoCaoSearchBO SearchParam)
        {
            DynamicParameters parameters = new DynamicParameters();
            string sql = @"  SELECT DISTINCT a.BILLCODE,
                                  TO_CHAR(a.NGAY_NAP,'yyyyMMddHHmmss') NGAY_NAP,
                                  'YTE_SMSTC' MA_MAT_HANG,
                                  'NIIS' MA_HE_THONG,
                                  a.MA_CONG_TAC_VIEN,
                                  d.MA_BCCS MATINH,
                                  e.MA_BCCS MAHUYEN,
                                  a.AMOUNT
                                FROM TCMR_LICH_SU_NAP_TIEN_VTPAY a
                                JOIN DAI_LY b
                                ON a.DAI_LY_ID = b.DAI_LY_ID
                                JOIN COSOTIEMCHUNG c
                                ON c.COSO_ID = b.CO_SO_ID
                                JOIN tinh d
                                ON d.TINH_ID = c.TINH_ID
                                JOIN huyen e
                                ON e.HUYEN_ID            = c.HUYEN_ID
                                WHERE a.NGAY_NAP        >= TO_DATE(:TU_NGAY,'DD/MM/YYYY')
                                AND a.NGAY_NAP           < TO_DATE(:TOI_NGAY,'DD/MM/YYYY') + 1
                                AND a.VT_TRANSACTION_ID IS NOT NULL
            ";
            parameters.Add("TU_NGAY", SearchParam.TU_NGAY);
            parameters.Add("TOI_NGAY", SearchParam.TOI_NGAY);

            if (SearchParam.TINH_ID != -1)
            {
                sql += " AND c.TINH_ID   = :P_TINH_ID ";
                parameters.Add("P_TINH_ID", SearchParam.TINH_ID);
            }
            if (SearchParam.HUYEN_ID != 0 && SearchParam.HUYEN_ID != -1)
            {
                sql += " AND c.HUYEN_ID   = :P_HUYEN_ID ";
                parameters.Add("P_HUYEN_ID", SearchParam.HUYEN_ID);
            }


            return Query<CHI_PHI_VBI>(sql, parameters).ToList();
        }

        /// <summary>
        /// Returns active facilities (IS_ACTIVE = 0, PHANLOAI = 0) in the CDR customer layout, with
        /// facility data and the agent id as CUST_ID. The inner join to DAI_LY drops facilities
        /// that have no agent, and a facility with two agents appears twice. The left joins keep a
        /// facility whose ward, district or province row is missing, with a null name.
        /// </summary>
        public List<THUEBAOKHACHHANG> LayThongTinKhachHangGuiCDR()
        {
            StringBuilder builderCount = new StringBuilder();
            // Unused CDR fields are filled with ' ' rather than ''. Oracle treats '' as NULL, so
            // these columns arrive as one-space strings. ROWNUM numbers rows in retrieval order,
            // and with no ORDER BY that order is not fixed.
            string sql = @" SELECT ROWNUM STT,
                                  ' ' TAX_CODE,
                                  ' ' BUSINESS_REG_NUM,
                                  a.TENCOSO CUSTOMER_NAME,
                                  a.XA_ID WARD_CODE,
                                  e.TENXA WARD_NAME,
                                  a.HUYEN_ID DISTRICT_CODE,
                                  d.TENHUYEN DISTRICT_NAME,
                                  a.TINH_ID PROVINCE_CODE,
                                  c.TENTINH PROVINCE_NAME,
                                  a.DIACHI ADDRESS,
                                  a.DIENTHOAI TEL,
                                  a.COSO_ID SUB_ID,
                                  ' ' ISDN_ACCOUNT,
                                  ' ' SERIAL,
                                  ' ' FIRST_CONNECT,
                                  a.IS_ACTIVE STATUS,
                                  ' ' CONTRACT_NO,
                                  a.NGUOITAO CREATE_USER,
                                  b.DAI_LY_ID CUST_ID,
                                  ' ' ACTION_ID,
                                  ' ' PRODUCT_CODE,
                                  ' ' UPDATE_TIME,
                                  ' ' EXPIRED_TIME,
                                  ' ' CHARGE_N1,
                                  ' ' CHARGE_N2,
                                  ' ' CHARGE_N3,
                                  ' ' CUST_TYPE,
                                  ' ' BARRING_DATETIME,
                                  ' ' PAY_DATETIME,
                                  ' ' SUB_TYPE,
                                  ' ' BUSINESS_TYPE,
                                  ' ' ESTABLISH_DATE,
                                  ' ' ACCOUNT_DELEGATE,
                                  ' ' FIELD_BUSINESS,
                                  ' ' CONTACT_NAME
                                FROM COSOTIEMCHUNG a
                                JOIN DAI_LY b
                                ON a.COSO_ID = b.CO_SO_ID
                                LEFT JOIN tinh c
                                ON a.TINH_ID = c.TINH_ID
                                LEFT JOIN huyen d
                                ON a.HUYEN_ID = d.HUYEN_ID
                                LEFT JOIN xa e
                                ON e.XA_ID        = a.XA_ID
                                WHERE a.IS_ACTIVE = 0
                                AND a.PHANLOAI    = 0
                            --    and (trunc(a.NGAYTAO) = trunc(sysdate) or trunc(a.NGAYSUA) = trunc(sysdate)) 
                        ";
            // The statement has no bind variables, so the parameter set stays empty.
            DynamicParameters parameters = new DynamicParameters();

            return this.Query<THUEBAOKHACHHANG>(sql, parameters).ToList();
        }

        /// <summary>
        /// TCDV variant joined through TCDV_DAI_LY. TAX_CODE, BUSINESS_REG_NUM and CUSTOMER_NAME
        /// come from the agent columns MA_SO_THUE, GIAY_PHEP_KINH_DOANH and NDD_HO_TEN instead of
        /// blanks and TENCOSO. The other columns and filters match the TCMR version.
        /// </summary>
        public List<THUEBAOKHACHHANG> LayThongTinKhachHangGuiCDR_TCDV()
        {
            StringBuilder builderCount = new StringBuilder();
            string sql = @" SELECT ROWNUM STT,
                                  b.MA_SO_THUE TAX_CODE,
                                  b.GIAY_PHEP_KINH_DOANH BUSINESS_REG_NUM,
                                  b.NDD_HO_TEN CUSTOMER_NAME,
                                  a.XA_ID WARD_CODE,
                                  e.TENXA WARD_NAME,
                                  a.HUYEN_ID DISTRICT_CODE,
                                  d.TENHUYEN DISTRICT_NAME,
                                  a.TINH_ID PROVINCE_CODE,
                                  c.TENTINH PROVINCE_NAME,
                                  a.DIACHI ADDRESS,
                                  a.DIENTHOAI TEL,
                                  a.COSO_ID SUB_ID,
                                  ' ' ISDN_ACCOUNT,
                                  ' ' SERIAL,
                                  ' ' FIRST_CONNECT,
                                  a.IS_ACTIVE STATUS,
                                  ' ' CONTRACT_NO,
                                  a.NGUOITAO CREATE_USER,
                                  b.DAI_LY_ID CUST_ID,
                                  ' ' ACTION_ID,
                                  ' ' PRODUCT_CODE,
                                  ' ' UPDATE_TIME,
                                  ' ' EXPIRED_TIME,
                                  ' ' CHARGE_N1,
                                  ' ' CHARGE_N2,
                                  ' ' CHARGE_N3,
                                  ' ' CUST_TYPE,
                                  ' ' BARRING_DATETIME,
                                  ' ' PAY_DATETIME,
                                  ' ' SUB_TYPE,
                                  ' ' BUSINESS_TYPE,
                                  ' ' ESTABLISH_DATE,
                                  ' ' ACCOUNT_DELEGATE,
                                  ' ' FIELD_BUSINESS,
                                  ' ' CONTACT_NAME
                                FROM COSOTIEMCHUNG a
                                JOIN TCDV_DAI_LY b
                                ON a.COSO_ID = b.CO_SO_ID
                                LEFT JOIN tinh c
                                ON a.TINH_ID = c.TINH_ID
                                LEFT JOIN huyen d
                                ON a.HUYEN_ID = d.HUYEN_ID
                                LEFT JOIN xa e
                                ON e.XA_ID        = a.XA_ID
                                WHERE a.IS_ACTIVE = 0
                                AND a.PHANLOAI    = 0
                                --and (trunc(a.NGAYTAO) = trunc(sysdate) or trunc(a.NGAYSUA) = trunc(sysdate)) 
                        ";
            DynamicParameters parameters = new DynamicParameters();

            return this.Query<THUEBAOKHACHHANG>(sql, parameters).ToList();
        }

        /// <summary>
        /// Builds two statements in step: builder with parameters for the page of rows, and
        /// builder1 with parameters1 for the total count. Every filter is appended to both, so
        /// TotalItem counts exactly the rows being paged. A new filter must be added to both pairs.
        /// </summary>
        public PagedList<BaoCaoGiaoDichDongBo> GetTrangThaiGiaoDichVTPAYTCMR(BaoCaoSearchBO SearchParam, int Loai)
        {
            DynamicParameters parameters = new DynamicParameters();

            StringBuilder builder = new StringBuilder();

            DynamicParameters parameters1 = new DynamicParameters();

            StringBuilder builder1 = new StringBuilder();
            // The inner select ranks filtered rows with ROW_NUMBER by province, district and
            // facility name, and the outer select keeps one RowNo window. "Where 1 =1" lets every
            // filter start with AND. Filters land inside the inner select, so they must all be
            // appended before the closing text further down. DECODE gives 'Thành công' only for
            // ERROR_CODE '00'; any other code, including NULL, gives 'Thất bại'.
            builder.Append(@"SELECT *
                            FROM
                              (SELECT tc.*,
                                ROW_NUMBER() OVER(ORDER BY tc.tinh_id, tc.huyen_id, tc.TEN_CO_SO) AS RowNo
                              FROM
                                (SELECT a.ID,
                                  a.BILLCODE MA_TIEM_CHUNG,
                                  a.AMOUNT SO_TIEN,
                                  a.MA_CONG_TAC_VIEN,
                                  a.NGAY_NAP NGAY_NAP_TIEN,
                                  TO_CHAR(a.NGAY_NAP,'dd/mm/yyyy') NGAY_NAP_TIEN_TS,
                                  DECODE(a.ERROR_CODE, '00', 'Thành công', 'Thất bại') TRANG_THAI_TS,
                                  d.TENTINH TEN_TINH,
                                  d.TINH_ID,
                                  e.HUYEN_ID,
                                  e.TENHUYEN TEN_HUYEN,
                                  c.TENCOSO TEN_CO_SO
                                FROM TCMR_LICH_SU_NAP_TIEN_VTPAY a
                                JOIN DAI_LY b
                                ON a.DAI_LY_ID = b.DAI_LY_ID
                                JOIN COSOTIEMCHUNG c
                                ON b.CO_SO_ID = c.COSO_ID
                                JOIN tinh d
                                ON d.TINH_ID = c.TINH_ID
                                JOIN huyen e
                                ON e.HUYEN_ID = c.HUYEN_ID
                                Where 1 =1
                        ");
            // The count repeats the same FROM and JOINs without ranking or paging, so its joins
            // must stay identical to the page query.
            builder1.Append(@"SELECT count(*)                            
                                FROM TCMR_LICH_SU_NAP_TIEN_VTPAY a
                                JOIN DAI_LY b
                                ON a.DAI_LY_ID = b.DAI_LY_ID
                                JOIN COSOTIEMCHUNG c
                                ON b.CO_SO_ID = c.COSO_ID
                                JOIN tinh d
                                ON d.TINH_ID = c.TINH_ID
                                JOIN huyen e
                                ON e.HUYEN_ID = c.HUYEN_ID
                                Where 1 =1
                        ");
            // CAP_ID chooses which single location filter applies: 2 for province, 3 for district,
            // 4 for facility. Each filter is also skipped when its id is 0 or -1. For example,
            // CAP_ID 3 with both TINH_ID and HUYEN_ID set applies only the district filter.
            if (SearchParam.CAP_ID == 2
                    && SearchParam.TINH_ID != 0
                    && SearchParam.TINH_ID != -1)
            {
                builder.Append(" AND d.tinh_id = :P_TINH_ID_1 ");
                parameters.Add("P_TINH_ID_1", SearchParam.TINH_ID);

                builder1.Append(" AND d.tinh_id = :P_TINH_ID_1 ");
                parameters1.Add("P_TINH_ID_1", SearchParam.TINH_ID);
            }
            if (SearchParam.CAP_ID == 3
                    && SearchParam.HUYEN_ID != 0
                    && SearchParam.HUYEN_ID != -1)
            {
                builder.Append(" AND e.huyen_id = :P_HUYEN_ID_1 ");
                parameters.Add("P_HUYEN_ID_1", SearchParam.HUYEN_ID);

                builder1.Append(" AND e.huyen_id = :P_HUYEN_ID_1 ");
                parameters1.Add("P_HUYEN_ID_1", SearchParam.HUYEN_ID);
            }

            if (SearchParam.CAP_ID == 4
                    && SearchParam.CO_SO_ID != 0
                    && SearchParam.CO_SO_ID != -1)
            {
                builder.Append(" AND  c.COSO_ID = :P_COSO_ID_1 ");
                parameters.Add("P_COSO_ID_1", SearchParam.CO_SO_ID);

                builder1.Append(" AND  c.COSO_ID = :P_COSO_ID_1 ");
                parameters1.Add("P_COSO_ID_1", SearchParam.CO_SO_ID);

            }
            // Substring match on the trimmed code, so 'AB' matches any billcode containing AB.
            // Null, empty or whitespace-only input adds no filter.
            if (SearchParam.MA_TIEM_CHUNG_VTPAY != null
                    && SearchParam.MA_TIEM_CHUNG_VTPAY.Trim() != "")
            {
                builder.Append(" AND a.billcode like '%' || :P_BILLCODE_1 || '%' ");
                parameters.Add("P_BILLCODE_1", SearchParam.MA_TIEM_CHUNG_VTPAY.Trim());

                builder1.Append(" AND a.billcode like '%' || :P_BILLCODE_1 || '%' ");
                parameters1.Add("P_BILLCODE_1", SearchParam.MA_TIEM_CHUNG_VTPAY.Trim());
            }

            // Same substring rule as the billcode filter, applied to the collaborator code.
            if (SearchParam.MA_CONG_TAC_VIEN != null
                    && SearchParam.MA_CONG_TAC_VIEN.Trim() != "")
            {
                builder.Append(" AND a.ma_cong_tac_vien like '%' || :P_MA_CTV_1 || '%' ");
                parameters.Add("P_MA_CTV_1", SearchParam.MA_CONG_TAC_VIEN.Trim());

                builder1.Append(" AND a.ma_cong_tac_vien like '%' || :P_MA_CTV_1 || '%' ");
                parameters1.Add("P_MA_CTV_1", SearchParam.MA_CONG_TAC_VIEN.Trim());
            }
            // Dates fall into three cases: both given gives a range, only TU_NGAY gives a lower
            // bound, and only TOI_NGAY gives an upper bound (handled below). The 'rrrr' mask also
            // accepts two-digit years. The upper bound is <= TOI_NGAY plus one day, so a row
            // stamped exactly at midnight after TOI_NGAY is also included.
            if (SearchParam.TU_NGAY != null
                && SearchParam.TU_NGAY.Trim() != ""
                && SearchParam.TOI_NGAY != null
                 && SearchParam.TOI_NGAY.Trim() != "")
            {
                // Each date fragment ends with an SQL "--" comment and no newline. Any text
                // appended after it on the same line would be commented out, so later fragments
                // must begin with a newline.
                builder.Append(@" AND a.ngay_nap >= To_Date(:tu_ngay_1, 'dd/mm/rrrr') AND a.ngay_nap <= To_Date(:toi_ngay_1, 'dd/mm/rrrr') + Interval '1' Day --đủ từ ngày - tới ngày ");
                parameters.Add("tu_ngay_1", SearchParam.TU_NGAY);
                parameters.Add("toi_ngay_1", SearchParam.TOI_NGAY);

                builder1.Append(@" AND a.ngay_nap >= To_Date(:tu_ngay_1, 'dd/mm/rrrr') AND a.ngay_nap <= To_Date(:toi_ngay_1, 'dd/mm/rrrr') + Interval '1' Day --đủ từ ngày - tới ngày ");
                parameters1.Add("tu_ngay_1", SearchParam.TU_NGAY);
                parameters1.Add("toi_ngay_1", SearchParam.TOI_NGAY);
            }
            else if (SearchParam.TU_NGAY != null
                && SearchParam.TU_NGAY.Trim() != "")
            {
                if (SearchParam.TOI_NGAY == null
                    || SearchParam.TOI_NGAY.Trim() == "")
                {
                    builder.Append(@" AND a.ngay_nap >= To_Date(:tu_ngay_1, 'dd/mm/rrrr') -- từ ngày ");
                    parameters.Add("tu_ngay_1", SearchParam.TU_NGAY);

                    builder1.Append(@" AND a.ngay_nap >= To_Date(:tu_ngay_1, 'dd/mm/rrrr') -- từ ngày ");
                    parameters1.Add("tu_ngay_1", SearchParam.TU_NGAY);
                };
            }

            // Handles the case with only an end date. When both dates are set, the combined range
            // above already added these bind names, so this block must not run.
            if (SearchParam.TOI_NGAY != null && SearchParam.TOI_NGAY.Trim() != "")
            {
                if (SearchParam.TU_NGAY == null
                    || SearchParam.TU_NGAY.Trim() == "")
                {
                    builder.Append(@" AND a.ngay_nap <= To_Date(:toi_ngay_1, 'dd/mm/rrrr') + Interval '1' Day -- tới ngày ");
                    parameters.Add("toi_ngay_1", SearchParam.TOI_NGAY);

                    builder1.Append(@" AND a.ngay_nap <= To_Date(:toi_ngay_1, 'dd/mm/rrrr') + Interval '1' Day -- tới ngày ");
                    parameters1.Add("toi_ngay_1", SearchParam.TOI_NGAY);
                };
            }

            // This closes the inner selects and adds the page window. It starts with a newline so
            // it is not swallowed by a trailing "--" comment from the date filters.
            builder.Append(@" 
                        ) tc)
                            WHERE RowNo >= :FromRn AND RowNo <= :ToRn ORDER BY RowNo");

            // PageNumber is 1-based. For example, PageNumber 3 and PageSize 20 give FromRn 41 and
            // ToRn 60. PageNumber 0 gives a window ending at 0, so no rows come back.
            parameters.Add("FromRn", ((SearchParam.PageNumber - 1) * SearchParam.PageSize) + 1);
            parameters.Add("ToRn", (SearchParam.PageNumber) * SearchParam.PageSize);


            // This makes two round trips. The count uses parameters1, which has the same filter
            // binds but no FromRn or ToRn.
            List<BaoCaoGiaoDichDongBo> dslist = Query<BaoCaoGiaoDichDongBo>(builder.ToString(), parameters).ToList();
            int count = QueryFirst<int>(builder1.ToString(), parameters1);

            // Chuyển đổi ngày yyyy/dd/mm thành dd/mm/yyyy ở đây cho nhẹ query
            dslist.ForEach(tt =>
            {
                // Overwrites the SQL-formatted NGAY_NAP_TIEN_TS with a value formatted from
                // NGAY_NAP_TIEN, or an empty string when the date is null. In a .NET format
                // string, "/" becomes the current culture's date separator.
                tt.NGAY_NAP_TIEN_TS = tt.NGAY_NAP_TIEN != null ? tt.NGAY_NAP_TIEN.Value.ToString("dd/MM/yyyy") : "";
            });
            // TotalItem comes from the count query, not from dslist, so callers can work out the
            // number of pages.
            return new PagedList<BaoCaoGiaoDichDongBo>
            {
                PageNumber = SearchParam.PageNumber,
                PageSize = SearchParam.PageSize,
                DataList = dslist,
                TotalItem = count
            };
        }

        /// <summary>
        /// Fetches one history row by id. Loai 2 selects the TCDV table and any other value selects
        /// the TCMR table. Only one of these two literals is ever concatenated into the SQL, and
        /// the id is bound. BILLCODE is returned as ORDER_ID and MA_CONG_TAC_VIEN as NGUOI_DONG_BO.
        /// When no row matches, FirstOrDefault returns the type's default.
        /// </summary>
        public LICH_SU_DB_VTPAY_TC ChiTietCapNhatGiaoDichVTPAY_DB(string VTPayId, int Loai)
        {

            string table = "TCMR_LICH_SU_NAP_TIEN_VTPAY";

            if (Loai == 2)
            {
                table = "TCDV_LICH_SU_NAP_TIEN_VTPAY";
            }

            DynamicParameters parameters = new DynamicParameters();

            StringBuilder builder = new StringBuilder();
            builder.Append(@"SELECT
                             ls.BILLCODE ORDER_ID, ls.ERROR_CODE, ls.VT_TRANSACTION_ID, ls.PAYMENT_STATUS, ls.CHECK_SUM, ls.MA_CONG_TAC_VIEN NGUOI_DONG_BO, ls.AMOUNT                            
                        FROM
                            " + table + @" ls                         
                        WHERE
                            ls.id = :P_ORDER_ID
                        ");
            parameters.Add("P_ORDER_ID", VTPayId);


            return Query<LICH_SU_DB_VTPAY_TC>(builder.ToString(), parameters).FirstOrDefault();
        }

        /// <summary>
        /// Returns the TCMR payments with PAYMENT_STATUS 1 whose NGAY_NAP falls on the database
        /// server's current day. The join to DM_NGUOIDUNG yields one row per active user (IS_ACTIVE
        /// = 0) of the agent's facility, so a payment repeats once per user, with that user's
        /// TENDANGNHAP as ISDN_ACCOUNT. Payments whose facility has no such user are dropped.
        /// </summary>
        public List<THONGTINGIAODICHTHANHTOAN> LayThongTinGiaoDichThanhToanCdrVbi()
        {
            StringBuilder builder = new StringBuilder();

            // Here '' is NULL in Oracle, so TAX_CODE and BUSINESS_LIENCES come back null, unlike
            // the ' ' blanks in the customer queries. TRANS_DATETIME holds only the day, as
            // dd/mm/yyyy.
            string sql = @"  select 
                              '' TAX_CODE,
                              '' BUSINESS_LIENCES,
                              to_char(a.NGAY_NAP,'dd/mm/yyyy')  TRANS_DATETIME,
                              'NIISVT' TELECOM_SERVICE_ID,
                              c.TENDANGNHAP ISDN_ACCOUNT,
                              a.AMOUNT TRANS_AMOUNT,
                              'Thanh toan dich vu SMS Tiem chung' TRANS_CONTENT,
                              a.BILLCODE TRANS_CODE,
                              '18' TRANS_CHANNEL,
                              a.PAYMENT_STATUS TRANS_STATUS
                            from TCMR_LICH_SU_NAP_TIEN_VTPAY a
                            join DAI_LY b on a.DAI_LY_ID = b.DAI_LY_ID
                            join DM_NGUOIDUNG c on c.COSO_ID = b.CO_SO_ID and c.IS_ACTIVE = 0
                            where a.PAYMENT_STATUS = 1
                            and trunc(a.NGAY_NAP) = trunc(sysdate)
                        ";
            DynamicParameters parameters = new DynamicParameters();

            return Query<THONGTINGIAODICHTHANHTOAN>(sql, parameters).ToList();
        }

        /// <summary>
        /// TCDV variant of the payment query. It takes TAX_CODE and BUSINESS_LIENCES from
        /// TCDV_DAI_LY and uses 'ICMS' and its own content text. The status filter, the same-day
        /// filter and the one-row-per-active-user join are unchanged.
        /// </summary>
        public List<THONGTINGIAODICHTHANHTOAN> LayThongTinGiaoDichThanhToanCdrVbiTCDV()
        {
            StringBuilder builder = new StringBuilder();

            string sql = @"  select 
                                  b.MA_SO_THUE TAX_CODE,
                                  b.GIAY_PHEP_KINH_DOANH BUSINESS_LIENCES,
                                  to_char(a.NGAY_NAP,'dd/mm/yyyy')  TRANS_DATETIME,
                                  'ICMS' TELECOM_SERVICE_ID,
                                  c.TENDANGNHAP ISDN_ACCOUNT,
                                  a.AMOUNT TRANS_AMOUNT,
                                  'Thanh toan dich vu Tiem chung dich vu' TRANS_CONTENT,
                                  a.BILLCODE TRANS_CODE,
                                  '18' TRANS_CHANNEL,
                                  a.PAYMENT_STATUS TRANS_STATUS
                                from TCDV_LICH_SU_NAP_TIEN_VTPAY a
                                join TCDV_DAI_LY b on a.DAI_LY_ID = b.DAI_LY_ID
                                join DM_NGUOIDUNG c on c.COSO_ID = b.CO_SO_ID and c.IS_ACTIVE = 0
                                where a.PAYMENT_STATUS = 1
                                and trunc(a.NGAY_NAP) = trunc(sysdate)
                        ";
            DynamicParameters parameters = new DynamicParameters();

            return Query<THONGTINGIAODICHTHANHTOAN>(sql, parameters).ToList();
        }
    }
}
