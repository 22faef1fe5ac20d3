/*
 * Builds a monthly report that gives, for each selected facility, stock figures for each supply
 * item. The facilities come from a SQL query and the quantities are totalled from transaction
 * documents in the Elasticsearch index tc_gd. The region and province filters choose one of three
 * facility queries. Then, for every facility and every item from GetLoaiVatTu34MoRong, five
 * searches run, and each result is reduced by summing SO_LUONG over that item's lines. The totals
 * combine into SO_TON, SO_NHAN, SO_DUNG, SO_HUY and SO_HIEN_CON, giving one SoLieuBomKimTiemBO per
 * facility in the SQL sort order, each with one DsVatTuBO per item.
 */
using AutoMapper;
using Business.Business;
using Business.CommonBusiness.Elasticsearch;
using Dapper;
using Model;
using Model.TCMR;
using Nest;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Business.CommonBusiness
{
    public partial class BaoCaoBusiness : GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>
    {
        /// <summary>
        /// Runs one facility query plus five searches per facility and item, so with F facilities
        /// and V items it sends 5·F·V requests one after another. For example, 20 facilities and 4
        /// items make 400 searches.
        /// </summary>
        public List<SoLieuBomKimTiemBO> LayDuLieuBaoCaoBomKimTiemElastiscSearch(BaoCaoSearchBO SearchParam)
        {
            try
            {

                ElasticBO elasticBO = new ElasticBO();

                List<SoLieuBomKimTiemBO> ss = new List<SoLieuBomKimTiemBO>();
                DynamicParameters parametersDynamic = new DynamicParameters();
               

                List<CoSoBO> listCoSo = new List<CoSoBO>();

                // The three branches cover every combination of VUNG_MIEN_ID and TINH_ID, so
                // listCoSo is always filled from exactly one query. A region of -1 selects
                // HINHTHUC 2 facilities in all provinces, named by province.
                if (SearchParam.VUNG_MIEN_ID == -1)
                {
                    parametersDynamic.Add("P_TINH_ID", SearchParam.TINH_ID);
                    string strSql = @"SELECT CS.COSO_ID, 
                                       T.TENTINH AS TEN_DIAPHUONG 
                                      FROM COSOTIEMCHUNG CS
                                      INNER JOIN TINH T ON CS.TINH_ID = T.TINH_ID
                                      WHERE 
                                      CS.IS_ACTIVE = 0
                                      AND CS.HINHTHUC = 2
                                      AND CS.PHANLOAI = 0
                                      AND CS.LINH_VUC = 1
                                      ORDER BY NLSSORT(TEN_DIAPHUONG, 'nls_sort = Vietnamese') ASC";

                    listCoSo = Query<CoSoBO>(strSql, parametersDynamic).ToList();
                    // Console.WriteLine on a List prints the list's type name, not its elements.
                    Console.WriteLine(listCoSo);
                }
                else if (SearchParam.VUNG_MIEN_ID != -1 && SearchParam.TINH_ID == -1)
                {
                    string strSql = @"SELECT CS.COSO_ID, T.TENTINH AS TEN_DIAPHUONG FROM COSOTIEMCHUNG CS
                              INNER JOIN TINH T ON CS.TINH_ID = T.TINH_ID
                              WHERE  CS.VUNG_MIEN_ID = :pVUNG_MIEN_ID 
                              AND CS.IS_ACTIVE = 0
                              AND CS.HINHTHUC = 2
                              AND CS.PHANLOAI = 0
                              AND CS.LINH_VUC = 1
                              ORDER BY NLSSORT(TEN_DIAPHUONG, 'nls_sort = Vietnamese') ASC";
                    parametersDynamic.Add("pVUNG_MIEN_ID", SearchParam.VUNG_MIEN_ID);
                    parametersDynamic.Add("pTINH_ID", SearchParam.TINH_ID);

                    listCoSo = Query<CoSoBO>(strSql, parametersDynamic).ToList();
                    Console.WriteLine(listCoSo);
                }
                else if (SearchParam.VUNG_MIEN_ID != -1 && SearchParam.TINH_ID != -1)
                {
                    string strSql = @"SELECT CS.COSO_ID, H.TENHUYEN AS TEN_DIAPHUONG FROM COSOTIEMCHUNG CS
                              INNER JOIN HUYEN H ON CS.HUYEN_ID = H.HUYEN_ID
                              WHERE  CS.VUNG_MIEN_ID = :pVUNG_MIEN_ID
                              AND CS.TINH_ID = :pTINH_ID
                              AND CS.HINHTHUC = 3 
                              AND CS.IS_ACTIVE = 0
                              AND CS.PHANLOAI = 0
                              AND CS.LINH_VUC = 1
                              ORDER BY NLSSORT(TEN_DIAPHUONG, 'nls_sort = Vietnamese') ASC";
                    parametersDynamic.Add("pVUNG_MIEN_ID", SearchParam.VUNG_MIEN_ID);
                    parametersDynamic.Add("pTINH_ID", SearchParam.TINH_ID);

                    listCoSo = Query<CoSoBO>(strSql, parametersDynamic).ToList();
                    Console.WriteLine(listCoSo);
                }


                elasticBO.index = "tc_gd";
                elasticBO.type = "giao_dich";
                // The client returned here runs every search below, and it is shared by all
                // facilities and items.
                var surl = GetElasticClient();

                // The order of this list sets the order of the DsVatTuBO entries inside every
                // facility's row.
                var listVatTu = this.GetBusiness<VatTuBusiness>().GetLoaiVatTu34MoRong().ToList();
                var khoBusiness = this.GetBusiness<KhoBusiness>();

                // ParseExact throws on any other format, and the exception reaches the caller.
                elasticBO.thangNam = DateTime.ParseExact(SearchParam.THANG_NAM, "MM/yyyy", null);
                // Adding one month and taking away one day gives the last day of the parsed month,
                // so a 30-day month gives day 30. thangNam itself stays at day 1, midnight.
                elasticBO.toiNgay = elasticBO.thangNam.AddMonths(1).AddDays(-1);
                foreach (var item in listCoSo)
                {
                    // fih is the same object as elasticBO, not a copy, so both names read the same
                    // thangNam and toiNgay.
                    var fih = elasticBO;
                    // All searches filter on kho.CO_SO_QUAN_LY, and the same value is stored as
                    // the row's KHO_ID.
                    var kho = khoBusiness.GetKhoByCoSoID(item.COSO_ID);
                    var rss = new SoLieuBomKimTiemBO();
                    rss.KHO_ID = kho.CO_SO_QUAN_LY;
                    rss.TEN_DIA_PHUONG = item.TEN_DIAPHUONG;

                    var lvtnew = new List<DsVatTuBO>();
                    foreach (VAT_TU vt in listVatTu)
                    {



                        // Type 3 documents whose di.kho_den_id is this store, dated before the
                        // first day of the month and carrying this item in the nested list.
                        // MatchAll combined with PostFilter returns only the filtered hits, and
                        // Size(1000) caps each search at 1000 documents, so only those are summed.
                        var lsts = surl.Search<GiaoDichElasticBO>(rr => rr
                            .Index("tc_gd")
                            .AllTypes()
                            .MatchAll()
                            .Size(1000)
                            .

                           PostFilter(fq =>
                               fq.Term(q => q.Field("loai_du_lieu").Value(3))
                               &&
                                fq.Term(q => q.Field("di.kho_den_id").Value(kho.CO_SO_QUAN_LY))
                                && fq.DateRange(c => c.Field(co => co.THOI_GIAN_NHAP).LessThan(fih.thangNam))
                             && fq.DateRange(c => c.Field(co => co.THOI_GIAN_NHAP).GreaterThanOrEquals(DateTime.MinValue))
                                && fq.Nested(nd => nd.Path("di.danh_sach_vat_tu_so").Query(q => q.Bool(b => b.Must(bm => bm.Term(b2 => b2.Field("di.danh_sach_vat_tu_so.vat_tu_id").Value(vt.VAT_TU_ID))))))
                               )

                           );

                        var listGiaoDich = lsts.Documents.ToList();
                        decimal TONVAT_TU;
                        TONVAT_TU = 0;

                        // A document can hold several item lines, so only lines with this
                        // VAT_TU_ID are added. For example, lines of 10 for this item and 7 for
                        // another add 10.
                        foreach (GiaoDichElasticBO item2 in listGiaoDich)
                        {
                            foreach (GiaoDichVatTuBO xx in item2.DANH_SACH_GIAO_DICH_VAT_TU)
                            {
                                if (xx.VAT_TU_ID == vt.VAT_TU_ID)
                                {
                                    TONVAT_TU += xx.SO_LUONG;
                                }
                            }
                        }


                        // Type 4 documents whose nhap.kho_nhap_id is this store, over the same
                        // period before the month, are totalled as SO_NHAP.
                        var lstnhap = surl.Search<GiaoDichElasticBO>(rr => rr
            .Index("tc_gd")
            .AllTypes()
            .MatchAll()
            .Size(1000)
            .

           PostFilter(fq =>
               fq.Term(q => q.Field("loai_du_lieu").Value(4))
               &&
                fq.Term(q => q.Field("nhap.kho_nhap_id").Value(kho.CO_SO_QUAN_LY))

                && fq.DateRange(c => c.Field(co => co.THOI_GIAN_NHAP).LessThan(fih.thangNam))
             && fq.DateRange(c => c.Field(co => co.THOI_GIAN_NHAP).GreaterThanOrEquals(DateTime.MinValue))
                && fq.Nested(nd => nd.Path("nhap.danh_sach_vat_tu_so").Query(q => q.Bool(b => b.Must(bm => bm.Term(b2 => b2.Field("nhap.danh_sach_vat_tu_so.vat_tu_id").Value(vt.VAT_TU_ID))))))
               )

           );
                        var listVatTuDaNhaps = lstnhap.Documents.ToList();
                        decimal SO_NHAP;
                        SO_NHAP = 0;

                        foreach (GiaoDichElasticBO ncc in listVatTuDaNhaps)
                        {
                            foreach (GiaoDichVatTuBO xr in ncc.DANH_SACH_GIAO_DICH_VAT_TU)
                            {
                                if (xr.VAT_TU_ID == vt.VAT_TU_ID)
                                {
                                    SO_NHAP += xr.SO_LUONG;
                                }
                            }
                        }


                        decimal SO_TON;
                        // The type 3 total minus the type 4 total before the month. For example,
                        // 500 − 400 gives SO_TON 100.
                        SO_TON = TONVAT_TU - SO_NHAP;


                        // Same type 3 filter as the first search, but limited to the month itself.
                        // The range runs from thangNam up to, but not including, the day after
                        // toiNgay, so the whole last day counts.
                        var lstnhan = surl.Search<GiaoDichElasticBO>(rr => rr
            .Index("tc_gd")
            .AllTypes()
            .MatchAll()
            .Size(1000)
            .

           PostFilter(fq =>
               fq.Term(q => q.Field("loai_du_lieu").Value(3))
               &&
                fq.Term(q => q.Field("di.kho_den_id").Value(kho.CO_SO_QUAN_LY))
                && fq.DateRange(c => c.Field(co => co.THOI_GIAN_NHAP).GreaterThanOrEquals(fih.thangNam))
                && fq.DateRange(c => c.Field(co => co.THOI_GIAN_NHAP).LessThan(fih.toiNgay.AddDays(1)))
                && fq.Nested(nd => nd.Path("di.danh_sach_vat_tu_so").Query(q => q.Bool(b => b.Must(bm => bm.Term(b2 => b2.Field("di.danh_sach_vat_tu_so.vat_tu_id").Value(vt.VAT_TU_ID))))))
               )

           );
                        var listVatTuDaNhans = lstnhan.Documents.ToList();
                        decimal SO_NHAN;
                        SO_NHAN = 0;

                        foreach (GiaoDichElasticBO nhan in listVatTuDaNhans)
                        {
                            foreach (GiaoDichVatTuBO xn in nhan.DANH_SACH_GIAO_DICH_VAT_TU)
                            {
                                if (xn.VAT_TU_ID == vt.VAT_TU_ID)
                                {
                                    SO_NHAN += xn.SO_LUONG;
                                }
                            }
                        }


                        // Type 5 documents need all three tiem conditions: kho_tiem_ngoai 1,
                        // kho_id 0 and this store in ds_kho_id. The date range runs from day 1 up
                        // to, but not including, day 1 of the next month. loai_du_lieu is matched
                        // here as the string "5", while the earlier searches use numbers.
                        var lstgd = surl.Search<GiaoDichElasticBO>(rr => rr
             .Index("tc_gd")
             .AllTypes()
             .MatchAll()
             .Size(1000)
             .

            PostFilter(fq =>
                fq.Term(q => q.Field("loai_du_lieu").Value("5"))
                &&
                (
                fq.Term(q => q.Field("tiem.kho_tiem_ngoai").Value(1))

                &&
                    fq.Term(q => q.Field("tiem.kho_id").Value(0))
                &&

                    fq.Term(q => q.Field("tiem.ds_kho_id").Value(kho.CO_SO_QUAN_LY))
                )

                    && fq.DateRange(c => c.Field(co => co.THOI_GIAN_NHAP).LessThan(fih.thangNam.AddMonths(1)))
                 && fq.DateRange(c => c.Field(co => co.THOI_GIAN_NHAP).GreaterThanOrEquals(elasticBO.thangNam))
                  && fq.Nested(c => c.Path(t => t.DANH_SACH_VAC_XIN_VAT_TU_SO).Query(q => q
                  .Bool(b => b.Must(bm => bm
                           .Term(b2 => b2.Field(f3 => f3.DANH_SACH_VAC_XIN_VAT_TU_SO.FirstOrDefault().VAT_TU_ID).Value(vt.VAT_TU_ID))

                           ))))
                )

            );
                        var listTiemDaSuDung = lstgd.Documents.ToList();
                        decimal SO_DUNG;
                        SO_DUNG = 0;

                        foreach (GiaoDichElasticBO dv in listTiemDaSuDung)
                        {
                            foreach (GiaoDichVatTuBO xc in dv.DANH_SACH_GIAO_DICH_VAT_TU)
                            {
                                if (xc.VAT_TU_ID == vt.VAT_TU_ID)
                                {
                                    SO_DUNG += xc.SO_LUONG;
                                }
                            }
                        }




                        // Type 6 documents are matched on tiem.co_so_tu_id rather than a kho
                        // field. They are filtered on THANG_NAM, and both range bounds use the
                        // same convertMONTH_YEAR value, so only documents carrying exactly that
                        // month's value match.
                        var lstgdhuy = surl.Search<GiaoDichElasticBO>(rr => rr
             .Index("tc_gd")
             .AllTypes()
             .MatchAll()
             .Size(1000)
             .

            PostFilter(fq =>
                    fq.Term(q => q.Field("loai_du_lieu").Value("6"))
                    &&

                    fq.Term(q => q.Field("tiem.co_so_tu_id").Value(kho.CO_SO_QUAN_LY))
                  &&
                   fq.Nested(c => c.Path(t => t.DANH_SACH_GIAO_DICH_VAT_TU).Query(q => q
                  .Bool(b => b.Must(bm => bm
                           .Term(b2 => b2.Field(f3 => f3.DANH_SACH_GIAO_DICH_VAT_TU.FirstOrDefault().VAT_TU_ID).Value(vt.VAT_TU_ID))

                           )))
                )
                    && fq.LongRange(c => c.Field(co => co.THANG_NAM).LessThanOrEquals(THOI_GIAN.convertMONTH_YEAR(fih.thangNam)))
                 && fq.LongRange(c => c.Field(co => co.THANG_NAM).GreaterThanOrEquals(THOI_GIAN.convertMONTH_YEAR(elasticBO.thangNam)))
               )

            );
                        var listTiemDaHuy = lstgdhuy.Documents.ToList();
                        decimal SO_HUY;
                        SO_HUY = 0;

                        foreach (GiaoDichElasticBO dt in listTiemDaHuy)
                        {
                            foreach (GiaoDichVatTuBO xv in dt.DANH_SACH_GIAO_DICH_VAT_TU)
                            {
                                if (xv.VAT_TU_ID == vt.VAT_TU_ID)
                                {
                                    SO_HUY += xv.SO_LUONG;
                                }
                            }
                        }


                        decimal SO_HIEN_CON;
                        // SO_TON, plus what arrived during the month, minus the type 5 and type 6
                        // totals. For example, 100 + 50 − 30 − 5 gives 115. The result can be
                        // negative, since nothing clamps it.
                        SO_HIEN_CON = SO_TON + SO_NHAN - SO_DUNG - SO_HUY;


                        // Each item always gets an entry, even when all five totals are zero.
                        var vv = new DsVatTuBO();
                        vv.VAT_TU_ID = vt.VAT_TU_ID;
                        vv.TEN_VAT_TU = vt.TEN_VAT_TU;
                        vv.SO_TON = SO_TON;
                        vv.SO_NHAN = SO_NHAN;
                        vv.SO_DUNG = SO_DUNG;
                        vv.SO_HUY = SO_HUY;
                        vv.SO_HIEN_CON = SO_HIEN_CON;
                        Console.WriteLine(vv);
                        lvtnew.Add(vv);
                        Console.WriteLine(vv);
                    }

                    // Each facility's row gets its own new item list, so rows never share
                    // DsVatTuBO objects.
                    rss.DS_VAT_TU = lvtnew;
                    ss.Add(rss);

                }

                return ss;


            }
            catch
            {
                // The bare throw rethrows the same exception with its stack trace, so errors from
                // the SQL, the date parsing or Elasticsearch reach the caller unchanged.
                throw;
            }


        }





    }
}
