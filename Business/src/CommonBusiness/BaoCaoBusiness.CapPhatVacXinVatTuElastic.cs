/*
 * Builds a stock report of vaccines issued from one warehouse, split by receiving warehouse, from
 * transaction documents stored in Elasticsearch. It pulls type 3 and type 4 transactions for the
 * date range and groups them by KHO_NHAP_ID. For each receiving warehouse, it pools the goods
 * lines of each type into two fixed slots and sums each type by manufacturer and lot. The type 3
 * totals are then subtracted from the matching type 4 rows. The result holds one inner list of
 * rows per receiving warehouse.
 */
using Business.Business;
using Business.CommonBusiness;
using Business.CommonBusiness.Elasticsearch;
using System;
using Nest;
using System.Collections.Generic;
using System.Linq;
using Dapper;
using Nest.JsonNetSerializer;

namespace Business.CommonBusiness
{
    public partial class BaoCaoBusiness
        : Business.GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>
    {

        /// <summary>
        /// Returns one list per receiving warehouse that appears in the search hits, in the order
        /// the grouping meets them. Each row is a type 4 manufacturer and lot total, less any
        /// matching type 3 total.
        /// </summary>
        public List<List<ResultLine>> LayDuLieuBaoCaoCapPhatVacXinVatTuElastic(string TU_NGAY, string TOI_NGAY, int KHO_ID)
        {
            #region <editor-fold desc="Báo cáo giao dịch - xuất nhập tồn">

            List<List<ResultLine>> result = new List<List<ResultLine>>();
            try
            {
                // Reads only the first 1000 matching documents of index tc_gd in one request, so
                // records beyond that are not counted. Only types 4 and 3 issued from KHO_ID count,
                // dated from TU_NGAY to the end of TOI_NGAY (both dd/MM/yyyy).
                DateTime tuNgay = DateTime.ParseExact(TU_NGAY, "dd/MM/yyyy", null);
                // Adding a day and using LessThan makes TOI_NGAY inclusive. A TOI_NGAY of day D
                // becomes midnight at the start of D+1, so entries timed late on D still count. A
                // string that does not match dd/MM/yyyy throws here and is rethrown below.
                DateTime denNgay = DateTime.ParseExact(TOI_NGAY, "dd/MM/yyyy", null).AddDays(1);
                // Source filtering fetches only three fields, so any other property of the
                // returned GIAODICHCAPPHAT documents stays at its default value.
                var res = GetElasticClient().Search<GIAODICHCAPPHAT>(s => s
                     .Index("tc_gd")
                     .From(0)
                     .Size(1000)
                     .Query(q => q.DateRange(c => c.Field(f => f.NGAY_GIAO_DICH).GreaterThanOrEquals(tuNgay).LessThan(denNgay))
                         && q.Terms(c => c.Field(f => f.LOAI_GIAO_DICH).Terms(3, 4))
                         && q.Term(f => f.KHO_XUAT_ID, KHO_ID))
                     .Source(so => so.Includes(i => i.Fields(
                         fs => fs.LOAI_GIAO_DICH,
                         fs => fs.KHO_NHAP_ID,
                         fs => fs.DANH_SACH_GIAO_DICH_VAT_TU
                         ))));

                // Grouping is by the nullable KHO_NHAP_ID, so documents without a receiving
                // warehouse form their own group.
                var list = from item in res.Documents
                           select new { item.DANH_SACH_GIAO_DICH_VAT_TU, item.KHO_NHAP_ID, item.LOAI_GIAO_DICH } into x
                           group x by x.KHO_NHAP_ID;

                foreach (var kho in list)
                {
                    List<DANHSACHGIAODICH> list_dshh = new List<DANHSACHGIAODICH>();
                    // Every key is the same within a group, so the first item gives it. Calling
                    // .Value requires a non-null KHO_NHAP_ID, or the whole report fails through
                    // the catch.
                    var KhoID = kho.First().KHO_NHAP_ID.Value;
                    // add them 2 để check du lieu loại 3 và 4
                    list_dshh.Add(new DANHSACHGIAODICH { LOAI_GIAO_DICH = 4, DANH_SACH_GIAO_DICH_VAT_TU = new List<DANHSACHGIAODICHVATTU>() });
                    // Slot 0 must hold type 4 and slot 1 type 3, because the code below reads them
                    // by index.
                    list_dshh.Add(new DANHSACHGIAODICH { LOAI_GIAO_DICH = 3, DANH_SACH_GIAO_DICH_VAT_TU = new List<DANHSACHGIAODICHVATTU>() });
                    foreach (var item in kho)
                    {
                        if (item.LOAI_GIAO_DICH == 4)
                        {
                            // All type 4 goods lines for this receiving warehouse are pooled into
                            // one list, whichever transaction they came from.
                            list_dshh[0].DANH_SACH_GIAO_DICH_VAT_TU.AddRange(item.DANH_SACH_GIAO_DICH_VAT_TU);
                        }
                        else if (item.LOAI_GIAO_DICH == 3)
                        {
                            // Only type 3 lands in slot 1.
                            list_dshh[1].DANH_SACH_GIAO_DICH_VAT_TU.AddRange(item.DANH_SACH_GIAO_DICH_VAT_TU);
                        }
                    }
                    // Starts with the type 4 rows, which the type 3 rows can only reduce and never
                    // add to.
                    var lis_nhoa = new List<ResultLine>();
                    if (list_dshh[0].DANH_SACH_GIAO_DICH_VAT_TU.Count() > 0)
                    {
                        // Keeps only vaccine lines of group NHAPVANGMAT with a manufacturer
                        // country, one row per manufacturer and lot.
                        var listLoai4 = from item in list_dshh[0].DANH_SACH_GIAO_DICH_VAT_TU
                                        where item.LOAI_HANG_HOA_ID == (int)Common.LoaiHangHoaAfter.VACXIN
                                        where item.NHOM_HANG_HOA != null &&
                                        item.NHOM_HANG_HOA == "NHAPVANGMAT"
                                        where !string.IsNullOrEmpty(item.NUOC_NHA_SAN_XUAT)
                                        group item by new { item.HANG_SAN_XUAT_ID, item.SO_LO }
               into g
                                        select new ResultLine
                                        {
                                            // Lot, expiry, name and unit come from the first
                                            // record of each manufacturer and lot group, while Value sums
                                            // all its records.
                                            KhoID = KhoID,
                                            HangSanXuatID = Convert.ToInt32(g.First().HANG_SAN_XUAT_ID),
                                            LoaiHangHoaID = Convert.ToInt32(g.First().LOAI_HANG_HOA_ID),
                                            NhomHangHoa = g.First().NHOM_HANG_HOA,
                                            SoLo = g.First().SO_LO,
                                            NgayHetHan = Convert.ToDateTime(g.First().NGAY_HET_HAN).ToString("dd/MM/yyyy"),
                                            TenLoaiHangHoa = g.First().TEN_HANG_HOA,
                                            HanBaoQuanSuDung = g.First().HAN_BAO_QUAN_SU_DUNG,
                                            Donvi = g.First().DON_VI,
                                            Value = Convert.ToInt32(g.Sum(s => s.SO_LUONG))
                                        };
                        // Enumerating here runs the deferred query once and copies its rows into
                        // the result list.
                        foreach (var item in listLoai4)
                        {
                            lis_nhoa.Add(item);
                        }
                    }

                    if (list_dshh[1].DANH_SACH_GIAO_DICH_VAT_TU.Count() > 0)
                    {

                        // Uses the same filter and the same manufacturer and lot grouping as type
                        // 4, so the keys line up for the matching step below.
                        var listLoai3 = from item in list_dshh[1].DANH_SACH_GIAO_DICH_VAT_TU
                                        where item.LOAI_HANG_HOA_ID == (int)Common.LoaiHangHoaAfter.VACXIN
                                        where item.NHOM_HANG_HOA != null &&
                                        item.NHOM_HANG_HOA == "NHAPVANGMAT"
                                        where !string.IsNullOrEmpty(item.NUOC_NHA_SAN_XUAT)
                                        group item by new { item.HANG_SAN_XUAT_ID, item.SO_LO }
               into g
                                        select new ResultLine
                                        {
                                            KhoID = KhoID,
                                            HangSanXuatID = Convert.ToInt32(g.First().HANG_SAN_XUAT_ID),
                                            LoaiHangHoaID = Convert.ToInt32(g.First().LOAI_HANG_HOA_ID),
                                            NhomHangHoa = g.First().NHOM_HANG_HOA,
                                            SoLo = g.First().SO_LO,
                                            NgayHetHan = Convert.ToDateTime(g.First().NGAY_HET_HAN).ToString("dd/MM/yyyy"),
                                            TenLoaiHangHoa = g.First().TEN_HANG_HOA,
                                            HanBaoQuanSuDung = g.First().HAN_BAO_QUAN_SU_DUNG,
                                            Donvi = g.First().DON_VI,
                                            Value = Convert.ToInt32(g.Sum(s => s.SO_LUONG))
                                        };

                        foreach (var item in listLoai3)
                        {
                            // Matches on manufacturer, goods type, lot and group. Each side holds
                            // one row per manufacturer and lot.
                            var index = lis_nhoa.FindIndex(f => f.HangSanXuatID == item.HangSanXuatID && f.LoaiHangHoaID == item.LoaiHangHoaID && f.SoLo == item.SoLo && f.NhomHangHoa == item.NhomHangHoa);
                            // A type 3 row with no type 4 counterpart is left out of the report.
                            // For example, a lot with 500 under type 4 and 120 under type 3 ends
                            // at 380. The Value can go below zero if type 3 is the larger.
                            if (index >= 0)
                            {
                                // Changes the ResultLine stored in lis_nhoa at that index, because
                                // the list holds references to the rows.
                                lis_nhoa[index].Value = lis_nhoa[index].Value - item.Value;
                            }
                        }
                    }
                    // A receiving warehouse whose lines all fail the vaccine filter still adds an
                    // empty inner list, so the outer count equals the number of groups.
                    result.Add(lis_nhoa);
                }
                // The result is empty when the search returns no documents.
                return result;
            }
            catch (Exception ex)
            {
                // Any failure is passed on to the caller.
                _ = ex.Message;
                // A bare throw keeps the original stack trace of the failure.
                throw;
            }
            #endregion

        }
    }
}
