/*
 * Builds and runs one Oracle report query for a single supply item (VAT_TU_ID), returning one row
 * per location at the level chosen by CAP_ID. A location subquery, picked by CAP_ID, maps each
 * vaccination facility to a location ID and name. That subquery is spliced into three UNION ALL
 * branches: doses given, the location's own warehouse stock, and stock held by child facilities
 * one tier down. The branches are summed per location and left-joined onto the full location list
 * from BuildQueryAllLocations. Parameters go through Dapper's DynamicParameters, and any query
 * error is logged and rethrown.
 */
using Business.Business;
using Dapper;
using DAL;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Business.CommonBusiness
{
    public partial class BaoCaoBusiness : GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>
    {
        /// <summary>
        /// Returns one row per location for the item in SearchParam.VAT_TU_ID. TU_NGAY and TOI_NGAY
        /// are parsed in SQL with the dd/mm/yyyy mask. THANG_NAM gets "01/" prefixed and is parsed
        /// with the same mask, so it is read as month/year. With a THANG_NAM of month M, the
        /// opening-stock cut-off is the first of M and the closing cut-off is the first of M+1.
        /// CAP_ID picks the location level and which of TINH_ID, HUYEN_ID or VUNG_MIEN_ID actually
        /// filter the rows.
        /// </summary>
        public List<BaoCaoSuDungVacXinVatTuTungLoai> LayBaoCaoSuDungVatTuVacXinTungLoai(BaoCaoSearchBO SearchParam)
        {
            // strQueryCoSo stays empty until one of the CAP_ID branches below fills it in; every
            // later query embeds it as a subquery.
            string sql = string.Empty, strQueryCoSo = string.Empty;
            // Each CAP_ID branch must return the same three columns, COSO_ID, TENCOSO and ID,
            // because all three report branches join on cs.COSO_ID and group on cs.id and
            // cs.tencoso.
            if (SearchParam.CAP_ID == 3)
            {
                // Commune level: facilities in the given district and province, each mapped to its
                // commune, so ID is XA_ID. Only facilities with PHANLOAI 0, 1 or 2 and hinhthuc 3,
                // or PHANLOAI 0 and hinhthuc 4, are kept. Several facilities in one commune all
                // map to the same ID and are summed together later.
                strQueryCoSo = @"SELECT cs.COSO_ID,
                                x.TENXA TENCOSO,   
                                x.XA_ID ID
                              FROM COSOTIEMCHUNG cs, XA x
                              WHERE cs.IS_ACTIVE =0
                              AND cs.XA_ID = x.XA_ID
                              AND ( (cs.PHANLOAI=0 AND cs.hinhthuc=3 ) OR (cs.PHANLOAI=1 AND cs.hinhthuc=3 ) OR (cs.PHANLOAI=2 AND cs.hinhthuc=3 ) OR (cs.PHANLOAI=0 AND cs.hinhthuc=4 ) )
                              AND cs.HUYEN_ID  = :P_HUYEN_ID
                              AND cs.TINH_ID = :P_TINH_ID";
            }
            else if (SearchParam.CAP_ID == 2)
            {
                // District level: every district in P_TINH_ID, with ID set to HUYEN_ID. Only
                // facilities with hinhthuc 2 and PHANLOAI 0 to 2 are kept. P_HUYEN_ID is bound but
                // not used by this text, so all districts of the province are reported.
                strQueryCoSo = @"SELECT COSOTIEMCHUNG.COSO_ID,
                                HUYEN.TENHUYEN TENCOSO,   
                                HUYEN.HUYEN_ID ID
                              FROM COSOTIEMCHUNG, HUYEN
                              WHERE  COSOTIEMCHUNG.IS_ACTIVE =0
                              AND COSOTIEMCHUNG.HUYEN_ID = HUYEN.HUYEN_ID
                              AND ( (COSOTIEMCHUNG.PHANLOAI=0 AND COSOTIEMCHUNG.hinhthuc=2 ) OR (COSOTIEMCHUNG.PHANLOAI=1 AND COSOTIEMCHUNG.hinhthuc=2 ) OR (COSOTIEMCHUNG.PHANLOAI=2 AND COSOTIEMCHUNG.hinhthuc=2 ) ) 
                              AND HUYEN.TINH_ID    = :P_TINH_ID ";
            }
            else if (SearchParam.CAP_ID == 1)
            {
                // Region level: each facility maps to its province, so ID is TINH_ID. Only active
                // provinces whose VUNG_MIEN matches P_VUNG_MIEN_ID are included, and no
                // facility-type filter applies, so every active facility counts toward its
                // province.
                strQueryCoSo = @"SELECT COSOTIEMCHUNG.COSO_ID, TINH.TENTINH TENCOSO, TINH.TINH_ID ID
                            FROM COSOTIEMCHUNG, TINH
                            WHERE COSOTIEMCHUNG.IS_ACTIVE =0
                            AND COSOTIEMCHUNG.TINH_ID = TINH.TINH_ID
                            AND TINH.IS_ACTIVE = 0
                            AND TINH.VUNG_MIEN = :P_VUNG_MIEN_ID ";
            }
            else if (SearchParam.CAP_ID == 0)
            {
                // National level: the same province mapping as the region branch, but with no
                // region filter and no check on TINH.IS_ACTIVE.
                strQueryCoSo = @"SELECT COSOTIEMCHUNG.COSO_ID, TINH.TENTINH TENCOSO, TINH.TINH_ID ID
                            FROM COSOTIEMCHUNG, TINH
                            WHERE COSOTIEMCHUNG.IS_ACTIVE =0
                            AND COSOTIEMCHUNG.TINH_ID = TINH.TINH_ID ";
            }

            
            // First branch: counts completed doses (trang_thai_mui_tiem = 2) per location, using
            // vaccines whose vat_tu_id is the selected item; both the vaccine and the item must be
            // active and have tcmr = 1. The lower date bound compares the raw ngay_tiem against
            // midnight of tu_ngay. The upper bound truncates ngay_tiem, so a dose at 15:30 on the
            // den_ngay day is still counted. Every stock column is a literal 0 or null here, so
            // the column list lines up with the two branches appended after it.
            sql = 
                @"select id, ten_co_so,sum( case when lich_su_tiem_id > 0 then 1 else 0 end ) doi_tuong_tiem,0 ton_cu_don_vi,0 ton_cu_tuyen_duoi,0 so_moi_nhan,
                      0 so_moi_xuat,0 so_su_dung,0 huy_don_vi,0 huy_tuyen_duoi,0 ton_don_vi, null hsd_don_vi,0 ton_tuyen_duoi ,null HSD_tuyen_duoi  
                      from  (SELECT cs.id, cs.tencoso ten_co_so,lich_su_tiem_2.lich_su_tiem_id
                      FROM vat_tu
                      join vacxin_2 on vacxin_2.vat_tu_id=vat_tu.vat_tu_id
                      join LICH_SU_TIEM_2 on lich_su_tiem_2.vacxin_id=vacxin_2.vacxin_id
                      Join (" + strQueryCoSo + @") cs on cs.COSO_ID=lich_su_tiem_2.co_so_id
                      where vat_tu.is_active = 0 and vat_tu.tcmr = 1 
                      --AND lich_su_tiem_2.loai_dich_vu = 1
                      AND vacxin_2.tcmr = 1
                      and LICH_SU_TIEM_2.is_active = 0
                      and vacxin_2.is_active=0 
                      and vacxin_2.vat_tu_id=:vat_tu_id
                      and LICH_SU_TIEM_2.trang_thai_mui_tiem = 2
                      and lich_su_tiem_2.ngay_tiem >= TO_DATE(:tu_ngay,'dd/mm/yyyy') 
                      and trunc(lich_su_tiem_2.ngay_tiem) <= TO_DATE(:den_ngay,'dd/mm/yyyy') 
                      ) group by ten_co_so,id  ";
            // This branch covers the unit's own stock, taken from warehouses the unit manages.
            // Receipts (loai 1, types 1–3) count up and issues (loai 0, types 4–8) count down.
            // Opening stock counts everything dated before the first of month thang_nam.
            // Closing stock counts everything before the first of the next month. For example,
            // with receipts of 500 and issues of 320 before that cut-off, ton_don_vi is 180.
            sql = sql + @" UNION ALL
                        --tuyến trên
                        SELECT
                            id,
                            ten_co_so,
                            0 doi_tuong_tiem,
                            SUM(CASE
                                WHEN TO_DATE(ngay_giao_dich,'dd/mm/yyyy') < TO_DATE('01/' ||:thang_nam,'dd/mm/yyyy')
                                     AND loai_giao_dich IN(1,2,3) and loai = 1
                                THEN so_luong
                                ELSE 0
                            END - CASE
                                WHEN TO_DATE(ngay_giao_dich,'dd/mm/yyyy') < TO_DATE('01/' ||:thang_nam,'dd/mm/yyyy')
                                     AND loai_giao_dich IN(4,5,6,7,8) and loai = 0
                                THEN so_luong
                                ELSE 0
                            END) ton_cu_don_vi,
                            0 ton_cu_tuyen_duoi,
                            SUM(CASE
                                WHEN TO_DATE(ngay_giao_dich,'dd/mm/yyyy') BETWEEN TO_DATE(:tu_ngay,'dd/mm/yyyy') AND TO_DATE(:den_ngay,'dd/mm/yyyy')
                                     AND loai_giao_dich IN(1,2,3) and loai = 1
                                THEN so_luong
                                ELSE 0
                            END) so_moi_nhan,
                            SUM(CASE
                                WHEN TO_DATE(ngay_giao_dich,'dd/mm/yyyy') BETWEEN TO_DATE(:tu_ngay,'dd/mm/yyyy') AND TO_DATE(:den_ngay,'dd/mm/yyyy')
                                     AND loai_giao_dich IN(4,5,6,7,8) and loai = 0
                                THEN so_luong
                                ELSE 0
                            END) so_moi_xuat,
                            SUM(CASE
                                WHEN TO_DATE(ngay_giao_dich,'dd/mm/yyyy') BETWEEN TO_DATE(:tu_ngay,'dd/mm/yyyy') AND TO_DATE(:den_ngay,'dd/mm/yyyy')
                                     AND loai_giao_dich = 5 and loai = 0
                                THEN so_luong
                                ELSE 0
                            END) so_su_dung,
                            SUM(CASE
                                WHEN TO_DATE(ngay_giao_dich,'dd/mm/yyyy') BETWEEN TO_DATE(:tu_ngay,'dd/mm/yyyy') AND TO_DATE(:den_ngay,'dd/mm/yyyy')
                                     AND loai_giao_dich = 6 and loai = 0
                                THEN so_luong
                                ELSE 0
                            END) huy_don_vi,
                            0 huy_tuyen_duoi,
                            SUM(CASE
                                WHEN TO_DATE(ngay_giao_dich,'dd/mm/yyyy') < add_months(TO_DATE('01/' ||:thang_nam,'dd/mm/yyyy'),1)
                                     AND loai_giao_dich IN(1,2,3) and loai = 1
                                THEN so_luong
                                ELSE 0
                            END - CASE
                                WHEN TO_DATE(ngay_giao_dich,'dd/mm/yyyy') < add_months(TO_DATE('01/' ||:thang_nam,'dd/mm/yyyy'),1)
                                     AND loai_giao_dich IN(4,5,6,7,8) and loai = 0
                                THEN so_luong
                                ELSE 0
                            END) ton_don_vi,
                            MIN(han_dung) hsd_don_vi,
                            0 ton_tuyen_duoi,
                            NULL hsd_tuyen_duoi
                        FROM
                            (
                                --nhập
                                SELECT
                                    cs.id,
                                    cs.tencoso   ten_co_so,
                                    giao_dich.loai_giao_dich,
                                    giao_dich_vat_tu.so_luong,
                                    giao_dich.ngay_giao_dich,
                                    giao_dich_vat_tu.han_dung,
                                    1 loai
                                FROM
                                    vat_tu
                                    JOIN giao_dich_vat_tu ON giao_dich_vat_tu.vat_tu_id = vat_tu.vat_tu_id
                                    JOIN giao_dich ON giao_dich.giao_dich_id = giao_dich_vat_tu.giao_dich_id
                                    JOIN kho ON ( kho.kho_id = giao_dich.kho_nhap)
                                    JOIN (" + strQueryCoSo + @") cs ON cs.coso_id = kho.co_so_quan_ly
                                WHERE
                                    giao_dich.is_active = 0
                                    AND vat_tu.is_active = 0
                                    AND vat_tu.tcmr = 1
                                    AND vat_tu.vat_tu_id =:vat_tu_id
                            
                                    union all
                            
                                --xuất
                                SELECT
                                    cs.id,
                                    cs.tencoso   ten_co_so,
                                    giao_dich.loai_giao_dich,
                                    giao_dich_vat_tu.so_luong,
                                    giao_dich.ngay_giao_dich,
                                    giao_dich_vat_tu.han_dung,
                                    0 loai
                                FROM
                                    vat_tu
                                    JOIN giao_dich_vat_tu ON giao_dich_vat_tu.vat_tu_id = vat_tu.vat_tu_id
                                    JOIN giao_dich ON giao_dich.giao_dich_id = giao_dich_vat_tu.giao_dich_id
                                    JOIN kho ON ( kho.kho_id = giao_dich.kho_xuat )
                                    JOIN (" + strQueryCoSo + @") cs ON cs.coso_id = kho.co_so_quan_ly
                                WHERE
                                    giao_dich.is_active = 0
                                    AND vat_tu.is_active = 0
                                    AND vat_tu.tcmr = 1
                                    AND vat_tu.vat_tu_id =:vat_tu_id
                            )
                        GROUP BY
                            ten_co_so,
                            id
                        ";
            // Third branch: stock held one tier down. Facility a is included when its coso_id_cha
            // is a facility in the location subquery and its own location column equals that
            // parent's ID. The column is xa_id for CAP_ID 3, huyen_id for 2, and tinh_id
            // otherwise. For example, at CAP_ID 2, a child of a district-D facility whose huyen_id
            // is D is reported under D. Receipts and issues follow the same rules as the own-unit
            // branch. Only opening stock, disposals (type 6), closing stock and the earliest
            // expiry are filled in. DISTINCT keeps each (child facility, location) pair once, so
            // the join cannot multiply its transactions.
            sql = sql + @" UNION ALL
                    --tuyến dưới
                        SELECT
                            id,
                            ten_co_so,
                            0 doi_tuong_tiem,
                            0 ton_cu_don_vi,
                            SUM(CASE
                                WHEN TO_DATE(ngay_giao_dich,'dd/mm/yyyy') < TO_DATE('01/' ||:thang_nam,'dd/mm/yyyy')
                                     AND loai_giao_dich IN(1,2,3) and loai = 1
                                THEN so_luong
                                ELSE 0
                            END - CASE
                                WHEN TO_DATE(ngay_giao_dich,'dd/mm/yyyy') < TO_DATE('01/' ||:thang_nam,'dd/mm/yyyy')
                                     AND loai_giao_dich IN(4,5,6,7,8) and loai = 0
                                THEN so_luong
                                ELSE 0
                            END) ton_cu_tuyen_duoi,
                            0 so_moi_nhan,
                            0 so_moi_xuat,
                            0 so_su_dung,
                            0 huy_don_vi,
                            SUM(CASE
                                WHEN TO_DATE(ngay_giao_dich,'dd/mm/yyyy') BETWEEN TO_DATE(:tu_ngay,'dd/mm/yyyy') AND TO_DATE(:den_ngay,'dd/mm/yyyy')
                                     AND loai_giao_dich = 6 and loai = 0
                                THEN so_luong
                                ELSE 0
                            END) huy_tuyen_duoi,
                            0 ton_don_vi,
                            NULL hsd_don_vi,
                            SUM(CASE
                                WHEN TO_DATE(ngay_giao_dich,'dd/mm/yyyy') < add_months(TO_DATE('01/' ||:thang_nam,'dd/mm/yyyy'),1)
                                     AND loai_giao_dich IN(1,2,3) and loai = 1
                                THEN so_luong
                                ELSE 0
                            END - CASE
                                WHEN TO_DATE(ngay_giao_dich,'dd/mm/yyyy') < add_months(TO_DATE('01/' ||:thang_nam,'dd/mm/yyyy'),1)
                                     AND loai_giao_dich IN(4,5,6,7,8) and loai = 0
                                THEN so_luong
                                ELSE 0
                            END) ton_tuyen_duoi,
                            MIN(han_dung) hsd_tuyen_duoi
                        FROM
                            (
                                --nhập
                                SELECT
                                    cs.id,
                                    cs.tencoso   ten_co_so,
                                    giao_dich.loai_giao_dich,
                                    giao_dich_vat_tu.so_luong,
                                    giao_dich.ngay_giao_dich,
                                    giao_dich_vat_tu.han_dung,
                                    1 loai
                                FROM
                                    vat_tu
                                    JOIN giao_dich_vat_tu ON giao_dich_vat_tu.vat_tu_id = vat_tu.vat_tu_id
                                    JOIN giao_dich ON giao_dich.giao_dich_id = giao_dich_vat_tu.giao_dich_id
                                    JOIN kho ON ( kho.kho_id = giao_dich.kho_nhap)
                                    JOIN (
                                        SELECT DISTINCT
                                            a.coso_id,
                                            b.tencoso,
                                            b.id
                                        FROM cosotiemchung a
                                            JOIN ( " + strQueryCoSo + @" ) b ON b.coso_id = a.coso_id_cha
                                                   AND a." + (SearchParam.CAP_ID == 3 ? "xa_id" : SearchParam.CAP_ID == 2 ? "huyen_id" : "tinh_id") + @" = b.id
                                        WHERE
                                            a.is_active = 0
                                    ) cs ON cs.coso_id = kho.co_so_quan_ly
                                WHERE
                                    giao_dich.is_active = 0
                                    AND vat_tu.is_active = 0
                                    AND vat_tu.tcmr = 1
                                    AND vat_tu.vat_tu_id =:vat_tu_id
                            
                                    union all
                            
                                    --xuất
                                    SELECT
                                    cs.id,
                                    cs.tencoso   ten_co_so,
                                    giao_dich.loai_giao_dich,
                                    giao_dich_vat_tu.so_luong,
                                    giao_dich.ngay_giao_dich,
                                    giao_dich_vat_tu.han_dung,
                                    0 loai
                                FROM
                                    vat_tu
                                    JOIN giao_dich_vat_tu ON giao_dich_vat_tu.vat_tu_id = vat_tu.vat_tu_id
                                    JOIN giao_dich ON giao_dich.giao_dich_id = giao_dich_vat_tu.giao_dich_id
                                    JOIN kho ON ( kho.kho_id = giao_dich.kho_xuat )
                                    JOIN (
                                        SELECT DISTINCT
                                            a.coso_id,
                                            b.tencoso,
                                            b.id
                                        FROM cosotiemchung a
                                            JOIN ( " + strQueryCoSo + @" ) b ON b.coso_id = a.coso_id_cha
                                                   AND a." + (SearchParam.CAP_ID == 3 ? "xa_id" : SearchParam.CAP_ID == 2 ? "huyen_id" : "tinh_id") + @" = b.id
                                        WHERE
                                            a.is_active = 0
                                    ) cs ON cs.coso_id = kho.co_so_quan_ly
                                WHERE
                                    giao_dich.is_active = 0
                                    AND vat_tu.is_active = 0
                                    AND vat_tu.tcmr = 1
                                    AND vat_tu.vat_tu_id =:vat_tu_id
                            )
                        GROUP BY
                            ten_co_so,
                            id";
            // Wraps the three branches. The inner GROUP BY adds their rows per location, so each
            // location ends up with a single row holding doses, own stock and lower-tier stock
            // together. Expiry is the earliest han_dung across all of that location's rows,
            // whatever the transaction date or remaining quantity, formatted as a dd/mm/yyyy
            // string. The LEFT JOIN from BuildQueryAllLocations keeps locations with no matching
            // data. nvl2(x, x, 0) turns their null sums into 0, while the two expiry columns stay
            // null.
            sql = @"SELECT
                        alllocation.locationid       AS id,
                        alllocation.ten_dia_phuong   AS ten_co_so,
                        nvl2(data2.doi_tuong_tiem,data2.doi_tuong_tiem,0) AS doi_tuong_tiem,
                        nvl2(data2.ton_cu_don_vi,data2.ton_cu_don_vi,0) AS ton_cu_don_vi,
                        nvl2(data2.ton_cu_tuyen_duoi,data2.ton_cu_tuyen_duoi,0) AS ton_cu_tuyen_duoi,
                        nvl2(data2.so_moi_nhan,data2.so_moi_nhan,0) AS so_moi_nhan,
                        nvl2(data2.so_moi_xuat,data2.so_moi_xuat,0) AS so_moi_xuat,
                        nvl2(data2.so_su_dung,data2.so_su_dung,0) AS so_su_dung,
                        nvl2(data2.huy_don_vi,data2.huy_don_vi,0) AS huy_don_vi,
                        nvl2(data2.huy_tuyen_duoi,data2.huy_tuyen_duoi,0) AS huy_tuyen_duoi,
                        nvl2(data2.ton_don_vi,data2.ton_don_vi,0) AS ton_don_vi,
                        hsd_don_vi,
                        nvl2(data2.ton_tuyen_duoi,data2.ton_tuyen_duoi,0) AS ton_tuyen_duoi,
                        hsd_tuyen_duoi
                    FROM
                        ( Select " + this.BuildQueryAllLocations(SearchParam) + @") alllocation
                        LEFT JOIN (SELECT
                                     id,
                                     ten_co_so,
                                     SUM(doi_tuong_tiem) doi_tuong_tiem,
                                     SUM(ton_cu_don_vi) ton_cu_don_vi,
                                     SUM(ton_cu_tuyen_duoi) ton_cu_tuyen_duoi,
                                     SUM(so_moi_nhan) so_moi_nhan,
                                     SUM(so_moi_xuat) so_moi_xuat,
                                     SUM(so_su_dung) so_su_dung,
                                     SUM(huy_don_vi) huy_don_vi,
                                     SUM(huy_tuyen_duoi) huy_tuyen_duoi,
                                     SUM(ton_don_vi) ton_don_vi,
                                     TO_CHAR(MIN(hsd_don_vi),'dd/mm/yyyy') hsd_don_vi,
                                     SUM(ton_tuyen_duoi) ton_tuyen_duoi,
                                     TO_CHAR(MIN(hsd_tuyen_duoi),'dd/mm/yyyy') hsd_tuyen_duoi
                                     FROM  (" + sql + @")  GROUP BY ten_co_so, id order by id
                        ) data2 ON data2.id = alllocation.locationid";

            // Dapper binds each named value to the matching :name placeholder. The location
            // subquery is embedded up to five times, so one value per name serves every copy. All
            // three location IDs are added whatever CAP_ID is; the chosen subquery only reads the
            // ones it names.
            DynamicParameters param = new DynamicParameters();
            param.Add("tu_ngay", SearchParam.TU_NGAY);
            param.Add("den_ngay", SearchParam.TOI_NGAY);
            param.Add("thang_nam", SearchParam.THANG_NAM);
            param.Add("vat_tu_id", SearchParam.VAT_TU_ID);
            param.Add("P_TINH_ID", SearchParam.TINH_ID);
            param.Add("P_HUYEN_ID", SearchParam.HUYEN_ID);
            param.Add("P_VUNG_MIEN_ID", SearchParam.VUNG_MIEN_ID);
            // PARENTID is bound only when CAP_ID is above 0, using the value from
            // BuildQueryGetParentId. No literal SQL in this method names :PARENTID, so only the
            // text returned by BuildQueryAllLocations can reference it.
            if (SearchParam.CAP_ID > 0)
            {
                param.Add("PARENTID", BuildQueryGetParentId(SearchParam));
            }
            // The list starts empty, but the catch below always rethrows, so callers never get
            // this empty list in place of a failed query.
            List<BaoCaoSuDungVacXinVatTuTungLoai> listResult = new List<BaoCaoSuDungVacXinVatTuTungLoai>();
            try
            {
                // Runs the assembled text through the inherited Query method with CommandType.Text
                // and a 60 in the argument list. ToList materializes every mapped row before the
                // method returns.
                listResult = Query<BaoCaoSuDungVacXinVatTuTungLoai>(sql, param, null, true, 60, CommandType.Text).ToList();
            }
            catch (Exception ex)
            {
                // Any exception, not only a timeout, is written to the console with this message.
                // The bare throw then rethrows it with its original stack trace intact.
                Console.WriteLine("Got expected SqlException due to command timeout ");
                Console.WriteLine(ex);
                throw;
            }
            // Holds one element per row from the location list, including locations whose report
            // values are all zero.
            return listResult;
        }
    }
}
