/*
 * Builds a per-child vaccination register for a date range and a birth-year window by running two
 * Oracle queries through Dapper and merging their results. The dose query returns one row per
 * antigen given to a child in the range, and those rows are grouped so each child yields one
 * record. The list query returns children flagged as fully vaccinated or protected in the range;
 * those with no dose in the range are added to the output first, carrying only their personal
 * fields. For each grouped child the full vaccination history is then queried, and its dose dates
 * are spread into per-antigen, per-dose fields, with doses passing CheckNgay preferred for LAO and
 * VGB_4_PLUS.
 */
using Business.CommonBusiness;
using DAL;
using Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Model.TCMR;
using AutoMapper;
using Dapper;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
namespace Business.Business
{
    public partial class DoiTuong2Business:GenericBussiness<DOI_TUONG_2>
    {
        #region bao cao cts
        /// <summary>
        /// The output holds the list-only children first, then one record per grouped child in the
        /// order its first dose row appears. Both search strings must use the dd/MM/yyyy form,
        /// because they are parsed here and are also passed unchanged to TO_DATE in SQL.
        /// cnn.NIIS_VALUE is the connection value handed to every query in the method.
        /// </summary>
        public List<CommonBusiness.SoTiemChungA2KhangNguyenBO> LayDanhSachTiemChungTreTrenDiaBan_1_XuatDS_New(TCMR_TYPE cnn, BaoCaoSearchBO searchBO, UserInfoBO userInfo)
        {

            // ParseExact throws before any query runs if TU_NGAY is null or not in day/month/year
            // form. The '/' in the format stands for the current culture's date separator, so the
            // input must use that separator. tungay and denngay are read only by CheckNgay in the
            // dose-date pass; the SQL filters receive the raw strings instead.
            DateTime tungay = DateTime.ParseExact(searchBO.TU_NGAY, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
            // Same parse for the end of the range. If denngay falls before tungay, nothing stops
            // the call, and every BETWEEN filter in SQL then matches no rows.
            DateTime denngay = DateTime.ParseExact(searchBO.TOI_NGAY, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);

            // Yields one row per antigen record of each dose in the range, so a child given three
            // antigens in one visit produces three rows. TCDD, NGAY_TCDD, NGAY_BVUVSS and
            // NGAY_DMBL are filled only when their own date falls in the range, and are 0 or NULL
            // otherwise. Inner joins on the registered province, district and commune drop
            // children missing any of those ids. The home-address and ethnicity joins are LEFT
            // joins, so missing names come back as NULL. Only rows with TRANG_THAI_MUI_TIEM 2 and
            // births from P_NAM - 1 through P_NAM are kept.
            string query = @"SELECT d.DOI_TUONG_2_ID AS DOI_TUONG_ID, INITCAP(d.HO_TEN) AS HO_TEN,
                                  d.MA_DOI_TUONG,
                                  d.NGAY_SINH,
                                  d.GIOI_TINH,
                                  INITCAP(d.ten_me)           AS HO_TEN_ME,
                                  INITCAP(d.ten_bo)           AS HO_TEN_BO,
                                  INITCAP(d.ten_nguoi_bao_ho) AS HO_TEN_NGUOI_BAO_HO,
                                  d.DIEN_THOAI_ME,
                                  d.DIEN_THOAI_BO,
                                  d.DIEN_THOAI_NGUOI_BAO_HO,
                                  d.NGUOI_CHAM_SOC,
                                  d.DIA_CHI,
                                  t.TENTINH  AS TEN_TINH,
                                  h.TENHUYEN AS TEN_HUYEN,
                                  x.TENXA    AS TEN_XA,
                                  ta.TEN_THON_AP,
                                  d.DIA_CHI_DANG_KY,
                                  t_dk.TENTINH  AS TEN_TINH_DANG_KY,
                                  h2.TENHUYEN AS TEN_HUYEN_DANG_KY,
                                  x2.TENXA    AS TEN_XA_DANG_KY,
                                  ta2.TEN_THON_AP AS TEN_THON_AP_DANG_KY,
                                  dtoc.TEN_DAN_TOC,
                                  (
                                    CASE
                                      WHEN d.TIEM_CHUNG_DAY_DU      = 1
                                      AND d.NGAY_TIEM_CHUNG_DAY_DU IS NOT NULL
                                      AND(
                                          TRUNC(d.NGAY_TIEM_CHUNG_DAY_DU) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY')
                                        )
                                      THEN 1
                                      ELSE 0
                                    END) AS TCDD,
                                    --ngay tiem chung day du
                                    (
                                    CASE
                                      WHEN d.TIEM_CHUNG_DAY_DU      = 1
                                      AND d.NGAY_TIEM_CHUNG_DAY_DU IS NOT NULL
                                      AND(
                                          TRUNC(d.NGAY_TIEM_CHUNG_DAY_DU) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY')
                                        )
                                      THEN d.NGAY_TIEM_CHUNG_DAY_DU
                                      ELSE NULL
                                    END) AS NGAY_TCDD,
                                  --ngay BVUVSS
                                  (
                                    CASE
                                      WHEN d.TRE_DUOC_BAO_VE_UVSS      = 1
                                      AND d.NGAY_BVUVSS IS NOT NULL
                                      AND(
                                          TRUNC(d.NGAY_BVUVSS) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY')
                                        )
                                      THEN d.NGAY_BVUVSS
                                      ELSE NULL
                                    END) AS NGAY_BVUVSS,
                                  d.DU_MUI_BAI_LIET,
                                  --ngay Du Mui Tiem Bai Liet
                                  (
                                    CASE
                                      WHEN d.DU_MUI_BAI_LIET      = 1
                                      AND d.NGAY_DU_MUI_BAI_LIET IS NOT NULL
                                      AND(
                                          TRUNC(d.NGAY_DU_MUI_BAI_LIET) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY')
                                        )
                                      THEN d.NGAY_DU_MUI_BAI_LIET
                                      ELSE NULL
                                    END) AS NGAY_DMBL,
                                  d.SO_MUI_UVSS_ME_TIEM AS SO_MUI_UV_ME_TIEM,
                                  lstkn.NGAY_TIEM,
                                  lstkn.KHANG_NGUYEN_ID,
                                  lstkn.STT,
                                  lstkn.VGBSS_24H,
                                  lstkn.STT_VGB,
                                  d.IS_ACTIVE  as DA_XOA,
                                  NVL(d.NGUNG_THEO_DOI,0) as NGUNG_THEO_DOI
                                  
                                FROM DOI_TUONG_2 d
                                JOIN LICH_SU_TIEM_2 lst
                                ON d.DOI_TUONG_2_ID = lst.DOI_TUONG_ID
                                JOIN LICH_SU_TIEM_KHANG_NGUYEN lstkn
                                ON lst.LICH_SU_TIEM_ID = lstkn.LICH_SU_TIEM_ID
                                
                                LEFT JOIN TINH t
                                ON d.TINH_ID = t.TINH_ID
                                LEFT JOIN HUYEN h
                                ON d.HUYEN_ID = h.HUYEN_ID
                                LEFT JOIN XA x
                                ON d.XA_ID = x.XA_ID
                                LEFT JOIN THON_AP ta
                                ON d.THON_AP_ID = ta.THON_AP_ID

                                JOIN TINH t_dk
                                ON d.TINH_DANG_KY_ID = t_dk.TINH_ID
                                JOIN HUYEN h2
                                ON d.HUYEN_DANG_KY_ID = h2.HUYEN_ID
                                JOIN XA x2
                                ON d.XA_DANG_KY_ID = x2.XA_ID
                                LEFT JOIN THON_AP ta2
                                ON d.THON_AP_DANG_KY_ID = ta2.THON_AP_ID

                                LEFT JOIN DAN_TOC dtoc
                                ON d.DAN_TOC_ID = dtoc.DAN_TOC_ID

                                WHERE  lst.IS_ACTIVE = 0 and d.IS_ACTIVE = 0
                                --AND lst.HINH_THUC_TIEM_CHUNG = 1
                                AND EXTRACT (YEAR FROM d.NGAY_SINH) >= :P_NAM - 1 
                                AND EXTRACT (YEAR FROM d.NGAY_SINH) <= :P_NAM
                                AND NVL(d.NGUNG_THEO_DOI,0) = 0
                                AND lst.TRANG_THAI_MUI_TIEM = 2  
                                AND lst.NGAY_TIEM IS NOT NULL
                                AND (TRUNC(lst.NGAY_TIEM) BETWEEN TO_DATE(:TU_NGAY, 'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY, 'DD/MM/YYYY'))
                    ";


            // Parameters are bound by name. TU_NGAY and TOI_NGAY go in as the original strings and
            // are converted in SQL with the same day/month/year mask.
            var obj = new DynamicParameters();
            // With YEAR = N, births in years N - 1 and N are kept.
            obj.Add("P_NAM", searchBO.YEAR);
            obj.Add("TU_NGAY", searchBO.TU_NGAY);
            obj.Add("TOI_NGAY", searchBO.TOI_NGAY);
            // CAP_ID chooses the registered area that limits the rows: 4 uses the commune id, 3
            // the district id and 2 the province id. Any other value adds no area clause, so every
            // registered area in the range is returned. Only the parameter for the chosen level is
            // added, matching the single placeholder appended.
            if (searchBO.CAP_ID == 4)
            {
                // XA_DANG_KY_ID is the registered commune rather than the home commune in XA_ID,
                // so children are placed by registration.
                query += " AND d.XA_DANG_KY_ID = :P_XA_ID ";
                obj.Add("P_XA_ID", searchBO.XA_ID);
            }
            else if (searchBO.CAP_ID == 3)
            {
                query += " AND d.HUYEN_DANG_KY_ID = :P_HUYEN_ID ";
                obj.Add("P_HUYEN_ID", searchBO.HUYEN_ID);
            }
            else if (searchBO.CAP_ID == 2)
            {
                query += " AND d.TINH_DANG_KY_ID = :P_TINH_ID ";
                obj.Add("P_TINH_ID", searchBO.TINH_ID);
            }

            // Appended last so it comes after any area clause. GroupBy keeps this order, so
            // grouped records come out youngest first.
            query += " order by d.NGAY_SINH DESC";

            // Selects children whose TRE_DUOC_BAO_VE_UVSS is 1 with NGAY_BVUVSS in range, or whose
            // TIEM_CHUNG_DAY_DU is 1 with that date in range. AND binds tighter than OR, so each
            // date test applies only to its own flag. Unlike the dose query, this one has only a
            // lower birth-year bound, returns DU_MUI_BAI_LIET as 0 and NGAY_DMBL as NULL, and does
            // not blank out-of-range dates. The WHERE test on cs.is_active drops children with no
            // matching facility row, despite the LEFT JOIN.
            var queryBaoCaoDanhSach = @"SELECT
                                                dt.doi_tuong_2_id        AS doi_tuong_id,
                                                initcap(dt.ho_ten) AS ho_ten,
                                                dt.ma_doi_tuong,
                                                dt.ngay_sinh,
                                                dt.gioi_tinh,
                                                initcap(dt.ten_me) AS ho_ten_me,
                                                initcap(dt.ten_bo) AS ho_ten_bo,
                                                initcap(dt.ten_nguoi_bao_ho) AS ho_ten_nguoi_bao_ho,
                                                dt.dien_thoai_me,
                                                dt.dien_thoai_bo,
                                                dt.dien_thoai_nguoi_bao_ho,
                                                dt.nguoi_cham_soc,
                                                dt.dia_chi,
                                                t.tentinh               AS ten_tinh,
                                                h.tenhuyen              AS ten_huyen,
                                                x.tenxa                 AS ten_xa,
                                                ta.ten_thon_ap,
                                                dt.dia_chi_dang_ky,
                                                t_dk.tentinh            AS ten_tinh_dang_ky,
                                                h2.tenhuyen             AS ten_huyen_dang_ky,
                                                x2.tenxa                AS ten_xa_dang_ky,
                                                ta2.ten_thon_ap         AS ten_thon_ap_dang_ky,
                                                dtoc.ten_dan_toc,
                                                0 as du_mui_bai_liet,
                                                dt.ngay_bvuvss,
                                                dt.tiem_chung_day_du AS tcdd,
                                                dt.ngay_tiem_chung_day_du as ngay_tcdd,
                                                NULL AS ngay_dmbl
     
                                         FROM
                                             doi_tuong_2 dt
                                             LEFT JOIN cosotiemchung cs ON dt.co_so_id = cs.coso_id
                                             LEFT JOIN tinh t ON dt.tinh_id = t.tinh_id
                                             LEFT JOIN huyen h ON dt.huyen_id = h.huyen_id
                                            LEFT JOIN xa x ON dt.xa_id = x.xa_id
                                            LEFT JOIN thon_ap ta ON dt.thon_ap_id = ta.thon_ap_id
                                            JOIN tinh t_dk ON dt.tinh_dang_ky_id = t_dk.tinh_id
                                            JOIN huyen h2 ON dt.huyen_dang_ky_id = h2.huyen_id
                                            JOIN xa x2 ON dt.xa_dang_ky_id = x2.xa_id
                                            LEFT JOIN thon_ap ta2 ON dt.thon_ap_dang_ky_id = ta2.thon_ap_id
                                            LEFT JOIN dan_toc dtoc ON dt.dan_toc_id = dtoc.dan_toc_id
                                         WHERE
                                             cs.is_active = 0
                                             AND dt.is_active = 0
                                             AND (( dt.tre_duoc_bao_ve_uvss = 1 AND trunc(dt.ngay_bvuvss) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY') )
                                                   OR dt.tiem_chung_day_du = 1 AND ( trunc(dt.ngay_tiem_chung_day_du) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY')) )
                                             AND EXTRACT(YEAR FROM dt.ngay_sinh) >=:P_NAM - 1 ";
            // This query has its own placeholders, so it needs a separate parameter set. It is
            // given the same year, range and area values as the dose query.
            var objBaoCaoDanhSach = new DynamicParameters();
            objBaoCaoDanhSach.Add("P_NAM", searchBO.YEAR);
            objBaoCaoDanhSach.Add("TU_NGAY", searchBO.TU_NGAY);
            objBaoCaoDanhSach.Add("TOI_NGAY", searchBO.TOI_NGAY);
            // Same CAP_ID choice as above, applied to dt. Keeping the two filters in step matters
            // because the merge below matches list rows to dose groups by child id alone.
            if (searchBO.CAP_ID == 4)
            {
                queryBaoCaoDanhSach += " AND dt.XA_DANG_KY_ID = :P_XA_ID ";
                objBaoCaoDanhSach.Add("P_XA_ID", searchBO.XA_ID);
            }
            else if (searchBO.CAP_ID == 3)
            {
                queryBaoCaoDanhSach += " AND dt.HUYEN_DANG_KY_ID = :P_HUYEN_ID ";
                objBaoCaoDanhSach.Add("P_HUYEN_ID", searchBO.HUYEN_ID);
            }
            else if (searchBO.CAP_ID == 2)
            {
                queryBaoCaoDanhSach += " AND dt.TINH_DANG_KY_ID = :P_TINH_ID ";
                objBaoCaoDanhSach.Add("P_TINH_ID", searchBO.TINH_ID);
            }

            // This query sits outside the try block, so a timeout here propagates to the caller
            // directly, while a timeout in the dose query below is logged first and then rethrown.
            var dynamic = Query<SoTiemChungA2KhangNguyenBO>(queryBaoCaoDanhSach, cnn.NIIS_VALUE, objBaoCaoDanhSach, commandTimeout: 20).ToList();


            // Result list. The empty GroupBy that follows only gives soTiemChungGroup its grouping
            // type, so the variable can be assigned inside the try and read after it.
            List<SoTiemChungA2KhangNguyenBO> dsSoTiemChung = new List<SoTiemChungA2KhangNguyenBO>();
            //lay group
            var soTiemChungGroup = new List<SoTiemChungA2KhangNguyenBO>().GroupBy(z => new
            {
                z.DOI_TUONG_ID,
                z.HO_TEN,
                z.MA_DOI_TUONG,
                z.NGAY_SINH,
                z.GIOI_TINH,
                z.HO_TEN_ME,
                z.HO_TEN_BO,
                z.HO_TEN_NGUOI_BAO_HO,
                z.DIEN_THOAI_ME,
                z.DIEN_THOAI_BO,
                z.DIEN_THOAI_NGUOI_BAO_HO,
                z.NGUOI_CHAM_SOC,
                z.DIA_CHI,
                z.TEN_TINH,
                z.TEN_HUYEN,
                z.TEN_XA,
                z.TEN_THON_AP,
                z.TEN_DAN_TOC,
                z.DIA_CHI_DANG_KY,
                z.TEN_TINH_DANG_KY,
                z.TEN_HUYEN_DANG_KY,
                z.TEN_XA_DANG_KY,
                z.TEN_THON_AP_DANG_KY,               
                z.TCDD,
                z.NGAY_TCDD,
                z.NGAY_BVUVSS,
                z.DU_MUI_BAI_LIET,
                z.NGAY_DMBL,
                z.SO_MUI_UV_ME_TIEM,
                z.DA_XOA,
                z.NGUNG_THEO_DOI
                
            });
            // If the dose query throws, for example by exceeding the 20-second timeout, the
            // exception is written to the console and then passed on to the caller.
            try
            {
                // The key's property names, types and order must stay identical to those of the
                // empty GroupBy above, because C# shares one anonymous type only when these match;
                // otherwise the assignment does not compile. Every key field comes from the child
                // row or its joined names, leaving NGAY_TIEM, KHANG_NGUYEN_ID, STT, VGBSS_24H and
                // STT_VGB as per-row data, so a child's dose rows normally collect in one group.
                soTiemChungGroup = Query<SoTiemChungA2KhangNguyenBO>(query, cnn.NIIS_VALUE, obj, commandTimeout: 20).ToList().GroupBy(z => new
                {
                    z.DOI_TUONG_ID,
                    z.HO_TEN,
                    z.MA_DOI_TUONG,
                    z.NGAY_SINH,
                    z.GIOI_TINH,
                    z.HO_TEN_ME,
                    z.HO_TEN_BO,
                    z.HO_TEN_NGUOI_BAO_HO,
                    z.DIEN_THOAI_ME,
                    z.DIEN_THOAI_BO,
                    z.DIEN_THOAI_NGUOI_BAO_HO,
                    z.NGUOI_CHAM_SOC,
                    z.DIA_CHI,
                    z.TEN_TINH,
                    z.TEN_HUYEN,
                    z.TEN_XA,
                    z.TEN_THON_AP,
                    z.TEN_DAN_TOC,
                    z.DIA_CHI_DANG_KY,
                    z.TEN_TINH_DANG_KY,
                    z.TEN_HUYEN_DANG_KY,
                    z.TEN_XA_DANG_KY,
                    z.TEN_THON_AP_DANG_KY,
                    
                    z.TCDD,
                    z.NGAY_TCDD,
                    z.NGAY_BVUVSS,
                    z.DU_MUI_BAI_LIET,
                    z.NGAY_DMBL,
                    z.SO_MUI_UV_ME_TIEM,
                    z.DA_XOA,
                    z.NGUNG_THEO_DOI
                });
            }
            catch (Exception e)
            {
                Console.WriteLine("Got expected SqlException due to command timeout ");
                Console.WriteLine(e);
                // A bare throw keeps the original stack trace. Because it leaves the method, the
                // empty default grouping is never used to build results.
                throw;
            }
            

            // Adds children from the list query who have no dose rows in the range. A child who
            // reached full vaccination or protection without a dose in this period still appears,
            // with the list query's fields and no dose dates. A child found by both queries is
            // skipped here and reported once, through its dose group.
            dynamic.ForEach(tt => {
                // FirstOrDefault scans every group for each list row, so the cost grows with list
                // size times group count. A grouping is a reference type, so null means no group
                // has this child id.
                if (soTiemChungGroup.FirstOrDefault(e=>e.Key.DOI_TUONG_ID==tt.DOI_TUONG_ID) == null)
                {
                    dsSoTiemChung.Add(tt);
                }
               
            });

            //lay chi tiet tiem chung
            foreach (var item in soTiemChungGroup)
            {
                // Copies the child-level key fields. The dose-date fields start out null and are
                // filled below from the child's full history.
                SoTiemChungA2KhangNguyenBO bc = new SoTiemChungA2KhangNguyenBO()
                {
                    
                    DOI_TUONG_ID = item.Key.DOI_TUONG_ID,
                    HO_TEN = item.Key.HO_TEN,
                    MA_DOI_TUONG = item.Key.MA_DOI_TUONG,
                    NGAY_SINH = item.Key.NGAY_SINH,
                    GIOI_TINH = item.Key.GIOI_TINH,
                    HO_TEN_ME = item.Key.HO_TEN_ME,
                    HO_TEN_BO = item.Key.HO_TEN_BO,
                    HO_TEN_NGUOI_BAO_HO = item.Key.HO_TEN_NGUOI_BAO_HO,
                    DIEN_THOAI_NGUOI_BAO_HO = item.Key.DIEN_THOAI_NGUOI_BAO_HO,
                    DIEN_THOAI_ME = item.Key.DIEN_THOAI_ME,
                    DIEN_THOAI_BO = item.Key.DIEN_THOAI_BO,
                    NGUOI_CHAM_SOC = item.Key.NGUOI_CHAM_SOC,
                    DIA_CHI = item.Key.DIA_CHI,
                    TEN_TINH = item.Key.TEN_TINH,
                    TEN_HUYEN = item.Key.TEN_HUYEN,
                    TEN_XA = item.Key.TEN_XA,
                    TEN_THON_AP = item.Key.TEN_THON_AP,
                    TEN_DAN_TOC = item.Key.TEN_DAN_TOC,
                    DIA_CHI_DANG_KY = item.Key.DIA_CHI_DANG_KY,
                    TEN_TINH_DANG_KY = item.Key.TEN_TINH_DANG_KY,
                    TEN_HUYEN_DANG_KY = item.Key.TEN_HUYEN_DANG_KY,
                    TEN_XA_DANG_KY = item.Key.TEN_XA_DANG_KY,
                    TEN_THON_AP_DANG_KY = item.Key.TEN_THON_AP_DANG_KY,
                    SO_MUI_UV_ME_TIEM = item.Key.SO_MUI_UV_ME_TIEM,
                    TCDD = item.Key.TCDD,
                    NGAY_TCDD = item.Key.NGAY_TCDD,
                    NGAY_BVUVSS = item.Key.NGAY_BVUVSS,
                    DU_MUI_BAI_LIET = item.Key.DU_MUI_BAI_LIET,
                    NGAY_DMBL = item.Key.NGAY_DMBL,
                    DA_XOA = item.Key.DA_XOA,
                    NGUNG_THEO_DOI = item.Key.NGUNG_THEO_DOI

                };

                // Each row in the group is one in-range antigen record of the child. The history
                // lookup below depends only on the child id, so it runs once per row with a
                // non-null antigen, rereads the same history each time and rewrites the same bc.
                // The resulting dates do not depend on how many rows there are; only the number of
                // queries does.
                foreach (var itemLstkn in item)
                {
                    //Tim ra ngay BCG,VGBSS,VGB_1,BSS_2,VGB_3,VGB_4_PLUS theo thời gian
                    int BCG = 0;
                    // BCG and VGB4_PLUS hold a MUI_TIEM_ID, with 0 meaning that no qualifying dose
                    // was found. Both are reset for each row, so every pass recomputes them from
                    // the same history.
                    int VGB4_PLUS = 0;
                    // Rows with a null KHANG_NGUYEN_ID skip the lookup. If every row of a child is
                    // null, bc is still added with only its key fields.
                    if (itemLstkn.KHANG_NGUYEN_ID != null)
                    {

                        //Lay danh sach vacxin cua tre tu lich su tiem
                        var qliStr = @"SELECT
                                                    a.khang_nguyen_id   AS vacxin_id,
                                                    TRUNC(a.ngay_tiem)  AS NGAY_TIEM,
                                                    a.lich_su_tiem_id   AS mui_tiem_id,
                                                    a.stt               AS thu_tu_mui_tiem,
                                                    a.vgbss_24h
    
                                                FROM
                                                    lich_su_tiem_khang_nguyen   a
                                                    JOIN lich_su_tiem_2              lst ON a.lich_su_tiem_id = lst.lich_su_tiem_id AND lst.IS_ACTIVE = 0
                                                    
                                                WHERE
                                                    a.doi_tuong_id = :iddoituong 
                                                    --and lst.HINH_THUC_TIEM_CHUNG = 1 
                                                ORDER BY
                                                    stt
                                                    ";
                        // The history query has no date, status or area filter. It takes every
                        // antigen record of the child whose dose row has IS_ACTIVE 0, ordered by
                        // stt, with NGAY_TIEM truncated to the day.
                        var obj2 = new DynamicParameters();
                        obj2.Add("IDDOITUONG", itemLstkn.DOI_TUONG_ID);
                        var str = qliStr;
                        // No commandTimeout is passed here, unlike the two list queries.
                        var collection = Query<DSMuiTiem>(str, cnn.NIIS_VALUE, obj2).ToList();
                        // First pass over the history in stt order. BCG takes the MUI_TIEM_ID of
                        // the first antigen-270 dose that passes CheckNgay for tungay and denngay.
                        // VGB4_PLUS takes the first antigen-3 dose with stt above 3 that passes
                        // it. For example, antigen-3 doses with stt 4 outside the range and stt 5
                        // inside it set VGB4_PLUS to the stt-5 dose's id.
                        collection.ForEach(tt => {
                            if (CheckNgay(tungay, denngay, tt.NGAY_TIEM))
                            {
                                if (tt.VACXIN_ID == 270 && BCG == 0)
                                {
                                    BCG = tt.MUI_TIEM_ID;
                                }
                            }
                            if (CheckNgay(tungay, denngay, tt.NGAY_TIEM))
                            {
                                if (tt.VACXIN_ID == 3 && tt.THU_TU_MUI_TIEM > 3 && VGB4_PLUS == 0)
                                {
                                    VGB4_PLUS = tt.MUI_TIEM_ID;
                                }
                            }
                        });
                        // An empty history leaves every dose-date field of bc null.
                        if (collection != null && collection.Count > 0)
                        {
                            foreach (var tiem in collection)
                            {
                                // Second pass: each known antigen id writes its dose date into the
                                // field for its stt. For fields set by plain assignment, a later
                                // dose with the same stt overwrites an earlier one, so the last in
                                // stt order wins. Unknown ids fall through to default and are
                                // ignored.
                                switch (tiem.VACXIN_ID)
                                {
                                    case 3:
                                        // VGBSS keeps the date of the first antigen-3 dose in stt
                                        // order.
                                        if (bc.VGBSS == null)
                                        {
                                            bc.VGBSS = tiem.NGAY_TIEM;
                                        }
                                        // A VGBSS_24H of 0, or a dose date equal to the birth
                                        // date, goes to VGBSS_TRUOC_24H. A value of 1 goes to
                                        // VGBSS_SAU_24H, and any other value sets neither. Each
                                        // matching dose overwrites the field, so with two
                                        // qualifying doses the later one in stt order remains.
                                        if (tiem.VGBSS_24H == 0 || (tiem.NGAY_TIEM == itemLstkn.NGAY_SINH))
                                        {
                                            bc.VGBSS_TRUOC_24H = tiem.NGAY_TIEM;
                                        }
                                        else
                                        {
                                            if (tiem.VGBSS_24H == 1)
                                            {
                                                bc.VGBSS_SAU_24H = tiem.NGAY_TIEM;
                                            }
                                        }
                                       
                                        // VGB_1 to VGB_3 take the dose dates for stt 1, 2 and 3.
                                        // Any stt above 3 is handled by the VGB_4_PLUS logic
                                        // below.
                                        if (tiem.THU_TU_MUI_TIEM == 1)
                                        {
                                            bc.VGB_1 = tiem.NGAY_TIEM;
                                        }
                                        else if (tiem.THU_TU_MUI_TIEM == 2)
                                        {
                                            bc.VGB_2 = tiem.NGAY_TIEM;
                                        }
                                        else if (tiem.THU_TU_MUI_TIEM == 3)
                                        {
                                            bc.VGB_3 = tiem.NGAY_TIEM;
                                        }
                                        // When the first pass found a dose in range, only that
                                        // dose fills VGB_4_PLUS. Otherwise the first antigen-3
                                        // dose with stt above 3 is used, whatever its date: with
                                        // stt 4 and 5 both outside the range, VGB_4_PLUS gets the
                                        // stt-4 date.
                                        if (VGB4_PLUS != 0)
                                        {
                                            if (tiem.MUI_TIEM_ID == VGB4_PLUS)
                                            {
                                                bc.VGB_4_PLUS = tiem.NGAY_TIEM;
                                            }
                                        }
                                        else
                                        {
                                            if (bc.VGB_4_PLUS == null && tiem.THU_TU_MUI_TIEM > 3)
                                            {
                                                bc.VGB_4_PLUS = tiem.NGAY_TIEM;
                                            }
                                        }
                                        break;
                                    case 270:
                                        // LAO follows the same rule: it takes the in-range dose
                                        // picked by BCG if there is one, and otherwise the first
                                        // antigen-270 dose in stt order.
                                        if (BCG != 0)
                                        {
                                            if (tiem.MUI_TIEM_ID == BCG)
                                            {
                                                bc.LAO = tiem.NGAY_TIEM;
                                            }
                                        }
                                        else
                                        {
                                            if (bc.LAO == null)
                                            {
                                                bc.LAO = tiem.NGAY_TIEM;
                                            }
                                        }
                                        break;
                                    // Stt 1 to 3 map to BACH_HAU_1 to 3 and any higher stt to
                                    // BACH_HAU_4. With stt 4 and 5 both present, BACH_HAU_4 ends
                                    // up with the stt-5 date.
                                    case 5:
                                        if (tiem.THU_TU_MUI_TIEM == 1)
                                        {
                                            bc.BACH_HAU_1 = tiem.NGAY_TIEM;
                                        }
                                        else if (tiem.THU_TU_MUI_TIEM == 2)
                                        {
                                            bc.BACH_HAU_2 = tiem.NGAY_TIEM;
                                        }
                                        else if (tiem.THU_TU_MUI_TIEM == 3)
                                        {
                                            bc.BACH_HAU_3 = tiem.NGAY_TIEM;
                                        }
                                        else if (tiem.THU_TU_MUI_TIEM > 3)
                                        {
                                            bc.BACH_HAU_4 = tiem.NGAY_TIEM;
                                        }
                                        break;
                                    // Same stt mapping as antigen 5, writing into HO_GA_1 to
                                    // HO_GA_4.
                                    case 290:
                                        if (tiem.THU_TU_MUI_TIEM == 1)
                                        {
                                            bc.HO_GA_1 = tiem.NGAY_TIEM;
                                        }
                                        else if (tiem.THU_TU_MUI_TIEM == 2)
                                        {
                                            bc.HO_GA_2 = tiem.NGAY_TIEM;
                                        }
                                        else if (tiem.THU_TU_MUI_TIEM == 3)
                                        {
                                            bc.HO_GA_3 = tiem.NGAY_TIEM;
                                        }
                                        else if (tiem.THU_TU_MUI_TIEM > 3)
                                        {
                                            bc.HO_GA_4 = tiem.NGAY_TIEM;
                                        }
                                        break;
                                    case 291:
                                       
                                        // Same mapping, writing into UON_VAN_1 to 4. For
                                        // whole-number stt values, >= 4 picks the same doses as >
                                        // 3 does elsewhere.
                                        if (tiem.THU_TU_MUI_TIEM == 1)
                                        {
                                            bc.UON_VAN_1 = tiem.NGAY_TIEM;
                                        }
                                        else if (tiem.THU_TU_MUI_TIEM == 2)
                                        {
                                            bc.UON_VAN_2 = tiem.NGAY_TIEM;
                                        }
                                        else if (tiem.THU_TU_MUI_TIEM == 3)
                                        {
                                            bc.UON_VAN_3 = tiem.NGAY_TIEM;
                                        }
                                        else if (tiem.THU_TU_MUI_TIEM >= 4)
                                        {
                                            bc.UON_VAN_4 = tiem.NGAY_TIEM;
                                        }
                                        break;
                                    // Only stt 1 to 3 are kept; a fourth or later antigen-172 dose
                                    // sets no field.
                                    case 172:
                                        if (tiem.THU_TU_MUI_TIEM == 1)
                                        {
                                            bc.HIB_1 = tiem.NGAY_TIEM;
                                        }
                                        else if (tiem.THU_TU_MUI_TIEM == 2)
                                        {
                                            bc.HIB_2 = tiem.NGAY_TIEM;
                                        }
                                        else if (tiem.THU_TU_MUI_TIEM == 3)
                                        {
                                            bc.HIB_3 = tiem.NGAY_TIEM;
                                        }
                                        break;
                                    // Only the dose with stt 1 is recorded; later doses of this
                                    // antigen set nothing.
                                    case 8:
                                        if (tiem.THU_TU_MUI_TIEM == 1)
                                        {
                                            bc.SOI_1 = tiem.NGAY_TIEM;
                                        }
                                        break;
                                    // This antigen has three fields. Stt above 2 goes to VNNB_3,
                                    // and the last such dose in stt order wins.
                                    case 9:
                                        if (tiem.THU_TU_MUI_TIEM == 1)
                                        {
                                            bc.VNNB_1 = tiem.NGAY_TIEM;
                                        }
                                        else if (tiem.THU_TU_MUI_TIEM == 2)
                                        {
                                            bc.VNNB_2 = tiem.NGAY_TIEM;
                                        }
                                        else if (tiem.THU_TU_MUI_TIEM > 2)
                                        {
                                            bc.VNNB_3 = tiem.NGAY_TIEM;
                                        }
                                        break;
                                    default:
                                        break;
                                }
                            }
                        }
                       
                    }
                }
                // Each grouped child is added exactly once, after the list-only children, whether
                // or not any dose date was found.
                dsSoTiemChung.Add(bc);
            }
            // An empty list comes back when neither query matches. An exception from any query
            // leaves the method without a result.
            return dsSoTiemChung;
        }
        #endregion
    }
}
