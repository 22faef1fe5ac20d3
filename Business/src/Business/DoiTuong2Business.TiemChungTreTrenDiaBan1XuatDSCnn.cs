/*
 * Builds the vaccination register export for children in one area over a period given as two
 * dd/MM/yyyy strings. Two Oracle queries take the same period, birth-year floor and CAP_ID area
 * filter. The first lists children with TRE_DUOC_BAO_VE_UVSS or TIEM_CHUNG_DAY_DU dated in the
 * period. The second returns one row per antigen of each dose given in the period, grouped into
 * one entry per child. Children found only by the first query are copied into the result as they
 * are. For each grouped child, a per-child history query fills the register's per-vaccine date
 * columns through a switch on the antigen id.
 */
using Dapper;
using Business.CommonBusiness;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Model.TCMR;
using Model;

namespace Business.Business
{
    public partial class DoiTuong2Business : GenericBussiness<DOI_TUONG_2>
    {     
        //hàm xuất Sổ Tiêm Chủng của trẻ em được tiêm chủng
        public List<SoTiemChungA2KhangNguyenBO> LayDanhSachTiemChungTreTrenDiaBan_1_XuatDS(TCMR_TYPE cnn, BaoCaoSearchBO searchBO, UserInfoBO userInfo)
        {
            
            // Both bounds must match dd/MM/yyyy, where the slash stands for the current culture's
            // date separator, so a mismatch or null throws before any query runs. These parsed
            // values feed only CheckNgay, while the SQL receives the raw strings and parses them
            // itself with TO_DATE.
            DateTime tungay = DateTime.ParseExact(searchBO.TU_NGAY, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
            DateTime denngay = DateTime.ParseExact(searchBO.TOI_NGAY, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);

            //Lấy danh sách tiêm chủng 
            string sql = @"SELECT d.DOI_TUONG_2_ID AS DOI_TUONG_ID, INITCAP(d.HO_TEN) AS HO_TEN,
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
                                  t.TENTINH AS TEN_TINH,
                                  h.TENHUYEN AS TEN_HUYEN,
                                  x.TENXA AS TEN_XA,
                                  ta.TEN_THON_AP,
                                  d.DIA_CHI_DANG_KY,
                                  t_dk.TENTINH AS TEN_TINH_DANG_KY,
                                  h2.TENHUYEN AS TEN_HUYEN_DANG_KY,
                                  x2.TENXA AS TEN_XA_DANG_KY,
                                  ta2.TEN_THON_AP AS TEN_THON_AP_DANG_KY,
                                  dtoc.TEN_DAN_TOC,
                                  (
                                    CASE
                                      WHEN d.TIEM_CHUNG_DAY_DU   = 1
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
                                      WHEN d.TIEM_CHUNG_DAY_DU   = 1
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
                                      WHEN d.TRE_DUOC_BAO_VE_UVSS   = 1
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
                                      WHEN d.DU_MUI_BAI_LIET   = 1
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
                                --and lst.HINH_THUC_TIEM_CHUNG = 1
                                and EXTRACT (YEAR FROM d.NGAY_SINH) >= :P_NAM - 2 AND NVL(d.NGUNG_THEO_DOI,0) = 0
                                AND lst.TRANG_THAI_MUI_TIEM = 2  AND lst.NGAY_TIEM IS NOT NULL
                                AND (TRUNC(lst.NGAY_TIEM) BETWEEN TO_DATE(:TU_NGAY, 'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY, 'DD/MM/YYYY'))
                    ";
            


            // The dose query yields one row per antigen record of each LICH_SU_TIEM_2 dose with
            // TRANG_THAI_MUI_TIEM = 2 and NGAY_TIEM inside the period. It keeps only active
            // children born no earlier than P_NAM minus 2 and not marked NGUNG_THEO_DOI. Inner
            // joins on the registered province, district and commune drop children missing any of
            // them. TCDD, NGAY_TCDD, NGAY_BVUVSS and NGAY_DMBL are set only when their flag is 1
            // and their date falls in the period, otherwise 0 or null.
            DynamicParameters data = new DynamicParameters();
            // Example: YEAR 2024 makes the floor 2022, so only children whose birth year is 2022
            // or later are kept.
            data.Add("P_NAM", searchBO.YEAR);
            data.Add("TU_NGAY", searchBO.TU_NGAY);
            data.Add("TOI_NGAY", searchBO.TOI_NGAY);
            

            // CAP_ID picks the level matched against the registered address: 4 is the commune, 3
            // the district, 2 the province. Any other value adds no area filter, so the query then
            // covers every area. The clause must be appended before the ORDER BY added below,
            // which has to stay last in the text.
            if(searchBO.CAP_ID == 4)
            {
                // Filters on XA_DANG_KY_ID, the registered commune, not on XA_ID, although both
                // sets of place names are returned.
                sql += " AND d.XA_DANG_KY_ID = :P_XA_ID ";
                data.Add("P_XA_ID", searchBO.XA_ID);
            }

            else if(searchBO.CAP_ID == 3)
            {
                sql += " AND d.HUYEN_DANG_KY_ID = :P_HUYEN_ID ";
                data.Add("P_HUYEN_ID", searchBO.HUYEN_ID);
            }

            else if(searchBO.CAP_ID == 2)
            {
                sql += " AND d.TINH_DANG_KY_ID = :P_TINH_ID ";
                data.Add("P_TINH_ID", searchBO.TINH_ID);
            }

           
            // Newest births come first, and the grouping below keeps groups in the order in which
            // each child first appears, so the register follows this order.
            sql += " order by d.NGAY_SINH DESC";

            //Lấy danh sách trẻ tiêm chủng đầy đủ hoặc được bảo vệ uốn ván sơ sinh trong khoảng thời gian
            string sql_tcdd = @"SELECT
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
                                    AND EXTRACT(YEAR FROM dt.ngay_sinh) >=:P_NAM - 2 ";

            // The second query selects children, not doses: active children whose
            // TRE_DUOC_BAO_VE_UVSS is 1 with NGAY_BVUVSS in the period, or whose TIEM_CHUNG_DAY_DU
            // is 1 with NGAY_TIEM_CHUNG_DAY_DU in the period. AND binds tighter than OR, so each
            // date test pairs with its own flag. Because cs.is_active = 0 sits in WHERE, children
            // with no matching facility row are dropped despite the LEFT JOIN. Unlike the dose
            // query, tcdd and ngay_tcdd are the raw columns, and no NGUNG_THEO_DOI test is
            // applied.
            DynamicParameters data_tcdd = new DynamicParameters();
            data_tcdd.Add("P_NAM", searchBO.YEAR);
            data_tcdd.Add("TU_NGAY", searchBO.TU_NGAY);
            data_tcdd.Add("TOI_NGAY", searchBO.TOI_NGAY);

            // Mirrors the CAP_ID branch of the dose query so both lists cover the same area. A
            // change to one branch needs the same change here, or children could be merged from
            // different areas.
            if (searchBO.CAP_ID == 4)
            {
                sql_tcdd += " AND dt.XA_DANG_KY_ID = :P_XA_ID ";
                data_tcdd.Add("P_XA_ID", searchBO.XA_ID);
            }

            else if (searchBO.CAP_ID == 3)
            {
                sql_tcdd += " AND dt.HUYEN_DANG_KY_ID = :P_HUYEN_ID ";
                data_tcdd.Add("P_HUYEN_ID", searchBO.HUYEN_ID);
            }

            else if (searchBO.CAP_ID == 2)
            {
                sql_tcdd += " AND dt.TINH_DANG_KY_ID = :P_TINH_ID ";
                data_tcdd.Add("P_TINH_ID", searchBO.TINH_ID);
            }

            // These rows carry no dose columns, so their KHANG_NGUYEN_ID and all vaccine date
            // columns stay unset. This query runs before the dose query, so a failure here also
            // ends the method before anything is built.
            var listData = this.Query<SoTiemChungA2KhangNguyenBO>(sql_tcdd, cnn.NIIS_VALUE, data_tcdd, null, true, 20, CommandType.Text).ToList();

            // Collects the returned register: children found only by the query above come first,
            // followed by one entry per grouped child.
            List<SoTiemChungA2KhangNguyenBO> dsSoTiemChung = new List<SoTiemChungA2KhangNguyenBO>();

            // This starts as an empty grouping with the same key shape. If the dose query below
            // throws, the exception is passed on to the caller.
            var soTiemChungGroup = from z in new List<SoTiemChungA2KhangNguyenBO>() group z by new {
                // All key columns come from the DOI_TUONG_2 row and its lookups, so every dose row
                // of a child carries the same key and each child forms exactly one group.
                z.DOI_TUONG_ID, z.HO_TEN, z.MA_DOI_TUONG, z.NGAY_SINH, z.GIOI_TINH, z.HO_TEN_ME, z.HO_TEN_BO, z.HO_TEN_NGUOI_BAO_HO,
                z.DIEN_THOAI_ME, z.DIEN_THOAI_BO, z.DIEN_THOAI_NGUOI_BAO_HO, z.NGUOI_CHAM_SOC, z.DIA_CHI, z.TEN_TINH,
                z.TEN_HUYEN, z.TEN_XA, z.TEN_THON_AP, z.TEN_DAN_TOC, z.DIA_CHI_DANG_KY, z.TEN_TINH_DANG_KY, z.TEN_HUYEN_DANG_KY, z.TEN_XA_DANG_KY,
                z.TEN_THON_AP_DANG_KY, z.TCDD, z.NGAY_TCDD, z.NGAY_BVUVSS, z.DU_MUI_BAI_LIET, z.NGAY_DMBL, z.SO_MUI_UV_ME_TIEM, z.DA_XOA,
                z.NGUNG_THEO_DOI };


            // A failure of the dose query is written to the console and rethrown, so no partial
            // register is returned.
            try
            {
                // The dose query runs and is buffered here, inside the try, but the GroupBy over
                // the buffered list is deferred and is redone each time soTiemChungGroup is
                // enumerated below. Example: a child with two doses in the period, one of them
                // holding two antigens, gives three rows and one group of three elements.
                soTiemChungGroup = from x in this.Query<SoTiemChungA2KhangNguyenBO>(sql, data, null, true, 20, CommandType.Text).ToList() group x by new
                {
                    x.DOI_TUONG_ID,
                    x.HO_TEN,
                    x.MA_DOI_TUONG,
                    x.NGAY_SINH,
                    x.GIOI_TINH,
                    x.HO_TEN_ME,
                    x.HO_TEN_BO,
                    x.HO_TEN_NGUOI_BAO_HO,
                    x.DIEN_THOAI_ME,
                    x.DIEN_THOAI_BO,
                    x.DIEN_THOAI_NGUOI_BAO_HO,
                    x.NGUOI_CHAM_SOC,
                    x.DIA_CHI,
                    x.TEN_TINH,
                    x.TEN_HUYEN,
                    x.TEN_XA,
                    x.TEN_THON_AP,
                    x.TEN_DAN_TOC,
                    x.DIA_CHI_DANG_KY,
                    x.TEN_TINH_DANG_KY,
                    x.TEN_HUYEN_DANG_KY,
                    x.TEN_XA_DANG_KY,
                    x.TEN_THON_AP_DANG_KY,
                    x.TCDD,
                    x.NGAY_TCDD,
                    x.NGAY_BVUVSS,
                    x.DU_MUI_BAI_LIET,
                    x.NGAY_DMBL,
                    x.SO_MUI_UV_ME_TIEM,
                    x.DA_XOA,
                    x.NGUNG_THEO_DOI
                };
            }
            catch (Exception ex)
            {
                Console.WriteLine("Got expected SqlException due to command timeout ");
                Console.WriteLine(ex);
                throw;
            }



            // A child from the flag query is added only when the dose query has no group for it,
            // so a child found by both appears once, built from its doses. For each flag row the
            // Where regroups the buffered list and scans every group.
            listData.ForEach(tt =>
            {
                if (soTiemChungGroup.Where(e => e.Key.DOI_TUONG_ID == tt.DOI_TUONG_ID).FirstOrDefault() == null)
                {
                    dsSoTiemChung.Add(tt);
                }
            });

            // Each child group becomes one register row. Its vaccine dates come from a fresh
            // history query, not from the grouped rows, which only decide whether and how often
            // that query runs.
            foreach (var dsSoTC in soTiemChungGroup)
            {
                // Child-level fields come straight from the group key; the vaccine date columns
                // start unset and are filled only by the switch below.
                SoTiemChungA2KhangNguyenBO sotcBo = new SoTiemChungA2KhangNguyenBO
                {

                    DOI_TUONG_ID = dsSoTC.Key.DOI_TUONG_ID,
                    HO_TEN = dsSoTC.Key.HO_TEN,
                    MA_DOI_TUONG = dsSoTC.Key.MA_DOI_TUONG,
                    NGAY_SINH = dsSoTC.Key.NGAY_SINH,
                    GIOI_TINH = dsSoTC.Key.GIOI_TINH,
                    HO_TEN_ME = dsSoTC.Key.HO_TEN_ME,
                    HO_TEN_BO = dsSoTC.Key.HO_TEN_BO,
                    HO_TEN_NGUOI_BAO_HO = dsSoTC.Key.HO_TEN_NGUOI_BAO_HO,
                    DIEN_THOAI_NGUOI_BAO_HO = dsSoTC.Key.DIEN_THOAI_NGUOI_BAO_HO,
                    DIEN_THOAI_ME = dsSoTC.Key.DIEN_THOAI_ME,
                    DIEN_THOAI_BO = dsSoTC.Key.DIEN_THOAI_BO,
                    NGUOI_CHAM_SOC = dsSoTC.Key.NGUOI_CHAM_SOC,
                    DIA_CHI = dsSoTC.Key.DIA_CHI,
                    TEN_TINH = dsSoTC.Key.TEN_TINH,
                    TEN_HUYEN = dsSoTC.Key.TEN_HUYEN,
                    TEN_XA = dsSoTC.Key.TEN_XA,
                    TEN_THON_AP = dsSoTC.Key.TEN_THON_AP,
                    TEN_DAN_TOC = dsSoTC.Key.TEN_DAN_TOC,
                    DIA_CHI_DANG_KY = dsSoTC.Key.DIA_CHI_DANG_KY,
                    TEN_TINH_DANG_KY = dsSoTC.Key.TEN_TINH_DANG_KY,
                    TEN_HUYEN_DANG_KY = dsSoTC.Key.TEN_HUYEN_DANG_KY,
                    TEN_XA_DANG_KY = dsSoTC.Key.TEN_XA_DANG_KY,
                    TEN_THON_AP_DANG_KY = dsSoTC.Key.TEN_THON_AP_DANG_KY,
                    SO_MUI_UV_ME_TIEM = dsSoTC.Key.SO_MUI_UV_ME_TIEM,
                    TCDD = dsSoTC.Key.TCDD,
                    NGAY_TCDD = dsSoTC.Key.NGAY_TCDD,
                    NGAY_BVUVSS = dsSoTC.Key.NGAY_BVUVSS,
                    DU_MUI_BAI_LIET = dsSoTC.Key.DU_MUI_BAI_LIET,
                    NGAY_DMBL = dsSoTC.Key.NGAY_DMBL,
                    DA_XOA = dsSoTC.Key.DA_XOA,
                    NGUNG_THEO_DOI = dsSoTC.Key.NGUNG_THEO_DOI
                };

                // Runs once per antigen row of the child, and each pass issues the same history
                // query and repeats the same assignments, so the result equals that of a single
                // pass.
                foreach (var data_item in dsSoTC)
                {
                    // Zero means no matching dose was found; both markers are reset and recomputed
                    // on every pass.
                    int BCG = 0, VGB4_PLUS = 0;
                    // A row with a null KHANG_NGUYEN_ID skips the history load, leaving that pass
                    // without effect.
                    if (data_item.KHANG_NGUYEN_ID != null)
                    {

                        // Loads every antigen record of the child whose dose has
                        // HINH_THUC_TIEM_CHUNG = 1, with no date, status or IS_ACTIVE test,
                        // ordered by STT. Register columns can therefore show doses outside the
                        // period, and the period matters only for the BCG and VGB4_PLUS markers. A
                        // child grouped from doses of another HINH_THUC_TIEM_CHUNG may get no
                        // dates at all.
                        var sql_sotc = @"Select a.KHANG_NGUYEN_ID AS VACXIN_ID,  a.NGAY_TIEM, a.LICH_SU_TIEM_ID AS MUI_TIEM_ID ,a.STT AS THU_TU_MUI_TIEM, a.VGBSS_24H 
                                                From LICH_SU_TIEM_KHANG_NGUYEN a   JOIN LICH_SU_TIEM_2 lst
                                                 ON a.LICH_SU_TIEM_ID = lst.LICH_SU_TIEM_ID WHERE a.DOI_TUONG_ID = :IDDOITUONG and lst.HINH_THUC_TIEM_CHUNG = 1 order by STT";
                        
                        DynamicParameters sql_sotc_params = new DynamicParameters();
                        sql_sotc_params.Add("IDDOITUONG", data_item.DOI_TUONG_ID);
                        sql_sotc_params.Add("NGAY_SINH", data_item.NGAY_SINH);
                        var list1 = Query<DSMuiTiem>(sql_sotc, cnn.NIIS_VALUE, sql_sotc_params, null, true, null, CommandType.Text).ToList();


                        // Scans in STT order for the first antigen-270 record and the first
                        // antigen-3 record with STT above 3 that CheckNgay accepts for the period,
                        // keeping each one's MUI_TIEM_ID. Example: antigen-3 records with STT 4
                        // dated before the period and STT 5 dated inside it give VGB4_PLUS the id
                        // of STT 5, provided CheckNgay accepts only the latter.
                        list1.ForEach(tt =>
                        {
                            if (CheckNgay(tungay, denngay, tt.NGAY_TIEM) && tt.VACXIN_ID == 270)
                            {
                                if (BCG == 0)
                                {
                                    BCG = tt.MUI_TIEM_ID;
                                }
                            }
                            if (CheckNgay(tungay, denngay, tt.NGAY_TIEM) && tt.VACXIN_ID == 3 && tt.THU_TU_MUI_TIEM > 3)
                            {
                                if (VGB4_PLUS == 0)
                                {
                                    VGB4_PLUS = tt.MUI_TIEM_ID;
                                }
                            }
                        });

                        // ToList does not return null, so only the count decides; an empty history
                        // leaves every vaccine date of this child unset.
                        if (list1 != null && list1.Count > 0)
                        {
                            foreach (var tiemct in list1)
                            {

                                var vacxinId = tiemct.VACXIN_ID;
                                // Antigen ids not listed in a case are ignored. Within a case, STT
                                // chooses the column, and where several records map to one column
                                // with no guard, the last one in STT order overwrites the others.
                                switch (vacxinId)
                                {
                                    case 3:
                                        // Only the first dose of antigen 3 in STT order, the
                                        // birth dose, fills VGBSS.
                                        sotcBo.VGBSS = sotcBo.VGBSS ?? tiemct.NGAY_TIEM;
                                        // Every antigen-3 record flagged 0 or 1 overwrites its
                                        // column, so the last such record in STT order is kept;
                                        // any other flag value sets neither column.
                                        if (tiemct.VGBSS_24H == 0)
                                        {
                                            sotcBo.VGBSS_TRUOC_24H = tiemct.NGAY_TIEM;
                                        }
                                        else if (tiemct.VGBSS_24H == 1)
                                        {
                                            sotcBo.VGBSS_SAU_24H = tiemct.NGAY_TIEM;
                                        }

                                        // STT 1, 2 and 3 go to VGB_1, VGB_2 and VGB_3; higher STT
                                        // values are handled by the VGB_4_PLUS rule below.
                                        if (tiemct.THU_TU_MUI_TIEM == 1)
                                        {
                                            sotcBo.VGB_1 = tiemct.NGAY_TIEM;
                                        }
                                        else if (tiemct.THU_TU_MUI_TIEM == 2)
                                        {
                                            sotcBo.VGB_2 = tiemct.NGAY_TIEM;
                                        }
                                        else if (tiemct.THU_TU_MUI_TIEM == 3)
                                        {
                                            sotcBo.VGB_3 = tiemct.NGAY_TIEM;
                                        }

                                        // When the in-period marker exists, only the record with
                                        // that MUI_TIEM_ID fills VGB_4_PLUS. With no marker, the
                                        // first record with STT above 3 fills it and the null test
                                        // keeps later ones out.
                                        if (VGB4_PLUS != 0)
                                        {
                                            if (tiemct.MUI_TIEM_ID == VGB4_PLUS)
                                            {
                                                sotcBo.VGB_4_PLUS = tiemct.NGAY_TIEM;
                                            }
                                        }
                                        else if (sotcBo.VGB_4_PLUS == null && tiemct.THU_TU_MUI_TIEM > 3)
                                        {
                                            sotcBo.VGB_4_PLUS = tiemct.NGAY_TIEM;
                                        }
                                        break;
                                    case 270:
                                        // Same rule as VGB_4_PLUS: the first in-period antigen-270
                                        // dose wins when one was found, otherwise the first
                                        // antigen-270 record in STT order fills LAO.
                                        if (BCG != 0)
                                        {
                                            if (tiemct.MUI_TIEM_ID == BCG)
                                            {
                                                sotcBo.LAO = tiemct.NGAY_TIEM;
                                            }
                                        }
                                        else if (sotcBo.LAO == null)
                                        {
                                            sotcBo.LAO = tiemct.NGAY_TIEM;
                                        }
                                        break;
                                    case 5:
                                        // STT 4 and above all map to BACH_HAU_4, so the last such
                                        // record in STT order is the one kept.
                                        if (tiemct.THU_TU_MUI_TIEM == 1)
                                        {
                                            sotcBo.BACH_HAU_1 = tiemct.NGAY_TIEM;
                                        }
                                        else if (tiemct.THU_TU_MUI_TIEM == 2)
                                        {
                                            sotcBo.BACH_HAU_2 = tiemct.NGAY_TIEM;
                                        }
                                        else if (tiemct.THU_TU_MUI_TIEM == 3)
                                        {
                                            sotcBo.BACH_HAU_3 = tiemct.NGAY_TIEM;
                                        }
                                        else if (tiemct.THU_TU_MUI_TIEM > 3)
                                        {
                                            sotcBo.BACH_HAU_4 = tiemct.NGAY_TIEM;
                                        }
                                        break;
                                    case 290:
                                        // Same STT mapping as antigen 5, written to the HO_GA
                                        // columns.
                                        if (tiemct.THU_TU_MUI_TIEM == 1)
                                        {
                                            sotcBo.HO_GA_1 = tiemct.NGAY_TIEM;
                                        }
                                        else if (tiemct.THU_TU_MUI_TIEM == 2)
                                        {
                                            sotcBo.HO_GA_2 = tiemct.NGAY_TIEM;
                                        }
                                        else if (tiemct.THU_TU_MUI_TIEM == 3)
                                        {
                                            sotcBo.HO_GA_3 = tiemct.NGAY_TIEM;
                                        }
                                        else if (tiemct.THU_TU_MUI_TIEM > 3)
                                        {
                                            sotcBo.HO_GA_4 = tiemct.NGAY_TIEM;
                                        }
                                        break;
                                    case 291:
                                        // STT 4 and above all map to UON_VAN_4, the last such
                                        // record in STT order winning.
                                        if (tiemct.THU_TU_MUI_TIEM == 1)
                                        {
                                            sotcBo.UON_VAN_1 = tiemct.NGAY_TIEM;
                                        }
                                        else if (tiemct.THU_TU_MUI_TIEM == 2)
                                        {
                                            sotcBo.UON_VAN_2 = tiemct.NGAY_TIEM;
                                        }
                                        else if (tiemct.THU_TU_MUI_TIEM == 3)
                                        {
                                            sotcBo.UON_VAN_3 = tiemct.NGAY_TIEM;
                                        }
                                        else if (tiemct.THU_TU_MUI_TIEM >= 4)
                                        {
                                            sotcBo.UON_VAN_4 = tiemct.NGAY_TIEM;
                                        }
                                        break;
                                    case 172:
                                        // Only STT 1 to 3 are placed; later records of antigen 172
                                        // leave no trace in the row.
                                        if (tiemct.THU_TU_MUI_TIEM == 1)
                                        {
                                            sotcBo.HIB_1 = tiemct.NGAY_TIEM;
                                        }
                                        else if (tiemct.THU_TU_MUI_TIEM == 2)
                                        {
                                            sotcBo.HIB_2 = tiemct.NGAY_TIEM;
                                        }
                                        else if (tiemct.THU_TU_MUI_TIEM == 3)
                                        {
                                            sotcBo.HIB_3 = tiemct.NGAY_TIEM;
                                        }
                                        break;
                                    case 8:
                                        // Only the record with STT 1 of antigen 8 is written; any
                                        // other STT is skipped.
                                        if (tiemct.THU_TU_MUI_TIEM == 1)
                                        {
                                            sotcBo.SOI_1 = tiemct.NGAY_TIEM;
                                        }
                                        break;
                                    case 9:
                                        // STT 3 and above all map to VNNB_3, the last such record
                                        // in STT order winning.
                                        if (tiemct.THU_TU_MUI_TIEM == 1)
                                        {
                                            sotcBo.VNNB_1 = tiemct.NGAY_TIEM;
                                        }
                                        else if (tiemct.THU_TU_MUI_TIEM == 2)
                                        {
                                            sotcBo.VNNB_2 = tiemct.NGAY_TIEM;
                                        }
                                        else if (tiemct.THU_TU_MUI_TIEM > 2)
                                        {
                                            sotcBo.VNNB_3 = tiemct.NGAY_TIEM;
                                        }
                                        break;

                                }
                            }
                        }
                    }

                  
                }

                // Added even when no history record matched any case, in which case only the
                // child-level fields are set.
                dsSoTiemChung.Add(sotcBo);
            };
            // Flag-only children come first in the order the database returned them, then grouped
            // children by descending NGAY_SINH.
            return dsSoTiemChung; 
        }
    }
}
