/*
 * Builds the vaccine and supply usage report for one region or, when no region is chosen, for the
 * stores below a facility. One Oracle query, run through Query, gives one row per item with doses
 * given and the earliest expiry dates at three facility levels, and those rows become the result
 * list. Stock movement totals from the search index come back as six lists read by position and
 * are added to or taken from the rows, matched by item name: period receipts and issues, an
 * opening balance up to the day before TU_NGAY, the regional balance, and provincial and district
 * balances up to the end of the period. Before each search-index call, SQL finds the stores for
 * that level. The steps must run in this order, because the regional balance formula reads fields
 * that the earlier loops fill.
 */
using Business.Business;
using Business.DTO.WebForm;
using Business.CommonBusiness.Elasticsearch;
using Dapper;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Business.CommonBusiness
{
    /// <summary>
    /// Report logic for vaccine and supply usage, built on GenericBussiness so it can use its Query
    /// helper.
    /// </summary>
    public partial class BaoCaoBusiness : GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>
    {

        /// <summary>
        /// Builds one report row per vaccine or supply item. Database figures (doses given and
        /// earliest expiry dates) are merged with stock movements from the search index. A
        /// VUNG_MIEN_ID of 0 means no single region is selected: stores are then found below
        /// CO_SO_ID rather than through KHO_ID.
        /// </summary>
        public List<DTO.WebForm.BaoCaoSuDungVacXinVatTu> LayDuLieuBaoCaoSuDungVacXinVatTuKhuVucElasticSearch(BaoCaoSearchBO SearchParam)
        {
            //Bắt đầu tính toán dữ liệu
            #region Query dữ liệu
            string query = "";

            // A dose counts only for items with loai_vat_tu_id = 1, an injection history row, and
            // trang_thai_mui_tiem = 2, within the region's facilities. tu_ngay and den_ngay must
            // be in dd/mm/yyyy form.
            query = @"SELECT
                        ten_vat_tu,
                        SUM(CASE
                            WHEN loai_vat_tu_id = 1
                                AND lich_su_tiem_id > 0 THEN 1
                            ELSE 0
                        END) doi_tuong_tiem,
                        NULL hsd_khu_vuc,
                        NULL hsd_tuyen_tinh,
                        NULL hsd_tuyen_huyen,
                        loai_vat_tu_id,
                        stt_tcmr
                    FROM
                        (
                            SELECT
                                vt.ten_vat_tu,
                                lst.lich_su_tiem_id,
                                vt.stt_tcmr,
                                vt.loai_vat_tu_id
                            FROM
                                vat_tu vt
                                JOIN vacxin_2 vc ON vc.vat_tu_id = vt.vat_tu_id
                                JOIN lich_su_tiem_2 lst ON lst.vacxin_id = vc.vacxin_id
                            WHERE
                                vt.is_active = 0
                                AND vt.tcmr = 1
                             --   AND lst.loai_dich_vu = 1
                                AND lst.is_active = 0
                                AND vc.is_active = 0
                                AND lst.trang_thai_mui_tiem = 2
                                AND lst.co_so_id IN (
                                    SELECT coso_id
                                    FROM cosotiemchung
                                    WHERE
                                        is_active = 0
                                        AND (:vung_mien_id is null or vung_mien_id =:vung_mien_id)
                                )
                                AND lst.ngay_tiem >= TO_DATE(:tu_ngay,'dd/mm/yyyy')
                                AND trunc(lst.ngay_tiem) <= TO_DATE(:den_ngay,'dd/mm/yyyy')
                        )
                    GROUP BY
                        ten_vat_tu,
                        stt_tcmr,
                        loai_vat_tu_id  ";
            // Receipts into and issues out of regional stores (hinhthuc = 1) add no figures here.
            // They make sure every item with stock movement has a row, even without doses given in
            // the period.
            query += @" UNION ALL
                            --tồn kho và sử dụng
                            SELECT
                                  ten_vat_tu,
                                  0 doi_tuong_tiem,
                                  NULL hsd_khu_vuc,
                                  NULL hsd_tuyen_tinh,
                                  NULL hsd_tuyen_huyen,
                                  loai_vat_tu_id,
                                  stt_tcmr
                              FROM
                                  (
                                         --nhập (loai = 1)
                                      SELECT
                                          vt.ten_vat_tu,
                                          gd.giao_dich_id,
                                          gd.loai_giao_dich,
                                          gdvt.giao_dich_vat_tu_id,
                                          gdvt.so_luong,
                                          vt.stt_tcmr,
                                          vt.loai_vat_tu_id,
                                          gd.ngay_giao_dich,
                                          1 loai
                                      FROM
                                          vat_tu vt
                                          JOIN giao_dich_vat_tu gdvt ON gdvt.vat_tu_id = vt.vat_tu_id
                                          JOIN giao_dich gd ON gd.giao_dich_id = gdvt.giao_dich_id
                                          JOIN kho ON ( kho.kho_id = gd.kho_nhap )
                                      WHERE
                                          gd.is_active = 0
                                          AND vt.is_active = 0
                                          AND vt.tcmr = 1
                                          AND kho.co_so_quan_ly IN (
                                              SELECT DISTINCT
                                                  cstc.coso_id
                                              FROM
                                                  cosotiemchung cstc
                                              WHERE is_active = 0
                                                  AND cstc.hinhthuc = 1
                                                    AND (:vung_mien_id is null or vung_mien_id =:vung_mien_id)
                                          )
                                      UNION ALL
                            
                                            --xuất(loai = 0)
                                      SELECT
                                          vt.ten_vat_tu,
                                          gd.giao_dich_id,
                                          gd.loai_giao_dich,
                                          gdvt.giao_dich_vat_tu_id,
                                          gdvt.so_luong,
                                          vt.stt_tcmr,
                                          vt.loai_vat_tu_id,
                                          gd.ngay_giao_dich,
                                          0 loai
                                      FROM
                                          vat_tu vt
                                          JOIN giao_dich_vat_tu gdvt ON gdvt.vat_tu_id = vt.vat_tu_id
                                          JOIN giao_dich gd ON gd.giao_dich_id = gdvt.giao_dich_id
                                          JOIN kho ON ( kho.kho_id = gd.kho_xuat )
                                      WHERE
                                          gd.is_active = 0
                                          AND vt.is_active = 0
                                          AND vt.tcmr = 1
                                          AND kho.co_so_quan_ly IN (
                                              SELECT DISTINCT
                                                  cstc.coso_id
                                              FROM
                                                  cosotiemchung cstc
                                              WHERE is_active = 0
                                                  AND cstc.hinhthuc = 1
                                                  AND (:vung_mien_id is null or vung_mien_id =:vung_mien_id)
                                          )
                                  )
                              GROUP BY
                                  ten_vat_tu,
                                  stt_tcmr,
                                  loai_vat_tu_id ";
            // Destroyed transactions (loai_giao_dich = 6) in the period only contribute item
            // names; their amounts come from the search index.
            query += @" UNION ALL
                            --hủy nguyên lọ
                             SELECT
                                 ten_vat_tu,
                                 0 doi_tuong_tiem,
                                 NULL hsd_khu_vuc,
                                 NULL hsd_tuyen_tinh,
                                 NULL hsd_tuyen_huyen,
                                 loai_vat_tu_id,
                                 stt_tcmr
                             FROM
                                 (
                                     SELECT
                                         vt.ten_vat_tu,
                                         gd.giao_dich_id,
                                         gd.loai_giao_dich,
                                         gdvt.giao_dich_vat_tu_id,
                                         gdvt.so_luong,
                                         kho.co_so_quan_ly,
                                         vt.stt_tcmr,
                                         vt.loai_vat_tu_id
                                     FROM
                                         vat_tu vt
                                         JOIN giao_dich_vat_tu gdvt ON gdvt.vat_tu_id = vt.vat_tu_id
                                         JOIN giao_dich gd ON gd.giao_dich_id = gdvt.giao_dich_id
                                         --JOIN kho ON ( kho.kho_id = gd.kho_nhap OR kho.kho_id = gd.kho_xuat )
                                         JOIN kho ON ( kho.kho_id = gd.kho_xuat )
                                     WHERE
                                         gd.is_active = 0
                                         AND vt.is_active = 0
                                         AND vt.tcmr = 1
                                         AND gd.ngay_giao_dich BETWEEN TO_DATE(:tu_ngay,'dd/mm/yyyy') AND TO_DATE(:den_ngay,'dd/mm/yyyy')
                                         AND gd.loai_giao_dich = 6
                                 )
                             GROUP BY
                                 ten_vat_tu,
                                 stt_tcmr,
                                 loai_vat_tu_id  ";

            // Gives the earliest expiry date received at regional, provincial (child) and district
            // (grandchild) facilities. It covers transactions before the first day of the month
            // after thang_nam, which must be in mm/yyyy form. Only receipts (loai = 1) feed the
            // MIN; issue rows give NULL.
            query += @" UNION ALL
                                --số hiện còn
                             SELECT
                                 ten_vat_tu,
                                 0 doi_tuong_tiem,
                                 MIN(CASE
                                     WHEN co_so_quan_ly IN(
                                         SELECT DISTINCT
                                             cstc.coso_id
                                         FROM cosotiemchung cstc
                                         WHERE is_active = 0
                                             AND cstc.hinhthuc = 1
                                               AND (:vung_mien_id is null or vung_mien_id =:vung_mien_id)
                                     )
                                        AND loai = 1
                                     THEN han_dung
                                     ELSE NULL
                                 END) hsd_khu_vuc,
                                 MIN(CASE
                                     WHEN co_so_quan_ly IN(
                                         SELECT cstc.coso_id
                                         FROM cosotiemchung cstc
                                         WHERE is_active = 0
                                             AND coso_id_cha IN(
                                                 SELECT DISTINCT
                                                     cstc.coso_id
                                                 FROM cosotiemchung cstc
                                                 WHERE is_active = 0
                                                     AND cstc.hinhthuc = 1
                                                       AND (:vung_mien_id is null or vung_mien_id =:vung_mien_id)) ) 
                                          AND loai = 1
                                     THEN han_dung
                                     ELSE NULL
                                 END) hsd_tuyen_tinh,
                                 MIN(CASE
                                     WHEN co_so_quan_ly IN(
                                         SELECT cosotiemchung.coso_id
                                         FROM cosotiemchung
                                         WHERE is_active = 0
                                             AND coso_id_cha IN(
                                                 SELECT cstc.coso_id
                                                 FROM cosotiemchung cstc
                                                 WHERE is_active = 0
                                                     AND coso_id_cha IN(
                                                         SELECT DISTINCT
                                                             cstc.coso_id
                                                         FROM cosotiemchung cstc
                                                         WHERE is_active = 0
                                                             AND cstc.hinhthuc = 1
                                                               AND (:vung_mien_id is null or vung_mien_id =:vung_mien_id))))
                                        AND loai = 1
                                     THEN han_dung
                                     ELSE NULL
                                 END) hsd_tuyen_huyen,
                                 loai_vat_tu_id,
                                 stt_tcmr
                             FROM
                                 ( 
                                 --nhập (loai = 1)
                                 SELECT
                                         vt.ten_vat_tu,
                                         gd.giao_dich_id,
                                         gd.loai_giao_dich,
                                         gdvt.giao_dich_vat_tu_id,
                                         gdvt.so_luong,
                                         gdvt.han_dung,
                                         kho.co_so_quan_ly,
                                         vt.stt_tcmr,
                                         vt.loai_vat_tu_id,
                                         1 loai
                                     FROM
                                         vat_tu vt
                                         JOIN giao_dich_vat_tu gdvt ON gdvt.vat_tu_id = vt.vat_tu_id
                                         JOIN giao_dich gd ON gd.giao_dich_id = gdvt.giao_dich_id
                                         JOIN kho ON (kho.kho_id = gd.kho_nhap)
                                     WHERE
                                         gd.is_active = 0
                                         AND vt.is_active = 0
                                         AND vt.tcmr = 1
                                         AND gd.ngay_giao_dich < ( add_months(TO_DATE('01/' ||:thang_nam,'dd/mm/yyyy'),1) )
                     
                                        union all
                
                                    --xuất
                                    SELECT
                                         vt.ten_vat_tu,
                                         gd.giao_dich_id,
                                         gd.loai_giao_dich,
                                         gdvt.giao_dich_vat_tu_id,
                                         gdvt.so_luong,
                                         gdvt.han_dung,
                                         kho.co_so_quan_ly,
                                         vt.stt_tcmr,
                                         vt.loai_vat_tu_id,
                                         0 loai
                                     FROM
                                         vat_tu vt
                                         JOIN giao_dich_vat_tu gdvt ON gdvt.vat_tu_id = vt.vat_tu_id
                                         JOIN giao_dich gd ON gd.giao_dich_id = gdvt.giao_dich_id
                                         JOIN kho ON ( kho.kho_id = gd.kho_xuat )
                                     WHERE
                                         gd.is_active = 0
                                         AND vt.is_active = 0
                                         AND vt.tcmr = 1
                                         AND gd.ngay_giao_dich < ( add_months(TO_DATE('01/' ||:thang_nam,'dd/mm/yyyy'),1) )
                                 )
                             GROUP BY
                                 ten_vat_tu,
                                 stt_tcmr,
                                 loai_vat_tu_id  ";
            #endregion

            //Báo cáo gốc 
            query = @"SELECT
                         ten_vat_tu,
                         SUM(doi_tuong_tiem) doi_tuong_tiem,
                         
                         TO_CHAR(MIN(hsd_khu_vuc),'dd/MM/yyyy') hsd_khu_vuc,
                        
                         TO_CHAR(MIN(hsd_tuyen_tinh),'dd/MM/yyyy') hsd_tuyen_tinh,
                         
                         TO_CHAR(MIN(hsd_tuyen_huyen),'dd/MM/yyyy') hsd_tuyen_huyen,
                         loai_vat_tu_id,
                         stt_tcmr
                     FROM
                         (" + query
                         + @" )
                             GROUP BY
                                 ten_vat_tu,
                                 stt_tcmr,
                                 loai_vat_tu_id
                             ORDER BY
                                 stt_tcmr";
            // danh sách vật tư
            #region
            DynamicParameters param = new DynamicParameters();
            // tu_ngay and den_ngay are bound as the raw strings, and Oracle converts them with
            // TO_DATE. TU_NGAY is also read by DateTime.Parse further down, so the same string has
            // to parse both as dd/mm/yyyy and in the current culture.
            param.Add("tu_ngay", SearchParam.TU_NGAY);
            // The dose count compares trunc(ngay_tiem) with den_ngay, so injections at any time on
            // that last day are counted.
            param.Add("den_ngay", SearchParam.TOI_NGAY);
            // A null region makes every ":vung_mien_id is null" test true, so all regions are
            // included.
            if (SearchParam.VUNG_MIEN_ID != 0)
            {
                // The region ID is bound as given and filters every facility subquery that tests
                // vung_mien_id.
                param.Add("vung_mien_id", SearchParam.VUNG_MIEN_ID);
               
            }
            else
            {
                // This branch also changes how stores are found for the search-index figures: the
                // later checks on VUNG_MIEN_ID switch from KHO_ID to CO_SO_ID.
                param.Add("vung_mien_id", null);
            }
            // thang_nam is bound for the expiry part of the query, which is limited by month
            // rather than by tu_ngay and den_ngay.
            param.Add("thang_nam", SearchParam.THANG_NAM);
            // These rows fix the set of items in the report. Every later figure is written into
            // one of them by name, and no row is added or removed after the query.
            List<BaoCaoSuDungVacXinVatTu> SuDungVacXinVatTu = new List<BaoCaoSuDungVacXinVatTu>();
            try
            {
                // If the query fails, the error is printed and passed on to the caller.
                SuDungVacXinVatTu = Query<BaoCaoSuDungVacXinVatTu>(query, param).ToList();
            }
            catch (Exception e)
            {
                // The same fixed text is written for any exception type, and the exception itself
                // follows it.
                Console.WriteLine("Got expected SqlException due to command timeout ");
                Console.WriteLine(e);
                // A bare throw keeps the original stack trace, and no partial report is returned
                // when the query fails.
                throw;
            }



            // The position of each list in the search result decides its meaning. 0 is received, 1
            // is issued, 2 is used, 3 is destroyed, and 4 and 5 are subtracted straight from the
            // regional balance further down. The loops below depend on this order.
            List<List<ResultLine>> LstsolieuTraVe = new List<List<ResultLine>>();
            //số mới nhạn
            if (SearchParam.VUNG_MIEN_ID != 0)
            {
                // With a region selected, the period figures come from
                // LayDuLieuBaoCaoSuDungVacXinVatTuElastic with the full search parameters. The
                // loops below read its result by the same positions as the merged method's six
                // lists.
                LstsolieuTraVe = LayDuLieuBaoCaoSuDungVacXinVatTuElastic(SearchParam);
            }
            else
            {
                // Without a region, the stores used are those of the child facilities of CO_SO_ID.
                DynamicParameters param2 = new DynamicParameters();
                // This reaches only one level down: stores owned by facilities whose parent is
                // CO_SO_ID. Stores owned by CO_SO_ID itself do not match COSO_ID_CHA = :cosoId and
                // are left out.
                string query2 = "SELECT k.KHO_ID From KHO k  INNER JOIN COSOTIEMCHUNG cs on k.CO_SO_QUAN_LY = cs.COSO_ID where cs.COSO_ID_CHA = :cosoId";
                // On this path CO_SO_ID decides the stores, and KHO_ID plays no part.
                param2.Add("cosoId", SearchParam.CO_SO_ID);

                // If no stores are found, the merged method matches no documents, so all six lists
                // come back empty and the period fields keep their defaults.
                List<string> listKhoId = this.Query<string>(query2, param2).ToList();
                // số tồn 
                LstsolieuTraVe = LayDuLieuBaoCaoSuDungVacXinVatTuElasticGop(SearchParam, listKhoId);
            }

            
            // param3 carries only KHO_ID and the day before the period, so the opening balance
            // counts every movement up to that day.
            BaoCaoSearchBO param3 = new BaoCaoSearchBO();
            // param4 is built here, but it is only used later for the provincial and district
            // balances.
            BaoCaoSearchBO param4 = new BaoCaoSearchBO();
            #region
            // Only TOI_NGAY is copied into param4. Its region, facility and store fields are not
            // copied.
            param4.TOI_NGAY = SearchParam.TOI_NGAY;
            // param3 gets KHO_ID but not VUNG_MIEN_ID or CO_SO_ID. On the no-region path the store
            // list is passed in separately, so KHO_ID does not pick the stores there.
            param3.KHO_ID = SearchParam.KHO_ID;
            // The opening balance is taken as of the day before TU_NGAY. DateTime.Parse and
            // ToShortDateString both use the current culture, so the string written to TOI_NGAY
            // follows that culture's date format.
            DateTime beforstDate = DateTime.Parse(SearchParam.TU_NGAY);
            // TU_NGAY is required here. A null throws ArgumentNullException, and text the current
            // culture cannot read throws FormatException, both before any opening-balance search
            // runs.
            DateTime forstDate = beforstDate.AddDays(-1);
            // For example, a TU_NGAY on the first of a month gives the last day of the month
            // before, written as a short date in the current culture.
            string forstDateString = forstDate.ToShortDateString();
            // The merged method parses this back and adds one day, so its upper bound becomes
            // TU_NGAY at midnight, exclusive. Movements dated on TU_NGAY itself therefore go to
            // the period figures and not to the opening balance.
            param3.TOI_NGAY = forstDateString;
            #endregion
            //số tồn khu vực
            List<List<ResultLine>> LstsolieuTraVe1 = new List<List<ResultLine>>();
            // This uses the same region switch as the period figures, so both sets of lists come
            // from the same kind of source.
            if (SearchParam.VUNG_MIEN_ID != 0)
            {
                // The opening balance on this path is searched with param3 alone, which carries
                // KHO_ID and the cut-off date but no region.
                LstsolieuTraVe1 = LayDuLieuBaoCaoSuDungVacXinVatTuElastic(param3);
            }
            else
            {
                // This uses the same store lookup as the received/issued figures, so both cover
                // the same stores.
                DynamicParameters param5 = new DynamicParameters();
                string query5 = "SELECT k.KHO_ID From KHO k  INNER JOIN COSOTIEMCHUNG cs on k.CO_SO_QUAN_LY = cs.COSO_ID where cs.COSO_ID_CHA = :cosoId";
                param5.Add("cosoId", SearchParam.CO_SO_ID);

                List<string> listKhoId = this.Query<string>(query5, param5).ToList();
                // số tồn 
                LstsolieuTraVe1 = LayDuLieuBaoCaoSuDungVacXinVatTuElasticGop(param3, listKhoId);
            }
            
            // temp holds the position of the current list. Each list's meaning comes from this
            // position, not from anything stored in the list.
            int temp = 0;

            // Positions 4 and 5 have no branch in this loop, so their lists pass through here
            // without effect.
            foreach (List<ResultLine> item in LstsolieuTraVe)
            {
                // Position 0 holds receipts, which are added to so_moi_nhan.
                if (temp == 0)
                { 
                    // Entries whose names differ only in case or spaces, for example from two item
                    // IDs with one name, land on the same row and add up.
                    foreach (var item2 in item)
                    {
                        // Each search-index bucket is matched to a report row by name, ignoring
                        // case and spaces. Every bucket name must match a row returned by the SQL
                        // query. That is why every union branch emits item names even when its
                        // counts are zero.
                        int index = SuDungVacXinVatTu.FindIndex(item1 => item1.ten_vat_tu.ToUpper().Replace(" ", "") == item2.Name.ToUpper().Replace(" ", ""));
                        // FindIndex gives -1 when no row matches, and indexing with -1 throws
                        // ArgumentOutOfRangeException, which ends the whole report. If two rows
                        // normalise to the same name, only the first is updated.
                        SuDungVacXinVatTu[index].so_moi_nhan = SuDungVacXinVatTu[index].so_moi_nhan + (long)item2.Value;
                    }
                }
                // Position 1 holds issues, which are added to so_moi_xuat.
                if (temp == 1)
                {
                    // On the no-region path this is the type 4 bucket.
                    foreach (var item2 in item)
                    {
                        int index = SuDungVacXinVatTu.FindIndex(item1 => item1.ten_vat_tu.ToUpper().Replace(" ", "") == item2.Name.ToUpper().Replace(" ", ""));
                        // so_moi_xuat gathers three lists: this one, used and destroyed. For
                        // example, issues of 30, used 20 and destroyed 5 give 55.
                        SuDungVacXinVatTu[index].so_moi_xuat = SuDungVacXinVatTu[index].so_moi_xuat + (long)item2.Value;
                    }
                }
                if (temp == 2)
                {
                    // On the no-region path, position 2 is the type 5 bucket.
                    foreach (var item2 in item)
                    {
                        int index = SuDungVacXinVatTu.FindIndex(item1 => item1.ten_vat_tu.ToUpper().Replace(" ", "") == item2.Name.ToUpper().Replace(" ", ""));
                        // Used stock also leaves the store, so it is counted in so_moi_xuat as
                        // well as in so_su_dung.
                        SuDungVacXinVatTu[index].so_su_dung = SuDungVacXinVatTu[index].so_su_dung + (long)item2.Value;
                        SuDungVacXinVatTu[index].so_moi_xuat = SuDungVacXinVatTu[index].so_moi_xuat + (long)item2.Value;
                    }
                }
                if (temp == 3)
                {
                    // On the no-region path, position 3 is the type 6 bucket.
                    foreach (var item2 in item)
                    {
                        int index = SuDungVacXinVatTu.FindIndex(item1 => item1.ten_vat_tu.ToUpper().Replace(" ", "") == item2.Name.ToUpper().Replace(" ", ""));
                        // Destroyed stock also leaves the store, so it is counted in so_moi_xuat
                        // as well as in huy_kho_don_vi.
                        SuDungVacXinVatTu[index].huy_kho_don_vi = SuDungVacXinVatTu[index].huy_kho_don_vi + (long)item2.Value;
                        SuDungVacXinVatTu[index].so_moi_xuat = SuDungVacXinVatTu[index].so_moi_xuat + (long)item2.Value;
                    }
                }
                
                // temp goes up once per list, empty or not, so an empty bucket keeps the later
                // lists in their places.
                temp++;
            }

            // temp1 walks the opening-balance lists by position in the same way.
            int temp1 = 0;

            // For the opening balance, list 0 (received) adds and lists 1 to 5 subtract. The
            // result is the net stock up to the day before the period starts.
            foreach (List<ResultLine> item in LstsolieuTraVe1)
            {
                // Receipts before TU_NGAY raise ton_thang_truoc. The SQL selects none of the
                // movement fields, so they start from the model's own defaults.
                if (temp1 == 0)
                {
                    foreach (var item2 in item)
                    {
                        int index = SuDungVacXinVatTu.FindIndex(item1 => item1.ten_vat_tu.ToUpper().Replace(" ", "") == item2.Name.ToUpper().Replace(" ", ""));
                        // For example, receipts of 200, then totals of 50, 30, 10, 5 and 5 in
                        // lists 1 to 5, leave ton_thang_truoc at 100.
                        SuDungVacXinVatTu[index].ton_thang_truoc = SuDungVacXinVatTu[index].ton_thang_truoc + (long)item2.Value;
                    }
                }
                // Lists 1 to 5 each lower the opening balance. Unlike the period loop, positions 4
                // and 5 are used here.
                if (temp1 == 1)
                {
                    foreach (var item2 in item)
                    {
                        int index = SuDungVacXinVatTu.FindIndex(item1 => item1.ten_vat_tu.ToUpper().Replace(" ", "") == item2.Name.ToUpper().Replace(" ", ""));
                        // The cast to long drops any fractional part of Value before it is
                        // subtracted.
                        SuDungVacXinVatTu[index].ton_thang_truoc = SuDungVacXinVatTu[index].ton_thang_truoc - (long)item2.Value;
                    }
                }
                // Position 2 lowers the opening balance by stock used before TU_NGAY.
                if (temp1 == 2)
                {
                    foreach (var item2 in item)
                    {
                        int index = SuDungVacXinVatTu.FindIndex(item1 => item1.ten_vat_tu.ToUpper().Replace(" ", "") == item2.Name.ToUpper().Replace(" ", ""));
                        SuDungVacXinVatTu[index].ton_thang_truoc = SuDungVacXinVatTu[index].ton_thang_truoc - (long)item2.Value;
                    }
                }
                if (temp1 == 3)
                {
                    foreach (var item2 in item)
                    {
                        int index = SuDungVacXinVatTu.FindIndex(item1 => item1.ten_vat_tu.ToUpper().Replace(" ", "") == item2.Name.ToUpper().Replace(" ", ""));
                        SuDungVacXinVatTu[index].ton_thang_truoc = SuDungVacXinVatTu[index].ton_thang_truoc - (long)item2.Value;
                    }
                }
                // Positions 4 and 5 lower the opening balance here, but in the period figures they
                // never reach so_moi_xuat. Either way they end up lowering ton_khu_vuc.
                if (temp1 == 4)
                {
                    foreach (var item2 in item)
                    {
                        int index = SuDungVacXinVatTu.FindIndex(item1 => item1.ten_vat_tu.ToUpper().Replace(" ", "") == item2.Name.ToUpper().Replace(" ", ""));
                        SuDungVacXinVatTu[index].ton_thang_truoc = SuDungVacXinVatTu[index].ton_thang_truoc - (long)item2.Value;
                    }
                }
                if(temp1 == 5)
                {
                    foreach (var item2 in item)
                    {
                        int index = SuDungVacXinVatTu.FindIndex(item1 => item1.ten_vat_tu.ToUpper().Replace(" ", "") == item2.Name.ToUpper().Replace(" ", ""));
                        SuDungVacXinVatTu[index].ton_thang_truoc = SuDungVacXinVatTu[index].ton_thang_truoc - (long)item2.Value;
                    }
                }
                // Any list past position 5 is still counted by temp1 but has no effect.
                temp1++;
            }



            // tính tồn khu vực gọp
            foreach (var item in SuDungVacXinVatTu)
            {
                // Regional balance is the previous balance plus received minus issued. For
                // example, 100 + 50 - 30 = 120. This must run after both loops above have filled
                // the three terms.
                item.ton_khu_vuc = item.ton_thang_truoc + item.so_moi_nhan - item.so_moi_xuat;
            }

            // This assumes LstsolieuTraVe has at least six lists. Lists 4 and 5 are subtracted after
            // the balance formula has run, so they are not part of the issued total.
            for (int i = 4; i <= 5; i++)
            {
                // On the no-region path these are the type 7 and type 8 buckets of the merged
                // method.
                foreach (var item in LstsolieuTraVe[i])
                {
                    // This uses the same name match as above, so a name with no matching row
                    // throws and ends the report.
                    int index = SuDungVacXinVatTu.FindIndex(item1 => item1.ten_vat_tu.ToUpper().Replace(" ", "") == item.Name.ToUpper().Replace(" ", ""));
                    // For example, a balance of 120 with 8 in list 4 and 2 in list 5 ends at 110,
                    // while so_moi_xuat stays as it was.
                    SuDungVacXinVatTu[index].ton_khu_vuc = SuDungVacXinVatTu[index].ton_khu_vuc - (long)item.Value;
                }
            }
            // gọp tồn tuyến tỉnh
            List<List<ResultLine>> LstsolieuTraVe3 = new List<List<ResultLine>>();
            BaoCaoSearchBO param9 = new BaoCaoSearchBO();
            // Both branches below set the query text, so the empty start value is never run.
            string query9 = "";
            // With a region selected, provincial stores are those owned by child facilities of the
            // facility owning KHO_ID. Without one, they are two levels below CO_SO_ID.
            if (SearchParam.VUNG_MIEN_ID != 0)
            {
                // The KHO_ID subquery gives the facility that owns that store, and the outer query
                // takes the stores of that facility's children. An unknown KHO_ID gives no stores.
                query9 = "select k.KHO_ID from KHO k  INNER JOIN COSOTIEMCHUNG cs on k.CO_SO_QUAN_LY = cs.COSO_ID where cs.COSO_ID_CHA in (select CO_SO_QUAN_LY from KHO where KHO_ID = :khoid)";
            }
            else
            {
                // The innermost part repeats query2's store lookup. The owners of those stores are
                // then used as parents, so the result is stores two facility levels below
                // CO_SO_ID, with no PHANLOAI or HINHTHUC limit.
                query9 = "select k.KHO_ID from KHO k  INNER JOIN COSOTIEMCHUNG cs on k.CO_SO_QUAN_LY = cs.COSO_ID where cs.COSO_ID_CHA in (select CO_SO_QUAN_LY from KHO where KHO_ID IN  (SELECT k.KHO_ID From KHO k  INNER JOIN COSOTIEMCHUNG cs on k.CO_SO_QUAN_LY = cs.COSO_ID where cs.COSO_ID_CHA = :cosoId))";
            }
            // Both parameters are always bound, though each query text uses only one of them.
            DynamicParameters param8 = new DynamicParameters();
            param8.Add("khoid", SearchParam.KHO_ID);
            param8.Add("cosoId", SearchParam.CO_SO_ID);
            // With no provincial stores, the merged method returns six empty lists and
            // ton_tuyen_tinh keeps its default.
            List<string> listKho1 = this.Query<string>(query9, param8).ToList();
            // param4 carries only TOI_NGAY, so the provincial balance covers every movement up to
            // the end of the period.
            List<List<ResultLine>> LstsolieuTraVe4 = LayDuLieuBaoCaoSuDungVacXinVatTuElasticGop(param4, listKho1);
            // temp4 gives the list position for the provincial loop.
            int temp4 = 0;
            // As with the opening balance, list 0 adds and lists 1 to 5 subtract. This gives the
            // provincial closing stock.
            foreach (List<ResultLine> item in LstsolieuTraVe4)
            {
                // Receipts up to the end of the period raise ton_tuyen_tinh.
                if (temp4 == 0)
                {
                    foreach (var item2 in item)
                    {
                        int index = SuDungVacXinVatTu.FindIndex(item1 => item1.ten_vat_tu.ToUpper().Replace(" ", "") == item2.Name.ToUpper().Replace(" ", ""));
                        // For example, receipts of 500 and totals of 100, 150, 20, 10 and 20 in
                        // lists 1 to 5 give a provincial balance of 200.
                        SuDungVacXinVatTu[index].ton_tuyen_tinh = SuDungVacXinVatTu[index].ton_tuyen_tinh + (long)item2.Value;
                    }
                }
                // Lists 1 to 3 only lower the provincial balance, and none of them feeds
                // huy_kho_tuyen_duoi.
                if (temp4 == 1)
                {
                    foreach (var item2 in item)
                    {
                        int index = SuDungVacXinVatTu.FindIndex(item1 => item1.ten_vat_tu.ToUpper().Replace(" ", "") == item2.Name.ToUpper().Replace(" ", ""));
                        SuDungVacXinVatTu[index].ton_tuyen_tinh = SuDungVacXinVatTu[index].ton_tuyen_tinh - (long)item2.Value;
                    }
                }
                if (temp4 == 2)
                {
                    foreach (var item2 in item)
                    {
                        int index = SuDungVacXinVatTu.FindIndex(item1 => item1.ten_vat_tu.ToUpper().Replace(" ", "") == item2.Name.ToUpper().Replace(" ", ""));
                        SuDungVacXinVatTu[index].ton_tuyen_tinh = SuDungVacXinVatTu[index].ton_tuyen_tinh - (long)item2.Value;
                    }
                }
                // Position 3 is the type 6 bucket, which fills huy_kho_don_vi at regional level.
                // Here it only lowers the balance.
                if (temp4 == 3)
                {
                    foreach (var item2 in item)
                    {
                        int index = SuDungVacXinVatTu.FindIndex(item1 => item1.ten_vat_tu.ToUpper().Replace(" ", "") == item2.Name.ToUpper().Replace(" ", ""));
                        SuDungVacXinVatTu[index].ton_tuyen_tinh = SuDungVacXinVatTu[index].ton_tuyen_tinh - (long)item2.Value;
                    }
                }
                // Position 4 is the type 7 bucket, and it is the only one that feeds
                // huy_kho_tuyen_duoi.
                if (temp4 == 4)
                {
                    foreach (var item2 in item)
                    {
                        // Destroyed stock at provincial stores lowers their balance and is added
                        // to huy_kho_tuyen_duoi. District stores add to the same field below, so
                        // the field sums both levels.
                        int index = SuDungVacXinVatTu.FindIndex(item1 => item1.ten_vat_tu.ToUpper().Replace(" ", "") == item2.Name.ToUpper().Replace(" ", ""));
                        SuDungVacXinVatTu[index].ton_tuyen_tinh = SuDungVacXinVatTu[index].ton_tuyen_tinh - (long)item2.Value;
                        // Because param4 covers every movement up to the end of the period, this
                        // amount is not limited to the report period either.
                        SuDungVacXinVatTu[index].huy_kho_tuyen_duoi = SuDungVacXinVatTu[index].huy_kho_tuyen_duoi + (long)item2.Value;
                    }
                }
                // Position 5, the type 8 bucket, only lowers the balance.
                if (temp4 == 5)
                {
                    foreach (var item2 in item)
                    {
                        int index = SuDungVacXinVatTu.FindIndex(item1 => item1.ten_vat_tu.ToUpper().Replace(" ", "") == item2.Name.ToUpper().Replace(" ", ""));
                        SuDungVacXinVatTu[index].ton_tuyen_tinh = SuDungVacXinVatTu[index].ton_tuyen_tinh - (long)item2.Value;
                    }
                }
                temp4++;
            }

            // gọp tồn tuyến huyện 
            List<List<ResultLine>> LstsolieuTraVe5 = new List<List<ResultLine>>();
            // One of the branches below always sets query12.
            string query12 = "";
            // The district lookup follows the same region switch as the provincial one.
            if (SearchParam.VUNG_MIEN_ID != 0)
            {
                // District stores sit one level below the provincial stores and are further
                // limited to facilities with PHANLOAI = 0 and HINHTHUC = 3.
                query12 = "select k.KHO_ID from KHO k  INNER JOIN COSOTIEMCHUNG cs on k.CO_SO_QUAN_LY = cs.COSO_ID where cs.COSO_ID_CHA in (select k.CO_SO_QUAN_LY from KHO k  INNER JOIN COSOTIEMCHUNG cs on k.CO_SO_QUAN_LY = cs.COSO_ID where cs.COSO_ID_CHA in (select CO_SO_QUAN_LY from KHO where KHO_ID = :khoid)) and cs.PHANLOAI = 0 and cs.HINHTHUC=3";
            }
            else
            {
                // This nests query9's no-region lookup one level deeper, so the stores are three
                // levels below CO_SO_ID. The PHANLOAI and HINHTHUC limits apply only to the
                // facilities that own the returned stores.
                query12 = "select k.KHO_ID from KHO k  INNER JOIN COSOTIEMCHUNG cs on k.CO_SO_QUAN_LY = cs.COSO_ID where cs.COSO_ID_CHA in (select k.CO_SO_QUAN_LY from KHO k  INNER JOIN COSOTIEMCHUNG cs on k.CO_SO_QUAN_LY = cs.COSO_ID where cs.COSO_ID_CHA in (select CO_SO_QUAN_LY from KHO where KHO_ID IN (SELECT k.KHO_ID From KHO k  INNER JOIN COSOTIEMCHUNG cs on k.CO_SO_QUAN_LY = cs.COSO_ID where cs.COSO_ID_CHA = :cosoId))) and cs.PHANLOAI = 0 and cs.HINHTHUC=3";
            }
            DynamicParameters param11 = new DynamicParameters();
            param11.Add("khoid", SearchParam.KHO_ID);
            param11.Add("cosoId", SearchParam.CO_SO_ID);
            // An empty store list again leaves ton_tuyen_huyen at its default.
            List<string> listKho12 = this.Query<string>(query12, param11).ToList();
            // This again uses param4, so district balances also run to the end of the period.
            List<List<ResultLine>> LstsolieuTraVe12 = LayDuLieuBaoCaoSuDungVacXinVatTuElasticGop(param4, listKho12);
            // temp12 gives the list position for the district loop.
            int temp12 = 0;
            // This follows the same signs as the provincial loop, applied to ton_tuyen_huyen.
            foreach (List<ResultLine> item in LstsolieuTraVe12)
            {
                if (temp12 == 0)
                {
                    foreach (var item2 in item)
                    {
                        int index = SuDungVacXinVatTu.FindIndex(item1 => item1.ten_vat_tu.ToUpper().Replace(" ", "") == item2.Name.ToUpper().Replace(" ", ""));
                        // For example, receipts of 80 with 20 in list 1 and 10 in list 4 leave 50,
                        // and the 10 also goes into huy_kho_tuyen_duoi.
                        SuDungVacXinVatTu[index].ton_tuyen_huyen = SuDungVacXinVatTu[index].ton_tuyen_huyen + (long)item2.Value;
                    }
                }
                // Lists 1, 2, 3 and 5 only lower ton_tuyen_huyen.
                if (temp12 == 1)
                {
                    foreach (var item2 in item)
                    {
                        int index = SuDungVacXinVatTu.FindIndex(item1 => item1.ten_vat_tu.ToUpper().Replace(" ", "") == item2.Name.ToUpper().Replace(" ", ""));
                        SuDungVacXinVatTu[index].ton_tuyen_huyen = SuDungVacXinVatTu[index].ton_tuyen_huyen - (long)item2.Value;
                    }
                }
                if (temp12 == 2)
                {
                    foreach (var item2 in item)
                    {
                        int index = SuDungVacXinVatTu.FindIndex(item1 => item1.ten_vat_tu.ToUpper().Replace(" ", "") == item2.Name.ToUpper().Replace(" ", ""));
                        SuDungVacXinVatTu[index].ton_tuyen_huyen = SuDungVacXinVatTu[index].ton_tuyen_huyen - (long)item2.Value;
                    }
                }
                if (temp12 == 3)
                {
                    foreach (var item2 in item)
                    {
                        int index = SuDungVacXinVatTu.FindIndex(item1 => item1.ten_vat_tu.ToUpper().Replace(" ", "") == item2.Name.ToUpper().Replace(" ", ""));
                        SuDungVacXinVatTu[index].ton_tuyen_huyen = SuDungVacXinVatTu[index].ton_tuyen_huyen - (long)item2.Value;
                    }
                }
                if (temp12 == 4)
                {
                    foreach (var item2 in item)
                    {
                        int index = SuDungVacXinVatTu.FindIndex(item1 => item1.ten_vat_tu.ToUpper().Replace(" ", "") == item2.Name.ToUpper().Replace(" ", ""));
                        // District destroyed stock is added to huy_kho_tuyen_duoi on top of the
                        // provincial amount.
                        SuDungVacXinVatTu[index].ton_tuyen_huyen = SuDungVacXinVatTu[index].ton_tuyen_huyen - (long)item2.Value;
                        // After this loop huy_kho_tuyen_duoi holds the provincial and district
                        // list-4 totals together. For example, 10 and 6 give 16.
                        SuDungVacXinVatTu[index].huy_kho_tuyen_duoi = SuDungVacXinVatTu[index].huy_kho_tuyen_duoi + (long)item2.Value;
                    }
                }
                if (temp12 == 5)
                {
                    foreach (var item2 in item)
                    {
                        int index = SuDungVacXinVatTu.FindIndex(item1 => item1.ten_vat_tu.ToUpper().Replace(" ", "") == item2.Name.ToUpper().Replace(" ", ""));
                        SuDungVacXinVatTu[index].ton_tuyen_huyen = SuDungVacXinVatTu[index].ton_tuyen_huyen - (long)item2.Value;
                    }
                }
                temp12++;
            }
            #endregion

            // Rows keep the stt_tcmr order from the SQL. The loops change their fields in place
            // and never reorder them.
            return SuDungVacXinVatTu;
        }
    }
}
