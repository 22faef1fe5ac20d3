/*
 * Serves one vaccination facility's stock of vaccines and supplies held in Oracle. It shows
 * current stock, searches and details three kinds of voucher, and creates, edits or deletes some
 * of them. Read methods build SQL text around bound parameters and run it through QueryAsync.
 * Paged reads run a second COUNT query over the same filter text to fill PagedList. Expiry
 * warnings use the day threshold HAN_SU_DUNG from the facility's warehouse configuration, fetched
 * through CauHinhKhoBusiness. Write methods open their own connection and ReadCommitted
 * transaction, share one command with the KhoBusiness helpers, and only after commit pass the
 * voucher id to ElasticsearchBusiness.
 */
using AutoMapper;
using Business.Business.Elasticsearch;
using Business.Business.KhoVatTu;
using Business.Business.Portal;
using Business.CommonBusiness.KhoVatTu;
using Business.CommonBusiness.NiisBO;
using Business.CommonHelper;
using Business.DTO;
using Business.Exceptions;
using DAL.Repository;
using Dapper;
using Model.TCMR;
using MongoDB.Bson;
using MongoDB.Driver;
using Nest;
using Newtonsoft.Json;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Business.Business.NiisBusiness
{
    /// <summary>
    /// Business object over KHO rows. Each public method takes the facility id (co_so_quan_ly) and
    /// uses it to find the facility's warehouse or to restrict what rows are seen.
    /// </summary>
    public class NiisKhoVatTuBusiness : GenericBussiness<KHO>
    {
        /// <summary>
        /// The given context goes straight to the base constructor, and the repository is always a
        /// new GenericRepository&lt;KHO&gt;. Every query method below either uses QueryAsync from
        /// the base or opens its own Oracle connection.
        /// </summary>
        public NiisKhoVatTuBusiness(Entities context = null) : base(context)
        {
            if (context == null)
            {
                context = new Entities();
            }
            this.repository = new GenericRepository<KHO>();
        }

        /// <summary>
        /// Lists every stock lot of one material in the facility's warehouses that still has a
        /// positive quantity, earliest expiry first. Each row carries its unit, conversion and
        /// packing data, manufacturer, supply source, expiry text and a 0/1/2 expiry status. The
        /// vaccine join is a LEFT JOIN here, so non-vaccine materials are returned too, with null
        /// vaccine columns.
        /// </summary>
        public async Task<IEnumerable<XemTonKhoOutput>> XemTonKhoTheoVatTu(int coSoId, int vat_tu_id)
        {
            // The configuration is needed only for HAN_SU_DUNG, the number of days before expiry
            // that counts as "near expiry". If no configuration comes back for the facility,
            // reading HAN_SU_DUNG below fails before any query runs.
            var vacxinbo = this.GetBusiness<CauHinhKhoBusiness>();
            var cauhinh = vacxinbo.GetCauHinhKhoByCoSoID(coSoId);
            DynamicParameters parameters = new DynamicParameters();
            // tinh_trang_han_su_dung is 1 when the lot expired before today, 2 when it expires
            // between today and today plus HAN_SU_DUNG days inclusive, otherwise 0. Oracle adds a
            // plain number to a date as days. With a threshold of 30, a lot expiring in 10 days
            // gives 2, one expiring in 31 days gives 0, and one that expired yesterday gives 1. A
            // lot with no expiry date fails both comparisons and gets 0.
            string query = @"SELECT vt.vat_tu_id,
                                vt.ten_vat_tu, vx.vacxin_id,vx.ten_vacxin, kct.kho_chi_tiet_id,
                                kct.so_lo,
                                kct.don_gia,
                                kct.so_luong,
                                dvt.don_vi_tinh_id,
                                dvt.mo_ta as ten_don_vi_tinh,
                                dvtqd.don_vi_tinh_id as don_vi_tinh_quy_doi_id,
                                dvtqd.mo_ta as ten_don_vi_tinh_quy_doi,
                                vtnsx.so_luong_quy_doi,
                                vtnsx.quy_cach_dong_goi,
                                nsx.nha_san_xuat_id,
                                nsx.ten_nha_san_xuat,                                
                                ncc.ten_nguon_cung_cap,
                                NVL2(kct.han_dung, to_char(kct.han_dung, 'dd/mm/yyyy'), null) as han_dung,
                                (
                                    CASE
                                        WHEN kct.han_dung < trunc(SYSDATE) THEN
                                            1
                                        WHEN ( kct.han_dung >= trunc(SYSDATE)
                                               AND kct.han_dung <= :nguongcanhbao2 + trunc(SYSDATE) ) THEN
                                            2
                                        ELSE
                                            0
                                    END
                                ) AS tinh_trang_han_su_dung
                            FROM
                                kho                   k
                                JOIN kho_chi_tiet          kct ON k.kho_id = kct.kho_id
                                JOIN vat_tu                vt ON kct.vat_tu_id = vt.vat_tu_id AND vt.is_active = 0                                
                                LEFT JOIN vacxin_2                vx ON vx.vat_tu_id = vt.vat_tu_id AND vx.is_active = 0                                
                                LEFT JOIN nha_san_xuat          nsx ON nsx.nha_san_xuat_id = kct.nha_san_xuat_id
                                LEFT JOIN vat_tu_nha_san_xuat   vtnsx ON vtnsx.nha_san_xuat_id = kct.nha_san_xuat_id
                                                                       AND vtnsx.vat_tu_id = kct.vat_tu_id
                                LEFT JOIN don_vi_tinh           dvt ON dvt.is_active = 0
                                                             AND dvt.don_vi_tinh_id = vtnsx.don_vi_tinh
                                LEFT JOIN don_vi_tinh           dvtqd ON dvtqd.is_active = 0
                                                               AND dvtqd.don_vi_tinh_id = vtnsx.don_vi_tinh_quy_doi                                                               
                                
                                LEFT JOIN nguon_cung_cap        ncc ON kct.nguon_cung_cap_id = ncc.nguon_cung_cap_id
                                                                AND ncc.is_active = 0                                
                            WHERE
                                k.co_so_quan_ly = :cosoid AND kct.so_luong > 0 AND vt.vat_tu_id = :vatTuId
                            ORDER BY kct.han_dung";
            // Dapper binds these values to the :cosoid, :nguongcanhbao2 and :vatTuId placeholders
            // by name, so the names must match the SQL text exactly.
            parameters.Add("cosoid", coSoId);
            parameters.Add("nguongcanhbao2", cauhinh.HAN_SU_DUNG);
            parameters.Add("vatTuId", vat_tu_id);
            return await QueryAsync<XemTonKhoOutput>(query, parameters);
        }

        /// <summary>
        /// Does the same as XemTonKhoTheoVatTu but selects by vaccine id. Because vacxin_2 is an
        /// INNER JOIN here, only materials linked to an active vaccine row can appear. A material
        /// linked to several active vaccine rows would appear once per link, and the filter then
        /// keeps only the rows of the requested vaccine.
        /// </summary>
        public async Task<IEnumerable<XemTonKhoOutput>> XemTonKhoTheoVacxin(int coSoId, int vacxin_id)
        {
            var vacxinbo = this.GetBusiness<CauHinhKhoBusiness>();
            var cauhinh = vacxinbo.GetCauHinhKhoByCoSoID(coSoId);
            DynamicParameters parameters = new DynamicParameters();
            // The CASE and joins match the per-material query. Only the vaccine join type and the
            // final predicate on vx.vacxin_id differ, so a change to one of these two queries
            // usually has to be made in the other as well.
            string query = @"SELECT vt.vat_tu_id,
                                vt.ten_vat_tu, vx.vacxin_id, vx.ten_vacxin, kct.kho_chi_tiet_id,
                                kct.so_lo,
                                kct.don_gia,
                                kct.so_luong,
                                dvt.don_vi_tinh_id,
                                dvt.mo_ta as ten_don_vi_tinh,
                                dvtqd.don_vi_tinh_id as don_vi_tinh_quy_doi_id,
                                dvtqd.mo_ta as ten_don_vi_tinh_quy_doi,
                                vtnsx.so_luong_quy_doi,
                                vtnsx.quy_cach_dong_goi,
                                nsx.nha_san_xuat_id,
                                nsx.ten_nha_san_xuat,                                
                                ncc.ten_nguon_cung_cap,
                                NVL2(kct.han_dung, to_char(kct.han_dung, 'dd/mm/yyyy'), null) as han_dung,
                                (
                                    CASE
                                        WHEN kct.han_dung < trunc(SYSDATE) THEN
                                            1
                                        WHEN ( kct.han_dung >= trunc(SYSDATE)
                                               AND kct.han_dung <= :nguongcanhbao2 + trunc(SYSDATE) ) THEN
                                            2
                                        ELSE
                                            0
                                    END
                                ) AS tinh_trang_han_su_dung
                            FROM
                                kho                   k
                                JOIN kho_chi_tiet          kct ON k.kho_id = kct.kho_id
                                JOIN vat_tu                vt ON kct.vat_tu_id = vt.vat_tu_id AND vt.is_active = 0                                
                                JOIN vacxin_2                vx ON vx.vat_tu_id = vt.vat_tu_id AND vx.is_active = 0                                
                                LEFT JOIN nha_san_xuat          nsx ON nsx.nha_san_xuat_id = kct.nha_san_xuat_id
                                LEFT JOIN vat_tu_nha_san_xuat   vtnsx ON vtnsx.nha_san_xuat_id = kct.nha_san_xuat_id
                                                                       AND vtnsx.vat_tu_id = kct.vat_tu_id
                                LEFT JOIN don_vi_tinh           dvt ON dvt.is_active = 0
                                                             AND dvt.don_vi_tinh_id = vtnsx.don_vi_tinh
                                LEFT JOIN don_vi_tinh           dvtqd ON dvtqd.is_active = 0
                                                               AND dvtqd.don_vi_tinh_id = vtnsx.don_vi_tinh_quy_doi                                                               
                                
                                LEFT JOIN nguon_cung_cap        ncc ON kct.nguon_cung_cap_id = ncc.nguon_cung_cap_id
                                                                AND ncc.is_active = 0
                            WHERE
                                k.co_so_quan_ly = :cosoid AND kct.so_luong > 0 AND vx.vacxin_id = :vacxinId
                            ORDER BY kct.han_dung";
            // The parameter names follow the same scheme as XemTonKhoTheoVatTu; :vacxinId is the
            // only different placeholder.
            parameters.Add("cosoid", coSoId);
            parameters.Add("nguongcanhbao2", cauhinh.HAN_SU_DUNG);
            parameters.Add("vacxinId", vacxin_id);
            return await QueryAsync<XemTonKhoOutput>(query, parameters);
        }

        /// <summary>
        /// Returns one page of stock lots for the facility. Optional filters are appended as SQL
        /// fragments with bound values, and a whitelisted ORDER BY clause is added. A second COUNT
        /// query over the same filters gives TotalItem. When HinhThucLoc is 1, the request goes to
        /// XemTonKhoTheoSoLuong instead, which groups lots per material.
        /// </summary>
        public async Task<PagedList<XemTonKhoOutput>> XemTonKho(int coSoId, XemTonKhoInput input)
        {
            // HinhThucLoc 1 means quantity-based viewing. That view needs aggregated rows with
            // different columns, so it is handled by the grouped query rather than by this per-lot
            // one.
            if (input.HinhThucLoc == 1)
            {
                return await XemTonKhoTheoSoLuong(coSoId, input);
            }
            var vacxinbo = this.GetBusiness<CauHinhKhoBusiness>();
            var cauhinh = vacxinbo.GetCauHinhKhoByCoSoID(coSoId);
            DynamicParameters parameters = new DynamicParameters();
            // Two parameter sets are kept because the count query has no :nguongcanhbao2,
            // :skipcount or :maxresultcount placeholders. Each filter below adds its value to both
            // sets so that the page and the total see identical conditions.
            DynamicParameters countParameters = new DynamicParameters();
            var whereClause = new StringBuilder();

            // A supply source of 0 is treated the same as no value, so 0 never filters to an id of
            // 0.
            if (input.NguonCungCap.HasValue && input.NguonCungCap != 0)
            {
                whereClause.AppendLine(" AND kct.nguon_cung_cap_id = :nguoncungcapid");
                parameters.Add("nguoncungcapid", input.NguonCungCap);
                countParameters.Add("nguoncungcapid", input.NguonCungCap);
            }
            // A null Tcmr leaves the material flag unfiltered. Any non-null value, including 0, is
            // matched exactly against vt.tcmr.
            if (input.Tcmr != null)
            {
                whereClause.AppendLine(" AND vt.tcmr = :tcmr");
                parameters.Add("tcmr", input.Tcmr);
                countParameters.Add("tcmr", input.Tcmr);
            }
            // A null material type means all types. Otherwise only lots whose material has that
            // loai_vat_tu_id are kept.
            if (input.LoaiVatTu != null)
            {
                whereClause.AppendLine(" AND vt.loai_vat_tu_id = :loaivattu");
                parameters.Add("loaivattu", input.LoaiVatTu);
                countParameters.Add("loaivattu", input.LoaiVatTu);
            }
            // HanDung selects by expiry state. 1 keeps expired lots, 2 keeps lots in the warning
            // window, and 0 keeps lots beyond the window. Null or -1 adds no condition, and any
            // other value adds nothing either.
            if (input.HinhThucLoc == 0)
            {
                if (input.HanDung != null)
                {
                    if (input.HanDung != -1)
                    {
                        if (input.HanDung == 1)
                        {
                            // Expired means an expiry day strictly before today's midnight, so a
                            // lot expiring today is not counted as expired here.
                            whereClause.AppendLine(" AND kct.han_dung < trunc(sysdate)");
                        }
                        else if (input.HanDung == 2)
                        {
                            // This window matches status 2 of the CASE in the select list. With a
                            // threshold of 30 days, it keeps lots expiring from today through
                            // today plus 30, both ends included.
                            whereClause.AppendLine(" AND kct.han_dung <= trunc(sysdate) + :nguongcanhbao AND kct.han_dung >= trunc(sysdate)");
                            parameters.Add("nguongcanhbao", cauhinh.HAN_SU_DUNG);
                            countParameters.Add("nguongcanhbao", cauhinh.HAN_SU_DUNG);
                        }
                        else if (input.HanDung == 0)
                        {
                            // This condition is strict, so with a threshold of 30 a lot expiring
                            // exactly at today plus 30 falls into filter 2 and not here. Lots with
                            // a null expiry fail this comparison and are dropped, even though the
                            // CASE column would show them as status 0.
                            whereClause.AppendLine(" AND kct.han_dung > trunc(sysdate) + :nguongcanhbao");
                            parameters.Add("nguongcanhbao", cauhinh.HAN_SU_DUNG);
                            countParameters.Add("nguongcanhbao", cauhinh.HAN_SU_DUNG);
                        }
                    }
                }
            }
            else if (input.HinhThucLoc == 1)
            {
                if (input.SoLuong != null)
                {
                    if (input.SoLuong != -1)
                    {
                        if (input.SoLuong != 2)
                        {
                            if (input.SoLuong == 0)
                            {
                                whereClause.AppendLine(" AND kct.so_luong < :soluongtoithieu");
                                parameters.Add("soluongtoithieu", cauhinh.MUC_TOI_THIEU);
                                countParameters.Add("soluongtoithieu", cauhinh.MUC_TOI_THIEU);
                            }
                            else if (input.SoLuong == 1)
                            {
                                whereClause.AppendLine(" AND kct.so_luong > :soluongtoida");
                                parameters.Add("soluongtoida", cauhinh.MUC_TOI_DA);
                                countParameters.Add("soluongtoida", cauhinh.MUC_TOI_DA);
                            }
                        }
                    }
                }
            }
            // The name is wrapped in % on both sides and bound as a parameter, so it matches
            // anywhere in ten_vat_tu. Any % or _ the user types acts as a LIKE wildcard.
            if (!string.IsNullOrWhiteSpace(input.TenVatTu))
            {
                whereClause.AppendLine(" AND vt.ten_vat_tu like :tenvattu");
                parameters.Add("tenvattu", string.Format("%{0}%", input.TenVatTu));
                countParameters.Add("tenvattu", string.Format("%{0}%", input.TenVatTu));
            }

            var sort = new StringBuilder();
            // Only fixed column names reach the ORDER BY text. The sort direction is reduced to
            // the literal "desc" or "asc", and an unknown sort key falls back to the material
            // name, so no user text is placed in the SQL string.
            if (!string.IsNullOrWhiteSpace(input.SortKey) && !string.IsNullOrWhiteSpace(input.SortValue))
            {
                // Any value other than "desc" (ignoring case and surrounding spaces) becomes
                // "asc". For example, "DESC " gives desc, and "down" gives asc.
                var sortValue = input.SortValue.Trim().Equals("desc", StringComparison.OrdinalIgnoreCase) ? "desc" : "asc";
                if (input.SortKey == "so_lo")
                {
                    sort.AppendLine(string.Format(" kct.so_lo {0}", sortValue));
                }
                else if (input.SortKey == "so_luong")
                {
                    sort.AppendLine(string.Format(" kct.so_luong {0}", sortValue));
                }
                else if (input.SortKey == "han_dung")
                {
                    sort.AppendLine(string.Format(" kct.han_dung {0}", sortValue));
                }
                else
                {
                    // Any SortKey other than so_lo, so_luong or han_dung, including unknown ones,
                    // sorts by material name.
                    sort.AppendLine(string.Format(" vt.ten_vat_tu {0}", sortValue));
                }
            }
            else
            {
                sort.AppendLine(" vt.ten_vat_tu asc");
            }
            // kho_chi_tiet_id is always added as the last sort key. Lots that tie on the chosen
            // column then keep a fixed order, so OFFSET paging does not repeat or skip rows
            // between pages.
            sort.AppendLine(" , kct.kho_chi_tiet_id");

            // {0} receives the filter fragments, each starting with AND, and {1} receives the sort
            // text. Everything else is bound by name. With no filters, the WHERE ends at
            // kct.so_luong > 0, so only lots with stock are listed.
            string query = string.Format(@"SELECT vt.vat_tu_id,
                                vt.ten_vat_tu, kct.kho_chi_tiet_id,
                                kct.so_lo,
                                kct.don_gia,
                                kct.so_luong,
                                dvt.don_vi_tinh_id,
                                dvt.mo_ta as ten_don_vi_tinh,
                                dvtqd.don_vi_tinh_id as don_vi_tinh_quy_doi_id,
                                dvtqd.mo_ta as ten_don_vi_tinh_quy_doi,
                                vtnsx.so_luong_quy_doi,
                                vtnsx.quy_cach_dong_goi,
                                nsx.nha_san_xuat_id,
                                nsx.ten_nha_san_xuat,                                
                                ncc.ten_nguon_cung_cap,
                                NVL2(kct.han_dung, to_char(kct.han_dung, 'dd/mm/yyyy'), null) as han_dung,
                                (
                                    CASE
                                        WHEN kct.han_dung < trunc(SYSDATE) THEN
                                            1
                                        WHEN ( kct.han_dung >= trunc(SYSDATE)
                                               AND kct.han_dung <= :nguongcanhbao2 + trunc(SYSDATE) ) THEN
                                            2
                                        ELSE
                                            0
                                    END
                                ) AS tinh_trang_han_su_dung
                            FROM
                                kho                   k
                                JOIN kho_chi_tiet          kct ON k.kho_id = kct.kho_id
                                JOIN vat_tu                vt ON kct.vat_tu_id = vt.vat_tu_id AND vt.is_active = 0                                
                                LEFT JOIN nha_san_xuat          nsx ON nsx.nha_san_xuat_id = kct.nha_san_xuat_id
                                LEFT JOIN vat_tu_nha_san_xuat   vtnsx ON vtnsx.nha_san_xuat_id = kct.nha_san_xuat_id
                                                                       AND vtnsx.vat_tu_id = kct.vat_tu_id
                                LEFT JOIN don_vi_tinh           dvt ON dvt.is_active = 0
                                                             AND dvt.don_vi_tinh_id = vtnsx.don_vi_tinh
                                LEFT JOIN don_vi_tinh           dvtqd ON dvtqd.is_active = 0
                                                               AND dvtqd.don_vi_tinh_id = vtnsx.don_vi_tinh_quy_doi                                                               
                                
                                LEFT JOIN nguon_cung_cap        ncc ON kct.nguon_cung_cap_id = ncc.nguon_cung_cap_id
                                                                AND ncc.is_active = 0
                            WHERE
                                k.co_so_quan_ly = :cosoid AND kct.so_luong > 0 {0} 
                            ORDER BY {1} 
                            OFFSET :skipcount ROWS FETCH NEXT :maxresultcount ROWS ONLY
                            ", whereClause, sort);
            parameters.Add("cosoid", coSoId);
            parameters.Add("nguongcanhbao2", cauhinh.HAN_SU_DUNG);
            // The offset is computed from a 1-based page number. For example, PageNumber 3 with
            // PageSize 20 skips 40 rows and fetches rows 41 to 60.
            parameters.Add("skipcount", (input.PageNumber - 1) * input.PageSize);
            parameters.Add("maxresultcount", input.PageSize);

            // The count query joins only kho, kho_chi_tiet and vat_tu, because every filter
            // fragment refers only to kct or vt. Any new filter that touches another alias would
            // need that join added here too.
            string countQuery = string.Format(@"SELECT COUNT(1)
                            FROM
                                kho                   k
                                JOIN kho_chi_tiet          kct ON k.kho_id = kct.kho_id                                
                                JOIN vat_tu                vt ON kct.vat_tu_id = vt.vat_tu_id AND vt.is_active = 0                                
                            WHERE
                                k.co_so_quan_ly = :cosoid AND kct.so_luong > 0 {0}", whereClause);
            countParameters.Add("cosoid", coSoId);

            var result = await QueryAsync<XemTonKhoOutput>(query, parameters);
            // A COUNT without GROUP BY always yields exactly one row, so First() does not fail on
            // an empty result; it returns 0.
            var totalItemNumber = (await QueryAsync<int>(countQuery, countParameters)).First();
            return new PagedList<XemTonKhoOutput>
            {
                TotalItem = totalItemNumber,
                DataList = result.ToList(),
                PageSize = input.PageSize,
                PageNumber = input.PageNumber
            };
        }

        /// <summary>
        /// Returns one page of stock totals, one row per material and unit/packing combination,
        /// rather than one row per lot. Lot quantities are summed with SUM in an inner query, and
        /// the outer query sorts and pages the groups. TotalItem counts groups, not lots.
        /// </summary>
        public async Task<PagedList<XemTonKhoOutput>> XemTonKhoTheoSoLuong(int coSoId, XemTonKhoInput input)
        {
            var vacxinbo = this.GetBusiness<CauHinhKhoBusiness>();
            var cauhinh = vacxinbo.GetCauHinhKhoByCoSoID(coSoId);
            DynamicParameters parameters = new DynamicParameters();
            DynamicParameters countParameters = new DynamicParameters();
            var whereClause = new StringBuilder();

            if (input.NguonCungCap.HasValue && input.NguonCungCap != 0)
            {
                whereClause.AppendLine(" AND kct.nguon_cung_cap_id = :nguoncungcapid");
                parameters.Add("nguoncungcapid", input.NguonCungCap);
                countParameters.Add("nguoncungcapid", input.NguonCungCap);
            }
            if (input.Tcmr != null)
            {
                whereClause.AppendLine(" AND vt.tcmr = :tcmr");
                parameters.Add("tcmr", input.Tcmr);
                countParameters.Add("tcmr", input.Tcmr);
            }
            if (input.LoaiVatTu != null)
            {
                whereClause.AppendLine(" AND vt.loai_vat_tu_id = :loaivattu");
                parameters.Add("loaivattu", input.LoaiVatTu);
                countParameters.Add("loaivattu", input.LoaiVatTu);
            }
            // These quantity filters are added to the inner WHERE, so they test each lot before
            // the SUM. For example, with a minimum of 10, lots of 5 and 50 of one material give a
            // row total of 5, because only the lot of 5 passes. SoLuong values of null, -1 and 2
            // add no condition.
            if (input.SoLuong != null)
            {
                if (input.SoLuong != -1)
                {
                    if (input.SoLuong != 2)
                    {
                        if (input.SoLuong == 0)
                        {
                            // Filter 0 compares each lot's quantity against MUC_TOI_THIEU from the
                            // facility configuration, using a strict less-than.
                            whereClause.AppendLine(" AND kct.so_luong < :soluongtoithieu");
                            parameters.Add("soluongtoithieu", cauhinh.MUC_TOI_THIEU);
                            countParameters.Add("soluongtoithieu", cauhinh.MUC_TOI_THIEU);
                        }
                        else if (input.SoLuong == 1)
                        {
                            // Filter 1 uses MUC_TOI_DA with a strict greater-than. A lot exactly
                            // at the maximum is not listed.
                            whereClause.AppendLine(" AND kct.so_luong > :soluongtoida");
                            parameters.Add("soluongtoida", cauhinh.MUC_TOI_DA);
                            countParameters.Add("soluongtoida", cauhinh.MUC_TOI_DA);
                        }
                    }
                }
            }
            if (!string.IsNullOrWhiteSpace(input.TenVatTu))
            {
                whereClause.AppendLine(" AND vt.ten_vat_tu like :tenvattu");
                parameters.Add("tenvattu", string.Format("%{0}%", input.TenVatTu));
                countParameters.Add("tenvattu", string.Format("%{0}%", input.TenVatTu));
            }

            var sort = new StringBuilder();
            // Sorting uses the aliases of the outer query t. so_luong here is the summed quantity;
            // any other key sorts by material name.
            if (!string.IsNullOrWhiteSpace(input.SortKey) && !string.IsNullOrWhiteSpace(input.SortValue))
            {
                var sortValue = input.SortValue.Trim().Equals("desc", StringComparison.OrdinalIgnoreCase) ? "desc" : "asc";
                if (input.SortKey == "so_luong")
                {
                    sort.AppendLine(string.Format(" t.so_luong {0}", sortValue));
                }
                else
                {
                    sort.AppendLine(string.Format(" t.ten_vat_tu {0}", sortValue));
                }
            }
            else
            {
                // The default order adds vat_tu_id after the name, so materials that share a name
                // keep a fixed order across pages.
                sort.AppendLine(" t.ten_vat_tu, t.vat_tu_id");
            }

            // The inner query groups by material and by the unit, converted-unit, conversion and
            // packing columns. A material stocked from manufacturers with different
            // vat_tu_nha_san_xuat settings therefore shows as separate rows. Supply source and
            // manufacturer are joined only so that filters can refer to them.
            string query = string.Format(@"select * from (SELECT
                                vt.vat_tu_id,
                                vt.ten_vat_tu,
                                dvt.don_vi_tinh_id,
                                dvt.mo_ta              AS ten_don_vi_tinh,
                                dvtqd.don_vi_tinh_id   AS don_vi_tinh_quy_doi_id,
                                dvtqd.mo_ta            AS ten_don_vi_tinh_quy_doi,
                                vtnsx.so_luong_quy_doi,
                                vtnsx.quy_cach_dong_goi,
                                SUM(kct.so_luong) AS so_luong
                            FROM
                                kho                   k
                                JOIN kho_chi_tiet            kct ON k.kho_id = kct.kho_id
                                JOIN vat_tu                vt ON kct.vat_tu_id = vt.vat_tu_id
                                                  AND vt.is_active = 0
                                LEFT JOIN nha_san_xuat          nsx ON nsx.nha_san_xuat_id = kct.nha_san_xuat_id
                                LEFT JOIN vat_tu_nha_san_xuat   vtnsx ON vtnsx.nha_san_xuat_id = kct.nha_san_xuat_id
                                                                       AND vtnsx.vat_tu_id = kct.vat_tu_id
                                LEFT JOIN don_vi_tinh           dvt ON dvt.is_active = 0
                                                             AND dvt.don_vi_tinh_id = vtnsx.don_vi_tinh
                                LEFT JOIN don_vi_tinh           dvtqd ON dvtqd.is_active = 0
                                                               AND dvtqd.don_vi_tinh_id = vtnsx.don_vi_tinh_quy_doi
                                LEFT JOIN nguon_cung_cap        ncc ON kct.nguon_cung_cap_id = ncc.nguon_cung_cap_id
                                                                AND ncc.is_active = 0
                            WHERE
                                k.co_so_quan_ly = :cosoid
                                AND kct.so_luong > 0 {0}
                            GROUP BY
                                vt.vat_tu_id,
                                vt.ten_vat_tu,
                                dvt.don_vi_tinh_id,
                                dvt.mo_ta,
                                dvtqd.don_vi_tinh_id,
                                dvtqd.mo_ta,
                                vtnsx.so_luong_quy_doi,
                                vtnsx.quy_cach_dong_goi
                            ) t ORDER BY {1}
                            OFFSET :skipcount ROWS FETCH NEXT :maxresultcount ROWS ONLY
                            ", whereClause, sort);
            // Unlike the per-lot view, this query has no expiry-status column, so no threshold
            // parameter is bound.
            parameters.Add("cosoid", coSoId);
            // Paging uses the same arithmetic as XemTonKho: page 2 with size 10 skips 10 groups
            // and returns groups 11 to 20.
            parameters.Add("skipcount", (input.PageNumber - 1) * input.PageSize);
            parameters.Add("maxresultcount", input.PageSize);

            // The count wraps the identical grouped query, so it counts the same groups the page
            // query pages over. Both copies must change together when a grouping column or filter
            // join changes.
            string countQuery = string.Format(@"SELECT COUNT(1) FROM (SELECT
                                vt.vat_tu_id,
                                vt.ten_vat_tu,
                                dvt.don_vi_tinh_id,
                                dvt.mo_ta              AS ten_don_vi_tinh,
                                dvtqd.don_vi_tinh_id   AS don_vi_tinh_quy_doi_id,
                                dvtqd.mo_ta            AS ten_don_vi_tinh_quy_doi,
                                vtnsx.so_luong_quy_doi,
                                vtnsx.quy_cach_dong_goi,                                
                                SUM(kct.so_luong) AS so_luong
                            FROM
                                kho                   k
                                JOIN kho_chi_tiet            kct ON k.kho_id = kct.kho_id
                                JOIN vat_tu                vt ON kct.vat_tu_id = vt.vat_tu_id
                                                  AND vt.is_active = 0
                                LEFT JOIN nha_san_xuat          nsx ON nsx.nha_san_xuat_id = kct.nha_san_xuat_id
                                LEFT JOIN vat_tu_nha_san_xuat   vtnsx ON vtnsx.nha_san_xuat_id = kct.nha_san_xuat_id
                                                                       AND vtnsx.vat_tu_id = kct.vat_tu_id
                                LEFT JOIN don_vi_tinh           dvt ON dvt.is_active = 0
                                                             AND dvt.don_vi_tinh_id = vtnsx.don_vi_tinh
                                LEFT JOIN don_vi_tinh           dvtqd ON dvtqd.is_active = 0
                                                               AND dvtqd.don_vi_tinh_id = vtnsx.don_vi_tinh_quy_doi
                                LEFT JOIN nguon_cung_cap        ncc ON kct.nguon_cung_cap_id = ncc.nguon_cung_cap_id
                                                                                            AND ncc.is_active = 0
                            WHERE
                                k.co_so_quan_ly = :cosoid
                                AND kct.so_luong > 0 {0}
                            GROUP BY
                                vt.vat_tu_id,
                                vt.ten_vat_tu,
                                dvt.don_vi_tinh_id,
                                dvt.mo_ta,
                                dvtqd.don_vi_tinh_id,
                                dvtqd.mo_ta,
                                vtnsx.so_luong_quy_doi,
                                vtnsx.quy_cach_dong_goi)", whereClause);
            countParameters.Add("cosoid", coSoId);

            var result = await QueryAsync<XemTonKhoOutput>(query, parameters);
            var totalItemNumber = (await QueryAsync<int>(countQuery, countParameters)).First();
            return new PagedList<XemTonKhoOutput>
            {
                TotalItem = totalItemNumber,
                DataList = result.ToList(),
                PageSize = input.PageSize,
                PageNumber = input.PageNumber
            };
        }


        /// <summary>
        /// Searches receipts of type 2 (the transaction type used for allocation receipts in this
        /// file) into the facility's warehouse. Each row is joined to the issue voucher it came
        /// from, through nguon_giao_dich_id. Results are newest first and paged, and a COUNT over
        /// the same filters gives TotalItem.
        /// </summary>
        public async Task<PagedList<PhieuNhapCapPhatDto>> TimKiemPhieuNhapCapPhat(int cosoid, TimKiemPhieuNhapCapPhatInput input)
        {
            DynamicParameters parameters = new DynamicParameters();
            DynamicParameters countParameters = new DynamicParameters();
            var whereClause = new StringBuilder();

            // The voucher code is matched anywhere in ma_giao_dich via %...%.
            if (!string.IsNullOrWhiteSpace(input.MaPhieu))
            {
                whereClause.AppendLine(" AND pn.ma_giao_dich like :magiaodich");
                parameters.Add("magiaodich", string.Format("%{0}%", input.MaPhieu));
                countParameters.Add("magiaodich", string.Format("%{0}%", input.MaPhieu));
            }
            // The from-date is parsed by Oracle as dd/mm/yyyy. A string in another layout makes
            // the query fail in the database rather than being ignored.
            if (!string.IsNullOrWhiteSpace(input.TuNgay))
            {
                whereClause.AppendLine(" AND pn.ngay_giao_dich >= to_date(:tungay, 'dd/mm/yyyy')");
                parameters.Add("tungay", input.TuNgay);
                countParameters.Add("tungay", input.TuNgay);
            }
            if (!string.IsNullOrWhiteSpace(input.ToiNgay))
            {
                // Adding one day and using strictly-less keeps the whole end day. For a ToiNgay of
                // day D, a receipt at 23:59 on D is included and one at 00:00 on D+1 is not.
                whereClause.AppendLine(" AND pn.ngay_giao_dich < to_date(:toingay, 'dd/mm/yyyy') + 1");
                parameters.Add("toingay", input.ToiNgay);
                countParameters.Add("toingay", input.ToiNgay);
            }

            // Every join is an INNER JOIN, so a receipt is listed only when its source issue, both
            // warehouses and both facilities exist and are all active. The receiving facility cn
            // must be the caller's facility.
            string query = string.Format(@"SELECT
                                pn.giao_dich_id         AS phieu_nhap_id,
                                pn.ma_giao_dich         AS ma_phieu_nhap,
                                pn.nguon_giao_dich_id   AS phieu_xuat_id,
                                px.ma_giao_dich         AS ma_phieu_xuat,
                                cx.coso_id              AS co_so_xuat_id,
                                cx.tencoso              AS ten_co_so_xuat,
                                cn.coso_id              AS co_so_nhap_id,
                                cn.tencoso              AS ten_co_so_nhap,
                                pn.can_bo_nhap,
                                pn.can_bo_xuat,
                                to_char(pn.ngay_giao_dich, 'dd/mm/yyyy hh24:mi')       AS ngay_nhap,
                                to_char(px.ngay_giao_dich, 'dd/mm/yyyy hh24:mi')       AS ngay_xuat,
                                pn.ghi_chu
                            FROM
                                kho             kn
                                JOIN giao_dich       pn ON pn.kho_nhap = kn.kho_id
                                JOIN kho             kx ON pn.kho_xuat = kx.kho_id
                                JOIN giao_dich       px ON px.giao_dich_id = pn.nguon_giao_dich_id
                                JOIN cosotiemchung   cn ON kn.co_so_quan_ly = cn.coso_id
                                JOIN cosotiemchung   cx ON kx.co_so_quan_ly = cx.coso_id
                            WHERE
                                pn.is_active = 0
                                AND px.is_active = 0
                                AND kn.is_active = 0
                                AND kx.is_active = 0
                                AND cn.is_active = 0
                                AND cx.is_active = 0
                                AND cn.coso_id = :cosoid
                                AND pn.loai_giao_dich = :loaigiaodich {0}
                            ORDER BY
                                pn.ngay_giao_dich DESC,
                                pn.giao_dich_id
                            OFFSET :skipcount ROWS FETCH NEXT :maxresultcount ROWS ONLY", whereClause);
            parameters.Add("cosoid", cosoid);
            // Type 2 is fixed here and in the count query. Both values must stay equal for
            // TotalItem to match the list.
            parameters.Add("loaigiaodich", 2);
            parameters.Add("skipcount", (input.PageNumber - 1) * input.PageSize);
            parameters.Add("maxresultcount", input.PageSize);

            // The page query runs before the count query; the two are separate round trips and not
            // one snapshot.
            var result = await QueryAsync<PhieuNhapCapPhatDto>(query, parameters);

            // The count repeats the join chain and the active checks of the page query, so
            // receipts that drop out there for an inactive source or warehouse are not counted
            // either.
            string countQuery = string.Format(@"SELECT
                                    COUNT(pn.giao_dich_id)
                                FROM
                                    kho             kn
                                    JOIN giao_dich       pn ON pn.kho_nhap = kn.kho_id
                                    JOIN kho             kx ON pn.kho_xuat = kx.kho_id
                                    JOIN giao_dich       px ON px.giao_dich_id = pn.nguon_giao_dich_id
                                    JOIN cosotiemchung   cn ON kn.co_so_quan_ly = cn.coso_id
                                    JOIN cosotiemchung   cx ON kx.co_so_quan_ly = cx.coso_id
                                WHERE
                                    pn.is_active = 0
                                    AND px.is_active = 0
                                    AND kn.is_active = 0
                                    AND kx.is_active = 0
                                    AND cn.is_active = 0
                                    AND cx.is_active = 0
                                    AND cn.coso_id = :cosoid
                                    AND pn.loai_giao_dich = :loaigiaodich {0}", whereClause);
            countParameters.Add("cosoid", cosoid);
            countParameters.Add("loaigiaodich", 2);

            var totalItem = (await QueryAsync<int>(countQuery, countParameters)).First();
            return new PagedList<PhieuNhapCapPhatDto>
            {
                PageNumber = input.PageNumber,
                PageSize = input.PageSize,
                DataList = result.ToList(),
                TotalItem = totalItem
            };
        }

        /// <summary>
        /// Returns the lines of one type-2 receipt into the facility's warehouse, with unit data,
        /// freeze and temperature indicator names, dates as dd/mm/yyyy text and the 0/1/2 expiry
        /// status. The receipt id alone is not enough: the query also requires the warehouse's
        /// facility to equal coSoId, so another facility's receipt yields an empty list.
        /// </summary>
        public async Task<List<ChiTietPhieuDto>> XemChiTietPhieuNhapCapPhat(int coSoId, long phieuNhapCapPhatId)
        {
            var vacxinbo = this.GetBusiness<CauHinhKhoBusiness>();
            var cauhinh = vacxinbo.GetCauHinhKhoByCoSoID(coSoId);
            // The last LEFT JOIN finds the receiving warehouse's current stock row for each line,
            // matched on material, lot number, expiry and manufacturer, and returns its
            // kho_chi_tiet_id. When no stock row matches, that id is null; this includes lines
            // with a null expiry, because NULL never equals NULL.
            string query = @"SELECT
                                pnct.giao_dich_vat_tu_id as chi_tiet_phieu_id,
                                pnct.vat_tu_id,
                                vt.ten_vat_tu,
                                pnct.so_lo,
                                pnct.so_luong,
                                dvt.don_vi_tinh_id,
                                dvt.mo_ta as ten_don_vi_tinh,
                                dvtqd.don_vi_tinh_id as don_vi_tinh_quy_doi_id,
                                dvtqd.mo_ta as ten_don_vi_tinh_quy_doi,
                                vtnsx.so_luong_quy_doi,   
                                vtnsx.quy_cach_dong_goi,
                                pnct.don_gia,
                                pnct.chi_thi_dong_bang_id,
                                ctdb.ten as ten_chi_thi_dong_bang,
                                pnct.chi_thi_nhiet_do_id,
                                ctnd.ten as ten_chi_thi_nhiet_do,
                                NVL2(pnct.ngay_san_xuat, to_char(pnct.ngay_san_xuat, 'dd/mm/yyyy'), null) as ngay_san_xuat,
                                NVL2(pnct.han_dung, to_char(pnct.han_dung, 'dd/mm/yyyy'), null) as han_dung,
                                pnct.nha_san_xuat_id,
                                nsx.ten_nha_san_xuat,
                                (
                                    CASE
                                        WHEN pnct.han_dung < trunc(SYSDATE) THEN
                                            1
                                        WHEN ( pnct.han_dung >= trunc(SYSDATE)
                                               AND pnct.han_dung <= :nguongcanhbao + trunc(SYSDATE) ) THEN
                                            2
                                        ELSE
                                            0
                                    END
                                ) AS tinh_trang_han_su_dung,
                                kct.kho_chi_tiet_id
                            FROM
                                kho             kn
                                JOIN giao_dich       pn ON pn.kho_nhap = kn.kho_id    
                                JOIN giao_dich_vat_tu pnct on pn.giao_dich_id = pnct.giao_dich_id
                                join vat_tu vt on pnct.vat_tu_id = vt.vat_tu_id
                                join nha_san_xuat nsx on pnct.nha_san_xuat_id = nsx.nha_san_xuat_id    
                                left join vat_tu_nha_san_xuat vtnsx on vtnsx.vat_tu_id = vt.vat_tu_id and vtnsx.nha_san_xuat_id = nsx.nha_san_xuat_id
                                left join don_vi_tinh dvt on vtnsx.don_vi_tinh = dvt.don_vi_tinh_id
                                left join don_vi_tinh dvtqd on vtnsx.don_vi_tinh_quy_doi = dvtqd.don_vi_tinh_id
                                left join chi_thi_tinh_trang_vac_xin ctdb on ctdb.chi_thi_id = pnct.chi_thi_dong_bang_id and ctdb.loai_chi_thi = 1
                                left join chi_thi_tinh_trang_vac_xin ctnd on ctnd.chi_thi_id = pnct.chi_thi_nhiet_do_id and ctnd.loai_chi_thi = 2
                                left join kho_chi_tiet kct on kn.kho_id = kct.kho_id   
                                        and pnct.vat_tu_id = kct.vat_tu_id 
                                        and pnct.so_lo = kct.so_lo 
                                        and pnct.han_dung = kct.han_dung
                                        and vtnsx.nha_san_xuat_id = kct.nha_san_xuat_id
                            WHERE
                                pn.is_active = 0    
                                AND kn.is_active = 0
                                AND pnct.is_active = 0
                                AND vt.is_active = 0
                                AND nsx.is_active = 0     
                                AND kn.co_so_quan_ly = :cosoid
                                AND pn.loai_giao_dich = :loaigiaodich 
                                AND pn.giao_dich_id = :giaodichid
                                AND pnct.so_luong > 0
                            ORDER BY
                                vt.ten_vat_tu";
            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("cosoid", coSoId);
            parameters.Add("loaigiaodich", 2);
            parameters.Add("giaodichid", phieuNhapCapPhatId);
            // :nguongcanhbao feeds the same expiry-status CASE as the stock views, using the
            // facility's configured day threshold.
            parameters.Add("nguongcanhbao", cauhinh.HAN_SU_DUNG);

            var result = await QueryAsync<ChiTietPhieuDto>(query, parameters);

            // Lines with zero or negative quantity are filtered out in SQL, so they never appear
            // here. The list is ordered by material name.
            return result.ToList();
        }

        /// <summary>
        /// Searches issues for use (type 5) from the facility's warehouse, newest first, with an
        /// optional code filter and an inclusive date range. These vouchers have no receiving side,
        /// so only the issuing warehouse and facility are joined.
        /// </summary>
        public async Task<PagedList<PhieuXuatSuDungDto>> TimKiemPhieuXuatSuDung(int cosoid, TimKiemPhieuXuatSuDungInput input)
        {
            DynamicParameters parameters = new DynamicParameters();
            DynamicParameters countParameters = new DynamicParameters();
            var whereClause = new StringBuilder();

            if (!string.IsNullOrWhiteSpace(input.MaPhieu))
            {
                whereClause.AppendLine(" AND px.ma_giao_dich like :magiaodich");
                parameters.Add("magiaodich", string.Format("%{0}%", input.MaPhieu));
                countParameters.Add("magiaodich", string.Format("%{0}%", input.MaPhieu));
            }
            if (!string.IsNullOrWhiteSpace(input.TuNgay))
            {
                whereClause.AppendLine(" AND px.ngay_giao_dich >= to_date(:tungay, 'dd/mm/yyyy')");
                parameters.Add("tungay", input.TuNgay);
                countParameters.Add("tungay", input.TuNgay);
            }
            if (!string.IsNullOrWhiteSpace(input.ToiNgay))
            {
                whereClause.AppendLine(" AND px.ngay_giao_dich < to_date(:toingay, 'dd/mm/yyyy') + 1");
                parameters.Add("toingay", input.ToiNgay);
                countParameters.Add("toingay", input.ToiNgay);
            }

            // The facility must match the issuing side cx. The filter fragments refer to px, the
            // alias of the issue voucher in this query.
            string query = string.Format(@"SELECT
                                px.giao_dich_id     AS phieu_xuat_id,
                                px.ma_giao_dich     AS ma_phieu_xuat,
                                cx.coso_id          AS co_so_xuat_id,
                                cx.tencoso          AS ten_co_so_xuat,
                                to_char(px.ngay_giao_dich, 'dd/mm/yyyy hh24:mi')   AS ngay_xuat,
                                px.can_bo_xuat,
                                px.ghi_chu
                            FROM
                                kho             kx
                                JOIN giao_dich       px ON px.kho_xuat = kx.kho_id
                                JOIN cosotiemchung   cx ON kx.co_so_quan_ly = cx.coso_id
                            WHERE
                                px.is_active = 0
                                AND kx.is_active = 0
                                AND cx.is_active = 0
                                AND cx.coso_id = :cosoid
                                AND px.loai_giao_dich = :loaigiaodich
                                {0}
                            ORDER BY
                                px.ngay_giao_dich DESC,
                                px.giao_dich_id 
                            offset :skipcount rows fetch next :maxresultcount rows only", whereClause);
            parameters.Add("cosoid", cosoid);
            // Type 5 is bound in both the page and the count parameter sets and must be kept
            // identical in both.
            parameters.Add("loaigiaodich", 5);
            parameters.Add("skipcount", (input.PageNumber - 1) * input.PageSize);
            parameters.Add("maxresultcount", input.PageSize);

            var result = await QueryAsync<PhieuXuatSuDungDto>(query, parameters);

            string countQuery = string.Format(@"SELECT
                                    COUNT(px.giao_dich_id)
                                FROM
                                    kho             kx
                                    JOIN giao_dich       px ON px.kho_xuat = kx.kho_id
                                    JOIN cosotiemchung   cx ON kx.co_so_quan_ly = cx.coso_id
                                WHERE
                                    px.is_active = 0
                                    AND kx.is_active = 0
                                    AND cx.is_active = 0
                                    AND cx.coso_id = :cosoid
                                    AND px.loai_giao_dich = :loaigiaodich
                                    {0}", whereClause);
            countParameters.Add("cosoid", cosoid);
            countParameters.Add("loaigiaodich", 5);

            var totalItem = (await QueryAsync<int>(countQuery, countParameters)).First();
            return new PagedList<PhieuXuatSuDungDto>
            {
                PageNumber = input.PageNumber,
                PageSize = input.PageSize,
                DataList = result.ToList(),
                TotalItem = totalItem
            };
        }

        /// <summary>
        /// Returns the lines of one type-5 issue, built like the receipt detail but joined through
        /// kho_xuat. Here kct.kho_chi_tiet_id points to the issuing warehouse's stock row that the
        /// line draws on.
        /// </summary>
        public async Task<List<ChiTietPhieuDto>> XemChiTietPhieuXuatSuDung(int coSoId, long phieuXuatSuDungId)
        {
            var vacxinbo = this.GetBusiness<CauHinhKhoBusiness>();
            var cauhinh = vacxinbo.GetCauHinhKhoByCoSoID(coSoId);
            // The stock-row join matches on lot, expiry and manufacturer, in the same way as for
            // receipts. CapNhatPhieuXuatSuDung later works from kho_chi_tiet ids, which callers
            // can take from this column.
            string query = @"SELECT
                                pnct.giao_dich_vat_tu_id as chi_tiet_phieu_id,
                                pnct.vat_tu_id,
                                vt.ten_vat_tu,
                                pnct.so_lo,
                                pnct.so_luong,
                                dvt.don_vi_tinh_id,
                                dvt.mo_ta as ten_don_vi_tinh,
                                dvtqd.don_vi_tinh_id as don_vi_tinh_quy_doi_id,
                                dvtqd.mo_ta as ten_don_vi_tinh_quy_doi,
                                vtnsx.so_luong_quy_doi,   
                                vtnsx.quy_cach_dong_goi,
                                pnct.don_gia,
                                pnct.chi_thi_dong_bang_id,
                                ctdb.ten as ten_chi_thi_dong_bang,
                                pnct.chi_thi_nhiet_do_id,
                                ctnd.ten as ten_chi_thi_nhiet_do,
                                NVL2(pnct.ngay_san_xuat, to_char(pnct.ngay_san_xuat, 'dd/mm/yyyy'), null) as ngay_san_xuat,
                                NVL2(pnct.han_dung, to_char(pnct.han_dung, 'dd/mm/yyyy'), null) as han_dung,
                                pnct.nha_san_xuat_id,
                                nsx.ten_nha_san_xuat,
                                (
                                    CASE
                                        WHEN pnct.han_dung < trunc(SYSDATE) THEN
                                            1
                                        WHEN ( pnct.han_dung >= trunc(SYSDATE)
                                               AND pnct.han_dung <= :nguongcanhbao + trunc(SYSDATE) ) THEN
                                            2
                                        ELSE
                                            0
                                    END
                                ) AS tinh_trang_han_su_dung, kct.kho_chi_tiet_id
                            FROM
                                kho             kn
                                JOIN giao_dich       pn ON pn.kho_xuat = kn.kho_id    
                                JOIN giao_dich_vat_tu pnct on pn.giao_dich_id = pnct.giao_dich_id
                                join vat_tu vt on pnct.vat_tu_id = vt.vat_tu_id
                                join nha_san_xuat nsx on pnct.nha_san_xuat_id = nsx.nha_san_xuat_id    
                                left join vat_tu_nha_san_xuat vtnsx on vtnsx.vat_tu_id = vt.vat_tu_id and vtnsx.nha_san_xuat_id = nsx.nha_san_xuat_id
                                left join don_vi_tinh dvt on vtnsx.don_vi_tinh = dvt.don_vi_tinh_id
                                left join don_vi_tinh dvtqd on vtnsx.don_vi_tinh_quy_doi = dvtqd.don_vi_tinh_id
                                left join chi_thi_tinh_trang_vac_xin ctdb on ctdb.chi_thi_id = pnct.chi_thi_dong_bang_id and ctdb.loai_chi_thi = 1
                                left join chi_thi_tinh_trang_vac_xin ctnd on ctnd.chi_thi_id = pnct.chi_thi_nhiet_do_id and ctnd.loai_chi_thi = 2
                                left join kho_chi_tiet kct on kn.kho_id = kct.kho_id   
                                        and pnct.vat_tu_id = kct.vat_tu_id 
                                        and pnct.so_lo = kct.so_lo 
                                        and pnct.han_dung = kct.han_dung
                                        and vtnsx.nha_san_xuat_id = kct.nha_san_xuat_id  
                            WHERE
                                pn.is_active = 0    
                                AND kn.is_active = 0
                                AND pnct.is_active = 0
                                AND vt.is_active = 0
                                AND nsx.is_active = 0     
                                AND kn.co_so_quan_ly = :cosoid
                                AND pn.loai_giao_dich = :loaigiaodich 
                                AND pn.giao_dich_id = :giaodichid
                                AND pnct.so_luong > 0
                            ORDER BY
                                vt.ten_vat_tu";
            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("cosoid", coSoId);
            parameters.Add("loaigiaodich", 5);
            parameters.Add("giaodichid", phieuXuatSuDungId);
            parameters.Add("nguongcanhbao", cauhinh.HAN_SU_DUNG);

            var result = await QueryAsync<ChiTietPhieuDto>(query, parameters);

            return result.ToList();
        }

        /// <summary>
        /// Searches allocation issues (type 4) whose receiving warehouse belongs to the facility,
        /// that is, issues sent to this facility from elsewhere. They are listed newest first with
        /// their status id, and TotalItem comes from a matching COUNT query.
        /// </summary>
        public async Task<PagedList<PhieuXuatCapPhatDto>> TimKiemPhieuXuatCapPhat(int cosoid, TimKiemPhieuXuatCapPhatInput input)
        {
            DynamicParameters parameters = new DynamicParameters();
            DynamicParameters countParameters = new DynamicParameters();
            var whereClause = new StringBuilder();

            if (!string.IsNullOrWhiteSpace(input.MaPhieu))
            {
                whereClause.AppendLine(" AND px.ma_giao_dich like :magiaodich");
                parameters.Add("magiaodich", string.Format("%{0}%", input.MaPhieu));
                countParameters.Add("magiaodich", string.Format("%{0}%", input.MaPhieu));
            }
            if (!string.IsNullOrWhiteSpace(input.TuNgay))
            {
                whereClause.AppendLine(" AND px.ngay_giao_dich >= to_date(:tungay, 'dd/mm/yyyy')");
                parameters.Add("tungay", input.TuNgay);
                countParameters.Add("tungay", input.TuNgay);
            }
            if (!string.IsNullOrWhiteSpace(input.ToiNgay))
            {
                whereClause.AppendLine(" AND px.ngay_giao_dich < to_date(:toingay, 'dd/mm/yyyy') + 1");
                parameters.Add("toingay", input.ToiNgay);
                countParameters.Add("toingay", input.ToiNgay);
            }
            // A non-null TrangThai filters on trang_thai_giao_dich_id exactly; null lists every
            // status.
            if (input.TrangThai != null)
            {
                whereClause.AppendLine(" AND px.trang_thai_giao_dich_id = :trangthaigiaodich");
                parameters.Add("trangthaigiaodich", input.TrangThai);
                countParameters.Add("trangthaigiaodich", input.TrangThai);
            }
            // The scope predicate is on cn, the receiving facility, not on the issuing facility
            // cx. The filter fragments use px for the dates and the code.
            string query = string.Format(@"SELECT
                                px.giao_dich_id     AS phieu_xuat_id,
                                px.ma_giao_dich     AS ma_phieu_xuat,
                                cx.coso_id          AS co_so_xuat_id,
                                cx.tencoso          AS ten_co_so_xuat,
                                px.can_bo_xuat,
                                cn.coso_id          AS co_so_nhap_id,
                                cn.tencoso          AS ten_co_so_nhap,
                                px.can_bo_nhap,
                                to_char(px.ngay_giao_dich, 'dd/mm/yyyy hh24:mi')   AS ngay_xuat,
                                px.ghi_chu,
                                px.trang_thai_giao_dich_id
                            FROM
                                kho             kx
                                JOIN giao_dich       px ON kx.kho_id = px.kho_xuat
                                JOIN kho             kn ON px.kho_nhap = kn.kho_id
                                JOIN cosotiemchung   cn ON kn.co_so_quan_ly = cn.coso_id
                                JOIN cosotiemchung   cx ON kx.co_so_quan_ly = cx.coso_id
                            WHERE
                                px.is_active = 0
                                AND kn.is_active = 0
                                AND kx.is_active = 0
                                AND cn.is_active = 0
                                AND cx.is_active = 0
                                AND cn.coso_id = :cosoid
                                AND px.loai_giao_dich = :loaigiaodich                                 
                                {0}
                            ORDER BY
                                px.ngay_giao_dich DESC,
                                px.giao_dich_id
                            OFFSET :skipcount ROWS FETCH NEXT :maxresultcount ROWS ONLY", whereClause);
            parameters.Add("cosoid", cosoid);
            // Type 4 is bound in both parameter sets.
            parameters.Add("loaigiaodich", 4);
            parameters.Add("skipcount", (input.PageNumber - 1) * input.PageSize);
            parameters.Add("maxresultcount", input.PageSize);

            var result = await QueryAsync<PhieuXuatCapPhatDto>(query, parameters);

            string countQuery = string.Format(@"SELECT
                                        COUNT(px.giao_dich_id)                                
                                    FROM
                                        kho             kx
                                        JOIN giao_dich       px ON kx.kho_id = px.kho_xuat
                                        JOIN kho             kn ON px.kho_nhap = kn.kho_id
                                        JOIN cosotiemchung   cn ON kn.co_so_quan_ly = cn.coso_id
                                        JOIN cosotiemchung   cx ON kx.co_so_quan_ly = cx.coso_id
                                    WHERE
                                        px.is_active = 0
                                        AND kn.is_active = 0
                                        AND kx.is_active = 0
                                        AND cn.is_active = 0
                                        AND cx.is_active = 0
                                        AND cn.coso_id = :cosoid
                                        AND px.loai_giao_dich = :loaigiaodich
                                        {0}", whereClause);
            countParameters.Add("cosoid", cosoid);
            countParameters.Add("loaigiaodich", 4);

            var totalItem = (await QueryAsync<int>(countQuery, countParameters)).First();
            return new PagedList<PhieuXuatCapPhatDto>
            {
                PageNumber = input.PageNumber,
                PageSize = input.PageSize,
                DataList = result.ToList(),
                TotalItem = totalItem
            };
        }

        /// <summary>
        /// Returns the lines of one type-4 allocation issue for either party. The facility matches
        /// when it manages the issuing warehouse or the receiving warehouse. Unlike the other
        /// detail queries, manufacturer is a LEFT JOIN and no stock-row id is returned.
        /// </summary>
        public async Task<List<ChiTietPhieuDto>> XemChiTietPhieuXuatCapPhat(int coSoId, long phieuXuatCapPhatId)
        {
            var vacxinbo = this.GetBusiness<CauHinhKhoBusiness>();
            var cauhinh = vacxinbo.GetCauHinhKhoByCoSoID(coSoId);
            // The receiving warehouse kn is LEFT JOINed and checked only in the IN list. If kn is
            // missing, the IN test still passes for the issuing facility, and NULL never matches
            // the other side.
            string query = @"SELECT
                                    pxct.giao_dich_vat_tu_id as chi_tiet_phieu_id,
                                    pxct.vat_tu_id,
                                    vt.ten_vat_tu,
                                    pxct.so_lo,
                                    pxct.so_luong,
                                    dvt.don_vi_tinh_id,
                                    dvt.mo_ta as ten_don_vi_tinh,
                                    dvtqd.don_vi_tinh_id as don_vi_tinh_quy_doi_id,
                                    dvtqd.mo_ta as ten_don_vi_tinh_quy_doi,
                                    vtnsx.so_luong_quy_doi,   
                                    vtnsx.quy_cach_dong_goi,
                                    pxct.don_gia,
                                    pxct.chi_thi_dong_bang_id,
                                    ctdb.ten as ten_chi_thi_dong_bang,
                                    pxct.chi_thi_nhiet_do_id,
                                    ctnd.ten as ten_chi_thi_nhiet_do,
                                    NVL2(pxct.ngay_san_xuat, to_char(pxct.ngay_san_xuat, 'dd/mm/yyyy'), null) as ngay_san_xuat,
                                    NVL2(pxct.han_dung, to_char(pxct.han_dung, 'dd/mm/yyyy'), null) as han_dung,
                                    pxct.nha_san_xuat_id,
                                    nsx.ten_nha_san_xuat,
                                    (
                                        CASE
                                            WHEN pxct.han_dung < trunc(SYSDATE) THEN
                                                1
                                            WHEN ( pxct.han_dung >= trunc(SYSDATE)
                                                   AND pxct.han_dung <= :nguongcanhbao + trunc(SYSDATE) ) THEN
                                                2
                                            ELSE
                                                0
                                        END
                                    ) AS tinh_trang_han_su_dung
                                FROM
                                    kho             kx
                                    JOIN giao_dich       px ON px.kho_xuat = kx.kho_id    
                                    JOIN giao_dich_vat_tu pxct on px.giao_dich_id = pxct.giao_dich_id
                                    join vat_tu vt on pxct.vat_tu_id = vt.vat_tu_id        
                                    left join nha_san_xuat nsx on pxct.nha_san_xuat_id = nsx.nha_san_xuat_id    
                                    left join vat_tu_nha_san_xuat vtnsx on vtnsx.vat_tu_id = vt.vat_tu_id and vtnsx.nha_san_xuat_id = nsx.nha_san_xuat_id    
                                    left join don_vi_tinh dvt on vtnsx.don_vi_tinh = dvt.don_vi_tinh_id
                                    left join don_vi_tinh dvtqd on vtnsx.don_vi_tinh_quy_doi = dvtqd.don_vi_tinh_id
                                    left join chi_thi_tinh_trang_vac_xin ctdb on ctdb.chi_thi_id = pxct.chi_thi_dong_bang_id and ctdb.loai_chi_thi = 1
                                    left join chi_thi_tinh_trang_vac_xin ctnd on ctnd.chi_thi_id = pxct.chi_thi_nhiet_do_id and ctnd.loai_chi_thi = 2
                                    left join kho kn on px.kho_nhap = kn.kho_id
                                WHERE
                                    px.is_active = 0    
                                    AND kx.is_active = 0
                                    AND pxct.is_active = 0
                                    AND vt.is_active = 0    
                                    AND px.loai_giao_dich = :loaigiaodich 
                                    AND px.giao_dich_id = :giaodichid
                                    AND :cosoid IN (kn.co_so_quan_ly, kx.co_so_quan_ly)
                                    AND pxct.so_luong > 0
                                ORDER BY
                                    vt.ten_vat_tu";
            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("loaigiaodich", 4);
            parameters.Add("giaodichid", phieuXuatCapPhatId);
            parameters.Add("cosoid", coSoId);
            // The status CASE uses :nguongcanhbao, which is taken from the caller's configuration,
            // whichever side of the issue the caller is on.
            parameters.Add("nguongcanhbao", cauhinh.HAN_SU_DUNG);

            var result = await QueryAsync<ChiTietPhieuDto>(query, parameters);

            return result.ToList();
        }


        /// <summary>
        /// Records the receipt of an allocation issue into the facility's warehouse within one
        /// Oracle transaction. The steps run in this order: insert the receipt header, insert a
        /// history row, then for each line insert it and add its quantity to a matching stock row
        /// or create one. The source issue is then passed to CapNhatTrangThaiGiaoDich, the
        /// transaction is committed, and the new receipt is handed to Elasticsearch.
        /// </summary>
        public void ThemPhieuNhapCapPhat(int coSoId, long userId, ThemPhieuNhapCapPhatInput input)
        {
            var lichSuGiaoDichBuiness = this.GetBusiness<LichSuGiaoDichBusiness>();
            var giaoDichVatTuBusiness = this.GetBusiness<GiaoDichVatTuBusiness>();
            var giaodichbo = this.GetBusiness<GiaoDichBusiness>();
            var khobo = this.GetBusiness<global::Business.Business.KhoVatTu.KhoBusiness>();
            var muatubo = this.GetBusiness<global::Business.Business.KhoVatTu.NhapTuNhaCungCapBusiness>();

            // The receiving warehouse is the first active KHO managed by the facility. First()
            // throws InvalidOperationException when the facility has no active warehouse, so
            // nothing is written in that case.
            var kho_nhap = context.KHO.Where(x => x.IS_ACTIVE == 0 && x.CO_SO_QUAN_LY == coSoId).First();
            using (Oracle.ManagedDataAccess.Client.OracleConnection sqlConnection = new Oracle.ManagedDataAccess.Client.OracleConnection(ConfigurationManager.ConnectionStrings["DapperContext"].ConnectionString))
            {
                sqlConnection.Open();
                using (Oracle.ManagedDataAccess.Client.OracleCommand sqlCmd = sqlConnection.CreateCommand())
                {
                    //start a local transaction
                    Oracle.ManagedDataAccess.Client.OracleTransaction sqlTran = sqlConnection.BeginTransaction(System.Data.IsolationLevel.ReadCommitted);
                    // Each KhoBusiness write below receives this command and so runs inside the
                    // transaction. If any step throws before Commit, nothing is committed.
                    sqlCmd.Transaction = sqlTran;

                    // The source issue is read here, and its issuing warehouse, issuing user and
                    // issuing staff are copied onto the receipt, so they always come from the
                    // issue and not from the input.
                    var tt_slp = khobo.ChiTietPhieuXuat(input.phieu_xuat_id);

                    GiaoDichDto dt = new GiaoDichDto();
                    dt.MaGiaoDich = input.ma_phieu_nhap;
                    dt.LoaiGiaoDich = 2;
                    // The date must be in exactly dd/MM/yyyy HH:mm. Any other layout throws
                    // FormatException before any row is written.
                    dt.NgayGiaoDich = DateTime.ParseExact(input.ngay_nhap, "dd/MM/yyyy HH:mm", null);
                    dt.CanBoNhap = input.can_bo_nhap;
                    dt.CanBoXuat = tt_slp.CanBoXuat;

                    dt.NguoiTao = userId;
                    dt.NgayTao = DateTime.Now;
                    dt.NguonGiaoDichId = input.phieu_xuat_id;
                    dt.KhoXuat = tt_slp.KhoXuat;
                    dt.KhoNhap = kho_nhap.KHO_ID;
                    dt.NguoiNhap = userId;
                    dt.NguoiXuat = tt_slp.NguoiXuat;
                    dt.GhiChu = input.ghi_chu;
                    // MaGiaoDichEn keeps an upper-cased copy of the code run through
                    // ConvertToUnSign. ma_phieu_nhap must not be null here, because ToUpper is
                    // called on it directly.
                    dt.MaGiaoDichEn = CommonConvert.ConvertToUnSign(dt.MaGiaoDich.ToUpper());

                    // The id returned for the new header links the history row, every line and the
                    // Elasticsearch sync to this receipt.
                    decimal id_gd = khobo.ThemMoiBangGiaoDich(dt, sqlCmd);

                    LichSuGiaoDichDto lsgd = new LichSuGiaoDichDto();
                    lsgd.GiaoDichId = id_gd;
                    lsgd.NgayGiaoDich = dt.NgayGiaoDich;
                    lsgd.NguoiTao = userId;
                    lsgd.TrangThaiGiaoDichId = dt.TrangThaiGiaoDichId;
                    khobo.ThemMoiBangLichSuGiaoDich(lsgd, sqlCmd);


                    DateTime ngay_nhap = DateTime.Now;
                    // Each input line becomes one transaction line and one stock change. Duplicate
                    // lines with the same lot key are applied one after another to the same stock
                    // row.
                    foreach (var ddct in input.ds_chi_tiet)
                    {
                        GiaoDichVatTuDto gdvt = new GiaoDichVatTuDto();
                        gdvt.NguoiTao = userId;
                        gdvt.VatTuId = ddct.vat_tu_id;
                        gdvt.SoLo = ddct.so_lo;
                        gdvt.SoLuong = ddct.so_luong;
                        gdvt.NhaSanXuatId = ddct.nha_san_xuat_id;
                        gdvt.ChiThiNhietDoId = (short?)ddct.chi_thi_nhiet_do_id;
                        gdvt.ChiThiDongBangId = (short?)ddct.chi_thi_dong_bang_id;
                        // A unit price of 0 is stored as null. That null is also part of the key
                        // used to find the stock row below.
                        gdvt.DonGia = ddct.don_gia != 0 ? ddct.don_gia : null;
                        gdvt.GiaoDichId = id_gd;
                        // An empty expiry string leaves HanDung null. A non-empty one must be
                        // dd/MM/yyyy or ParseExact throws.
                        if (!string.IsNullOrEmpty(ddct.han_dung))
                        {
                            gdvt.HanDung = DateTime.ParseExact(ddct.han_dung, "dd/MM/yyyy", null);
                        }
                        khobo.ThemMoiBangGiaoDichVatTu(gdvt, sqlCmd);

                        // An existing stock row is looked up by warehouse, material, lot, expiry,
                        // manufacturer, price and supplier. A receipt of the same lot at a
                        // different price therefore creates a separate stock row.
                        KhoChiTietDto Khot = muatubo.GetKhoChiTiet(kho_nhap.KHO_ID, gdvt.VatTuId, gdvt.SoLo, gdvt.HanDung, gdvt.NhaSanXuatId, gdvt.DonGia, gdvt.NhaCungCapId);
                        if (Khot != null)
                        {
                            // The received quantity is added to the existing balance. A negative
                            // line quantity can push it below zero, which is refused, and the
                            // throw leaves the transaction uncommitted. For example, a balance of
                            // 5 with a line of -8 gives -3 and throws.
                            Khot.SoLuong = Khot.SoLuong + ddct.so_luong;
                            Khot.NguoiSua = userId;
                            if (Khot.SoLuong * 1m < 0)
                            {
                                throw new UserFriendlyException("Cập nhật số lượng sai. Dẫn đến âm kho!");
                            }
                            khobo.CapNhatKhoChiTiet(Khot, sqlCmd);
                        }
                        else
                        {
                            // A new stock row starts from the DTO's own SoLuong plus the received
                            // amount. It is tied to the receiving warehouse and its facility, and
                            // its remaining fields are copied from the line.
                            Khot = new KhoChiTietDto();
                            Khot.DonGia = gdvt.DonGia;
                            Khot.SoLuong = Khot.SoLuong + ddct.so_luong;
                            Khot.SoLo = gdvt.SoLo;
                            Khot.HanDung = gdvt.HanDung;
                            Khot.VatTuId = gdvt.VatTuId;
                            Khot.KhoId = kho_nhap.KHO_ID;
                            Khot.NhaSanXuatId = gdvt.NhaSanXuatId;
                            Khot.NhaCungCapId = gdvt.NhaCungCapId;
                            Khot.NguonCungCapId = gdvt.NguonCungCapId;
                            Khot.NguoiTao = userId;
                            Khot.CoSoId = kho_nhap.CO_SO_QUAN_LY;
                            Khot.SoLoNhapId = gdvt.SoLoNhapId;
                            khobo.ThemMoiKhoChiTiet(Khot, sqlCmd);
                        }

                    }
                    // CapNhatTrangThaiGiaoDich is called with the source issue's id on the same
                    // command, so this change commits or fails together with the receipt.
                    khobo.CapNhatTrangThaiGiaoDich(tt_slp.GiaoDichId, userId, sqlCmd);
                    // Commit comes before the Elasticsearch call, so the index is only told about
                    // data that is already stored. If the sync throws, the database changes stay
                    // committed.
                    sqlTran.Commit();

                    // Sync code 1 is passed after creating a voucher; the edit and delete methods
                    // below pass 2 and 3.
                    ElasticsearchBusiness elasticsearchBusiness = new ElasticsearchBusiness();
                    elasticsearchBusiness.ThemGiaoDichSync(id_gd, 1);
                    sqlConnection.Close();
                }
            }
        }

        /// <summary>
        /// Records an issue for use (type 5) from the facility's warehouse in one transaction. Each
        /// line names an existing stock row by kho_chi_tiet_id, and the line's lot, manufacturer,
        /// supplier, price and expiry are copied from that row. The method refuses rows from
        /// another warehouse, expired lots and quantities above stock.
        /// </summary>
        public void ThemPhieuXuatSuDung(int coSoId, long userId, ThemPhieuXuatSuDungInput input)
        {
            var lichSuGiaoDichBuiness = this.GetBusiness<LichSuGiaoDichBusiness>();
            var giaoDichVatTuBusiness = this.GetBusiness<GiaoDichVatTuBusiness>();
            var giaodichbo = this.GetBusiness<GiaoDichBusiness>();
            var khobo = new global::Business.Business.KhoVatTu.KhoBusiness();
            // As with receipts, the facility's first active warehouse is used, and First() throws
            // when there is none.
            var kho_xuat = context.KHO.Where(x => x.IS_ACTIVE == 0 && x.CO_SO_QUAN_LY == coSoId).First();
            using (Oracle.ManagedDataAccess.Client.OracleConnection sqlConnection = new Oracle.ManagedDataAccess.Client.OracleConnection(ConfigurationManager.ConnectionStrings["DapperContext"].ConnectionString))
            {
                sqlConnection.Open();
                using (Oracle.ManagedDataAccess.Client.OracleCommand sqlCmd = sqlConnection.CreateCommand())
                {
                    //start a local transaction
                    Oracle.ManagedDataAccess.Client.OracleTransaction sqlTran = sqlConnection.BeginTransaction(System.Data.IsolationLevel.ReadCommitted);
                    sqlCmd.Transaction = sqlTran;

                    GiaoDichDto dt = new GiaoDichDto();
                    dt.LoaiGiaoDich = 5;
                    // New usage issues start with status 1, and the history row below copies that
                    // status.
                    dt.TrangThaiGiaoDichId = 1;
                    dt.NgayGiaoDich = DateTime.ParseExact(input.ngay_xuat, "dd/MM/yyyy HH:mm", null);
                    dt.NguoiXuat = userId;
                    dt.KhoXuat = kho_xuat.KHO_ID;
                    dt.CanBoXuat = !string.IsNullOrEmpty(input.can_bo_xuat) ? input.can_bo_xuat.Trim() : null;
                    dt.NguoiTao = userId;
                    dt.GhiChu = !string.IsNullOrEmpty(input.ghi_chu) ? input.ghi_chu.Trim() : null;
                    // An empty or null code is stored as null, and MaGiaoDichEn then stays null as
                    // well, so no exception comes from ToUpper.
                    dt.MaGiaoDich = !string.IsNullOrEmpty(input.ma_phieu_xuat) ? input.ma_phieu_xuat : null;
                    dt.MaGiaoDichEn = dt.MaGiaoDich != null ? CommonConvert.ConvertToUnSign(dt.MaGiaoDich.ToUpper()) : null;
                    decimal id_gd = khobo.ThemMoiBangGiaoDich(dt, sqlCmd);

                    LichSuGiaoDichDto lsgd = new LichSuGiaoDichDto();
                    lsgd.GiaoDichId = id_gd;
                    lsgd.NgayGiaoDich = dt.NgayGiaoDich;
                    lsgd.NguoiTao = userId;
                    lsgd.TrangThaiGiaoDichId = dt.TrangThaiGiaoDichId;
                    khobo.ThemMoiBangLichSuGiaoDich(lsgd, sqlCmd);

                    // The lines are handled in input order. Any refusal rolls back everything
                    // written so far in this call, including the header and the history row.
                    foreach (var ddct in input.ds_chi_tiet)
                    {
                        // The stock row is read over the same connection. Requiring its KhoId to
                        // equal the facility's warehouse stops a request from drawing on another
                        // warehouse's stock.
                        KhoChiTietDto Khot = khobo.GetKhoChiTietById(ddct.kho_chi_tiet_id, sqlConnection);
                        if (Khot == null || Khot.KhoId != kho_xuat.KHO_ID)
                        {
                            sqlTran.Rollback();
                            sqlConnection.Close();
                            throw new UserFriendlyException("Không tồn tại vật tư xuất");
                        }

                        if (Khot.HanDung != null)
                        {
                            // The issue date's day is compared with the expiry day. A positive
                            // difference means the issue falls after expiry: issuing on day D+1
                            // from a lot expiring on day D gives 1 and is refused, while issuing
                            // on day D itself gives 0 and is allowed.
                            TimeSpan ts = dt.NgayGiaoDich.Value.Date - Khot.HanDung.Value.Date;
                            if (ts.TotalDays > 0)
                            {
                                sqlTran.Rollback();
                                sqlConnection.Close();
                                throw new UserFriendlyException("Vật tư " + ddct.ten_vat_tu + " đã hết hạn");
                            }
                        }

                        // Only quantity and indicators come from the request. Everything that
                        // identifies the lot is taken from the stored stock row, so the line
                        // always matches the stock it was drawn from.
                        GiaoDichVatTuDto gdvt = new GiaoDichVatTuDto();
                        gdvt.NguoiTao = userId;
                        gdvt.VatTuId = Khot.VatTuId.Value;
                        gdvt.SoLo = Khot.SoLo;
                        gdvt.SoLuong = ddct.so_luong;
                        gdvt.NhaSanXuatId = Khot.NhaSanXuatId;
                        gdvt.NhaCungCapId = Khot.NhaCungCapId;
                        gdvt.NguonCungCapId = Khot.NguonCungCapId;
                        gdvt.ChiThiNhietDoId = (short?)ddct.chi_thi_nhiet_do_id;
                        gdvt.ChiThiDongBangId = (short?)ddct.chi_thi_dong_bang_id;
                        gdvt.DonGia = Khot.DonGia != 0 ? Khot.DonGia : null;
                        gdvt.GiaoDichId = id_gd;
                        gdvt.HanDung = Khot.HanDung;
                        gdvt.SoLoNhapId = Khot.SoLoNhapId;
                        khobo.ThemMoiBangGiaoDichVatTu(gdvt, sqlCmd);

                        // The remainder is checked after the line has already been inserted. The
                        // rollback on a negative remainder undoes that insert. For example, stock
                        // 12 and a request of 15 give -3 and are refused.
                        decimal so_luong = Khot.SoLuong - ddct.so_luong;
                        // From here on Khot.SoLuong holds the issued amount, not the stock
                        // balance. The computed remainder is used only for the check above, and
                        // Khot goes to CapNhatKhoChiTietXSD carrying the issued amount.
                        Khot.SoLuong = ddct.so_luong;
                        if (so_luong < 0)
                        {
                            sqlTran.Rollback();
                            sqlConnection.Close();
                            throw new UserFriendlyException("Số lượng xuất lớn hơn tồn kho");
                        }

                        Khot.NguoiSua = userId;
                        khobo.CapNhatKhoChiTietXSD(Khot, sqlCmd);
                    }

                    // All lines have passed, so the header, the history and every line and stock
                    // change are committed together before the index sync.
                    sqlTran.Commit();
                    ElasticsearchBusiness elasticsearchBusiness = new ElasticsearchBusiness();
                    elasticsearchBusiness.ThemGiaoDichSync(id_gd, 1);
                    sqlConnection.Close();
                }
            }
        }

        public void CapNhatPhieuXuatSuDung(int coSoId, long userId, ThemPhieuXuatSuDungInput input)
        {
            var khobo = new global::Business.Business.KhoVatTu.KhoBusiness();
            // The facility's warehouse is looked up through KhoBusiness. Both the voucher and
            // every stock row must belong to it.
            var khoXuat = khobo.GetKhoByCoSoID(coSoId);

            using (Oracle.ManagedDataAccess.Client.OracleConnection sqlConnection = new Oracle.ManagedDataAccess.Client.OracleConnection(ConfigurationManager.ConnectionStrings["DapperContext"].ConnectionString))
            {
                sqlConnection.Open();
                using (Oracle.ManagedDataAccess.Client.OracleCommand sqlCmd = sqlConnection.CreateCommand())
                {
                    //start a local transaction
                    Oracle.ManagedDataAccess.Client.OracleTransaction sqlTran = sqlConnection.BeginTransaction(System.Data.IsolationLevel.ReadCommitted);
                    sqlCmd.Transaction = sqlTran;
                    // If the voucher is missing or belongs to another warehouse, the method throws
                    // before any write. The open transaction is then discarded with the connection
                    // instead of being rolled back explicitly.
                    var px = khobo.GetThongTinGiaoDichXuat(input.phieu_xuat_id.Value);
                    if (px == null || px.KhoXuat != khoXuat.KhoId)
                    {
                        throw new UserFriendlyException("Không tồn tại phiếu xuất");
                    }

                    // The date, staff, note and code are replaced outright with the input values.
                    // A null ma_phieu_xuat clears the code and its upper-cased copy.
                    px.NgayGiaoDich = DateTime.ParseExact(input.ngay_xuat, "dd/MM/yyyy HH:mm", null);
                    px.NguoiXuat = userId;
                    px.CanBoXuat = input.can_bo_xuat;
                    px.NguoiSua = userId;
                    px.GhiChu = input.ghi_chu;
                    px.MaGiaoDich = input.ma_phieu_xuat;
                    px.MaGiaoDichEn = input.ma_phieu_xuat != null ? CommonConvert.ConvertToUnSign(input.ma_phieu_xuat.ToUpper()) : null;
                    khobo.CapNhatBangGiaoDich(px, sqlCmd);

                    LichSuGiaoDichDto lsgd = new LichSuGiaoDichDto();
                    lsgd.GiaoDichId = px.GiaoDichId;
                    lsgd.NgayGiaoDich = px.NgayGiaoDich;
                    lsgd.NguoiSua = userId;
                    // The history row is updated with the new date and editor, using the voucher
                    // id.
                    khobo.CapNhatBangLichSuGiaoDich(lsgd, sqlCmd);
                    foreach (var ddct in input.ds_chi_tiet)
                    {
                        // slxuat_old holds how much this voucher had already taken from the stock
                        // row. It stays 0 when the voucher had no line for it, so only the new
                        // amount is subtracted.
                        decimal slxuat_old = 0;
                        KhoChiTietDto Khot = khobo.GetKhoChiTietById(ddct.kho_chi_tiet_id, sqlConnection);
                        if (Khot == null || Khot.KhoId != khoXuat.KhoId)
                        {
                            sqlTran.Rollback();
                            sqlConnection.Close();
                            throw new UserFriendlyException("Không tồn tại vật tư xuất");
                        }

                        // For a positive quantity, an existing line for this stock row is
                        // overwritten with the new amount and indicators, and the old amount is
                        // kept for the stock adjustment below.
                        if (ddct.so_luong > 0)
                        {
                            var gdvt = khobo.GetGiaoDichVatTuXuatTheoGiaoDichVaKhoChiTiet(Khot.KhoChiTietId.Value, px.GiaoDichId);
                            if (gdvt != null)
                            {
                                slxuat_old = gdvt.SoLuong;
                                gdvt.NguoiSua = userId;
                                gdvt.SoLuong = ddct.so_luong;
                                gdvt.ChiThiNhietDoId = (short?)ddct.chi_thi_nhiet_do_id;
                                gdvt.ChiThiDongBangId = (short?)ddct.chi_thi_dong_bang_id;
                                khobo.CapNhatBangGiaoDichVatTu(gdvt, sqlCmd);
                            }
                            else
                            {
                                // The expiry check runs only when a new line is added. A line that
                                // already existed may keep drawing on a lot that has since
                                // expired. The comparison is the same day-difference test used
                                // when creating an issue.
                                if (Khot.HanDung.HasValue)
                                {
                                    double ts = (px.NgayGiaoDich.Value.Date - Khot.HanDung.Value.Date).TotalDays;
                                    if (ts > 0)
                                    {
                                        sqlTran.Rollback();
                                        sqlConnection.Close();
                                        throw new UserFriendlyException("Vật tư  " + ddct.ten_vat_tu + " đã hết hạn sử dụng");
                                    }
                                }
                                slxuat_old = 0;
                                gdvt = new GiaoDichVatTuDto();
                                gdvt.NguoiTao = userId;
                                gdvt.VatTuId = Khot.VatTuId.Value;
                                gdvt.SoLo = Khot.SoLo;
                                gdvt.SoLuong = ddct.so_luong;
                                gdvt.NhaSanXuatId = Khot.NhaSanXuatId;
                                gdvt.NhaCungCapId = Khot.NhaCungCapId;
                                gdvt.NguonCungCapId = Khot.NguonCungCapId;
                                gdvt.ChiThiNhietDoId = (short?)ddct.chi_thi_nhiet_do_id;
                                gdvt.ChiThiDongBangId = (short?)ddct.chi_thi_dong_bang_id;
                                gdvt.DonGia = Khot.DonGia != 0 ? Khot.DonGia : null;
                                gdvt.GiaoDichId = px.GiaoDichId;
                                gdvt.HanDung = Khot.HanDung;

                                khobo.ThemMoiBangGiaoDichVatTu(gdvt, sqlCmd);
                            }
                        }
                        else
                        {
                            // A quantity of zero or less removes this stock row's line from the
                            // voucher, if there was one. Its old amount then goes back to stock.
                            // When there was no line, nothing changes except a stock update with a
                            // zero difference.
                            var gdvt = khobo.GetGiaoDichVatTuXuatTheoGiaoDichVaKhoChiTiet(Khot.KhoChiTietId.Value, px.GiaoDichId);
                            if (gdvt != null)
                            {
                                slxuat_old = gdvt.SoLuong;
                                gdvt.NguoiSua = userId;

                                khobo.XoaBanGhiGiaoDichVatTu(gdvt, sqlCmd);
                            }
                        }

                        if (Khot != null)
                        {
                            // The new balance equals stock plus the old issued amount minus the
                            // new one. For example, stock 30, old 10 and new 15 give 25, while
                            // removing a line of 10 from stock 30 gives 40. A negative result
                            // rolls back the whole edit.
                            Khot.SoLuong = Khot.SoLuong + slxuat_old - ddct.so_luong;
                            if (Khot.SoLuong < 0)
                            {
                                sqlTran.Rollback();
                                sqlConnection.Close();
                                throw new UserFriendlyException("Số lượng " + ddct.ten_vat_tu + " xuất lớn hơn tồn kho");
                            }
                            Khot.NguoiSua = userId;
                            khobo.CapNhatKhoChiTiet(Khot, sqlCmd);
                        }
                    }

                    sqlTran.Commit();
                    ElasticsearchBusiness elasticsearchBusiness = new ElasticsearchBusiness();
                    // The edited voucher's id is synced with code 2 after commit. phieu_xuat_id
                    // must have a value, since .Value was already used above.
                    elasticsearchBusiness.ThemGiaoDichSync(input.phieu_xuat_id.Value, 2);
                    sqlConnection.Close();
                }
            }
        }

        /// <summary>
        /// Deletes an allocation receipt after first checking that removing it leaves no stock
        /// negative. The deletion itself is done by NhapTuNhaCungCapBusiness.XoaPhieuNhap;
        /// afterwards the voucher is synced to Elasticsearch with code 3.
        /// </summary>
        public void XoaPhieuNhapCapPhat(int coSoId, long userId, long phieuNhapCapPhatId)
        {
            var muatubo = new global::Business.Business.KhoVatTu.NhapTuNhaCungCapBusiness();
            var khobo = new global::Business.Business.KhoVatTu.KhoBusiness();
            var khoChuyenXuat = khobo.GetKhoByCoSoID(coSoId);
            var pnp = khobo.GetThongTinGiaoDich(phieuNhapCapPhatId);
            // SoLuongTonSauKhiXoaPhieu returns one balance per affected item as it would be after
            // deletion. Any value below zero stops the method before anything is deleted. An empty
            // list passes the check.
            List<int> SoLuongTonSauKhiXoaPhieu = muatubo.SoLuongTonSauKhiXoaPhieu(phieuNhapCapPhatId, khoChuyenXuat.KhoId.Value);
            for (int i = 0; i < SoLuongTonSauKhiXoaPhieu.Count(); i++)
            {
                if (SoLuongTonSauKhiXoaPhieu[i] < 0)
                {
                    throw new UserFriendlyException("Xóa phiếu dẫn đến vật tư bị âm kho.");
                }
            }
            // The receipt's receiving warehouse, source issue id and date are read from the stored
            // voucher and not from the caller. The tag "N_CAP" and the facility's warehouse id are
            // passed along with them.
            muatubo.XoaPhieuNhap(phieuNhapCapPhatId, userId, pnp.KhoNhap.Value, pnp.NguonGiaoDichId, "N_CAP", khoChuyenXuat.KhoId.Value, pnp.NgayGiaoDich);

            ElasticsearchBusiness elasticsearchBusiness = new ElasticsearchBusiness();
            // The index sync is sent only after XoaPhieuNhap has returned without an exception.
            elasticsearchBusiness.ThemGiaoDichSync(phieuNhapCapPhatId, 3);
        }

        /// <summary>
        /// Deletes a usage issue through KhoBusiness.XoaPhieuXuat, passing the facility's warehouse
        /// id, and then syncs the voucher id with code 3. KhoId.Value throws if the facility's
        /// warehouse has no id, and nothing is deleted in that case.
        /// </summary>
        public void XoaPhieuXuatSuDung(int coSoId, long userId, long phieuXuatSuDungId)
        {
            var khobo = new global::Business.Business.KhoVatTu.KhoBusiness();
            var khoXuat = khobo.GetKhoByCoSoID(coSoId);
            khobo.XoaPhieuXuat(phieuXuatSuDungId, userId, khoXuat.KhoId.Value);

            ElasticsearchBusiness elasticsearchBusiness = new ElasticsearchBusiness();
            elasticsearchBusiness.ThemGiaoDichSync(phieuXuatSuDungId, 3);
        }
    }
}
