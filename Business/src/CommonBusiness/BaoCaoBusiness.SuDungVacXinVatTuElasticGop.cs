/*
 * Builds a combined vaccine and supplies usage report from transaction documents held in
 * Elasticsearch. One method queries the transaction index by date and warehouse, reads every page
 * through ReadScroll, and pours each transaction's item lines into six buckets by transaction
 * type. For each bucket it then sums the quantities per item, keeping only lines that have a
 * VAT_TU with TCMR equal to 1 and IS_ACTIVE equal to 0. Nothing is shared between calls; all state
 * lives in local lists.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using AutoMapper;
using Dapper;
using DAL;
using Business.Business;
using Model;
using Business.CommonBusiness;
using Business.CommonBusiness.Elasticsearch;
using System.Transactions;
using Nest;
using Nest.JsonNetSerializer;
namespace Business.CommonBusiness
{
    public partial class BaoCaoBusiness : GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>
    {

        /// <summary>
        /// Returns six lists in a fixed order: types 1–3, 4, 5, 6, 7 and 8. Callers read them by
        /// position, so the order of the Add calls at the end must match this. If anything throws,
        /// the exception is passed on to the caller.
        /// </summary>
        public List<List<ResultLine>> LayDuLieuBaoCaoSuDungVacXinVatTuElasticGop(BaoCaoSearchBO SearchParam, List<string> dskho)
        {
            // The result is filled only after all six buckets are computed, so a failure never
            // hands back a partial list.
            List<List<ResultLine>> result = new List<List<ResultLine>>();
            try
            {
                string defaultIndex = "tc_gd";
                // Receipts (types 1 to 3) count when they enter a warehouse of dskho, and issues
                // (types 4 to 8) when they leave one, dated from TU_NGAY (when given) to the end of
                // TOI_NGAY. An empty dskho matches nothing. The hits are read in pages of 1000
                // through a scroll until every matching document is read.
                DateMath tuNgay = SearchParam.TU_NGAY == null ? null : (DateMath)DateTime.Parse(SearchParam.TU_NGAY);
                // TOI_NGAY parsed at midnight plus one day is used below as an exclusive upper
                // bound, so transactions at any hour of TOI_NGAY itself still count.
                // DateTime.Parse throws on a null or unparsable TOI_NGAY, and the catch passes
                // that on.
                DateTime denNgay = DateTime.Parse(SearchParam.TOI_NGAY).AddDays(1);
                var client = this.GetElasticClient();
                // && binds tighter than ||, so the query reads date range AND ((type 1-3 AND
                // KHO_NHAP_ID in dskho) OR (type 4-8 AND KHO_XUAT_ID in dskho)). Verbatim keeps
                // each terms clause in the request even when dskho is empty; without it NEST would
                // drop the clause as conditionless, and the query would match every warehouse.
                var res = client.Search<GIAODICH>(s => s
                .Index(defaultIndex)
                .Size(1000)
                .Scroll("1m")
                .Query(q => q.DateRange(c => c.Field(f => f.NGAY_GIAO_DICH).GreaterThanOrEquals(tuNgay).LessThan(denNgay))
                    && (q.Terms(c => c.Field(f => f.LOAI_GIAO_DICH).Terms(1, 2, 3)) && q.Terms(c => c.Verbatim().Field(f => f.KHO_NHAP_ID).Terms(dskho))
                        || q.Terms(c => c.Field(f => f.LOAI_GIAO_DICH).Terms(4, 5, 6, 7, 8)) && q.Terms(c => c.Verbatim().Field(f => f.KHO_XUAT_ID).Terms(dskho))))
                );
                // The first response carries only the first 1000 hits and a scroll id; ReadScroll
                // is given both to collect the remaining pages into one list.
                List<GIAODICH> lst = ReadScroll(client, res);
                var group = lst.GroupBy(g => g.KHO_NHAP_ID);

                // Pairs each hit's item lines with its transaction type so that the loop below can
                // route the lines without keeping the whole document.
                var dsdanhsach = lst.Select(l => new { DanhSach = l.DANH_SACH_GIAO_DICH_VAT_TU, LoaiGiaoDich = l.LOAI_GIAO_DICH });
                List<DANHSACHGIAODICH> dsgiaodich = new List<DANHSACHGIAODICH>();
                // Buckets are reached later by position 0 to 5, not by LOAI_GIAO_DICH. Position 0
                // is labelled 123 because it merges types 1, 2 and 3.
                dsgiaodich.Add(new DANHSACHGIAODICH { LOAI_GIAO_DICH = 123, DANH_SACH_GIAO_DICH_VAT_TU = new List<DANHSACHGIAODICHVATTU>() });
                dsgiaodich.Add(new DANHSACHGIAODICH { LOAI_GIAO_DICH = 4, DANH_SACH_GIAO_DICH_VAT_TU = new List<DANHSACHGIAODICHVATTU>() });
                dsgiaodich.Add(new DANHSACHGIAODICH { LOAI_GIAO_DICH = 5, DANH_SACH_GIAO_DICH_VAT_TU = new List<DANHSACHGIAODICHVATTU>() });
                dsgiaodich.Add(new DANHSACHGIAODICH { LOAI_GIAO_DICH = 6, DANH_SACH_GIAO_DICH_VAT_TU = new List<DANHSACHGIAODICHVATTU>() });
                dsgiaodich.Add(new DANHSACHGIAODICH { LOAI_GIAO_DICH = 7, DANH_SACH_GIAO_DICH_VAT_TU = new List<DANHSACHGIAODICHVATTU>() });
                dsgiaodich.Add(new DANHSACHGIAODICH { LOAI_GIAO_DICH = 8, DANH_SACH_GIAO_DICH_VAT_TU = new List<DANHSACHGIAODICHVATTU>() });
                // Types outside 1 to 8 fall through every branch and are dropped. A hit whose item
                // list is null makes AddRange throw, and that exception reaches the caller.
                foreach (var item in dsdanhsach)
                {
                    if (item.LoaiGiaoDich == 1 || item.LoaiGiaoDich == 2 || item.LoaiGiaoDich == 3)
                    {
                        dsgiaodich[0].DANH_SACH_GIAO_DICH_VAT_TU.AddRange(item.DanhSach);
                    }
                    else if (item.LoaiGiaoDich == 4)
                    {
                        dsgiaodich[1].DANH_SACH_GIAO_DICH_VAT_TU.AddRange(item.DanhSach);
                    }
                    else if (item.LoaiGiaoDich == 5)
                    {
                        dsgiaodich[2].DANH_SACH_GIAO_DICH_VAT_TU.AddRange(item.DanhSach);
                    }
                    else if (item.LoaiGiaoDich == 6)
                    {
                        dsgiaodich[3].DANH_SACH_GIAO_DICH_VAT_TU.AddRange(item.DanhSach);
                    }
                    else if (item.LoaiGiaoDich == 7)
                    {
                        dsgiaodich[4].DANH_SACH_GIAO_DICH_VAT_TU.AddRange(item.DanhSach);
                    }else if (item.LoaiGiaoDich == 8)
                    {
                        dsgiaodich[5].DANH_SACH_GIAO_DICH_VAT_TU.AddRange(item.DanhSach);
                    }
                  
                }

                // Receipts of types 1 to 3. The null VAT_TU filter must stay first, because the
                // later filters and the grouping key dereference VAT_TU.
                List<ResultLine> BinhQuanNhapMua = new List<ResultLine>();
                // The Count check only skips the query; an empty bucket yields an empty list
                // either way, so the result always holds six lists.
                if (dsgiaodich[0].DANH_SACH_GIAO_DICH_VAT_TU.Count() > 0)
                {
                    

                        // Example: two qualifying lines for the same VAT_TU_ID with SO_LUONG 10
                        // and 5 give one ResultLine with Value 15 and HAN_DUNG set to the smaller
                        // of their two HAN_DUNG values. Name is taken from whichever line comes
                        // first in the group.
                        BinhQuanNhapMua = dsgiaodich[0].DANH_SACH_GIAO_DICH_VAT_TU.Where(w => w.VAT_TU != null).Where(w => w.VAT_TU.TCMR == 1)
                                             .Where(w => w.IS_ACTIVE == 0)
                                              .GroupBy(d => d.VAT_TU.VAT_TU_ID)
                                              .Select(g => new ResultLine { Value = g.Sum(s => s.SO_LUONG), Name = g.First().VAT_TU.TEN_VAT_TU, VatTuID = g.First().VAT_TU.VAT_TU_ID,HAN_DUNG = g.Min(s => s.HAN_DUNG) }).ToList();
                }
                // Type 4 issues, aggregated with the same filters and grouping as the receipts
                // above.
                List<ResultLine> BinhQuanNhapKhac = new List<ResultLine>();
                if (dsgiaodich[1].DANH_SACH_GIAO_DICH_VAT_TU.Count() > 0)
                {


                    BinhQuanNhapKhac = dsgiaodich[1].DANH_SACH_GIAO_DICH_VAT_TU.Where(w => w.VAT_TU != null).Where(w => w.VAT_TU.TCMR == 1)
                                           .Where(w => w.IS_ACTIVE == 0)
                                            .GroupBy(d => d.VAT_TU.VAT_TU_ID)
                                            .Select(g => new ResultLine { Value = g.Sum(s => s.SO_LUONG), Name = g.First().VAT_TU.TEN_VAT_TU, VatTuID = g.First().VAT_TU.VAT_TU_ID, HAN_DUNG = g.Min(s => s.HAN_DUNG) }).ToList();
                }
                // Type 5 issues, same pipeline as above.
                List<ResultLine> BinhQuanNhapXuatDinhChi = new List<ResultLine>();
                if (dsgiaodich[2].DANH_SACH_GIAO_DICH_VAT_TU.Count() > 0)
                {


                    BinhQuanNhapXuatDinhChi = dsgiaodich[2].DANH_SACH_GIAO_DICH_VAT_TU.Where(w => w.VAT_TU != null).Where(w => w.VAT_TU.TCMR == 1)
                                           .Where(w => w.IS_ACTIVE == 0)
                                            .GroupBy(d => d.VAT_TU.VAT_TU_ID)
                                            .Select(g => new ResultLine { Value = g.Sum(s => s.SO_LUONG), Name = g.First().VAT_TU.TEN_VAT_TU, VatTuID = g.First().VAT_TU.VAT_TU_ID, HAN_DUNG = g.Min(s => s.HAN_DUNG) }).ToList();
                }
                // Type 6 issues, same pipeline as above.
                List<ResultLine> BinhQuanXuatMua = new List<ResultLine>();
                if (dsgiaodich[3].DANH_SACH_GIAO_DICH_VAT_TU.Count() > 0)
                {


                    BinhQuanXuatMua = dsgiaodich[3].DANH_SACH_GIAO_DICH_VAT_TU.Where(w => w.VAT_TU != null).Where(w => w.VAT_TU.TCMR == 1)
                                           .Where(w => w.IS_ACTIVE == 0)
                                            .GroupBy(d => d.VAT_TU.VAT_TU_ID)
                                            .Select(g => new ResultLine { Value = g.Sum(s => s.SO_LUONG), Name = g.First().VAT_TU.TEN_VAT_TU, VatTuID = g.First().VAT_TU.VAT_TU_ID, HAN_DUNG = g.Min(s => s.HAN_DUNG) }).ToList();
                }

                // Type 7 issues, same pipeline as above.
                List<ResultLine> BinhQuanXuatKhac = new List<ResultLine>();
                if (dsgiaodich[4].DANH_SACH_GIAO_DICH_VAT_TU.Count() > 0)
                {


                    BinhQuanXuatKhac = dsgiaodich[4].DANH_SACH_GIAO_DICH_VAT_TU.Where(w => w.VAT_TU != null).Where(w => w.VAT_TU.TCMR == 1)
                                           .Where(w => w.IS_ACTIVE == 0)
                                            .GroupBy(d => d.VAT_TU.VAT_TU_ID)
                                            .Select(g => new ResultLine { Value = g.Sum(s => s.SO_LUONG), Name = g.First().VAT_TU.TEN_VAT_TU, VatTuID = g.First().VAT_TU.VAT_TU_ID, HAN_DUNG = g.Min(s => s.HAN_DUNG)}).ToList();
                }

                // Type 8 issues, same pipeline as above.
                List<ResultLine> BinhQuanXuatChuyenKho = new List<ResultLine>();
                if (dsgiaodich[5].DANH_SACH_GIAO_DICH_VAT_TU.Count() > 0)
                {
                    

                    BinhQuanXuatChuyenKho = dsgiaodich[5].DANH_SACH_GIAO_DICH_VAT_TU.Where(w => w.VAT_TU != null).Where(w => w.VAT_TU.TCMR == 1)
                                           .Where(w => w.IS_ACTIVE == 0)
                                            .GroupBy(d => d.VAT_TU.VAT_TU_ID)
                                            .Select(g => new ResultLine { Value = g.Sum(s => s.SO_LUONG), Name = g.First().VAT_TU.TEN_VAT_TU, VatTuID = g.First().VAT_TU.VAT_TU_ID, HAN_DUNG = g.Min(s => s.HAN_DUNG) }).ToList();
                }

                // Each result position matches the dsgiaodich position it was built from, so
                // reordering either set of lines changes what callers read.
                result.Add(BinhQuanNhapMua);
                result.Add(BinhQuanNhapKhac);
                result.Add(BinhQuanNhapXuatDinhChi);
                result.Add(BinhQuanXuatMua);
                result.Add(BinhQuanXuatKhac);
                result.Add(BinhQuanXuatChuyenKho);
            }
            catch (Exception ex)
            {

                var mes = ex.Message;
                // A bare throw keeps the original stack trace, so the caller sees where the
                // failure actually happened.
                throw;
            }
            return result;
        }
       
    }
}
