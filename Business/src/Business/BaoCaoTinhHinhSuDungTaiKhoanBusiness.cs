/*
 * Builds account-usage reports over Oracle tables by assembling SQL text from fragments, running
 * it through this.Query with Dapper DynamicParameters, and paging the fetched list in memory.
 * Three lookup methods list facilities in COSOTIEMCHUNG with IS_ACTIVE = 0 for one commune,
 * district or province id. The summary reports pick the narrowest positive area id among Xa,
 * Huyen, Tinh and KhuVuc, which decides which rows the report has and which name each row shows.
 * GiaiDoan then decides how the current and preceding periods are bound. The detail report counts
 * logins per facility per day for a given list of facility ids. Every report method puts the full
 * row count in TotalItem, even when it returns only one page.
 */
using Business.CommonBusiness;
using Business.DTO;
using Dapper;
using DAL.Repository;
using Model.TCMR;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

namespace Business.Business
{
    /// <summary>
    /// Keeps only a repository over object. None of the methods below read it; they all go through
    /// this.Query.
    /// </summary>
    public class BaoCaoTinhHinhSuDungTaiKhoanBusiness : GenericBussiness<object>
    {
        /// <summary>
        /// Hands a null context to the base and builds repository from the argument, which is
        /// itself null when the caller omits it.
        /// </summary>
        public BaoCaoTinhHinhSuDungTaiKhoanBusiness(Entities context = null) : base((Entities)null)
        {
            repository = new GenericRepository<object>(context);
        }

        /// <summary>
        /// Here context is not a parameter, so it names an inherited member. The base constructor
        /// runs before this body, so repository is built from whatever that member holds once
        /// base(connectionString) has finished.
        /// </summary>
        public BaoCaoTinhHinhSuDungTaiKhoanBusiness(string connectionString) : base(connectionString)
        {
            repository = new GenericRepository<object>(context);
        }

        /// <summary>
        /// Binds Xa to :xaId using Oracle colon syntax. An id with no matching active facility
        /// gives an empty list rather than null.
        /// </summary>
        public List<COSOTIEMCHUNG> getCoSoByXaId(int Xa)
        {
            string dunriunfinal = "SELECT * FROM COSOTIEMCHUNG WHERE XA_ID = :xaId AND IS_ACTIVE = 0";
            var dyndunfinal = new DynamicParameters();
            dyndunfinal.Add("xaId", Xa);
            return this.Query<COSOTIEMCHUNG>(dunriunfinal, dyndunfinal, commandType: CommandType.Text).ToList();
        }

        public List<COSOTIEMCHUNG> getCoSoByHuyenId(int HuyenId)
        {
            string dunriunfinal = "SELECT * FROM COSOTIEMCHUNG WHERE HUYEN_ID = :HuyenId AND IS_ACTIVE = 0";
            var dyndunfinal = new DynamicParameters();
            dyndunfinal.Add("HuyenId", HuyenId);
            return this.Query<COSOTIEMCHUNG>(dunriunfinal, dyndunfinal, commandType: CommandType.Text).ToList();
        }

        /// <summary>
        /// The argument, whatever its name, is bound to :TinhId and compared with TINH_ID.
        /// </summary>
        public List<COSOTIEMCHUNG> getCoSoByTinhId(int HuyenId)
        {
            string dunriunfinal = "SELECT * FROM COSOTIEMCHUNG WHERE TINH_ID = :TinhId AND IS_ACTIVE = 0";
            var dyndunfinal = new DynamicParameters();
            dyndunfinal.Add("TinhId", HuyenId);
            return this.Query<COSOTIEMCHUNG>(dunriunfinal, dyndunfinal, commandType: CommandType.Text).ToList();
        }

