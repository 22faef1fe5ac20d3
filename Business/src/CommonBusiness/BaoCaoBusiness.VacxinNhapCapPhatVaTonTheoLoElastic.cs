/*
 * Builds a per-lot stock report for the vaccines marked TCMR = 1 at one facility's warehouse,
 * reading transaction documents from the Elasticsearch index tc_gd. For each vaccine, the main
 * method fetches the period's transactions that touch the warehouse and turns every line for that
 * vaccine into a report row keyed by lot and expiry. Each row is then filled with sums from
 * further searches built by the TruyVan helpers. Every helper except the first delegates to
 * TruyVanGiaoDich, which combines a date window, a warehouse side, a set of transaction kinds and
 * a vaccine filter, optionally narrowed to a lot. Rows repeat once per transaction line, so a
 * final pass keeps one row per vaccine, lot and expiry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Business.Business;
using Dapper;
using Elasticsearch.Net;
using Nest;
using Business.CommonBusiness.Elasticsearch;
using System.Web.UI;

using Newtonsoft.Json;
using System.Runtime.Caching;
using System.Data.SqlClient;
using Model;

namespace Business.CommonBusiness
{
    public partial class BaoCaoBusiness : GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>
    {
        /// <summary>
        /// Returns one row per vaccine, lot and expiry seen in the period. Each row holds receipts,
        /// allocations, uses and destructions inside [TU_NGAY, TOI_NGAY], plus two running
        /// balances. TU_NGAY and TOI_NGAY must be in dd/MM/yyyy form, or ParseExact throws a
        /// FormatException.
        /// </summary>
        public List<VacxinNhapCapPhatTonBO> LaySoLuongVacxinNhapCapPhatVaTonTheoLoElasticSearch(BaoCaoSearchBO SearchParam)
        {
            List<VacxinNhapCapPhatTonBO> danhsach = new List<VacxinNhapCapPhatTonBO>();
            // Every search below reads this index and this document type.
            string index = "tc_gd";
            string type = "giao_dich";
            var client = GetElasticClient();

            var QLVacxinBus = GetBusiness<VatTuBusiness>();

            List<Model.TCMR.VAT_TU> TiemChungVacXin = new List<Model.TCMR.VAT_TU>();
            List<int> lstloaivattu = new List<int>();
            var khoBus = GetBusiness<KhoBusiness>();
            // The report covers only this warehouse; its KHO_ID is matched against KHO_NHAP_ID,
            // KHO_XUAT_ID or both, depending on the query.
            var kho = khoBus.GetKhoByCoSoID(SearchParam.CO_SO_ID);
            System.Console.WriteLine(kho.KHO_ID);
            DynamicParameters parame = new DynamicParameters();
            var sql = "";

            parame.Add("P_TINH_ID", SearchParam.CO_SO_ID);
            // The vaccine list comes from SQL in STT_TCMR order, and that order sets the order of
            // vaccines in the returned rows.
            sql = @"SELECT * FROM VAT_TU WHERE TCMR = 1 ORDER BY STT_TCMR ASC";
            TiemChungVacXin = Query<Model.TCMR.VAT_TU>(sql, parame).ToList();
            System.Console.WriteLine(TiemChungVacXin);
            // The parsed values have no time part and Kind Unspecified, so ToUniversalTime in the
            // queries treats them as local midnight.
            DateTime tuNgay = DateTime.ParseExact(SearchParam.TU_NGAY, "dd/MM/yyyy", null);
            DateTime toiNgay = DateTime.ParseExact(SearchParam.TOI_NGAY, "dd/MM/yyyy", null);

            List<decimal> lsVaxcinId = new List<decimal>();
            foreach (var va in TiemChungVacXin)
            {
                lsVaxcinId.Add(va.VAT_TU_ID);
            }
            foreach (var vt in TiemChungVacXin)
            {
                // Fetches up to 1000 transactions of the period that involve this warehouse and
                // vaccine, newest first; no rows are built from any matches past that limit.
                var oa = client.Search<GiaoDichElasticBO>(s => TruyVanGiaoDichTheoVatTu(s, index, type, kho, tuNgay, toiNgay, vt));
                var dar = oa.Documents.ToList();
                List<GiaoDichVatTuBO> ds = new List<GiaoDichVatTuBO>();
                foreach (var v in dar)
                {
                    // A document carries all of its lines, including lines for other vaccines, so
                    // each line is checked against vt here and in every sum below.
                    foreach (var gdvt in v.DANH_SACH_GIAO_DICH_VAT_TU)
                    {
                        if (gdvt.VAT_TU_ID == vt.VAT_TU_ID)
                        {
                            // One row is built per matching line, so a lot that appears in several
                            // transactions yields several rows with the same sums; these are
                            // collapsed at the end.
                            VacxinNhapCapPhatTonBO OBJ = new VacxinNhapCapPhatTonBO();
                            OBJ.VAT_TU_ID = vt.VAT_TU_ID;
                            OBJ.TEN_VAT_TU = vt.TEN_VAT_TU;
                            OBJ.SO_LO = gdvt.SO_LO;
                            OBJ.TEN_NHA_SAN_XUAT = gdvt.NHA_SAN_XUAT.TEN_NHA_SAN_XUAT;
                            // HAN_DUNG is kept as a dd/MM/yyyy string, and the final pass compares
                            // these strings.
                            OBJ.HAN_DUNG = gdvt.HAN_DUNG.ToString("dd/MM/yyyy");
                            decimal nhap = 0;
                            decimal huy = 0;
                            // Sums receipts (kinds 1 to 3) into the warehouse dated before tuNgay,
                            // from at most 100 documents. Only lines with IS_ACTIVE == 0 and the
                            // same vaccine, lot and expiry are counted.
                            foreach (var kx in client.Search<GiaoDichElasticBO>(s => TruyVanNhapThangTruoc(s, index, type, kho, tuNgay, toiNgay, vt, gdvt)).Documents.ToList())
                            {
                                foreach (var da in kx.DANH_SACH_GIAO_DICH_VAT_TU)
                                {
                                    if (da.VAT_TU_ID == vt.VAT_TU_ID && da.IS_ACTIVE == 0 && da.SO_LO == gdvt.SO_LO && da.HAN_DUNG == gdvt.HAN_DUNG)
                                    {
                                        nhap += (decimal)da.SO_LUONG;

                                    }
                                }
                            }


                            // Sums destructions (kind 6) out of the warehouse dated before tuNgay,
                            // using the same line filter.
                            foreach (var da in client.Search<GiaoDichElasticBO>(s => TruyVanHuyThangTruoc(s, index, type, kho, tuNgay, toiNgay, vt, gdvt)).Documents.ToList())
                            {
                                foreach (var cap in da.DANH_SACH_GIAO_DICH_VAT_TU)
                                {
                                    if (cap.VAT_TU_ID == vt.VAT_TU_ID && cap.IS_ACTIVE == 0 && cap.SO_LO == gdvt.SO_LO && cap.HAN_DUNG == gdvt.HAN_DUNG)
                                    {
                                        huy += (decimal)cap.SO_LUONG;
                                    }
                                }
                            }
                            // The opening balance subtracts destructions only. For example, 500
                            // received and 20 destroyed before tuNgay gives 480, whatever was
                            // allocated or used.
                            decimal Sothangtruoc = nhap - huy;
                            OBJ.TON_THANG_TRUOC = Sothangtruoc;
                            decimal nhaptho = 0;
                            decimal hds = 0;
                            // The upper bound is strictly before toiNgay's midnight, so
                            // transactions stored later on toiNgay itself are not counted.
                            foreach (var da in client.Search<GiaoDichElasticBO>(s => TruyVanNhapHienCon(s, index, type, kho, tuNgay, toiNgay, vt, gdvt)).Documents.ToList())
                            {
                                foreach (var nh in da.DANH_SACH_GIAO_DICH_VAT_TU)
                                {
                                    if (nh.VAT_TU_ID == vt.VAT_TU_ID && nh.IS_ACTIVE == 0 && nh.SO_LO == gdvt.SO_LO && nh.HAN_DUNG == gdvt.HAN_DUNG)
                                    {
                                        nhaptho += (decimal)nh.SO_LUONG;


                                    }
                                }
                            }


                            // Covers every outgoing kind, 4 to 8, from the warehouse before
                            // toiNgay.
                            foreach (var da in client.Search<GiaoDichElasticBO>(s => TruyVanXuatHienCon(s, index, type, kho, tuNgay, toiNgay, vt, gdvt)).Documents.ToList())
                            {
                                foreach (var hd in da.DANH_SACH_GIAO_DICH_VAT_TU)
                                {
                                    if (hd.VAT_TU_ID == vt.VAT_TU_ID && hd.IS_ACTIVE == 0 && hd.SO_LO == gdvt.SO_LO && hd.HAN_DUNG == gdvt.HAN_DUNG)
                                    {
                                        hds += (decimal)hd.SO_LUONG;
                                    }
                                }
                            }


                            // For example, 1000 received and 300 + 50 + 10 issued before toiNgay
                            // gives a remaining stock of 640.
                            decimal sohiencon = nhaptho - hds;

                            // The period queries filter by vaccine but not by lot, so lot and
                            // expiry are matched on the client in the loops below. Each of these
                            // queries is run again for every row.
                            var fu = client.Search<GiaoDichElasticBO>(s => TruyVanNhapKho(s, index, type, kho, tuNgay, toiNgay, vt)).Documents.ToList();

                            decimal bs = 0;
                            foreach (var fs in fu)
                            {
                                foreach (var di in fs.DANH_SACH_GIAO_DICH_VAT_TU)
                                {
                                    if (di.VAT_TU_ID == vt.VAT_TU_ID && di.IS_ACTIVE == 0 && di.SO_LO == gdvt.SO_LO && di.HAN_DUNG == gdvt.HAN_DUNG)
                                    {
                                        bs += (decimal)di.SO_LUONG;
                                    }
                                }

                            }
                            // Allocations (kind 4) out of the warehouse within the period.
                            var tfy = client.Search<GiaoDichElasticBO>(s => TruyVanCapPhat(s, index, type, kho, tuNgay, toiNgay, vt)).Documents.ToList();

                            decimal by = 0;
                            foreach (var fs in tfy)
                            {
                                foreach (var di in fs.DANH_SACH_GIAO_DICH_VAT_TU)
                                {
                                    if (di.VAT_TU_ID == vt.VAT_TU_ID && di.IS_ACTIVE == 0 && di.SO_LO == gdvt.SO_LO && di.HAN_DUNG == gdvt.HAN_DUNG)
                                    {
                                        by += (decimal)di.SO_LUONG;
                                    }
                                }

                            }

                            // Uses (kind 5) out of the warehouse within the period.
                            var res = client.Search<GiaoDichElasticBO>(s => TruyVanSuDung(s, index, type, kho, tuNgay, toiNgay, vt)).Documents.ToList();

                            decimal cb = 0;
                            foreach (var fs in res)
                            {
                                foreach (var di in fs.DANH_SACH_GIAO_DICH_VAT_TU)
                                {
                                    if (di.VAT_TU_ID == vt.VAT_TU_ID && di.IS_ACTIVE == 0 && di.SO_LO == gdvt.SO_LO && di.HAN_DUNG == gdvt.HAN_DUNG)
                                    {
                                        cb += (decimal)di.SO_LUONG;
                                    }
                                }

                            }

                            // Destructions (kind 6) out of the warehouse within the period.
                            var opu = client.Search<GiaoDichElasticBO>(s => TruyVanHuy(s, index, type, kho, tuNgay, toiNgay, vt)).Documents.ToList();
                            decimal cn = 0;
                            foreach (var fy in opu)
                            {
                                foreach (var fs in fy.DANH_SACH_GIAO_DICH_VAT_TU)
                                {
                                    if (fs.VAT_TU_ID == vt.VAT_TU_ID && fs.IS_ACTIVE == 0 && fs.SO_LO == gdvt.SO_LO && fs.HAN_DUNG == gdvt.HAN_DUNG)
                                    {
                                        cn += (decimal)fs.SO_LUONG;
                                    }
                                }

                            }
                            OBJ.NHAP_KHO = bs;
                            OBJ.CAP_PHAT = by;
                                OBJ.SU_DUNG = cb;
                                OBJ.HUY = cn;
                                OBJ.TON_THANG_TRUOC = Sothangtruoc;
                                OBJ.SO_HIEN_CON = sohiencon;
                                danhsach.Add(OBJ);


                            }

                    }
                }
                System.Console.WriteLine(danhsach);

            }

            // kq receives the kept rows; rmv records the danhsach index of each vaccine, lot and
            // expiry already kept.
            List<VacxinNhapCapPhatTonBO> kq = new List<VacxinNhapCapPhatTonBO>();
            List<int> rmv = new List<int>();
            foreach (var item in danhsach)
            {
                // Rows without a lot are dropped.
                if (item.SO_LO != null)
                {


                    // Finds the index of the first row with the same vaccine, lot and expiry. That
                    // first row is reached before its duplicates in this loop, so the earliest row
                    // of each group is the one kept.
                    var count = danhsach.FindIndex(x => x.SO_LO == item.SO_LO.ToString() && x.VAT_TU_ID == item.VAT_TU_ID && x.HAN_DUNG == item.HAN_DUNG);

                    // For example, rows A and B of lot L1 and row C of lot L2 give indexes 0, 0
                    // and 2. B is skipped because 0 is already in rmv, so kq becomes [A, C].
                    if (count != -1 && !rmv.Contains(count))
                    {
                        kq.Add(item);
                        rmv.Add(count);
                    }
                }
            }
            System.Console.WriteLine(kq);
            return kq;
        }

        /// <summary>
        /// The warehouse's transactions in [tuNgay, toiNgay] on either side that hold a line of item
        /// vt, newest first.
        /// </summary>
        private ISearchRequest TruyVanGiaoDichTheoVatTu(SearchDescriptor<GiaoDichElasticBO> s, string index, string type, Model.TCMR.KHO kho, DateTime tuNgay, DateTime toiNgay, Model.TCMR.VAT_TU vt)
        {
            // toiNgay is midnight of the chosen day, so the inclusive upper bound is that instant.
            // The two should clauses are the only clauses of their bool, so at least one must
            // match: the warehouse as receiver or as sender.
            return s.Index(index).Type(type).Size(1000)
                .Query(q => q.DateRange(c => c.Field(p => p.NGAY_GIAO_DICH).GreaterThanOrEquals(tuNgay.ToUniversalTime()).LessThanOrEquals(toiNgay.ToUniversalTime()))
                    && q.Term(c => c.Field("DANH_SACH_GIAO_DICH_VAT_TU.VAT_TU_ID").Value(vt.VAT_TU_ID))
                    && q.Bool(b => b.Should(bs => bs.Term(p => p.KHO_NHAP_ID, kho.KHO_ID), bs => bs.Term(p => p.KHO_XUAT_ID, kho.KHO_ID))))
                .Sort(ss => ss.Descending(p => p.NGAY_GIAO_DICH));
        }

        // Transaction kinds: 1 to 3 bring stock into KHO_NHAP_ID; 4 allocates, 5 uses, 6 destroys,
        // and 4 to 8 all take stock out of KHO_XUAT_ID.
        private static readonly int[] LoaiNhap = { 1, 2, 3 };
        private static readonly int[] LoaiXuat = { 4, 5, 6, 7, 8 };

        /// <summary>
        /// Transactions of the given kinds on one side of the warehouse (receiving when nhap) with
        /// a line of item vt (and of lot gdvt when given), dated before denNgay, or in
        /// [tuNgay, denNgay] when tuNgay is given.
        /// </summary>
        private static ISearchRequest TruyVanGiaoDich(SearchDescriptor<GiaoDichElasticBO> s, string index, string type, Model.TCMR.KHO kho, bool nhap, int[] loai,
            DateTime? tuNgay, DateTime denNgay, Model.TCMR.VAT_TU vt, GiaoDichVatTuBO gdvt)
        {
            // Size 100 limits each sum to the first 100 matching documents.
            return s.Index(index).Type(type).Size(100).Query(q =>
            {
                // Without tuNgay the window is open-ended and excludes denNgay itself; with tuNgay
                // both bounds are inclusive.
                var ngay = tuNgay.HasValue
                    ? q.DateRange(c => c.Field(p => p.NGAY_GIAO_DICH).GreaterThanOrEquals(tuNgay.Value.ToUniversalTime()).LessThanOrEquals(denNgay.ToUniversalTime()))
                    : q.DateRange(c => c.Field(p => p.NGAY_GIAO_DICH).LessThan(denNgay.ToUniversalTime()));
                // The vaccine and lot terms can each match any line of a document, possibly
                // different lines, which is why the callers recheck each line.
                var kq = ngay
                    && (nhap ? q.Term(p => p.KHO_NHAP_ID, kho.KHO_ID) : q.Term(p => p.KHO_XUAT_ID, kho.KHO_ID))
                    && q.Terms(c => c.Field(p => p.LOAI_GIAO_DICH).Terms(loai))
                    && q.Term(c => c.Field("DANH_SACH_GIAO_DICH_VAT_TU.VAT_TU_ID").Value(vt.VAT_TU_ID));
                // A null gdvt means no lot filter, as in the period wrappers.
                return gdvt == null ? kq : kq && q.Term(c => c.Field("DANH_SACH_GIAO_DICH_VAT_TU.SO_LO").Value(gdvt.SO_LO));
            });
        }

        /// <summary>
        /// All receipts of lot gdvt dated before tuNgay, which feed the opening balance.
        /// </summary>
        private ISearchRequest TruyVanNhapThangTruoc(SearchDescriptor<GiaoDichElasticBO> s, string index, string type, Model.TCMR.KHO kho, DateTime tuNgay, DateTime toiNgay, Model.TCMR.VAT_TU vt, GiaoDichVatTuBO gdvt)
        {
            return TruyVanGiaoDich(s, index, type, kho, true, LoaiNhap, null, tuNgay, vt, gdvt);
        }

        /// <summary>
        /// Destructions of lot gdvt before tuNgay, which are subtracted in the opening balance.
        /// </summary>
        private ISearchRequest TruyVanHuyThangTruoc(SearchDescriptor<GiaoDichElasticBO> s, string index, string type, Model.TCMR.KHO kho, DateTime tuNgay, DateTime toiNgay, Model.TCMR.VAT_TU vt, GiaoDichVatTuBO gdvt)
        {
            return TruyVanGiaoDich(s, index, type, kho, false, new[] { 6 }, null, tuNgay, vt, gdvt);
        }

        /// <summary>
        /// Receipts of lot gdvt before toiNgay, which feed the remaining stock.
        /// </summary>
        private ISearchRequest TruyVanNhapHienCon(SearchDescriptor<GiaoDichElasticBO> s, string index, string type, Model.TCMR.KHO kho, DateTime tuNgay, DateTime toiNgay, Model.TCMR.VAT_TU vt, GiaoDichVatTuBO gdvt)
        {
            return TruyVanGiaoDich(s, index, type, kho, true, LoaiNhap, null, toiNgay, vt, gdvt);
        }

        /// <summary>
        /// Every outgoing kind for lot gdvt before toiNgay, which is subtracted from the remaining
        /// stock.
        /// </summary>
        private ISearchRequest TruyVanXuatHienCon(SearchDescriptor<GiaoDichElasticBO> s, string index, string type, Model.TCMR.KHO kho, DateTime tuNgay, DateTime toiNgay, Model.TCMR.VAT_TU vt, GiaoDichVatTuBO gdvt)
        {
            return TruyVanGiaoDich(s, index, type, kho, false, LoaiXuat, null, toiNgay, vt, gdvt);
        }

        /// <summary>
        /// Period receipts into the warehouse for any lot, with both bounds inclusive.
        /// </summary>
        private ISearchRequest TruyVanNhapKho(SearchDescriptor<GiaoDichElasticBO> s, string index, string type, Model.TCMR.KHO kho, DateTime tuNgay, DateTime toiNgay, Model.TCMR.VAT_TU vt)
        {
            return TruyVanGiaoDich(s, index, type, kho, true, LoaiNhap, tuNgay, toiNgay, vt, null);
        }

        /// <summary>
        /// Period allocations from the warehouse for any lot.
        /// </summary>
        private ISearchRequest TruyVanCapPhat(SearchDescriptor<GiaoDichElasticBO> s, string index, string type, Model.TCMR.KHO kho, DateTime tuNgay, DateTime toiNgay, Model.TCMR.VAT_TU vt)
        {
            return TruyVanGiaoDich(s, index, type, kho, false, new[] { 4 }, tuNgay, toiNgay, vt, null);
        }

        /// <summary>
        /// Period uses from the warehouse for any lot.
        /// </summary>
        private ISearchRequest TruyVanSuDung(SearchDescriptor<GiaoDichElasticBO> s, string index, string type, Model.TCMR.KHO kho, DateTime tuNgay, DateTime toiNgay, Model.TCMR.VAT_TU vt)
        {
            return TruyVanGiaoDich(s, index, type, kho, false, new[] { 5 }, tuNgay, toiNgay, vt, null);
        }

        /// <summary>
        /// Period destructions from the warehouse for any lot.
        /// </summary>
        private ISearchRequest TruyVanHuy(SearchDescriptor<GiaoDichElasticBO> s, string index, string type, Model.TCMR.KHO kho, DateTime tuNgay, DateTime toiNgay, Model.TCMR.VAT_TU vt)
        {
            return TruyVanGiaoDich(s, index, type, kho, false, new[] { 6 }, tuNgay, toiNgay, vt, null);
        }
    }
}
