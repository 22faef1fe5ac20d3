/*
 * Builds per-item stock balances for a report month and supplies the district and province lists
 * used to filter reports. Each stock method first loads the items that have TCMR = 1 and IS_ACTIVE
 * = 0 from VAT_TU with a Dapper query. It then asks LayDuLieuBaoCaoSuDungVacXinVatTuElastic for
 * grouped movement lines up to the month's last day. It adds the first group into each item's
 * TON_CO_SO and subtracts the next five, changing the SQL rows in place. The two lookup methods
 * each run one parameterized SQL query and return its rows as a list.
 */
using Business.Business;
using DAL;
using Dapper;
using log4net;
using Business.CommonBusiness.Elasticsearch;
using Nest;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Business.CommonBusiness;
using System.Globalization;

namespace Business.CommonBusiness
{
   public partial class BaoCaoBusiness : GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>
    {
        /// <summary>
        /// Returns the item list from the SQL query, with TON_CO_SO built up from the grouped lines
        /// for KHO_ID as of the last day of SearchParam.THANG_NAM.
        /// </summary>
        public List<SuDungBomKimTiemBO> GetTonKhoTaiKhoanDangNhap(BaoCaoSearchBO SearchParam)
        {
            // ParseExact needs THANG_NAM as exactly two month digits, a slash and four year
            // digits, and throws FormatException otherwise. Adding one month gives the first day
            // of the next month.
            DateTime thang = DateTime.ParseExact(SearchParam.THANG_NAM, "MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None).AddMonths(1);
            DateTime ThangBaoCao;
            DateTime tudate = DateTime.Now.Date; ;
            // Stepping back one day from the next month's first day gives the last day of the
            // requested month. For month 02 of a leap year, the first of month 03 minus one day is
            // the 29th.
            ThangBaoCao = thang.AddDays(-1);
            if (tudate < ThangBaoCao) tudate.ToString("dd/MM/yyyy"); else ThangBaoCao.ToString("dd/MM/yyyy");
            
           
            var parameterSuDungVatTuTheoThang = new DynamicParameters();
            var sql_SuDungVatTuTheoThang = new StringBuilder();
            // The CTE keeps items with TCMR = 1 and IS_ACTIVE = 0. The outer GROUP BY merges
            // duplicate item rows, and ORDER BY STT_TCMR then VAT_TU_ID sets the order of the list
            // returned to the caller.
            sql_SuDungVatTuTheoThang.Append("WITH tbl2 AS ");
            sql_SuDungVatTuTheoThang.Append("  (SELECT vt.VAT_TU_ID, ");
            sql_SuDungVatTuTheoThang.Append("    vt.TEN_VAT_TU, ");
            sql_SuDungVatTuTheoThang.Append("    vt.STT_TCMR ");
            sql_SuDungVatTuTheoThang.Append("  FROM VAT_TU vt ");
            sql_SuDungVatTuTheoThang.Append("  WHERE vt.TCMR          = 1 ");
            sql_SuDungVatTuTheoThang.Append("  AND vt.IS_ACTIVE       = 0 ");
            sql_SuDungVatTuTheoThang.Append("  )  ");
            sql_SuDungVatTuTheoThang.Append("SELECT temp.VAT_TU_ID, ");
            sql_SuDungVatTuTheoThang.Append("  temp.TEN_VAT_TU ");
            sql_SuDungVatTuTheoThang.Append("FROM ");
            sql_SuDungVatTuTheoThang.Append("  (SELECT tbl2.TEN_VAT_TU, tbl2.VAT_TU_ID, tbl2.STT_TCMR FROM tbl2 ");
            parameterSuDungVatTuTheoThang.Add("pCO_SO_ID2", SearchParam.CO_SO_ID);
            sql_SuDungVatTuTheoThang.Append("  ) temp ");
            sql_SuDungVatTuTheoThang.Append("GROUP BY temp.VAT_TU_ID, ");
            sql_SuDungVatTuTheoThang.Append("  temp.TEN_VAT_TU, ");
            sql_SuDungVatTuTheoThang.Append("  temp.STT_TCMR ");
            sql_SuDungVatTuTheoThang.Append("ORDER BY temp.STT_TCMR, ");
            sql_SuDungVatTuTheoThang.Append("  temp.VAT_TU_ID");
            // Only VAT_TU_ID and TEN_VAT_TU are selected, so TON_CO_SO keeps whatever initial
            // value the type gives it when Dapper creates each row. The loop below builds on that
            // value.
            var SuDungVatTuTheoThangResult = Query<SuDungBomKimTiemBO>(sql_SuDungVatTuTheoThang.ToString(), parameterSuDungVatTuTheoThang).ToList();



            // The new search object carries only KHO_ID and TOI_NGAY to the lookup, so no other
            // filter in SearchParam reaches it.
            BaoCaoSearchBO BaoCaoSearchBO = new BaoCaoSearchBO();
            BaoCaoSearchBO.KHO_ID = SearchParam.KHO_ID;

            // DateTime.Parse reads THANG_NAM with the current thread culture, unlike the invariant
            // ParseExact above. ToShortDateString also formats with that culture, so the text of
            // TOI_NGAY depends on the thread culture.
            var date = DateTime.Parse(SearchParam.THANG_NAM).AddMonths(1);
            var fullToDate = date.AddDays(-1).ToShortDateString();
            BaoCaoSearchBO.TOI_NGAY = fullToDate;


            // Returns groups of lines, each with a VatTuID and a Value. The loop below gives each
            // group a meaning only by its position in the sequence.
            var Tuple = LayDuLieuBaoCaoSuDungVacXinVatTuElastic(BaoCaoSearchBO);

            var BienTheLoPostList = new List<List<global::Business.CommonBusiness.Elasticsearch.ResultLine>>();

            // i is the zero-based position of the current group and is advanced once per group at
            // the end of each pass.
            int i = 0;

            foreach (var resultLines in Tuple)
            {
                // The first group is the only one added to the balance. For example, an item with
                // a starting balance of 0 that gets 100 here and 10 and 5 in later groups ends
                // with 100 - 10 - 5 = 85.
                if (i == 0)
                {
                    foreach (var line in resultLines)
                    {
                        // FindIndex returns -1 when the line's VatTuID is not in the SQL list, and
                        // indexing with -1 throws ArgumentOutOfRangeException. Every item id the
                        // lookup returns must therefore be one of the items selected above. An id
                        // that appears twice in a group is applied twice.
                        var Index = SuDungVatTuTheoThangResult.FindIndex(item =>
                                 item.VAT_TU_ID == line.VatTuID);
                        SuDungVatTuTheoThangResult[Index].TON_CO_SO = SuDungVatTuTheoThangResult[Index].TON_CO_SO + line.Value;
                    }
                }
                // Groups at positions 1 to 5 each subtract their values from the balance built so
                // far. Groups beyond position 5 match no branch and have no effect.
                if (i == 1)
                {
                    foreach (var line in resultLines)
                    {
                        var Index = SuDungVatTuTheoThangResult.FindIndex(item =>
                                 item.VAT_TU_ID == line.VatTuID);
                        SuDungVatTuTheoThangResult[Index].TON_CO_SO = SuDungVatTuTheoThangResult[Index].TON_CO_SO - line.Value;
                    }
                }
                if (i == 2)
                {
                    foreach (var line in resultLines)
                    {
                        var Index = SuDungVatTuTheoThangResult.FindIndex(item =>
                                 item.VAT_TU_ID == line.VatTuID);
                        SuDungVatTuTheoThangResult[Index].TON_CO_SO = SuDungVatTuTheoThangResult[Index].TON_CO_SO - line.Value;
                    }
                }
                if (i == 3)
                {
                    foreach (var line in resultLines)
                    {
                        var Index = SuDungVatTuTheoThangResult.FindIndex(item =>
                                 item.VAT_TU_ID == line.VatTuID);
                        SuDungVatTuTheoThangResult[Index].TON_CO_SO = SuDungVatTuTheoThangResult[Index].TON_CO_SO - line.Value;
                    }
                }
                if (i == 4)
                {
                    foreach (var line in resultLines)
                    {
                        var Index = SuDungVatTuTheoThangResult.FindIndex(item =>
                                 item.VAT_TU_ID == line.VatTuID);
                        SuDungVatTuTheoThangResult[Index].TON_CO_SO = SuDungVatTuTheoThangResult[Index].TON_CO_SO - line.Value;
                    }
                }
                if (i == 5)
                {
                    foreach (var line in resultLines)
                    {
                        var Index = SuDungVatTuTheoThangResult.FindIndex(item =>
                                 item.VAT_TU_ID == line.VatTuID);
                        SuDungVatTuTheoThangResult[Index].TON_CO_SO = SuDungVatTuTheoThangResult[Index].TON_CO_SO - line.Value;
                    }
                }
                i = i + 1;
            }




            // The returned list is the same object the query produced, with balances changed in
            // place, and it keeps the STT_TCMR, VAT_TU_ID order.
            return SuDungVatTuTheoThangResult;
        }

        /// <summary>
        /// Repeats GetTonKhoTaiKhoanDangNhap step for step, with the same SQL, the same date
        /// handling and the same add-then-subtract handling of six groups. A change to the query or
        /// the arithmetic in one method needs the same change in the other to keep their results
        /// equal.
        /// </summary>
        public List<SuDungBomKimTiemBO> GetTonKhoTaiKhoanDangNhapElasticSearch(BaoCaoSearchBO SearchParam)
        {
            // Same rule as the other method: THANG_NAM must match the month/year pattern, and
            // adding one month then subtracting one day gives the month's last day.
            DateTime thang = DateTime.ParseExact(SearchParam.THANG_NAM, "MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None).AddMonths(1);
            DateTime ThangBaoCao;
            DateTime tudate = DateTime.Now.Date; ;
            ThangBaoCao = thang.AddDays(-1);
            if (tudate < ThangBaoCao) tudate.ToString("dd/MM/yyyy"); else ThangBaoCao.ToString("dd/MM/yyyy");


            var parameterSuDungVatTuTheoThang = new DynamicParameters();
            var sql_SuDungVatTuTheoThang = new StringBuilder();
            sql_SuDungVatTuTheoThang.Append("WITH tbl2 AS ");
            sql_SuDungVatTuTheoThang.Append("  (SELECT vt.VAT_TU_ID, ");
            sql_SuDungVatTuTheoThang.Append("    vt.TEN_VAT_TU, ");
            sql_SuDungVatTuTheoThang.Append("    vt.STT_TCMR ");
            sql_SuDungVatTuTheoThang.Append("  FROM VAT_TU vt ");
            sql_SuDungVatTuTheoThang.Append("  WHERE vt.TCMR          = 1 ");
            sql_SuDungVatTuTheoThang.Append("  AND vt.IS_ACTIVE       = 0 ");
            sql_SuDungVatTuTheoThang.Append("  )  ");
            sql_SuDungVatTuTheoThang.Append("SELECT temp.VAT_TU_ID, ");
            sql_SuDungVatTuTheoThang.Append("  temp.TEN_VAT_TU ");
            sql_SuDungVatTuTheoThang.Append("FROM ");
            sql_SuDungVatTuTheoThang.Append("  (SELECT tbl2.TEN_VAT_TU, tbl2.VAT_TU_ID, tbl2.STT_TCMR FROM tbl2 ");
            parameterSuDungVatTuTheoThang.Add("pCO_SO_ID2", SearchParam.CO_SO_ID);
            sql_SuDungVatTuTheoThang.Append("  ) temp ");
            sql_SuDungVatTuTheoThang.Append("GROUP BY temp.VAT_TU_ID, ");
            sql_SuDungVatTuTheoThang.Append("  temp.TEN_VAT_TU, ");
            sql_SuDungVatTuTheoThang.Append("  temp.STT_TCMR ");
            sql_SuDungVatTuTheoThang.Append("ORDER BY temp.STT_TCMR, ");
            sql_SuDungVatTuTheoThang.Append("  temp.VAT_TU_ID");
            // As before, only the id and name columns are filled, and TON_CO_SO starts from the
            // type's initial value.
            var SuDungVatTuTheoThangResult = Query<SuDungBomKimTiemBO>(sql_SuDungVatTuTheoThang.ToString(), parameterSuDungVatTuTheoThang).ToList();



            BaoCaoSearchBO BaoCaoSearchBO = new BaoCaoSearchBO();
            BaoCaoSearchBO.KHO_ID = SearchParam.KHO_ID;

            // Culture-dependent parse and format, the same as the matching step in
            // GetTonKhoTaiKhoanDangNhap.
            var date = DateTime.Parse(SearchParam.THANG_NAM).AddMonths(1);
            var fullToDate = date.AddDays(-1).ToShortDateString();
            BaoCaoSearchBO.TOI_NGAY = fullToDate;


            var Tuple = LayDuLieuBaoCaoSuDungVacXinVatTuElastic(BaoCaoSearchBO);

            var BienTheLoPostList = new List<List<global::Business.CommonBusiness.Elasticsearch.ResultLine>>();

            int i = 0;

            foreach (var resultLines in Tuple)
            {
                // Position 0 adds to the balance. Positions 1 to 5 below subtract.
                if (i == 0)
                {
                    foreach (var line in resultLines)
                    {
                        // A VatTuID missing from the SQL list gives index -1 and throws
                        // ArgumentOutOfRangeException.
                        var Index = SuDungVatTuTheoThangResult.FindIndex(item =>
                                 item.VAT_TU_ID == line.VatTuID);
                        SuDungVatTuTheoThangResult[Index].TON_CO_SO = SuDungVatTuTheoThangResult[Index].TON_CO_SO + line.Value;
                    }
                }
                if (i == 1)
                {
                    foreach (var line in resultLines)
                    {
                        var Index = SuDungVatTuTheoThangResult.FindIndex(item =>
                                 item.VAT_TU_ID == line.VatTuID);
                        SuDungVatTuTheoThangResult[Index].TON_CO_SO = SuDungVatTuTheoThangResult[Index].TON_CO_SO - line.Value;
                    }
                }
                if (i == 2)
                {
                    foreach (var line in resultLines)
                    {
                        var Index = SuDungVatTuTheoThangResult.FindIndex(item =>
                                 item.VAT_TU_ID == line.VatTuID);
                        SuDungVatTuTheoThangResult[Index].TON_CO_SO = SuDungVatTuTheoThangResult[Index].TON_CO_SO - line.Value;
                    }
                }
                if (i == 3)
                {
                    foreach (var line in resultLines)
                    {
                        var Index = SuDungVatTuTheoThangResult.FindIndex(item =>
                                 item.VAT_TU_ID == line.VatTuID);
                        SuDungVatTuTheoThangResult[Index].TON_CO_SO = SuDungVatTuTheoThangResult[Index].TON_CO_SO - line.Value;
                    }
                }
                if (i == 4)
                {
                    foreach (var line in resultLines)
                    {
                        var Index = SuDungVatTuTheoThangResult.FindIndex(item =>
                                 item.VAT_TU_ID == line.VatTuID);
                        SuDungVatTuTheoThangResult[Index].TON_CO_SO = SuDungVatTuTheoThangResult[Index].TON_CO_SO - line.Value;
                    }
                }
                if (i == 5)
                {
                    foreach (var line in resultLines)
                    {
                        var Index = SuDungVatTuTheoThangResult.FindIndex(item =>
                                 item.VAT_TU_ID == line.VatTuID);
                        SuDungVatTuTheoThangResult[Index].TON_CO_SO = SuDungVatTuTheoThangResult[Index].TON_CO_SO - line.Value;
                    }
                }
                i = i + 1;
            }




            return SuDungVatTuTheoThangResult;
        }

        /// <summary>
        /// Returns the ids of active districts (IS_ACTIVE = 0) that belong to the given province,
        /// in ascending HUYEN_ID order.
        /// </summary>
        public List<int> LayDanhSachHuyen(int TINH_ID)
        {
            string sql = " ";
            // The colon-prefixed bind name :P_TINH_ID is matched by name to the "P_TINH_ID"
            // parameter added below.
            sql = @" SELECT HUYEN.HUYEN_ID
                            FROM 
                              HUYEN
                            WHERE 
                            HUYEN.IS_ACTIVE          = 0
                            AND HUYEN.TINH_ID        = :P_TINH_ID
                         ORDER BY HUYEN_ID   
                    ";
            var paramenter = new DynamicParameters();
            paramenter.Add("P_TINH_ID", TINH_ID);

            // A province with no active districts gives an empty list, not null.
            var xacNhanSuDungVatTus = Query<int>(sql, paramenter).ToList();
            if (xacNhanSuDungVatTus != null)
            {
                return xacNhanSuDungVatTus;
            }
            return new List<int>();
        }

        /// <summary>
        /// Returns name and id pairs for the provinces in one region, ordered by TINH_ID.
        /// </summary>
        public List<DSTinh> LayDanhSachTinh(int VUNG_MIEN_ID)
        {
            // The OR makes 0 a wildcard. Passing 0 makes the second condition true for every row,
            // so every province is returned, while any other value matches only rows whose
            // VUNG_MIEN equals it.
            string sql = @" SELECT TENTINH, TINH_ID FROM TINH WHERE VUNG_MIEN = :P_VUNG_MIEN_ID or 0 = :P_VUNG_MIEN_ID
                         ORDER BY TINH_ID   
                    ";
            var paramenter = new DynamicParameters();
            paramenter.Add("P_VUNG_MIEN_ID", VUNG_MIEN_ID);

            // A region with no provinces gives an empty list.
            var xacNhanSuDungVatTus = Query<DSTinh>(sql, paramenter).ToList();
            if (xacNhanSuDungVatTus != null)
            {
                return xacNhanSuDungVatTus;
            }
            return new List<DSTinh>();
        }




    }

}
