/*
 * Builds and runs an Oracle query that lists people born in a date range together with their
 * completed injections, limited to a set of vaccination facilities chosen by the search level. It
 * then folds the one-row-per-injection results into one report row per person, with a date in each
 * vaccine and dose column. The facility scope is built first as the CTE cs_temp, and the main
 * SELECT joins to it, so the CTE text must come before the SELECT text. Any failure is logged and
 * rethrown to the caller.
 */
using System;
using System.Linq;
using Business.Business;
using Business.CommonBusiness.BaoCao;
using System.Collections.Generic;
using Dapper;
using Model;

namespace Business.CommonBusiness
{
    public partial class BaoCaoBusiness : GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>
    {
        /// <summary>
        /// Returns one DSTRETIEMCHUNGTAIBENHVIEN per grouped person. An empty list means no
        /// injection row passed the filters.
        /// </summary>
        public List<DSTRETIEMCHUNGTAIBENHVIEN> LayDSDoiTuongTiemPhongSinh(GetKetQuaTiemVGBViewBO SearchParam)
        {
            // These codes are compared with VACXIN_ID in the mapping loop below. Each one picks
            // which report columns an injection fills.
            int lao = 1;
            int bcg = 2;
            int dpt = 3;
            int bai = 4;
            int ipv = 52;
            int soi = 6;
            int rubela = 10;
            int viengannao = 7;
            try
            {
                // Parameters are bound by name. Every scope branch except the last binds
                // p_co_so_id, so adding a branch means binding whatever placeholders its SQL uses.
                DynamicParameters parameterss = new DynamicParameters();
                string sql = "";
                // The branches are checked in order, so a search with XaId set, or with PhanLoai
                // 2, uses this branch even if HuyenId or TinhId is also set. Here the scope is
                // only the facility whose id is CoSoId.
                if (SearchParam.XaId > 0 || SearchParam.PhanLoai== 2 )
                {
                    sql = @" WITH cs_temp AS 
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
                    parameterss.Add("p_co_so_id", SearchParam.CoSoId);

                }
                else if (SearchParam.HuyenId > 0)
                {
                    // The scope is the active facilities whose direct parent is CoSoId. It goes
                    // one level down only, with no deeper descendants.
                    sql = @" WITH cs_temp AS 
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
                    parameterss.Add("p_co_so_id", SearchParam.CoSoId);

                }
                else if (SearchParam.TinhId > 0)
                {
                    // The scope is built in two steps. cs_temp_a holds the direct children of
                    // CoSoId. cs_temp then joins them by UNION ALL with every active descendant
                    // reached by CONNECT BY, starting from rows whose parent is in cs_temp_a. The
                    // UNION matches columns by position, so both SELECT lists must keep the same
                    // order.
                    sql = @" WITH cs_temp_a AS 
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
                    parameterss.Add("p_co_so_id", SearchParam.CoSoId);
                }
                else
                {
                    // With no area set, the scope starts from active facilities with hinhthuc = 2,
                    // plus all their descendants. No p_co_so_id is bound in this branch.
                    sql = @" WITH cs_temp_a AS (SELECT cs.coso_id,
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
                    // The region filter is added while cs_temp_a is still open, before the closing
                    // parenthesis at the start of the next string. Moving it after that string
                    // would put it outside the CTE.
                    if (SearchParam.VungMienId > 0)
                    {
                        sql += " AND cs.vung_mien_id =:p_vung_mien_id";
                        parameterss.Add("p_vung_mien_id", SearchParam.VungMienId);
                    }
                    // Closes cs_temp_a and defines cs_temp as those facilities plus their
                    // descendants. Only COSO_ID from cs_temp is used by the main query, so the
                    // other columns here only need to match in position.
                    sql += @" ), cs_temp AS (
                                    SELECT coso_id,
                                        tinh_id  , TENTINH, TENHUYEN, TENXA
                                        from cs_temp_a
                                        UNION ALL
                                     SELECT c.coso_id, c.tinh_id, t.TENTINH, h.TENHUYEN, x.TENXA
                                         FROM COSOTIEMCHUNG c
                                             LEFT JOIN Tinh t on t.TINH_ID = c.TINH_ID
                                             LEFT JOIN Huyen h on h.HUYEN_ID = c.HUYEN_ID
                                             LEFT JOIN Xa x on x.XA_ID = c.XA_ID
                                         WHERE c.IS_ACTIVE            = 0 
                                           CONNECT BY PRIOR c.COSO_ID = c.COSO_ID_CHA
                                           START WITH c.COSO_ID_CHA  IN
                                           (SELECT coso_id FROM cs_temp_a )
                                )";
                }
                // Yields one row per injection. HO_TEN_BO_ME is ten_me when nguoi_cham_soc is 1,
                // ten_bo when it is 2, and the guardian's name otherwise, including null. The
                // place names come from the person's registered address, not from the facility in
                // cs_temp.
                sql += @" SELECT 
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
                // With LoaiDoiTuong 1, a person is in scope when the user who created the record
                // belongs to a scope facility. Any other value scopes by the facility recorded on
                // each injection, so one person's injections can be partly in and partly out of
                // scope.
                if (SearchParam.LoaiDoiTuong == 1)
                {
                    sql += @" JOIN DM_NGUOIDUNG nd
                    ON nd.DM_NGUOIDUNG_ID=dt.NGUOI_TAO
                    JOIN cs_temp cs ON cs.COSO_ID = nd.COSO_ID "; // đối tượng tạo
                }
                else
                {
                    sql += @" JOIN cs_temp cs ON cs.COSO_ID = lst.CO_SO_ID "; // đối tượng thực hiện tiêm
                }

                // The birth-date upper bound adds one day and uses <, so births at any time on the
                // ToiNgay day still pass. For example, an end day D becomes "before midnight at
                // the start of D+1". Only injections with TRANG_THAI_MUI_TIEM = 2 are kept.
                sql += @" 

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
                AND dt.ngay_sinh >= TO_DATE(:p_tu_ngay,'DD/MM/YYYY') AND dt.ngay_sinh < (TO_DATE(:p_den_ngay,'DD/MM/YYYY') + 1)
                AND lst.TRANG_THAI_MUI_TIEM = 2
                ";

                // TuNgay and ToiNgay are passed as given and parsed by TO_DATE with DD/MM/YYYY.
                // Values in another format fail in the database and reach the catch block below.
                parameterss.Add("p_tu_ngay", SearchParam.TuNgay);
                parameterss.Add("p_den_ngay", SearchParam.ToiNgay);
                // With LoaiSoLieu 1, injections are also limited to the ThucHien date range. trunc
                // drops the time of day, so BETWEEN includes the whole of both end days.
                if (SearchParam.LoaiSoLieu == 1)
                {
                    sql += @" AND trunc(lst.NGAY_TIEM)between TO_DATE(:p_tu_ngay2,'DD/MM/YYYY') AND TO_DATE(:p_den_ngay2,'DD/MM/YYYY')
                        
                    ";

                    parameterss.Add("p_tu_ngay2", SearchParam.ThucHienTuNgay);
                    parameterss.Add("p_den_ngay2", SearchParam.ThucHienToiNgay);

                }
                List<DSTRETIEMCHUNGTAIBENHVIEN> resData = new List<DSTRETIEMCHUNGTAIBENHVIEN>();
                string a = sql;
                // All rows are loaded first, then grouped in memory by identity and display fields
                // together. Two rows for the same DOI_TUONG_ID that differ in any of these fields,
                // such as a null village name in one, form separate groups and so separate report
                // rows.
                var list_db= Query<DSTRETIEMCHUNGTAIBENHVIEN>(a, parameterss).ToList().GroupBy(
                    z => new { z.DOI_TUONG_ID, z.HO_TEN, z.MA_DOI_TUONG, z.NGAY_SINH, z.GIOI_TINH, z.HO_TEN_BO_ME,
                        z.TEN_TINH, z.TEN_HUYEN, z.TEN_XA,z.TEN_THON_AP });
                foreach (var item in list_db)
                {
                    // The person columns come straight from the group key. The vaccine columns
                    // start empty and are filled by the loop below.
                    DSTRETIEMCHUNGTAIBENHVIEN obj = new DSTRETIEMCHUNGTAIBENHVIEN()
                    {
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
                    // Each injection row fills at most one column, chosen by vaccine code and dose
                    // number. With no ORDER BY, when two rows map to the same column, whichever
                    // comes later in enumeration wins. Rows with an unmatched code or dose number,
                    // such as dpt dose 5, are skipped.
                    foreach (var itemDetail in item)
                    {
                        // For this code the column is chosen by VGBSS_24H, not by dose number: 0
                        // fills VGBSS_TRUOC_24H and 1 fills VGBSS_SAU_24H. Any other value leaves
                        // both columns unchanged.
                        if (itemDetail.VACXIN_ID == lao)
                        {
                            if (itemDetail.VGBSS_24H == 0)
                            {
                                obj.VGBSS_TRUOC_24H = itemDetail.NGAY_TIEM;
                            }
                            else if (itemDetail.VGBSS_24H == 1)
                            {
                                obj.VGBSS_SAU_24H = itemDetail.NGAY_TIEM;
                            }

                        }
                        else if (itemDetail.VACXIN_ID == bcg)
                        {
                            // BCG, IPV, SOI1 and RUBELA each have a single column, so the dose
                            // number is ignored for these codes.
                            obj.BCG = itemDetail.NGAY_TIEM;
                        }
                        else if (itemDetail.VACXIN_ID == dpt)
                        {
                            if (itemDetail.THU_TU_MUI_TIEM == 1)
                            {
                                obj.DPT1 = itemDetail.NGAY_TIEM;
                            }
                            else if (itemDetail.THU_TU_MUI_TIEM == 2)
                            {
                                obj.DPT2 = itemDetail.NGAY_TIEM;
                            }
                            else if (itemDetail.THU_TU_MUI_TIEM == 3)
                            {
                                obj.DPT3 = itemDetail.NGAY_TIEM;
                            }
                            else if (itemDetail.THU_TU_MUI_TIEM == 4)
                            {
                                obj.DPT4 = itemDetail.NGAY_TIEM;
                            }
                        }
                        else if (itemDetail.VACXIN_ID == bai)
                        {
                            // Doses 1 to 3 of code 4 fill OPV1 to OPV3. A fourth dose has no
                            // column and is dropped.
                            if (itemDetail.THU_TU_MUI_TIEM == 1)
                            {
                                obj.OPV1 = itemDetail.NGAY_TIEM;
                            }
                            else if (itemDetail.THU_TU_MUI_TIEM == 2)
                            {
                                obj.OPV2 = itemDetail.NGAY_TIEM;
                            }
                            else if (itemDetail.THU_TU_MUI_TIEM == 3)
                            {
                                obj.OPV3 = itemDetail.NGAY_TIEM;
                            }
                        }
                        else if (itemDetail.VACXIN_ID == ipv)
                        {
                            obj.IPV = itemDetail.NGAY_TIEM;
                        }
                        else if (itemDetail.VACXIN_ID == soi)
                        {
                            obj.SOI1 = itemDetail.NGAY_TIEM;
                        }
                        else if (itemDetail.VACXIN_ID == rubela)
                        {
                            obj.RUBELA = itemDetail.NGAY_TIEM;
                        }
                        else if (itemDetail.VACXIN_ID == viengannao)
                        {
                            // Doses 1 to 3 fill VNNB1 to VNNB3. Higher dose numbers are dropped.
                            if (itemDetail.THU_TU_MUI_TIEM == 1)
                            {
                                obj.VNNB1 = itemDetail.NGAY_TIEM;
                            }
                            else if (itemDetail.THU_TU_MUI_TIEM == 2)
                            {
                                obj.VNNB2 = itemDetail.NGAY_TIEM;
                            }
                            else if (itemDetail.THU_TU_MUI_TIEM == 3)
                            {
                                obj.VNNB3 = itemDetail.NGAY_TIEM;
                            }
                        }
                    }
                    // A person is added even if none of their rows matched a column, leaving every
                    // vaccine column empty.
                    resData.Add(obj);
                }
                
                return resData;
            }
            catch (Exception ex)
            {
                // The exception is logged with its stack trace. The bare throw then rethrows the
                // same exception unchanged, so callers still see the database or parsing error.
                log4net.LogManager.GetLogger(typeof(BaoCaoBusiness)).Error("LayDSDoiTuongTiemPhongSinh failed", ex);
                throw;
            }
        }
    }
}
