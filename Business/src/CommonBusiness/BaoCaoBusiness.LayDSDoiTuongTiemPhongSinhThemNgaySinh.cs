/*
 * Builds an Oracle query in three stages: first the set of vaccination facilities in scope, then
 * the subjects with doses at those facilities that pass optional birth-date and dose-date filters,
 * and finally every in-scope dose of those subjects. The SQL text and its DynamicParameters grow
 * together, so each bind name added to the text must get a matching Add before the query runs.
 * Rows come back one per dose. They are grouped in memory by subject and spread into one wide row,
 * with date columns chosen by vaccine id and dose order. The scope branch defines the cs_temp CTE,
 * which both later query halves join against.
 */
using Business.Business;
using Business.CommonBusiness.BaoCao;

using Dapper;

using log4net;


using System;
using System.Collections.Generic;
using System.Linq;

namespace Business.CommonBusiness {
    public partial class BaoCaoBusiness : GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung> {
        /// <summary>
        /// Builds one row per child, with the date of each recorded dose, for children whose doses
        /// fall inside the selected facility scope. Any exception is logged and passed on to the
        /// caller, so a failure is not mistaken for a search with no matches.
        /// </summary>
        public List<DSTRETIEMCHUNGTAIBENHVIEN> LayDSDoiTuongTiemPhongSinhThemNgaySinh(GetKetQuaTiemVGBViewBO SearchParam) {
            // These constants are compared only with VACXIN_ID in the loop below. The column each
            // one fills is set by that loop, not by its name: for example, 52 fills IPV and 10
            // fills RUBELA.
            const int lao = 1;
            const int ncc = 2;
            const int songocmui3 = 3;
            const int vporal = 4;
            const int _vNA = 52;
            const int vban1 = 6;
            const int viemGanB = 10;
            const int sot = 7;

            try {
                var parameters = new DynamicParameters();
                var lstr = "";
                // The scope choice is tried in order. A commune id or PhanLoai 2 comes first, then
                // district, then province. With none of these, every active facility with hinhthuc
                // 2 is used. Every branch defines cs_temp with a coso_id column, which the later
                // joins rely on.
                if (SearchParam.XaId > 0 || SearchParam.PhanLoai == 2) {
                    // The scope is the single active facility whose id is CoSoId, with its
                    // province, district and commune names attached.
                    lstr = @" WITH cs_temp AS 
                            (  SELECT 
                              cs.coso_id ,
                              cs.tencoso,
                              cs.PHANLOAI,
                              t.TENTINH,
                              h.TENHUYEN,
                              x.TENXA
                            FROM cosotiemchung cs
                            LEFT JOIN Tinh t on t.TINH_ID = cs.TINH_ID
                            LEFT JOIN Huyen h on h.HUYEN_ID = cs.HUYEN_ID
                            LEFT JOIN Xa x on x.XA_ID = cs.XA_ID
                            WHERE cs.coso_id = :p_co_so_id
                            AND cs.is_active = 0 ) ";
                    // PhanLoai 2 alone, with no XaId, still takes CoSoId as the one facility.
                    parameters.Add("p_co_so_id", SearchParam.CoSoId);
                }
                else if (SearchParam.HuyenId > 0) {
                    // The scope is the active facilities whose parent is CoSoId, one level down
                    // only. CoSoId itself is not included.
                    lstr = @" WITH cs_temp AS 
                            ( SELECT cs.coso_id ,
                              cs.tencoso,
                              cs.PHANLOAI,
                              t.TENTINH,
                              h.TENHUYEN,
                              x.TENXA
                            FROM cosotiemchung cs
                            LEFT JOIN Tinh t on t.TINH_ID = cs.TINH_ID
                            LEFT JOIN Huyen h on h.HUYEN_ID = cs.HUYEN_ID
                            LEFT JOIN Xa x on x.XA_ID = cs.XA_ID
                            WHERE cs.coso_id_cha = :p_co_so_id
                            AND cs.is_active = 0 )
                        ";
                    parameters.Add("p_co_so_id", SearchParam.CoSoId);
                }
                else if (SearchParam.TinhId > 0) {
                    // cs_temp_a holds the active direct children of CoSoId. cs_temp adds every
                    // descendant below those children through CONNECT BY, so the scope is the
                    // whole subtree under CoSoId except CoSoId itself. The IS_ACTIVE test applies
                    // to rows after the walk: an inactive facility is dropped, but the walk still
                    // passes through it to its children. The first UNION ALL arm reports each
                    // child as its own COSO_ID_CHA so both arms have matching columns.
                    lstr = @" WITH cs_temp_a AS 
                          ( SELECT cs.coso_id ,
                              cs.tencoso,
                              cs.PHANLOAI,
                              t.TENTINH,
                              h.TENHUYEN,
                              x.TENXA
                            FROM cosotiemchung cs
                            LEFT JOIN Tinh t on t.TINH_ID = cs.TINH_ID
                            LEFT JOIN Huyen h on h.HUYEN_ID = cs.HUYEN_ID
                            LEFT JOIN Xa x on x.XA_ID = cs.XA_ID
                            WHERE cs.coso_id_cha = :p_co_so_id
                            AND cs.is_active = 0 
                          ),
                        cs_temp as (
                                    SELECT coso_id, coso_id COSO_ID_CHA, TENTINH, TENHUYEN, TENXA  from cs_temp_a
                                        UNION ALL
                                    SELECT c.coso_id, c.COSO_ID_CHA, t.TENTINH, h.TENHUYEN, x.TENXA
                                         FROM COSOTIEMCHUNG c
                                             LEFT JOIN Tinh t on t.TINH_ID = c.TINH_ID
                                             LEFT JOIN Huyen h on h.HUYEN_ID = c.HUYEN_ID
                                             LEFT JOIN Xa x on x.XA_ID = c.XA_ID
                                         WHERE c.IS_ACTIVE            = 0
                                           CONNECT BY PRIOR c.COSO_ID = c.COSO_ID_CHA
                                           START WITH c.COSO_ID_CHA  IN
                                           (SELECT coso_id FROM cs_temp_a
                        ))
                        ";
                    parameters.Add("p_co_so_id", SearchParam.CoSoId);
                }
                else {
                    // With no area chosen, cs_temp_a starts from every active facility with
                    // hinhthuc 2. The CTE is left open here so the region condition can be
                    // appended before it is closed.
                    lstr = @" WITH cs_temp_a AS (SELECT cs.coso_id,
                             cs.tencoso,
                             cs.PHANLOAI,
                             cs.TINH_ID,
                             t.TENTINH,
                             h.TENHUYEN,
                             x.TENXA
                           FROM cosotiemchung cs
                           LEFT JOIN Tinh t on t.TINH_ID = cs.TINH_ID
                           LEFT JOIN Huyen h on h.HUYEN_ID = cs.HUYEN_ID
                           LEFT JOIN Xa x on x.XA_ID = cs.XA_ID
                           WHERE  cs.hinhthuc = 2
                           AND cs.is_active = 0 ";
                    // The region filter narrows only the starting facilities in cs_temp_a.
                    // Descendants added later by the hierarchy walk are not checked against it.
                    if (SearchParam.VungMienId > 0) {
                        lstr += " AND cs.vung_mien_id =:p_vung_mien_id";
                        parameters.Add("p_vung_mien_id", SearchParam.VungMienId);
                    }
                    // Closes cs_temp_a and adds cs_temp, which unions the starting facilities with
                    // their active descendants found by CONNECT BY. Here the second column is
                    // tinh_id rather than COSO_ID_CHA, which the later joins do not read.
                    lstr += " ), cs_temp AS (\r\n                                    SELECT coso_id,\r\n                                        tinh_id  , TENTINH, TENHUYEN, TENXA\r\n                                        from cs_temp_a\r\n                                        UNION ALL\r\n                                     SELECT c.coso_id, c.tinh_id, t.TENTINH, h.TENHUYEN, x.TENXA\r\n                                         FROM COSOTIEMCHUNG c\r\n                                             LEFT JOIN Tinh t on t.TINH_ID = c.TINH_ID\r\n                                             LEFT JOIN Huyen h on h.HUYEN_ID = c.HUYEN_ID\r\n                                             LEFT JOIN Xa x on x.XA_ID = c.XA_ID\r\n                                         WHERE c.IS_ACTIVE            = 0 \r\n                                           CONNECT BY PRIOR c.COSO_ID = c.COSO_ID_CHA\r\n                                           START WITH c.COSO_ID_CHA  IN\r\n                                           (SELECT coso_id FROM cs_temp_a )\r\n                                )";
                }
                // lstiem selects which subjects to report. Each of its rows is one dose with state
                // 2 inside the scope. The date filters appended after it narrow only this CTE. Its
                // column list mirrors the final SELECT, but only DOI_TUONG_ID is read from it.
                lstr += @" 
                  , lstiem as (
                  SELECT 
                  dt.DOI_TUONG_2_ID as DOI_TUONG_ID,
                  dt.MA_DOI_TUONG,
                  dt.HO_TEN,
                  dt.NGAY_SINH,
                  dt.GIOI_TINH,
                  (
                  CASE
                    WHEN dt.nguoi_cham_soc = 1
                    THEN dt.ten_me
                    WHEN dt.nguoi_cham_soc = 2
                    THEN dt.ten_bo
                    ELSE dt.ten_nguoi_bao_ho
                  END) AS HO_TEN_BO_ME,
                  t.TENTINH as TEN_TINH,
                  h.TENHUYEN as TEN_HUYEN,
                  x.TENXA as TEN_XA,
                  ta.TEN_THON_AP,
                  lst.VACXIN_ID,
                  lst.VGBSS_24H,
                  lst.THU_TU_MUI_TIEM,
                  lst.NGAY_TIEM
                FROM DOI_TUONG_2 dt
                JOIN LICH_SU_TIEM_2 lst
                ON dt.DOI_TUONG_2_ID = lst.DOI_TUONG_ID ";
                // LoaiDoiTuong 1 ties scope to the facility of the user who created the subject
                // record. Any other value ties it to the facility recorded on the dose itself.
                if (SearchParam.LoaiDoiTuong == 1) {
                    lstr += " JOIN DM_NGUOIDUNG nd\r\n                    ON nd.DM_NGUOIDUNG_ID=dt.NGUOI_TAO\r\n                    JOIN cs_temp cs ON cs.COSO_ID = nd.COSO_ID ";
                }
                else {
                    lstr += " JOIN cs_temp cs ON cs.COSO_ID = lst.CO_SO_ID ";
                }
                lstr += @" 

                LEFT JOIN TINH t
                ON dt.TINH_DANG_KY_ID = t.TINH_ID
                LEFT JOIN HUYEN h
                ON dt.HUYEN_DANG_KY_ID = h.HUYEN_ID
                LEFT JOIN XA x
                ON dt.XA_DANG_KY_ID = x.XA_ID
                LEFT JOIN THON_AP ta
                ON dt.THON_AP_DANG_KY_ID = ta.THON_AP_ID
                WHERE dt.IS_ACTIVE       = 0
                AND lst.IS_ACTIVE        = 0
             
                AND lst.TRANG_THAI_MUI_TIEM = 2
                ";
                // The birth-date range is inclusive at both ends. TuNgay and ToiNgay are text
                // parsed by TO_DATE as day/month/four-digit year, so text in another form makes
                // the query fail when it runs.
                if (SearchParam.LoaiNgaySinh == 1) {
                    lstr += "   AND dt.ngay_sinh between TO_DATE(:p_tu_ngay,'DD/MM/YYYY') AND (TO_DATE(:p_den_ngay,'DD/MM/YYYY')) ";
                    parameters.Add("p_tu_ngay", SearchParam.TuNgay);
                    parameters.Add("p_den_ngay", SearchParam.ToiNgay);
                }
                // trunc drops the time part of NGAY_TIEM, so a dose given late on the end day
                // still counts. The binds are named p_tu_ngay2 and p_den_ngay2 so they do not
                // clash with the birth-date binds when both filters are on.
                if (SearchParam.LoaiSoLieu == 1) {
                    lstr += " AND trunc(lst.NGAY_TIEM)between TO_DATE(:p_tu_ngay2,'DD/MM/YYYY') AND TO_DATE(:p_den_ngay2,'DD/MM/YYYY')\r\n                        \r\n                    ";
                    parameters.Add("p_tu_ngay2", SearchParam.ThucHienTuNgay);
                    parameters.Add("p_den_ngay2", SearchParam.ThucHienToiNgay);
                }
                // Closes lstiem and starts the final query. It reads the same columns from the
                // base tables rather than from lstiem, so it returns every in-scope dose with
                // state 2 for each selected subject, including doses outside the dose-date range.
                lstr += @"
                    )
                  SELECT 
                  dt.DOI_TUONG_2_ID as DOI_TUONG_ID,
                  dt.MA_DOI_TUONG,
                  dt.HO_TEN,
                  dt.NGAY_SINH,
                  dt.GIOI_TINH,
                  (
                  CASE
                    WHEN dt.nguoi_cham_soc = 1
                    THEN dt.ten_me
                    WHEN dt.nguoi_cham_soc = 2
                    THEN dt.ten_bo
                    ELSE dt.ten_nguoi_bao_ho
                  END) AS HO_TEN_BO_ME,
                  t.TENTINH as TEN_TINH,
                  h.TENHUYEN as TEN_HUYEN,
                  x.TENXA as TEN_XA,
                  ta.TEN_THON_AP,
                  lst.VACXIN_ID,
                  lst.VGBSS_24H,
                  lst.THU_TU_MUI_TIEM,
                  lst.NGAY_TIEM
                FROM DOI_TUONG_2 dt
                JOIN LICH_SU_TIEM_2 lst
                ON dt.DOI_TUONG_2_ID = lst.DOI_TUONG_ID
                 ";
                // This must match the join chosen for lstiem above. Otherwise a subject selected
                // under one scope would report doses counted under another.
                if (SearchParam.LoaiDoiTuong == 1) {
                    lstr += " JOIN DM_NGUOIDUNG nd\r\n                    ON nd.DM_NGUOIDUNG_ID=dt.NGUOI_TAO\r\n                    JOIN cs_temp cs ON cs.COSO_ID = nd.COSO_ID ";
                }
                else {
                    lstr += " JOIN cs_temp cs ON cs.COSO_ID = lst.CO_SO_ID ";
                }
                // The join to lstiem keeps only the subjects it selected. A subject with several
                // lstiem rows repeats each dose row once per such row, and the grouping below
                // folds those copies together.
                lstr += @" 

                LEFT JOIN TINH t
                ON dt.TINH_DANG_KY_ID = t.TINH_ID
                LEFT JOIN HUYEN h
                ON dt.HUYEN_DANG_KY_ID = h.HUYEN_ID
                LEFT JOIN XA x
                ON dt.XA_DANG_KY_ID = x.XA_ID
                LEFT JOIN THON_AP ta
                ON dt.THON_AP_DANG_KY_ID = ta.THON_AP_ID
                JOIN lstiem ltm ON dt.DOI_TUONG_2_ID = ltm.DOI_TUONG_ID
                WHERE dt.IS_ACTIVE       = 0
                AND lst.IS_ACTIVE        = 0
             
                AND lst.TRANG_THAI_MUI_TIEM = 2
                ";
                // Collects one output row per subject, in the order each subject first appears in
                // the query result.
                var ResultsBD = new List<DSTRETIEMCHUNGTAIBENHVIEN>();
                // Reused for every dose row, but set only for the first vaccine id.
                int? flag;
                // ToList reads every dose row into memory before grouping. Every key field comes
                // from the subject's own row and its address joins, so each DOI_TUONG_ID forms one
                // group.
                foreach (var item in Query<DSTRETIEMCHUNGTAIBENHVIEN>(lstr, parameters).ToList().GroupBy(z => new { z.DOI_TUONG_ID, z.HO_TEN, z.MA_DOI_TUONG, z.NGAY_SINH, z.GIOI_TINH, z.HO_TEN_BO_ME, z.TEN_TINH, z.TEN_HUYEN, z.TEN_XA, z.TEN_THON_AP })) {
                    // Only the grouping key fields are copied here. Every dose date column starts
                    // unset and is filled by the loop below.
                    var data = new DSTRETIEMCHUNGTAIBENHVIEN {
                        DOI_TUONG_ID = item.Key.DOI_TUONG_ID,
                        HO_TEN = item.Key.HO_TEN,
                        MA_DOI_TUONG = item.Key.MA_DOI_TUONG,
                        NGAY_SINH = item.Key.NGAY_SINH,
                        GIOI_TINH = item.Key.GIOI_TINH,
                        HO_TEN_BO_ME = item.Key.HO_TEN_BO_ME,
                        TEN_TINH = item.Key.TEN_TINH,
                        TEN_HUYEN = item.Key.TEN_HUYEN,
                        TEN_XA = item.Key.TEN_XA,
                        TEN_THON_AP = item.Key.TEN_THON_AP
                    };
                    // Each dose row writes its NGAY_TIEM into one column, picked by VACXIN_ID and,
                    // for some ids, THU_TU_MUI_TIEM. Rows matching no branch are skipped. When two
                    // rows pick the same column, the one read last stays; the query sets no ORDER
                    // BY. Example: VACXIN_ID 4 with THU_TU_MUI_TIEM 2 sets OPV2.
                    foreach (var item1 in item) {
                        if (item1.VACXIN_ID == lao) { //vx VGB so sinh
                            // VGBSS_24H 0 fills VGBSS_TRUOC_24H and 1 fills VGBSS_SAU_24H; null or
                            // any other value leaves both unset. Example: a row with VACXIN_ID 1
                            // and VGBSS_24H 1 sets VGBSS_SAU_24H to its NGAY_TIEM.
                            flag = (int?)item1.VGBSS_24H;
                            if (flag == 0) {
                                data.VGBSS_TRUOC_24H = item1.NGAY_TIEM;
                            }
                            else if (flag == 1) {
                                data.VGBSS_SAU_24H = item1.NGAY_TIEM;
                            }
                        }
                        else if (item1.VACXIN_ID == ncc) { //BCG
                            // Ids 2, 52, 6 and 10 each fill a single column with no dose-order
                            // check. With repeated doses, only the last row read is kept.
                            data.BCG = item1.NGAY_TIEM;
                        }
                        else if (item1.VACXIN_ID == songocmui3) { //vx 6IN1 songocmui3
                            // Dose orders 1 to 4 go to DPT1 through DPT4; any other order is
                            // ignored.
                            if (item1.THU_TU_MUI_TIEM == 1) {
                                data.DPT1 = item1.NGAY_TIEM;
                            }
                            else if (item1.THU_TU_MUI_TIEM == 2) {
                                data.DPT2 = item1.NGAY_TIEM;
                            }
                            else if (item1.THU_TU_MUI_TIEM == 3) {
                                data.DPT3 = item1.NGAY_TIEM;
                            }
                            else if (item1.THU_TU_MUI_TIEM == 4) {
                                data.DPT4 = item1.NGAY_TIEM;
                            }
                        }
                        else if (item1.VACXIN_ID == vporal) { //vx vporal
                            // Only orders 1 to 3 are kept for this id, so a fourth dose is
                            // dropped.
                            if (item1.THU_TU_MUI_TIEM == 1) {
                                data.OPV1 = item1.NGAY_TIEM;
                            }
                            else if (item1.THU_TU_MUI_TIEM == 2) {
                                data.OPV2 = item1.NGAY_TIEM;
                            }
                            else if (item1.THU_TU_MUI_TIEM == 3) {
                                data.OPV3 = item1.NGAY_TIEM;
                            }
                        }
                        else if (item1.VACXIN_ID == _vNA) { //vx IPV
                            data.IPV = item1.NGAY_TIEM;
                        }
                        else if (item1.VACXIN_ID == vban1) { //vx soi vban1
                            data.SOI1 = item1.NGAY_TIEM;
                        }
                        else if (item1.VACXIN_ID == viemGanB) { //vx rubella
                            data.RUBELA = item1.NGAY_TIEM;
                        }
                        else if (item1.VACXIN_ID == sot) { //vx VNNB
                            // Orders 1 to 3 map to VNNB1 through VNNB3; other orders are ignored.
                            if (item1.THU_TU_MUI_TIEM == 1) {
                                data.VNNB1 = item1.NGAY_TIEM;
                            }
                            else if (item1.THU_TU_MUI_TIEM == 2) {
                                data.VNNB2 = item1.NGAY_TIEM;
                            }
                            else if (item1.THU_TU_MUI_TIEM == 3) {
                                data.VNNB3 = item1.NGAY_TIEM;
                            }
                        }
                    }
                    // The row is added even when no dose matched a branch, so a subject can appear
                    // with every date column empty.
                    ResultsBD.Add(data);
                }
                //data final
                return ResultsBD;
            }
            catch (Exception ex) {
                // The exception is logged under the BaoCaoBusiness logger with the exception
                // attached. throw; then rethrows the same exception with its original stack trace
                // intact.
                LogManager.GetLogger(typeof(BaoCaoBusiness)).Error("LayDSDoiTuongTiemPhongSinhThemNgaySinh failed", ex);
                throw;
            }
        }
    }
}
