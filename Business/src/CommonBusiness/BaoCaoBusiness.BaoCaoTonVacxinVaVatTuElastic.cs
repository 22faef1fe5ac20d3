/*
 * Builds a monthly stock report of vaccines and supplies, with one entry per warehouse and
 * location name, each holding every active item flagged TCMR = 1. An Oracle query cross-joins the
 * warehouses of qualifying vaccination facilities with those items, giving a zero-filled grid
 * grouped into SoLieuBomKimTiemBO objects. For each warehouse,
 * LayDuLieuBaoCaoSuDungVacXinVatTuElastic fills TON_CO_SO from the warehouse's own movement lists.
 * LayDuLieuBaoCaoSuDungVacXinVatTuElasticGop fills TON_TUYEN_DUOI from the warehouses below it.
 * Both calls share one BaoCaoSearchBO whose KHO_ID is rewritten per warehouse while its
 * end-of-month TOI_NGAY stays fixed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Dapper;
using Business.Business;
using Business.CommonBusiness.Elasticsearch;
using NPOI.SS.Formula;

namespace Business.CommonBusiness
{
    public partial class BaoCaoBusiness :  GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>
    {
        /// <summary>
        /// Returns the grid built by the first query with stock figures added, so warehouses that
        /// never match a child warehouse id keep zeros for every item. VUNG_MIEN_ID decides the
        /// level: -1 or 0 lists regions, and any other value lists provinces inside that region.
        /// </summary>
        public List<SoLieuBomKimTiemBO> BaoCaoTonVacxinVaVatTuElasticSearch(BaoCaoSearchBO SearchParam)
        {
            // Holds bind values for the first query only; it receives pVUNG_MIEN_ID1 just in the
            // province branch, so in the region branch the query runs with no parameters.
            var parames = new DynamicParameters();
            StringBuilder strBer = new StringBuilder();
            // THANG_NAM must be exactly two-digit month, slash, four-digit year, or ParseExact
            // throws FormatException; the result is the first day of that month at midnight.
            DateTime startDate = DateTime.ParseExact(SearchParam.THANG_NAM, "MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);

            // Adding a month then subtracting a day gives the month's last day, e.g. "02/yyyy" in
            // a leap year gives the 1st of March and then 29 February.
            DateTime lastMonth = startDate.AddMonths(1);
            var lastDate = lastMonth.AddDays(-1);
            DateTime today = DateTime.Now.Date;
            if (today < lastDate)
            {
                today.ToString("dd/MM/yyyy");
            }
            else
            {
                lastDate.ToString("dd/MM/yyyy");
            }
            // tbl1 lists one row per qualifying facility with its warehouse and the location it is
            // reported under; the SELECT head depends on the level chosen below.
            strBer.Append("WITH tbl1 AS ");
            // This condition must stay identical to the ones before the HINHTHUC filter and before
            // the stock branch, because the selected name column, the facility filter and the
            // child-warehouse logic are meant to agree on the same level.
            if (SearchParam.VUNG_MIEN_ID != -1 && SearchParam.VUNG_MIEN_ID != 0)
            {

                // Province level: the province id and name become DIA_PHUONG_ID and
                // TEN_DIA_PHUONG, so report rows are labelled by province.
                strBer.Append("  (SELECT t.TINH_ID DIA_PHUONG_ID, ");
                strBer.Append("    t.TENTINH TEN_DIA_PHUONG, ");
            }
            else {
                   // Region level: the region id and name fill the same aliases, so the rest of
                   // the SQL does not change between levels.
                   strBer.Append("  (SELECT v.VUNG_MIEN_ID DIA_PHUONG_ID, ");
                   strBer.Append("    v.TEN_VUNG_MIEN TEN_DIA_PHUONG, ");
            }

            strBer.Append("    k.KHO_ID, ");
            strBer.Append("    cs.COSO_ID ");
            strBer.Append("  FROM COSOTIEMCHUNG cs ");
            // LEFT JOINs keep a facility even when no matching active warehouse or place exists,
            // in which case KHO_ID or the name comes back null; every joined table is matched only
            // on IS_ACTIVE = 0.
            strBer.Append("  LEFT JOIN KHO k ");
            strBer.Append("  ON k.IS_ACTIVE      = 0 ");
            strBer.Append("  AND k.CO_SO_QUAN_LY = cs.COSO_ID ");
            strBer.Append("  LEFT JOIN VUNG_MIEN v ");
            strBer.Append("  ON v.IS_ACTIVE     = 0 ");
            strBer.Append("  AND v.VUNG_MIEN_ID = cs.VUNG_MIEN_ID ");
            strBer.Append("  LEFT JOIN tinh t ");
            strBer.Append("  ON t.IS_ACTIVE = 0 ");
            strBer.Append("  AND t.TINH_ID  = cs.TINH_ID ");
            strBer.Append("  LEFT JOIN huyen h ");
            strBer.Append("  ON h.IS_ACTIVE = 0 ");
            strBer.Append("  AND h.HUYEN_ID = cs.HUYEN_ID ");
            strBer.Append("  LEFT JOIN xa x ");
            strBer.Append("  ON x.IS_ACTIVE    = 0 ");
            strBer.Append("  AND x.XA_ID       = cs.XA_ID ");
            // Only facilities with PHANLOAI = 0, LINH_VUC = 1 and IS_ACTIVE = 0 reach the report;
            // HINHTHUC is added below per level.
            strBer.Append("  WHERE cs.PHANLOAI = 0 ");
            strBer.Append("  AND cs.LINH_VUC   = 1 ");
            strBer.Append("  AND cs.IS_ACTIVE  = 0 ");
            if (SearchParam.VUNG_MIEN_ID != -1 && SearchParam.VUNG_MIEN_ID != 0)
            {
                strBer.Append("  AND cs.HINHTHUC   = 2 ");
                // Oracle-style named bind variable; the name must match the key added to parames
                // on the next line.
                strBer.Append("  AND cs.VUNG_MIEN_ID  = :pVUNG_MIEN_ID1 ");
                parames.Add("pVUNG_MIEN_ID1", SearchParam.VUNG_MIEN_ID);

            }
            else
            {
                strBer.Append("  AND cs.HINHTHUC   = 1 ");
            }

            strBer.Append("  ), ");
            strBer.Append("  tbl2 AS ");
            // tbl2 lists every active item flagged TCMR = 1; STT_TCMR is carried along only to
            // order items in the report.
            strBer.Append("  (SELECT vt.VAT_TU_ID, ");
            strBer.Append("    vt.TEN_VAT_TU, ");
            strBer.Append("    vt.STT_TCMR ");
            strBer.Append("  FROM VAT_TU vt ");
            strBer.Append("  WHERE vt.TCMR    = 1 ");
            strBer.Append("  AND vt.IS_ACTIVE = 0 ");
            strBer.Append("  )  ");
            strBer.Append("SELECT temp.KHO_ID, ");
            strBer.Append("  temp.VAT_TU_ID, ");
            strBer.Append("  temp.TEN_DIA_PHUONG, ");
            strBer.Append("  temp.TEN_VAT_TU ");
            strBer.Append("FROM ");
            strBer.Append("  (SELECT tbl1.KHO_ID, ");
            strBer.Append("    tbl1.COSO_ID, ");
            strBer.Append("    tbl1.TEN_DIA_PHUONG, ");
            strBer.Append("    tbl2.TEN_VAT_TU, ");
            strBer.Append("    tbl2.VAT_TU_ID, ");
            strBer.Append("    tbl2.STT_TCMR ");
            // Comma join with no condition is a cross join, so every warehouse is paired with
            // every item, e.g. 3 warehouses and 10 items give 30 rows, all starting at zero stock.
            strBer.Append("  FROM tbl1, ");
            strBer.Append("    tbl2 ");
            strBer.Append("  ) temp ");
            // Grouping by warehouse, item, name and order key drops the duplicates that arise when
            // several facilities share one warehouse and location name.
            strBer.Append("GROUP BY temp.KHO_ID, ");
            strBer.Append("  temp.VAT_TU_ID, ");
            strBer.Append("  temp.TEN_DIA_PHUONG, ");
            strBer.Append("  temp.TEN_VAT_TU, ");
            strBer.Append("  temp.STT_TCMR ");
            // Sorts names with Oracle's Vietnamese collation, then by STT_TCMR and item id; LINQ
            // GroupBy below keeps first-seen order, so this also fixes the order of report entries
            // and of items inside each entry.
            strBer.Append("ORDER BY NLSSORT(temp.TEN_DIA_PHUONG, 'NLS_SORT=vietnamese'), ");
            strBer.Append("  temp.STT_TCMR, ");
            strBer.Append("  temp.VAT_TU_ID");
            // Each row maps onto SuDungBomKimTiemBO by column name, so the aliases KHO_ID,
            // VAT_TU_ID, TEN_DIA_PHUONG and TEN_VAT_TU must match its properties.
            var demo = Query<SuDungBomKimTiemBO>(strBer.ToString(), parames).ToList();
            // One group per warehouse and location name pair; a warehouse listed under two names
            // would become two report entries.
            var detach = demo.GroupBy(z => new { z.KHO_ID, z.TEN_DIA_PHUONG });
            List<SoLieuBomKimTiemBO> listDataExcel = new List<SoLieuBomKimTiemBO>();
            foreach (var className in detach)
            {
                SoLieuBomKimTiemBO a = new SoLieuBomKimTiemBO();
                a.TEN_DIA_PHUONG = className.Key.TEN_DIA_PHUONG;
                a.KHO_ID = className.Key.KHO_ID;
                List<DsVatTuBO> ck = new List<DsVatTuBO>();
                foreach (var students in className)
                {
                    DsVatTuBO b = new DsVatTuBO();
                    b.VAT_TU_ID = students.VAT_TU_ID;
                    b.TEN_VAT_TU = students.TEN_VAT_TU;
                    // Both counters start at zero because the stock passes below only add to or
                    // subtract from them.
                    b.TON_CO_SO = 0;
                    b.TON_TUYEN_DUOI = 0;
                    ck.Add(b);
                }
                a.DS_VAT_TU = ck;
                listDataExcel.Add(a);

            }

            // A single search object is reused for every stock call; only KHO_ID changes inside
            // the loops.
            var searchObj = new BaoCaoSearchBO();
            searchObj.KHO_ID = SearchParam.KHO_ID;
            // Recomputes the last day of the month, this time with DateTime.Parse and the current
            // culture, and stores it in TOI_NGAY as a current-culture short date string.
            DateTime chanceDate = DateTime.Parse(SearchParam.THANG_NAM);
            var thedate = chanceDate.AddMonths(1);
            DateTime tuNgay = thedate.AddDays(-1);
            string lastOfDay = tuNgay.ToShortDateString();
            searchObj.TOI_NGAY = lastOfDay;
            var ketQua = new List<List<ResultLine>>();
            // Each of these holds the list of lists returned by one stock call and is overwritten
            // on every loop pass.
            var ketQuaHuyenNhap = new List<List<ResultLine>>();
            var ketQuaTinhNhap = new List<List<ResultLine>>();
            var ketQuaVungNhap = new List<List<ResultLine>>();

            // Province branch: stock is read for the warehouses of facilities whose parent
            // facility is run by SearchParam.KHO_ID.
            if (SearchParam.VUNG_MIEN_ID != -1 && SearchParam.VUNG_MIEN_ID != 0)
            {
               var x = new DynamicParameters();
               x.Add("khoid", SearchParam.KHO_ID);
               // Returns warehouses of facilities with PHANLOAI = 0 whose COSO_ID_CHA is the
               // facility managing the given warehouse.
               string queryy = "select k.KHO_ID from KHO k  INNER JOIN COSOTIEMCHUNG cs on k.CO_SO_QUAN_LY = cs.COSO_ID where cs.COSO_ID_CHA in (select CO_SO_QUAN_LY from KHO where KHO_ID = :khoid) and cs.PHANLOAI = 0 ";
                List<int> list = Query<int>(queryy, x).ToList();
                foreach (int lus in list)
                {
                    // FindIndex returns -1 when a child warehouse has no report row, and such a
                    // warehouse is skipped.
                    int index = listDataExcel.FindIndex((item => item.KHO_ID== lus));
                    if (index < 0) continue;
                    // Pointing the shared search object at the current child warehouse makes the
                    // next call return that warehouse's figures.
                    searchObj.KHO_ID = lus;
                   // The result is read by position: list 0 adds to stock, and lists 1 to 5 are
                   // each subtracted.
                   ketQuaHuyenNhap = LayDuLieuBaoCaoSuDungVacXinVatTuElastic(searchObj);
                    //so luong huyen nhap
                    int vitriHuyenNhap = 0;
                    // Worked case: if list 0 gives 100 for an item and lists 1 to 5 give 10, 5, 0,
                    // 3 and 2, TON_CO_SO ends at 100 - 10 - 5 - 0 - 3 - 2 = 80.
                    foreach (List<ResultLine> kqHuyenNhap in ketQuaHuyenNhap)
                    {
                        if (vitriHuyenNhap == 0)
                        {
                            foreach (var kq in kqHuyenNhap)
                            {
                                // Each VatTuID returned must be one of the entry's items;
                                // otherwise FindIndex gives -1 and the indexer on the next line
                                // throws ArgumentOutOfRangeException.
                                int viTri = listDataExcel[index].DS_VAT_TU.FindIndex((item => item.VAT_TU_ID == kq.VatTuID));
                                listDataExcel[index].DS_VAT_TU[viTri].TON_CO_SO += kq.Value;
                            }               
                        }
                        //05/11/2018/ - 05-08/02/2019 - chuyển đi
                        if (vitriHuyenNhap == 1)
                        {
                            foreach (var kq in kqHuyenNhap)
                            {
                                int viTri = listDataExcel[index].DS_VAT_TU.FindIndex(item => item.VAT_TU_ID == kq.VatTuID);
                                listDataExcel[index].DS_VAT_TU[viTri].TON_CO_SO -= kq.Value;
                            }
                        }
                        //- 01/12/18 -15/02/2019 chuyển đi
                        if (vitriHuyenNhap == 2)
                        {
                            foreach (var kq in kqHuyenNhap)
                            {
                                int viTri = listDataExcel[index].DS_VAT_TU.FindIndex((item => item.VAT_TU_ID == kq.VatTuID));
                                listDataExcel[index].DS_VAT_TU[viTri].TON_CO_SO -= kq.Value;
                            }
                        }
                        //- 11/01/2019 09:15:19-15/02/2019 chuyển đi
                        if (vitriHuyenNhap == 3)
                        {
                            foreach (var kq in kqHuyenNhap)
                            {
                                int viTri = listDataExcel[index].DS_VAT_TU.FindIndex((item => item.VAT_TU_ID == kq.VatTuID));
                                listDataExcel[index].DS_VAT_TU[viTri].TON_CO_SO -= kq.Value;
                            }
                        }
                        //05/11/2018 - 0X/1X/20XX nhap huy
                        if (vitriHuyenNhap == 4)
                        {
                            foreach (var kq in kqHuyenNhap)
                            {
                                int viTri = listDataExcel[index].DS_VAT_TU.FindIndex((item => item.VAT_TU_ID == kq.VatTuID));
                                listDataExcel[index].DS_VAT_TU[viTri].TON_CO_SO -= kq.Value;
                            }
                        }
                        // 11/09/2018 - 01/11/18 -15/02/2019 nhap nguon
                        if (vitriHuyenNhap == 5)
                        {
                            foreach (var kq in kqHuyenNhap)
                            {
                                int viTri = listDataExcel[index].DS_VAT_TU.FindIndex((item => item.VAT_TU_ID == kq.VatTuID));
                                listDataExcel[index].DS_VAT_TU[viTri].TON_CO_SO -= kq.Value;
                            }
                        }
                        // The position counter is what maps each list to add or subtract; any list
                        // after position 5 matches no branch and is ignored.
                        vitriHuyenNhap++;
                    }

                    // Same parent lookup as before, but starting from the current child warehouse
                    // and kept to facilities with HINHTHUC = 3, giving the level below it.
                    var queryyConCuaHuyenNhap = "select k.KHO_ID from KHO k  INNER JOIN COSOTIEMCHUNG cs on k.CO_SO_QUAN_LY = cs.COSO_ID where cs.COSO_ID_CHA in (select CO_SO_QUAN_LY from KHO where KHO_ID = :khoid) and cs.PHANLOAI = 0 and cs.HINHTHUC=3";
                    var xy = new DynamicParameters();
                    xy.Add("khoid", lus);
                    // Ids are read as strings here because the Gop call takes its warehouse list
                    // as strings.
                    List <string>listKhoCon = Query<string>(queryyConCuaHuyenNhap, xy).ToList();
                    // Gop is given the whole list of lower-level warehouses at once and returns
                    // lists in the same positional layout, still using the current TOI_NGAY.
                    ketQuaHuyenNhap = LayDuLieuBaoCaoSuDungVacXinVatTuElasticGop(searchObj, listKhoCon);


                    int vitriConCuaHuyen = 0;
                    // Same positional rule as above, but totals go into TON_TUYEN_DUOI, so own
                    // stock and lower-level stock stay in separate columns.
                    foreach (List<ResultLine> kqHuyenNhap in ketQuaHuyenNhap)
                    {
                        if (vitriConCuaHuyen == 0)
                        {
                            foreach (var kq in kqHuyenNhap)
                            {
                                int viTri = listDataExcel[index].DS_VAT_TU.FindIndex((item => item.VAT_TU_ID == kq.VatTuID));
                                listDataExcel[index].DS_VAT_TU[viTri].TON_TUYEN_DUOI += kq.Value;
                            }
                        }


                        //05/11/2018/ - 05-08/02/2019 - chuyển đi
                        if (vitriConCuaHuyen == 1)
                        {
                            foreach (var kq in kqHuyenNhap)
                            {
                                int viTri = listDataExcel[index].DS_VAT_TU.FindIndex((item => item.VAT_TU_ID == kq.VatTuID));
                                listDataExcel[index].DS_VAT_TU[viTri].TON_TUYEN_DUOI -= kq.Value;
                            }
                        }
                        //- 01/12/18 -15/02/2019 chuyển đi
                        if (vitriConCuaHuyen == 2)
                        {
                            foreach (var kq in kqHuyenNhap)
                            {
                                int viTri = listDataExcel[index].DS_VAT_TU.FindIndex((item => item.VAT_TU_ID == kq.VatTuID));
                                listDataExcel[index].DS_VAT_TU[viTri].TON_TUYEN_DUOI -= kq.Value;
                            }
                        }
                        //- 11/01/2019 09:15:19-15/02/2019 chuyển đi
                        if (vitriConCuaHuyen == 3)
                        {
                            foreach (var kq in kqHuyenNhap)
                            {
                                int viTri = listDataExcel[index].DS_VAT_TU.FindIndex((item => item.VAT_TU_ID == kq.VatTuID));
                                listDataExcel[index].DS_VAT_TU[viTri].TON_TUYEN_DUOI -= kq.Value;
                            }
                        }
                        //05/11/2018 - 0X/1X/20XX nhap huy
                        if (vitriConCuaHuyen == 4)
                        {
                            foreach (var kq in kqHuyenNhap)
                            {
                                int viTri = listDataExcel[index].DS_VAT_TU.FindIndex((item => item.VAT_TU_ID == kq.VatTuID));
                                listDataExcel[index].DS_VAT_TU[viTri].TON_TUYEN_DUOI -= kq.Value;
                            }
                        }
                        // 11/09/2018 - 01/11/18 -15/02/2019 nhap nguon
                        if (vitriConCuaHuyen == 5)
                        {
                            foreach (var kq in kqHuyenNhap)
                            {
                                int viTri = listDataExcel[index].DS_VAT_TU.FindIndex((item => item.VAT_TU_ID == kq.VatTuID));
                                listDataExcel[index].DS_VAT_TU[viTri].TON_TUYEN_DUOI -= kq.Value;
                            }
                        }
                        vitriConCuaHuyen++;
                    }                

                }
            }
            else
            { 
                    // la tinh
                    string querry = "SELECT k.KHO_ID From KHO k  INNER JOIN COSOTIEMCHUNG cs on k.CO_SO_QUAN_LY = cs.COSO_ID where cs.COSO_ID_CHA = 21";
                    // Region branch: the warehouse set comes from facilities whose COSO_ID_CHA
                    // equals the fixed value 21; the query takes no parameters.
                    List<int> listKhoTinh = Query<int>(querry).ToList();
                    foreach (int lus in listKhoTinh)
                    {
                        // Warehouses that have no entry in the grid are skipped, as they have no
                        // row to fill.
                        int index = listDataExcel.FindIndex((item => item.KHO_ID == lus));
                        if (index < 0) continue;
                        searchObj.KHO_ID = lus;
                        ketQuaTinhNhap = LayDuLieuBaoCaoSuDungVacXinVatTuElastic(searchObj);

                        //so luong tinh nhap
                        string querryChaTinh = "select k.KHO_ID from KHO k  INNER JOIN COSOTIEMCHUNG cs on k.CO_SO_QUAN_LY = cs.COSO_ID where cs.COSO_ID_CHA in (select CO_SO_QUAN_LY from KHO where KHO_ID = :khoid)";
                        var x = new DynamicParameters();
                        x.Add("khoid", lus);
                        // Unlike the province branch, this child lookup has no PHANLOAI or
                        // HINHTHUC filter, so every warehouse under the current one's facility is
                        // included.
                        List<string> kHO_ID_CHAS = Query<string>(querryChaTinh, x).ToList();

                        // Both stock calls finish before any totals are applied; the two results
                        // are kept in separate variables, so the order of use below does not
                        // matter.
                        ketQuaVungNhap = LayDuLieuBaoCaoSuDungVacXinVatTuElasticGop(searchObj, kHO_ID_CHAS);


                        int vitriTinhNhap = 0;
                        // Own stock for the current warehouse: position 0 adds to TON_CO_SO and
                        // positions 1 to 5 subtract, as in the province branch.
                        foreach (List<ResultLine> kqTinhNhap in ketQuaTinhNhap)
                        {
                            if (vitriTinhNhap == 0)
                            {
                                foreach (var kq in kqTinhNhap)
                                {
                                    int viTri = listDataExcel[index].DS_VAT_TU.FindIndex((item => item.VAT_TU_ID == kq.VatTuID));
                                    listDataExcel[index].DS_VAT_TU[viTri].TON_CO_SO += kq.Value;
                                }
                            }
                            //05/11/2018/ - 05-08/02/2019 - chuyển đi
                            if (vitriTinhNhap == 1)
                            {
                                foreach (var kq in kqTinhNhap)
                                {
                                    int viTri = listDataExcel[index].DS_VAT_TU.FindIndex(item => item.VAT_TU_ID == kq.VatTuID);
                                    listDataExcel[index].DS_VAT_TU[viTri].TON_CO_SO -= kq.Value;
                                }
                            }
                            //- 01/12/18 -15/02/2019 chuyển đi
                            if (vitriTinhNhap == 2)
                            {
                                foreach (var kq in kqTinhNhap)
                                {
                                    int viTri = listDataExcel[index].DS_VAT_TU.FindIndex((item => item.VAT_TU_ID == kq.VatTuID));
                                    listDataExcel[index].DS_VAT_TU[viTri].TON_CO_SO -= kq.Value;
                                }
                            }
                            //- 11/01/2019 09:15:19-15/02/2019 chuyển đi
                            if (vitriTinhNhap == 3)
                            {
                                foreach (var kq in kqTinhNhap)
                                {
                                    int viTri = listDataExcel[index].DS_VAT_TU.FindIndex((item => item.VAT_TU_ID == kq.VatTuID));
                                    listDataExcel[index].DS_VAT_TU[viTri].TON_CO_SO -= kq.Value;
                                }
                            }
                            //05/11/2018 - 0X/1X/20XX nhap huy
                            if (vitriTinhNhap == 4)
                            {
                                foreach (var kq in kqTinhNhap)
                                {
                                    int viTri = listDataExcel[index].DS_VAT_TU.FindIndex((item => item.VAT_TU_ID == kq.VatTuID));
                                    listDataExcel[index].DS_VAT_TU[viTri].TON_CO_SO -= kq.Value;
                                }
                            }
                            // 11/09/2018 - 01/11/18 -15/02/2019 nhap nguon
                            if (vitriTinhNhap == 5)
                            {
                                foreach (var kq in kqTinhNhap)
                                {
                                    int viTri = listDataExcel[index].DS_VAT_TU.FindIndex((item => item.VAT_TU_ID == kq.VatTuID));
                                    listDataExcel[index].DS_VAT_TU[viTri].TON_CO_SO -= kq.Value;
                                }
                            }
                            vitriTinhNhap++;
                        }


                        int vitriConCuaTinhNhap = 0;
                        // Lower-level stock from the Gop call goes into TON_TUYEN_DUOI with the
                        // same add-then-subtract rule by position.
                        foreach (List<ResultLine> kqTinhNhap in ketQuaVungNhap)
                        {
                            if (vitriConCuaTinhNhap == 0)
                            {
                                foreach (var kq in kqTinhNhap)
                                {
                                    int viTri = listDataExcel[index].DS_VAT_TU.FindIndex((item => item.VAT_TU_ID == kq.VatTuID));
                                    listDataExcel[index].DS_VAT_TU[viTri].TON_TUYEN_DUOI += kq.Value;
                                }
                            }


                            //05/11/2018/ - 05-08/02/2019 - chuyển đi
                            if (vitriConCuaTinhNhap == 1)
                            {
                                foreach (var kq in kqTinhNhap)
                                {
                                    int viTri = listDataExcel[index].DS_VAT_TU.FindIndex((item => item.VAT_TU_ID == kq.VatTuID));
                                    listDataExcel[index].DS_VAT_TU[viTri].TON_TUYEN_DUOI -= kq.Value;
                                }
                            }
                            //- 01/12/18 -15/02/2019 chuyển đi
                            if (vitriConCuaTinhNhap == 2)
                            {
                                foreach (var kq in kqTinhNhap)
                                {
                                    int viTri = listDataExcel[index].DS_VAT_TU.FindIndex((item => item.VAT_TU_ID == kq.VatTuID));
                                    listDataExcel[index].DS_VAT_TU[viTri].TON_TUYEN_DUOI -= kq.Value;
                                }
                            }
                            //- 11/01/2019 09:15:19-15/02/2019 chuyển đi
                            if (vitriConCuaTinhNhap == 3)
                            {
                                foreach (var kq in kqTinhNhap)
                                {
                                    int viTri = listDataExcel[index].DS_VAT_TU.FindIndex((item => item.VAT_TU_ID == kq.VatTuID));
                                    listDataExcel[index].DS_VAT_TU[viTri].TON_TUYEN_DUOI -= kq.Value;
                                }
                            }
                            //05/11/2018 - 0X/1X/20XX nhap huy
                            if (vitriConCuaTinhNhap == 4)
                            {
                                foreach (var kq in kqTinhNhap)
                                {
                                    int viTri = listDataExcel[index].DS_VAT_TU.FindIndex((item => item.VAT_TU_ID == kq.VatTuID));
                                    listDataExcel[index].DS_VAT_TU[viTri].TON_TUYEN_DUOI -= kq.Value;
                                }
                            }
                            // 11/09/2018 - 01/11/18 -15/02/2019 nhap nguon
                            if (vitriConCuaTinhNhap == 5)
                            {
                                foreach (var kq in kqTinhNhap)
                                {
                                    int viTri = listDataExcel[index].DS_VAT_TU.FindIndex((item => item.VAT_TU_ID == kq.VatTuID));
                                    listDataExcel[index].DS_VAT_TU[viTri].TON_TUYEN_DUOI -= kq.Value;
                                }
                            }
                            vitriConCuaTinhNhap++;
                        }
                    }
            }

            // Entries keep the SQL ordering; warehouses never visited by either loop return with
            // both counters at zero.
            return listDataExcel;
        }
    }
}