        /// <summary>
        /// Builds one row per child area under the chosen area from the pre-aggregated BC_TH_SD_TK
        /// table. Subquery t1 sums login counts for the current and preceding windows and keeps the
        /// latest login date. Subquery t2 sums account counts. The two join on MA_DIA_PHUONG.
        /// </summary>
        public PagedList<BaoCaoTinhHinhSuDungTaiKhoanBO> getBC_TinhHinhSuDungTaiKhoan(string TuNgay, string DenNgay, int GiaiDoan, int ThangQuy, int Nam, int pageNumber, int pageSize,
           int? KhuVuc, int? Tinh, int? Huyen, int? Xa, int loaiCoSo, bool paging = true)
        {
            PagedList<BaoCaoTinhHinhSuDungTaiKhoanBO> kq = new PagedList<BaoCaoTinhHinhSuDungTaiKhoanBO>();

            var dyn = new DynamicParameters();

            // sFrom opens t1 with its name and key columns, sWhere and sTongHop filter and group
            // t1, sWhereTinh closes t1, sTen opens the innermost t2 select, and sDieuKien filters
            // t2.
            var query = "";
            var sql = "";
            var sTen = "";
            var sFrom = "";

            var sWhere = "";
            var sWhereTinh = "";

            var sTongHop = "";
            var sDieuKien = "";

            // Every area branch's WHERE uses :loaiCoSo, so it is bound before the area choice.
            dyn.Add("loaiCoSo", loaiCoSo);
            // Checks run narrowest first, so with both Xa and Tinh set the commune branch wins.
            // The commune and district branches both group by XA_ID; with Xa set that leaves a
            // single group, the commune itself.
            if (Xa > 0)
            {
                dyn.Add("ID", Xa);
                dyn.Add("LoaiTen", "TENXA");
                dyn.Add("IDCap", "XA_ID");
                sFrom = "SELECT MAX(TENXA) AS TEN_CO_SO,max(XA_ID) as MA_DIA_PHUONG,";
                sWhere = "XA_ID = :ID and BC_TH_SD_TK.LOAI_CO_SO = :loaiCoSo ";
                sTongHop = "GROUP BY XA_ID ";
                sDieuKien = "XA_ID = :ID and BC_TH_SD_TK.LOAI_CO_SO = :loaiCoSo and XA_ID != 0";
                // The closing parenthesis ends the FROM( opened when sFrom is appended, so t1 is
                // complete only after this fragment. The HAVING drops the group whose id is 0.
                sWhereTinh = "HAVING  MAX(XA_ID) != 0)";
                sTen = "SELECT  MAX(XA_ID) as MA_DIA_PHUONG ,";
            }
            else if (Huyen > 0)
            {
                dyn.Add("ID", Huyen);
                dyn.Add("LoaiTen", "TENXA");
                dyn.Add("IDCap", "HUYEN_ID");
                sFrom = "SELECT MAX(TENXA) AS TEN_CO_SO,max(XA_ID) as MA_DIA_PHUONG,";
                sWhere = "HUYEN_ID = :ID and BC_TH_SD_TK.LOAI_CO_SO = :loaiCoSo ";
                sDieuKien = "HUYEN_ID = :ID and BC_TH_SD_TK.LOAI_CO_SO = :loaiCoSo and XA_ID != 0";
                sWhereTinh = "HAVING  MAX(XA_ID) != 0)";
                sTen = "SELECT  MAX(XA_ID) as MA_DIA_PHUONG ,";
                sTongHop = "GROUP BY XA_ID ";
            }
            else if (Tinh > 0)
            {
                // At province level the rows are districts: names come from TENHUYEN and grouping
                // is by HUYEN_ID.
                dyn.Add("ID", Tinh);
                dyn.Add("LoaiTen", "TENHUYEN");
                dyn.Add("IDCap", "TINH_ID");
                sFrom = "SELECT MAX(TENHUYEN) AS TEN_CO_SO,max(HUYEN_ID) as MA_DIA_PHUONG,";
                sWhere = "TINH_ID = :ID and BC_TH_SD_TK.LOAI_CO_SO = :loaiCoSo ";
                sDieuKien = "TINH_ID = :ID and BC_TH_SD_TK.LOAI_CO_SO = :loaiCoSo and HUYEN_ID != 0";
                sWhereTinh = "HAVING  MAX(HUYEN_ID) != 0)";
                sTen = "SELECT  MAX(HUYEN_ID) as MA_DIA_PHUONG ,";
                sTongHop = "GROUP BY HUYEN_ID ";
            }
            else if (KhuVuc > 0)
            {
                // At region level the rows are provinces, filtered by VUNGMIEN_ID and grouped by
                // TINH_ID.
                dyn.Add("ID", KhuVuc);
                dyn.Add("LoaiTen", "TENTINH");
                dyn.Add("IDCap", "VUNGMIEN_ID");
                sFrom = "SELECT MAX(TENTINH) AS TEN_CO_SO,max(TINH_ID) as MA_DIA_PHUONG,";
                sWhere = "VUNGMIEN_ID = :ID and BC_TH_SD_TK.LOAI_CO_SO = :loaiCoSo ";
                sDieuKien = "VUNGMIEN_ID = :ID and BC_TH_SD_TK.LOAI_CO_SO = :loaiCoSo and TINH_ID != 0";
                sWhereTinh = "HAVING  MAX(TINH_ID) != 0)";
                sTen = "SELECT  MAX(TINH_ID) as MA_DIA_PHUONG ,";
                sTongHop = "GROUP BY TINH_ID ";
            }


            // This is parsed before GiaiDoan is looked at, so TuNgay must be a valid dd/MM/yyyy
            // string for every period kind. ParseExact throws on null or malformed input, and the
            // / in the pattern stands for the current culture's date separator.
            var startDate = DateTime.ParseExact(TuNgay, "dd/MM/yyyy", CultureInfo.CurrentCulture);

            if (GiaiDoan == 1)
            {
                // The branch is entered when either string is non-empty, yet both are parsed, so
                // both must be valid once inside.
                if (!string.IsNullOrEmpty(TuNgay) || !string.IsNullOrEmpty(DenNgay))
                {
                    // The end date is used as given when the span is measured. For TuNgay
                    // and DenNgay 10 days apart, endDate is start+10 and ts.Days is 10, so
                    // ngayChenhlech is -10.
                    var endDate = DateTime.ParseExact(DenNgay, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                    TimeSpan ts = endDate - startDate;
                    int ngayChenhlech = ts.Days * -1;

                    // Continuing that example, this gives start-11 and tungayKyTruoc gives
                    // start-1. The earlier one is bound to :tungayKyTruoc, the later one to
                    // :denngayKyTruoc.
                    DateTime denngayKyTruoc = startDate.AddDays(ngayChenhlech - 1);
                    DateTime tungayKyTruoc = startDate.AddDays(-1);

                    // tungaychuan is text for TO_DATE with 'YYYY/MM/DD' in the LAN_DN_GAN_NHAT
                    // case. The / here also prints as the current culture's separator.
                    dyn.Add("tungaychuan", startDate.ToString("yyyy/MM/dd"));
                    // Builds an int shaped YYYYMMDD. The year prints in four digits for any
                    // ordinary year, and month and day are padded to two, so these ints compare in
                    // calendar order against NGAY_TONG_HOP in the SQL.
                    dyn.Add("tungay", int.Parse(startDate.Year.ToString("D2") + startDate.Month.ToString("D2") + startDate.Day.ToString("D2")));
                    dyn.Add("denngay", int.Parse(endDate.Year.ToString("D2") + endDate.Month.ToString("D2") + endDate.Day.ToString("D2")));
                    dyn.Add("tungayKyTruoc", int.Parse(denngayKyTruoc.Year.ToString("D2") + denngayKyTruoc.Month.ToString("D2") + denngayKyTruoc.Day.ToString("D2")));
                    dyn.Add("denngayKyTruoc", int.Parse(tungayKyTruoc.Year.ToString("D2") + tungayKyTruoc.Month.ToString("D2") + tungayKyTruoc.Day.ToString("D2")));
                }

            }
            else if (GiaiDoan == 2)
            {
                // In the month branch the preceding window runs from one month before startDate to
                // the day before it. AddMonths clamps to the month's last day, so a start on the
                // 31st can land on the 30th or earlier.
                var endDate = DateTime.ParseExact(DenNgay, "dd/MM/yyyy", CultureInfo.CurrentCulture);

                DateTime denngayKyTruoc = startDate.AddMonths(-1);

                DateTime tungayKyTruoc = startDate.AddDays(-1);

                dyn.Add("tungaychuan", startDate.ToString("yyyy/MM/dd"));
                dyn.Add("tungay", int.Parse(startDate.Year.ToString("D2") + startDate.Month.ToString("D2") + startDate.Day.ToString("D2")));
                dyn.Add("denngay", int.Parse(endDate.Year.ToString("D2") + endDate.Month.ToString("D2") + endDate.Day.ToString("D2")));
                dyn.Add("tungayKyTruoc", int.Parse(denngayKyTruoc.Year.ToString("D2") + denngayKyTruoc.Month.ToString("D2") + denngayKyTruoc.Day.ToString("D2")));
                dyn.Add("denngayKyTruoc", int.Parse(tungayKyTruoc.Year.ToString("D2") + tungayKyTruoc.Month.ToString("D2") + tungayKyTruoc.Day.ToString("D2")));



            }
            else if (GiaiDoan == 3)
            {
                // This matches the month branch, but the preceding window reaches three months
                // back.
                var endDate = DateTime.ParseExact(DenNgay, "dd/MM/yyyy", CultureInfo.CurrentCulture);

                DateTime denngayKyTruoc = startDate.AddMonths(-3);

                DateTime tungayKyTruoc = startDate.AddDays(-1);

                dyn.Add("tungaychuan", startDate.ToString("yyyy/MM/dd"));
                dyn.Add("tungay", int.Parse(startDate.Year.ToString("D2") + startDate.Month.ToString("D2") + startDate.Day.ToString("D2")));
                dyn.Add("denngay", int.Parse(endDate.Year.ToString("D2") + endDate.Month.ToString("D2") + endDate.Day.ToString("D2")));
                dyn.Add("tungayKyTruoc", int.Parse(denngayKyTruoc.Year.ToString("D2") + denngayKyTruoc.Month.ToString("D2") + denngayKyTruoc.Day.ToString("D2")));
                dyn.Add("denngayKyTruoc", int.Parse(tungayKyTruoc.Year.ToString("D2") + tungayKyTruoc.Month.ToString("D2") + tungayKyTruoc.Day.ToString("D2")));




            }
            else if (GiaiDoan == 4)
            {
                var endDate = DateTime.ParseExact(DenNgay, "dd/MM/yyyy", CultureInfo.CurrentCulture);

                // The window reaches one year back. AddYears moves a leap-day start to the 28th.
                DateTime denngayKyTruoc = startDate.AddYears(-1);

                DateTime tungayKyTruoc = startDate.AddDays(-1);

                dyn.Add("tungaychuan", startDate.ToString("yyyy/MM/dd"));
                dyn.Add("tungay", int.Parse(startDate.Year.ToString("D2") + startDate.Month.ToString("D2") + startDate.Day.ToString("D2")));
                dyn.Add("denngay", int.Parse(endDate.Year.ToString("D2") + endDate.Month.ToString("D2") + endDate.Day.ToString("D2")));
                dyn.Add("tungayKyTruoc", int.Parse(denngayKyTruoc.Year.ToString("D2") + denngayKyTruoc.Month.ToString("D2") + denngayKyTruoc.Day.ToString("D2")));
                dyn.Add("denngayKyTruoc", int.Parse(tungayKyTruoc.Year.ToString("D2") + tungayKyTruoc.Month.ToString("D2") + tungayKyTruoc.Day.ToString("D2")));
            }

            // The outer select takes names, login sums and the latest date from t1, and account
            // totals from t2.
            sql += "SELECT t1.ROWNO,t1.TEN_CO_SO,";
            sql += "t2.TONG_SO_TAI_KHOAN,t2.SO_TK_HOAT_DONG,t2.SO_TK_NGUNG_HOAT_DONG,";
            sql += "t1.TONG_DN_KY_NAY,t1.LAN_DN_GAN_NHAT,t1.TONG_DN_KY_LIEN_TRUOC ";
            sql += "FROM(" + sFrom;
            // Row numbers rank areas by their largest TONGSO_TAIKHOAN, highest first, and the
            // closing ORDER BY t1.ROWNO keeps that ranking.
            sql += "ROW_NUMBER () OVER (ORDER BY MAX(TONGSO_TAIKHOAN) DESC) AS RowNo,";


            sql += "sum(";
            sql += "(CASE ";
            // A CASE without ELSE yields null outside the window, and SUM skips nulls. Only rows
            // with NGAY_TONG_HOP between :tungay and :denngay inclusive count, and an area with no
            // such row gets a null sum, not 0.
            sql += "when NGAY_TONG_HOP <= :denngay and NGAY_TONG_HOP >= :tungay  then TONGSO_DN  end)";
            sql += ")as TONG_DN_KY_NAY,";

            sql += "max(";
            sql += "CASE ";
            // Dates before the start become null and MAX ignores them. LAN_DN_GAN_NHAT is
            // therefore null unless some row has NGAY_DN_GANNHAT on or after the start.
            sql += "WHEN  NGAY_DN_GANNHAT < TO_DATE(:tungaychuan, 'YYYY/MM/DD')";
            sql += "then null ";
            sql += "else NGAY_DN_GANNHAT end ";
            sql += ") as LAN_DN_GAN_NHAT,";

            sql += "sum(";
            sql += "(CASE ";
            // Same pattern as the current-period sum, bounded by the preceding-window integers
            // built above.
            sql += "WHEN NGAY_TONG_HOP <= :denngayKyTruoc and NGAY_TONG_HOP >= :tungayKyTruoc  then TONGSO_DN ";
            sql += "end) ";
            sql += ")as TONG_DN_KY_LIEN_TRUOC ";
            sql += "from BC_TH_SD_TK WHERE ";
            // sWhere ends in a space so that the GROUP BY from sTongHop can follow directly.
            sql += sWhere;
            sql += sTongHop;
            sql += sWhereTinh;


            sql += "t1 ";
            // The inner join drops any area that appears in only one of t1 and t2.
            sql += "INNER JOIN";
            sql += "(SELECT  sum(TONGSO_TAIKHOAN) as TONG_SO_TAI_KHOAN ,sum(SO_TK_HOAT_DONG) as SO_TK_HOAT_DONG,";
            sql += "(sum(TONGSO_TAIKHOAN) - sum(SO_TK_HOAT_DONG) )as SO_TK_NGUNG_HOAT_DONG , max(MA_DIA_PHUONG) as MA_DIA_PHUONG";
            sql += " FROM (";
            sql += sTen;
            // The innermost select takes, for each CO_SO_ID, the largest account counts across
            // that facility's report rows, and the middle select sums those per area. Two
            // facilities with maxima of 5 and 3 total and 4 and 2 active give an area row of 8
            // total, 6 active and 8 - 6 = 2 inactive.
            sql += "MAX(TONGSO_TAIKHOAN) as TONGSO_TAIKHOAN, ";
            sql += "MAX(TONGSO_TAIKHOAN_ACTIVE) as SO_TK_HOAT_DONG ";
            sql += "FROM BC_TH_SD_TK WHERE ";
            sql += sDieuKien;
            sql += " GROUP BY CO_SO_ID) ";
            sql += "GROUP BY MA_DIA_PHUONG";
            sql += "\r\n            ) t2\r\n            ON t1.MA_DIA_PHUONG = t2.MA_DIA_PHUONG ORDER BY t1.ROWNO";


            query = sql;

            // The full result is materialised first, and paging happens in memory afterwards.
            var lstData = this.Query<BaoCaoTinhHinhSuDungTaiKhoanBO>(query, dyn, commandType: CommandType.Text).ToList();

            var lstDataF = lstData;
            if (paging)
            {
                // Page numbers start at 1. pageNumber 3 with pageSize 20 skips 40 rows and takes
                // up to 20, and a page past the end gives an empty list.
                lstDataF = lstData.Skip((pageNumber - 1) * pageSize).Take(pageSize).ToList();
            }

            kq.DataList = lstDataF;
            kq.PageSize = pageSize;
            kq.PageNumber = pageNumber;
            // Counted before paging, so callers can size the pager from it.
            kq.TotalItem = lstData.Count();

            return kq;
        }

        /// <summary>
        /// Lists, for each facility in CoSoId and each calendar day, how many LICH_SU_DANG_NHAP_2
        /// rows fall in the chosen period. The inner select groups by truncated day and facility,
        /// and the outer select adds facility names.
        /// </summary>
        public PagedList<BaoCaoTinhHinhSuDungTaiKhoanChiTietBO> getBC_TinhHinhSuDungTaiKhoan_ChiTiet(List<int> CoSoId, string TuNgay, string DenNgay,
           int GiaiDoan, int ThangQuy, int Nam, int pageNumber, int pageSize, bool paging = true)
        {
            PagedList<BaoCaoTinhHinhSuDungTaiKhoanChiTietBO> kq = new PagedList<BaoCaoTinhHinhSuDungTaiKhoanChiTietBO>();

            var sWhere = "";
            var dyn = new DynamicParameters();

            // If GiaiDoan is outside 1 to 4, sWhere stays empty and logins from any date are
            // counted.
            if (GiaiDoan == 1)
            {
                if (!string.IsNullOrEmpty(TuNgay) || !string.IsNullOrEmpty(DenNgay))
                {
                    var startDate = DateTime.ParseExact(TuNgay, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                    var endDate = DateTime.ParseExact(DenNgay, "dd/MM/yyyy", CultureInfo.CurrentCulture);

                    // TRUNC on the column makes both ends inclusive by whole day, so a login late
                    // on DenNgay still matches. The dates are passed as dd-MM-yyyy text and turned
                    // back into dates by TO_DATE.
                    sWhere += " AND TRUNC(NGAY_DANG_NHAP) >=  TO_DATE(:tungay,'dd-MM-yyyy') AND TRUNC(NGAY_DANG_NHAP) <= TO_DATE(:denngay,'dd-MM-yyyy')";
                    dyn.Add("tungay", startDate.ToString("dd-MM-yyyy"));
                    dyn.Add("denngay", endDate.ToString("dd-MM-yyyy"));
                }

            }
            else if (GiaiDoan == 2)
            {
                // The month and year come straight from ThangQuy and Nam, not from TuNgay.
                sWhere += " AND EXTRACT(YEAR FROM NGAY_DANG_NHAP) = :Nam AND EXTRACT(MONTH FROM NGAY_DANG_NHAP) = :Thang ";
                dyn.Add("Nam", Nam);
                dyn.Add("Thang", ThangQuy);
            }
            else if (GiaiDoan == 3)
            {
                // Oracle division here is not integer division. For month 5 the expression gives
                // 4/3+1 = 2.33, which FLOOR takes down to quarter 2.
                sWhere += " AND EXTRACT(YEAR FROM NGAY_DANG_NHAP) = :Nam AND FLOOR(((EXTRACT(MONTH FROM NGAY_DANG_NHAP) - 1) / 3) + 1) = :ThangQuy";
                dyn.Add("Nam", Nam);
                dyn.Add("ThangQuy", ThangQuy);

            }
            else if (GiaiDoan == 4)
            {
                sWhere += " AND EXTRACT(YEAR FROM NGAY_DANG_NHAP) = :Nam";
                dyn.Add("Nam", Nam);
            }


            // Rows are numbered by facility code, then by day with the newest first. The LEFT JOIN
            // followed by IS_ACTIVE = 0 in WHERE drops days whose facility has no COSOTIEMCHUNG
            // row, because their IS_ACTIVE is null.
            var sql = @"SELECT 
                                ROW_NUMBER () OVER (ORDER BY COSOTIEMCHUNG.MACOSO,TO_DATE(THOI_GIAN) DESC) AS RowNo,
                                COSOTIEMCHUNG.TENCOSO AS TEN_CO_SO,
                                TO_CHAR(THOI_GIAN,'dd/MM/yyyy') AS THOI_GIAN,
                                SO_LAN_DANG_NHAP
                                FROM (
                                SELECT 
                                TRUNC(NGAY_DANG_NHAP) THOI_GIAN,
                                COUNT(*) AS SO_LAN_DANG_NHAP,
                                COSO_ID FROM LICH_SU_DANG_NHAP_2 
                                WHERE COSO_ID  IN  :CoSoId " + sWhere + @" GROUP BY TRUNC(NGAY_DANG_NHAP),COSO_ID
                                ) p LEFT JOIN COSOTIEMCHUNG ON P.COSO_ID = COSOTIEMCHUNG.COSO_ID 
                                WHERE COSOTIEMCHUNG.IS_ACTIVE = 0";

            // Dapper expands a list used with IN into one bind per element, which is why :CoSoId
            // has no parentheses in the SQL.
            dyn.Add("CoSoId", CoSoId);

            var lstData = this.Query<BaoCaoTinhHinhSuDungTaiKhoanChiTietBO>(sql, dyn, commandType: CommandType.Text).ToList();

            var lstDataF = lstData;
            if (paging)
            {
                // Paging works as in the summary report: page 1 starts at row 0.
                lstDataF = lstData.Skip((pageNumber - 1) * pageSize).Take(pageSize).ToList();
            }

            kq.DataList = lstDataF;
            kq.PageSize = pageSize;
            kq.PageNumber = pageNumber;
            kq.TotalItem = lstData.Count();

            return kq;
        }
        /// <summary>
        /// Produces one row per area or facility, with counts computed live from DM_NGUOIDUNG and
        /// LICH_SU_DANG_NHAP_2 through correlated subqueries instead of read from BC_TH_SD_TK. When
        /// loaiCoSo is 0 the rows are administrative units from XA, HUYEN or TINH. Any other value
        /// lists facilities of that kind inside the chosen area.
        /// </summary>
        public PagedList<BaoCaoTinhHinhSuDungTaiKhoanBO> getBC_TinhHinhSuDungTaiKhoanTuHuyenTroLen(string TuNgay, string DenNgay, int GiaiDoan, int ThangQuy, int Nam, int pageNumber, int pageSize,
         int? KhuVuc, int? Tinh, int? Huyen, int? Xa, int loaiCoSo, bool paging = true)
        {
            PagedList<BaoCaoTinhHinhSuDungTaiKhoanBO> kq = new PagedList<BaoCaoTinhHinhSuDungTaiKhoanBO>();

            var dyn = new DynamicParameters();

            var query = "";
            var sql = "";
            var sTen = "";
            var sFrom = "";

            var sWhere = "";

            var sTongHop = "";

            dyn.Add("loaiCoSo", loaiCoSo);

            // sFrom is the ORDER BY column, sTen the displayed name, sTongHop the outer FROM
            // clause, and sWhere the condition that ties COSOTIEMCHUNG rows to the outer row a.
            if (loaiCoSo == 0)
            {
                sFrom = " a.thu_tu";
                if (Xa > 0)
                {
                    sTen = " a.TENXA";
                    sTongHop = " XA a WHERE a.XA_ID = :ID";
                    sWhere = "XA_ID = a.XA_ID";
                    dyn.Add("ID", Xa);
                }
                else if (Huyen > 0)
                {
                    sTen = "a.TENXA";
                    sTongHop = "XA a WHERE a.HUYEN_ID = :ID";
                    sWhere = "XA_ID = a.XA_ID";
                    dyn.Add("ID", Huyen);
                }
                else if (Tinh > 0)
                {
                    sTen = "a.TENHUYEN";
                    sTongHop = "HUYEN a WHERE a.TINH_ID = :ID";
                    sWhere = "HUYEN_ID = a.HUYEN_ID";
                    dyn.Add("ID", Tinh);
                }
                else if (KhuVuc > 0)
                {
                    sTen = "a.TENTINH";
                    sTongHop = "TINH a WHERE a.VUNG_MIEN = :ID";
                    sWhere = "TINH_ID = a.TINH_ID";
                    dyn.Add("ID", KhuVuc);
                }
                else
                {
                    sTen = "a.TENTINH";
                    sTongHop = "TINH a";
                    sWhere = "TINH_ID = a.TINH_ID";
                }

            }
            else
            {
                sFrom = " a.tencoso";
                if (Xa > 0)
                {
                    sTen = " a.tencoso";
                    // Limits the listing to facilities of the requested kind. sWhere then matches
                    // each row to just that facility through coso_id.
                    sTongHop = " cosotiemchung a WHERE a.XA_ID = :ID and a.phanloai =: loaiCoSo";
                    sWhere = "coso_id = a.coso_id";
                    dyn.Add("ID", Xa);

                }
                else if (Huyen > 0)
                {
                    sTen = "a.tencoso";
                    sTongHop = "cosotiemchung a WHERE a.HUYEN_ID = :ID and a.phanloai =: loaiCoSo";
                    sWhere = "coso_id = a.coso_id";
                    dyn.Add("ID", Huyen);
                }
                else if (Tinh > 0)
                {
                    sTen = "a.tencoso";
                    sTongHop = "cosotiemchung a WHERE a.TINH_ID = :ID and a.phanloai =: loaiCoSo";
                    sWhere = "coso_id = a.coso_id";
                    dyn.Add("ID", Tinh);
                }
            }

            // Both fragments are appended after the COSO_ID filter in the login-count subqueries,
            // so each starts with AND. If GiaiDoan is outside 1 to 4, both stay empty and every
            // login counts.
            var sWhereF = "";
            var sWhereFKyTruoc = "";
            var startDate = DateTime.ParseExact(TuNgay, "dd/MM/yyyy", CultureInfo.CurrentCulture);

            if (GiaiDoan == 1)
            {
                if (!string.IsNullOrEmpty(TuNgay) || !string.IsNullOrEmpty(DenNgay))
                {
                    var endDate = DateTime.ParseExact(DenNgay, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                    TimeSpan ts = endDate - startDate;
                    int ngayChenhlech = ts.Days * -1;

                    // With a 10-day gap, the current window runs from start to end inclusive, 11
                    // days. The preceding window runs from start-11 up to but not including start,
                    // also 11 days.
                    DateTime denngayKyTruoc = startDate.AddDays(ngayChenhlech - 1);
                    DateTime tungayKyTruoc = startDate.AddDays(-1);

                    sWhereF += " AND TRUNC(NGAY_DANG_NHAP) >=  TO_DATE(:tungay,'dd-MM-yyyy') AND NGAY_DANG_NHAP < TO_DATE(:denngay,'dd-MM-yyyy')";
                    sWhereFKyTruoc += " AND TRUNC(NGAY_DANG_NHAP) >=  TO_DATE(:tungayKyTruoc,'dd-MM-yyyy') AND NGAY_DANG_NHAP < TO_DATE(:denngayKyTruoc,'dd-MM-yyyy')";
                    dyn.Add("tungay", startDate.ToString("dd-MM-yyyy"));
                    // endDate is not shifted back here, because the +1 day together with "<"
                    // already covers the last day.
                    dyn.Add("denngay", endDate.AddDays(1).ToString("dd-MM-yyyy"));
                    dyn.Add("tungayKyTruoc", denngayKyTruoc.ToString("dd-MM-yyyy"));
                    // The preceding window's upper bound is startDate itself, and the < in
                    // sWhereFKyTruoc stops it just before that, so the two windows never overlap.
                    dyn.Add("denngayKyTruoc", startDate.ToString("dd-MM-yyyy"));
                }

            }
            else if (GiaiDoan == 2)
            {
                sWhereF += " AND EXTRACT(YEAR FROM NGAY_DANG_NHAP) = :nam AND EXTRACT(MONTH FROM NGAY_DANG_NHAP) = :ThangQuy";
                sWhereFKyTruoc += " AND EXTRACT(YEAR FROM NGAY_DANG_NHAP) = :NamKyTruoc AND EXTRACT(MONTH FROM NGAY_DANG_NHAP) = :ThangQuyTruoc ";
                // This branch ignores ThangQuy and Nam: both months come from startDate, and
                // AddMonths(-1) carries January back to December of the previous year.
                dyn.Add("nam", startDate.Year);
                dyn.Add("ThangQuy", startDate.Month);
                DateTime tungayKyTruoc = startDate.AddMonths(-1);

                dyn.Add("ThangQuyTruoc", tungayKyTruoc.Month);
                dyn.Add("NamKyTruoc", tungayKyTruoc.Year);


            }
            else if (GiaiDoan == 3)
            {
                sWhereF += " AND EXTRACT(YEAR FROM NGAY_DANG_NHAP) = :nam AND FLOOR(((EXTRACT(MONTH FROM NGAY_DANG_NHAP) - 1) / 3) + 1) = :ThangQuy";

                // Quarter 1 wraps to quarter 4 of the previous year; any other quarter's
                // predecessor is in the same year. TRUNC here and FLOOR above agree, because the
                // quarter expression is always at least 1.
                if (ThangQuy == 1)
                {
                    sWhereFKyTruoc += " AND EXTRACT(YEAR FROM NGAY_DANG_NHAP) = :namTruoc AND TRUNC(((EXTRACT(MONTH FROM NGAY_DANG_NHAP) - 1) / 3) + 1) = 4";
                    dyn.Add("namTruoc", Nam - 1);
                }
                else
                {
                    sWhereFKyTruoc += " AND EXTRACT(YEAR FROM NGAY_DANG_NHAP) = :namTruoc AND TRUNC(((EXTRACT(MONTH FROM NGAY_DANG_NHAP) - 1) / 3) + 1) = :ThangQuyTruoc";
                    dyn.Add("namTruoc", Nam);
                    dyn.Add("ThangQuyTruoc", ThangQuy - 1);
                }

                dyn.Add("nam", Nam);
                dyn.Add("ThangQuy", ThangQuy);




            }
            else if (GiaiDoan == 4)
            {
                sWhereF += " AND EXTRACT(YEAR FROM NGAY_DANG_NHAP) = :nam";
                sWhereFKyTruoc += " AND EXTRACT(YEAR FROM NGAY_DANG_NHAP) = :namTruoc ";
                // The current year comes from Nam, but the preceding year comes from TuNgay's year
                // minus one. The two are consecutive years only when Nam equals TuNgay's year.
                dyn.Add("nam", Nam);
                DateTime tungayKyTruoc = startDate.AddYears(-1);

                dyn.Add("namTruoc", tungayKyTruoc.Year);

            }





            // Each scalar subquery is evaluated per outer row a. In sWhere the bare column
            // resolves to COSOTIEMCHUNG and the a. column to the outer row. Accounts whose
            // IS_ACTIVE is neither 0 nor 1 count only in TONG_SO_TAI_KHOAN. For LAN_DN_GAN_NHAT,
            // sWhereF sits inside the COSOTIEMCHUNG subselect rather than after it, and NVL turns
            // "no login" into a single space.
            sql = @"SELECT  ROW_NUMBER () OVER (ORDER BY" + sFrom + @" ASC) AS RowNo,
                            " + sTen + @"  AS TEN_CO_SO,
                            (SELECT COUNT(*) FROM DM_NGUOIDUNG WHERE COSO_ID in (select COSO_ID from COSOTIEMCHUNG WHERE " + sWhere + @")) AS TONG_SO_TAI_KHOAN,
                            (SELECT COUNT(*) FROM DM_NGUOIDUNG WHERE COSO_ID in (select COSO_ID from COSOTIEMCHUNG WHERE " + sWhere + @") AND IS_ACTIVE = 0) AS SO_TK_HOAT_DONG,
                            (SELECT COUNT(*) FROM DM_NGUOIDUNG WHERE COSO_ID in (select COSO_ID from COSOTIEMCHUNG WHERE " + sWhere + @") AND IS_ACTIVE = 1) AS SO_TK_NGUNG_HOAT_DONG,
                            (SELECT COUNT(*) FROM LICH_SU_DANG_NHAP_2 WHERE COSO_ID in (select COSO_ID from COSOTIEMCHUNG WHERE " + sWhere + @") " + sWhereF + @" ) AS TONG_DN_KY_NAY,
                            (SELECT COUNT(*) FROM LICH_SU_DANG_NHAP_2 WHERE COSO_ID in (select COSO_ID from COSOTIEMCHUNG WHERE " + sWhere + @") " + sWhereFKyTruoc + @" ) AS TONG_DN_KY_LIEN_TRUOC,
                            (SELECT  NVL(TO_CHAR(MAX(NGAY_DANG_NHAP),'dd/MM/yyyy'),' ') FROM LICH_SU_DANG_NHAP_2 WHERE COSO_ID in (select COSO_ID from COSOTIEMCHUNG WHERE " + sWhere + sWhereF + @")) AS LAN_DN_GAN_NHAT
                            FROM " + sTongHop;

            query = sql;

            // All rows for the chosen area are fetched before the in-memory page is cut.
            var lstData = this.Query<BaoCaoTinhHinhSuDungTaiKhoanBO>(query, dyn, commandType: CommandType.Text).ToList();

            var lstDataF = lstData;
            if (paging)
            {
                // With paging false the whole list is returned, and PageNumber and PageSize are
                // only echoed back.
                lstDataF = lstData.Skip((pageNumber - 1) * pageSize).Take(pageSize).ToList();
            }

            kq.DataList = lstDataF;
            kq.PageSize = pageSize;
            kq.PageNumber = pageNumber;
            kq.TotalItem = lstData.Count();

            return kq;
        }

        #region OldCode
        /// <summary>
        /// Builds the same SQL and binds as getBC_TinhHinhSuDungTaiKhoanTuHuyenTroLen, line for
        /// line. A change made to one method does not reach the other.
        /// </summary>
        public PagedList<BaoCaoTinhHinhSuDungTaiKhoanBO> getBC_TinhHinhSuDungTaiKhoan_Old(string TuNgay, string DenNgay, int GiaiDoan, int ThangQuy, int Nam, int pageNumber, int pageSize,
           int? KhuVuc, int? Tinh, int? Huyen, int? Xa, int loaiCoSo, bool paging = true)
        {
            PagedList<BaoCaoTinhHinhSuDungTaiKhoanBO> kq = new PagedList<BaoCaoTinhHinhSuDungTaiKhoanBO>();

            var dyn = new DynamicParameters();

            var query = "";
            var sql = "";
            var sTen = "";
            var sFrom = "";

            var sWhere = "";

            var sTongHop = "";

            dyn.Add("loaiCoSo", loaiCoSo);

            // Administrative listing when loaiCoSo is 0, ordered by thu_tu; any other value lists
            // facilities ordered by tencoso.
            if (loaiCoSo == 0)
            {
                sFrom = " a.thu_tu";
                if (Xa > 0)
                {
                    sTen = " a.TENXA";
                    sTongHop = " XA a WHERE a.XA_ID = :ID";
                    sWhere = "XA_ID = a.XA_ID";
                    dyn.Add("ID", Xa);
                }
                else if (Huyen > 0)
                {
                    sTen = "a.TENXA";
                    sTongHop = "XA a WHERE a.HUYEN_ID = :ID";
                    sWhere = "XA_ID = a.XA_ID";
                    dyn.Add("ID", Huyen);
                }
                else if (Tinh > 0)
                {
                    sTen = "a.TENHUYEN";
                    sTongHop = "HUYEN a WHERE a.TINH_ID = :ID";
                    sWhere = "HUYEN_ID = a.HUYEN_ID";
                    dyn.Add("ID", Tinh);
                }
                else if (KhuVuc > 0)
                {
                    sTen = "a.TENTINH";
                    sTongHop = "TINH a WHERE a.VUNG_MIEN = :ID";
                    sWhere = "TINH_ID = a.TINH_ID";
                    dyn.Add("ID", KhuVuc);
                }
                else
                {
                    sTen = "a.TENTINH";
                    sTongHop = "TINH a";
                    sWhere = "TINH_ID = a.TINH_ID";
                }

            }
            else
            {
                sFrom = " a.tencoso";
                if (Xa > 0)
                {
                    sTen = " a.tencoso";
                    sTongHop = " cosotiemchung a WHERE a.XA_ID = :ID and a.phanloai =: loaiCoSo";
                    sWhere = "coso_id = a.coso_id";
                    dyn.Add("ID", Xa);

                }
                else if (Huyen > 0)
                {
                    sTen = "a.tencoso";
                    sTongHop = "cosotiemchung a WHERE a.HUYEN_ID = :ID and a.phanloai =: loaiCoSo";
                    sWhere = "coso_id = a.coso_id";
                    dyn.Add("ID", Huyen);
                }
                else if (Tinh > 0)
                {
                    sTen = "a.tencoso";
                    sTongHop = "cosotiemchung a WHERE a.TINH_ID = :ID and a.phanloai =: loaiCoSo";
                    sWhere = "coso_id = a.coso_id";
                    dyn.Add("ID", Tinh);
                }
            }

            var sWhereF = "";
            var sWhereFKyTruoc = "";
            // As in the live version, TuNgay must parse even for the month, quarter and year
            // branches.
            var startDate = DateTime.ParseExact(TuNgay, "dd/MM/yyyy", CultureInfo.CurrentCulture);

            if (GiaiDoan == 1)
            {
                if (!string.IsNullOrEmpty(TuNgay) || !string.IsNullOrEmpty(DenNgay))
                {
                    var endDate = DateTime.ParseExact(DenNgay, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                    TimeSpan ts = endDate - startDate;
                    int ngayChenhlech = ts.Days * -1;

                    DateTime denngayKyTruoc = startDate.AddDays(ngayChenhlech - 1);
                    DateTime tungayKyTruoc = startDate.AddDays(-1);

                    sWhereF += " AND TRUNC(NGAY_DANG_NHAP) >=  TO_DATE(:tungay,'dd-MM-yyyy') AND NGAY_DANG_NHAP < TO_DATE(:denngay,'dd-MM-yyyy')";
                    sWhereFKyTruoc += " AND TRUNC(NGAY_DANG_NHAP) >=  TO_DATE(:tungayKyTruoc,'dd-MM-yyyy') AND NGAY_DANG_NHAP < TO_DATE(:denngayKyTruoc,'dd-MM-yyyy')";
                    dyn.Add("tungay", startDate.ToString("dd-MM-yyyy"));
                    dyn.Add("denngay", endDate.AddDays(1).ToString("dd-MM-yyyy"));
                    dyn.Add("tungayKyTruoc", denngayKyTruoc.ToString("dd-MM-yyyy"));
                    dyn.Add("denngayKyTruoc", startDate.ToString("dd-MM-yyyy"));
                }

            }
            else if (GiaiDoan == 2)
            {
                sWhereF += " AND EXTRACT(YEAR FROM NGAY_DANG_NHAP) = :nam AND EXTRACT(MONTH FROM NGAY_DANG_NHAP) = :ThangQuy";
                sWhereFKyTruoc += " AND EXTRACT(YEAR FROM NGAY_DANG_NHAP) = :NamKyTruoc AND EXTRACT(MONTH FROM NGAY_DANG_NHAP) = :ThangQuyTruoc ";
                dyn.Add("nam", startDate.Year);
                dyn.Add("ThangQuy", startDate.Month);
                DateTime tungayKyTruoc = startDate.AddMonths(-1);

                dyn.Add("ThangQuyTruoc", tungayKyTruoc.Month);
                dyn.Add("NamKyTruoc", tungayKyTruoc.Year);


            }
            else if (GiaiDoan == 3)
            {
                sWhereF += " AND EXTRACT(YEAR FROM NGAY_DANG_NHAP) = :nam AND FLOOR(((EXTRACT(MONTH FROM NGAY_DANG_NHAP) - 1) / 3) + 1) = :ThangQuy";

                // Quarter 1 looks back to quarter 4 of Nam - 1; any other quarter looks back one
                // quarter within Nam.
                if (ThangQuy == 1)
                {
                    sWhereFKyTruoc += " AND EXTRACT(YEAR FROM NGAY_DANG_NHAP) = :namTruoc AND TRUNC(((EXTRACT(MONTH FROM NGAY_DANG_NHAP) - 1) / 3) + 1) = 4";
                    dyn.Add("namTruoc", Nam - 1);
                }
                else
                {
                    sWhereFKyTruoc += " AND EXTRACT(YEAR FROM NGAY_DANG_NHAP) = :namTruoc AND TRUNC(((EXTRACT(MONTH FROM NGAY_DANG_NHAP) - 1) / 3) + 1) = :ThangQuyTruoc";
                    dyn.Add("namTruoc", Nam);
                    dyn.Add("ThangQuyTruoc", ThangQuy - 1);
                }

                dyn.Add("nam", Nam);
                dyn.Add("ThangQuy", ThangQuy);




            }
            else if (GiaiDoan == 4)
            {
                sWhereF += " AND EXTRACT(YEAR FROM NGAY_DANG_NHAP) = :nam";
                sWhereFKyTruoc += " AND EXTRACT(YEAR FROM NGAY_DANG_NHAP) = :namTruoc ";
                dyn.Add("nam", Nam);
                DateTime tungayKyTruoc = startDate.AddYears(-1);

                dyn.Add("namTruoc", tungayKyTruoc.Year);

            }





            // One correlated row of counts per outer row a, selected from the table named in
            // sTongHop.
            sql = @"SELECT  ROW_NUMBER () OVER (ORDER BY" + sFrom + @" ASC) AS RowNo,
                            " + sTen + @"  AS TEN_CO_SO,
                            (SELECT COUNT(*) FROM DM_NGUOIDUNG WHERE COSO_ID in (select COSO_ID from COSOTIEMCHUNG WHERE " + sWhere + @")) AS TONG_SO_TAI_KHOAN,
                            (SELECT COUNT(*) FROM DM_NGUOIDUNG WHERE COSO_ID in (select COSO_ID from COSOTIEMCHUNG WHERE " + sWhere + @") AND IS_ACTIVE = 0) AS SO_TK_HOAT_DONG,
                            (SELECT COUNT(*) FROM DM_NGUOIDUNG WHERE COSO_ID in (select COSO_ID from COSOTIEMCHUNG WHERE " + sWhere + @") AND IS_ACTIVE = 1) AS SO_TK_NGUNG_HOAT_DONG,
                            (SELECT COUNT(*) FROM LICH_SU_DANG_NHAP_2 WHERE COSO_ID in (select COSO_ID from COSOTIEMCHUNG WHERE " + sWhere + @") " + sWhereF + @" ) AS TONG_DN_KY_NAY,
                            (SELECT COUNT(*) FROM LICH_SU_DANG_NHAP_2 WHERE COSO_ID in (select COSO_ID from COSOTIEMCHUNG WHERE " + sWhere + @") " + sWhereFKyTruoc + @" ) AS TONG_DN_KY_LIEN_TRUOC,
                            (SELECT  NVL(TO_CHAR(MAX(NGAY_DANG_NHAP),'dd/MM/yyyy'),' ') FROM LICH_SU_DANG_NHAP_2 WHERE COSO_ID in (select COSO_ID from COSOTIEMCHUNG WHERE " + sWhere + sWhereF + @")) AS LAN_DN_GAN_NHAT
                            FROM " + sTongHop;

            query = sql;

            var lstData = this.Query<BaoCaoTinhHinhSuDungTaiKhoanBO>(query, dyn, commandType: CommandType.Text).ToList();

            var lstDataF = lstData;
            if (paging)
            {
                // pageNumber 2 with pageSize 10 skips 10 rows and takes up to 10.
                lstDataF = lstData.Skip((pageNumber - 1) * pageSize).Take(pageSize).ToList();
            }

            kq.DataList = lstDataF;
            kq.PageSize = pageSize;
            kq.PageNumber = pageNumber;
            kq.TotalItem = lstData.Count();

            return kq;
        }

        /// <summary>
        /// Builds the same per-day login query as getBC_TinhHinhSuDungTaiKhoan_ChiTiet, with the
        /// same GiaiDoan branches and bind names.
        /// </summary>
        public PagedList<BaoCaoTinhHinhSuDungTaiKhoanChiTietBO> getBC_TinhHinhSuDungTaiKhoan_ChiTiet_Old(List<int> CoSoId, string TuNgay, string DenNgay,
           int GiaiDoan, int ThangQuy, int Nam, int pageNumber, int pageSize, bool paging = true)
        {
            PagedList<BaoCaoTinhHinhSuDungTaiKhoanChiTietBO> kq = new PagedList<BaoCaoTinhHinhSuDungTaiKhoanChiTietBO>();

            var sWhere = "";
            var dyn = new DynamicParameters();

            // The day-range branch runs only when a date string is present. The month, quarter and
            // year branches read Nam and ThangQuy.
            if (GiaiDoan == 1)
            {
                if (!string.IsNullOrEmpty(TuNgay) || !string.IsNullOrEmpty(DenNgay))
                {
                    var startDate = DateTime.ParseExact(TuNgay, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                    var endDate = DateTime.ParseExact(DenNgay, "dd/MM/yyyy", CultureInfo.CurrentCulture);

                    sWhere += " AND TRUNC(NGAY_DANG_NHAP) >=  TO_DATE(:tungay,'dd-MM-yyyy') AND TRUNC(NGAY_DANG_NHAP) <= TO_DATE(:denngay,'dd-MM-yyyy')";
                    dyn.Add("tungay", startDate.ToString("dd-MM-yyyy"));
                    dyn.Add("denngay", endDate.ToString("dd-MM-yyyy"));
                }

            }
            else if (GiaiDoan == 2)
            {
                sWhere += " AND EXTRACT(YEAR FROM NGAY_DANG_NHAP) = :Nam AND EXTRACT(MONTH FROM NGAY_DANG_NHAP) = :Thang ";
                dyn.Add("Nam", Nam);
                dyn.Add("Thang", ThangQuy);
            }
            else if (GiaiDoan == 3)
            {
                sWhere += " AND EXTRACT(YEAR FROM NGAY_DANG_NHAP) = :Nam AND FLOOR(((EXTRACT(MONTH FROM NGAY_DANG_NHAP) - 1) / 3) + 1) = :ThangQuy";
                dyn.Add("Nam", Nam);
                dyn.Add("ThangQuy", ThangQuy);

            }
            else if (GiaiDoan == 4)
            {
                sWhere += " AND EXTRACT(YEAR FROM NGAY_DANG_NHAP) = :Nam";
                dyn.Add("Nam", Nam);
            }


            // Facilities without a COSOTIEMCHUNG row drop out through the IS_ACTIVE = 0 test on
            // the left-joined side.
            var sql = @"SELECT 
                                ROW_NUMBER () OVER (ORDER BY COSOTIEMCHUNG.MACOSO,TO_DATE(THOI_GIAN) DESC) AS RowNo,
                                COSOTIEMCHUNG.TENCOSO AS TEN_CO_SO,
                                TO_CHAR(THOI_GIAN,'dd/MM/yyyy') AS THOI_GIAN,
                                SO_LAN_DANG_NHAP
                                FROM (
                                SELECT 
                                TRUNC(NGAY_DANG_NHAP) THOI_GIAN,
                                COUNT(*) AS SO_LAN_DANG_NHAP,
                                COSO_ID FROM LICH_SU_DANG_NHAP_2 
                                WHERE COSO_ID  IN  :CoSoId " + sWhere + @" GROUP BY TRUNC(NGAY_DANG_NHAP),COSO_ID
                                ) p LEFT JOIN COSOTIEMCHUNG ON P.COSO_ID = COSOTIEMCHUNG.COSO_ID 
                                WHERE COSOTIEMCHUNG.IS_ACTIVE = 0";

            // The facility id list is bound last. Dapper expands it into the IN clause when the
            // query runs.
            dyn.Add("CoSoId", CoSoId);

            var lstData = this.Query<BaoCaoTinhHinhSuDungTaiKhoanChiTietBO>(sql, dyn, commandType: CommandType.Text).ToList();

            var lstDataF = lstData;
            if (paging)
            {
                // TotalItem below still reports the unpaged count.
                lstDataF = lstData.Skip((pageNumber - 1) * pageSize).Take(pageSize).ToList();
            }

            kq.DataList = lstDataF;
            kq.PageSize = pageSize;
            kq.PageNumber = pageNumber;
            kq.TotalItem = lstData.Count();

            return kq;
        }        
        #endregion OldCode
    }
}
