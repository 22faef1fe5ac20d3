/*
 * Builds an Elasticsearch filter over GIAODICH documents for a report, using NEST's overloaded &&
 * and || operators to merge bool queries. It first builds one OR group for KHOXUAT_ID and one for
 * KHONHAP_ID over the given warehouse ids. It then bounds NGAY_NHAP by the requested dates and
 * pairs each slip type with one of those groups. The result is the date filter AND'ed with the OR
 * of all slip-type pairs.
 */
using Business.Business;
using Business.CommonBusiness.Elasticsearch;
using Model;
using Nest;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Business.CommonBusiness
{
    public partial class BaoCaoBusiness : GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>
    {
        /// <summary>
        /// Returns a filter with no side effects; the caller attaches it to its own search.
        /// </summary>
        private QueryContainer BuildQueryContainerAdvancedImportGop(QueryContainerDescriptor<GIAODICH> query, BaoCaoSearchBO SearchParam, List<string> dskho, bool BaoCaoPN = false)
        {
            // The first id seeds each OR chain so the loop can start at index 1; with an empty
            // dskho the seed is a match on null.
            QueryContainer queryContainerKhoXuat = query.Match(x => x.Field(f => f.KHOXUAT_ID).Query(dskho.FirstOrDefault()));
            QueryContainer queryContainerKhoNhap = query.Match(x => x.Field(f => f.KHONHAP_ID).Query(dskho.FirstOrDefault()));

            // For ids ["A","B","C"] this yields KHOXUAT_ID:A || B || C, and the same chain for
            // KHONHAP_ID.
            for (int i = 1; i < dskho.Count(); i++)
            {
                queryContainerKhoXuat = queryContainerKhoXuat || query.Match(x => x.Field(f => f.KHOXUAT_ID).Query(dskho[i]));

                queryContainerKhoNhap = queryContainerKhoNhap || query.Match(x => x.Field(f => f.KHONHAP_ID).Query(dskho[i]));
            }

            // TOI_NGAY must parse as a date: a null or badly formatted value makes DateTime.Parse
            // throw before any query is returned.
            DateTime toiNgay = DateTime.Parse(SearchParam.TOI_NGAY);
            // Adding a day and removing one millisecond turns a date such as 2020-03-05 00:00 into
            // 2020-03-05 23:59:59.999, so the whole end day is included.
            toiNgay = toiNgay.AddDays(1);
            toiNgay = toiNgay.AddMilliseconds(-1);

            // Without a start date, only the upper bound on NGAY_NHAP applies.
            if (SearchParam.TU_NGAY == null)
            {
                var filterDate = query.DateRange(x => x.Field(f => f.NGAY_NHAP).LessThanOrEquals(toiNgay))
                    && query.Match(x => x.Field(f => f.KHOXUAT_ID).Query(null));

                // The first three slip types are paired with the KHOXUAT_ID group.
                var filterLoaiPhieu = query.Match(x => x.Field(f => f.LOAI_PHIEU_ID).Query(LoaiPhieuConstant.CHUYEN_KHO_DEN.ToString())) && queryContainerKhoXuat;   // phieu chuyen kho den

                filterLoaiPhieu = filterLoaiPhieu || (query.Match(x => x.Field(f => f.LOAI_PHIEU_ID).Query(LoaiPhieuConstant.NHAP_MOI.ToString())) && queryContainerKhoXuat);  // phieu nhap moi

                filterLoaiPhieu = filterLoaiPhieu || (query.Match(x => x.Field(f => f.LOAI_PHIEU_ID).Query(LoaiPhieuConstant.NHAP_TRA.ToString())) && queryContainerKhoXuat);

                // From here on, the slip types are paired with the KHONHAP_ID group instead.
                filterLoaiPhieu = filterLoaiPhieu || (query.Match(x => x.Field(f => f.LOAI_PHIEU_ID).Query(LoaiPhieuConstant.XUAT_KHOA.ToString())) && queryContainerKhoNhap);

                filterLoaiPhieu = filterLoaiPhieu || (query.Match(x => x.Field(f => f.LOAI_PHIEU_ID).Query(LoaiPhieuConstant.XUAT_NHOM.ToString())) && queryContainerKhoNhap);

                filterLoaiPhieu = filterLoaiPhieu || (query.Match(x => x.Field(f => f.LOAI_PHIEU_ID).Query(LoaiPhieuConstant.TRA_VACXIN.ToString())) && queryContainerKhoNhap);

                filterLoaiPhieu = filterLoaiPhieu || (query.Match(x => x.Field(f => f.LOAI_PHIEU_ID).Query(LoaiPhieuConstant.CHUYEN_KHO_DI.ToString())) && queryContainerKhoNhap); // phieu chuyen kho di

                filterLoaiPhieu = filterLoaiPhieu || (query.Match(x => x.Field(f => f.LOAI_PHIEU_ID).Query(LoaiPhieuConstant.XUAT_HUY.ToString())) && queryContainerKhoNhap);  // phieu xuat huy

                // A document must pass the date filter and at least one slip-type pair.
                return filterDate && filterLoaiPhieu;
            }

            // TU_NGAY is used as parsed, so the range starts at its exact time, normally midnight.
            DateTime tuNgay = DateTime.Parse(SearchParam.TU_NGAY);
            var filterDateRangle = query.DateRange(x => x.Field(f => f.NGAY_NHAP).LessThanOrEquals(toiNgay)) && query.DateRange(x => x.Field(f => f.NGAY_NHAP).GreaterThanOrEquals(tuNgay));

            filterDateRangle = filterDateRangle && query.Match(x => x.Field(f => f.KHOXUAT_ID).Query(null));

            // These pairings repeat the branch above and must be kept in step with it.
            var filterLoaiPhieu1 = query.Match(x => x.Field(f => f.LOAI_PHIEU_ID).Query(LoaiPhieuConstant.CHUYEN_KHO_DEN.ToString())) && queryContainerKhoXuat;   // phieu chuyen kho den

            filterLoaiPhieu1 = filterLoaiPhieu1 || (query.Match(x => x.Field(f => f.LOAI_PHIEU_ID).Query(LoaiPhieuConstant.NHAP_MOI.ToString())) && queryContainerKhoXuat);  // phieu nhap moi

            filterLoaiPhieu1 = filterLoaiPhieu1 || (query.Match(x => x.Field(f => f.LOAI_PHIEU_ID).Query(LoaiPhieuConstant.NHAP_TRA.ToString())) && queryContainerKhoXuat);

            filterLoaiPhieu1 = filterLoaiPhieu1 || (query.Match(x => x.Field(f => f.LOAI_PHIEU_ID).Query(LoaiPhieuConstant.XUAT_KHOA.ToString())) && queryContainerKhoNhap);

            filterLoaiPhieu1 = filterLoaiPhieu1 || (query.Match(x => x.Field(f => f.LOAI_PHIEU_ID).Query(LoaiPhieuConstant.XUAT_NHOM.ToString())) && queryContainerKhoNhap);

            filterLoaiPhieu1 = filterLoaiPhieu1 || (query.Match(x => x.Field(f => f.LOAI_PHIEU_ID).Query(LoaiPhieuConstant.TRA_VACXIN.ToString())) && queryContainerKhoNhap);

            filterLoaiPhieu1 = filterLoaiPhieu1 || (query.Match(x => x.Field(f => f.LOAI_PHIEU_ID).Query(LoaiPhieuConstant.CHUYEN_KHO_DI.ToString())) && queryContainerKhoNhap); // phieu chuyen kho di

            filterLoaiPhieu1 = filterLoaiPhieu1 || (query.Match(x => x.Field(f => f.LOAI_PHIEU_ID).Query(LoaiPhieuConstant.XUAT_HUY.ToString())) && queryContainerKhoNhap);  // phieu xuat huy

            // Same shape as the early return, but with both date bounds applied.
            return filterDateRangle && filterLoaiPhieu1;

        }
    }
}
