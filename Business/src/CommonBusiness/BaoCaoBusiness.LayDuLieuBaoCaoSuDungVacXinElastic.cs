/*
 * Builds a monthly vaccine usage report per facility from transaction documents in Elasticsearch,
 * adding stock figures for each facility's child facilities from SQL.
 * LayDuLieuBaoCaoSuDungVacXinElastiscSearch picks the top-level facilities from the VUNG_MIEN_ID
 * and TINH_ID filters and loads each one's active children into COSO_CON. For every facility and
 * every vaccine it then runs six searches against the facility's warehouse and sums the matching
 * line quantities. It also calls the two public helpers once each per facility and vaccine. They
 * run paired SQL queries over the child facilities' warehouses and return receipts minus issues up
 * to the start or the end of the month, and THANG_NAM, parsed as MM/yyyy, sets the month that
 * bounds every stock query.
 */
using System;
using System.Collections.Generic;
using Business.Business;
using System.Linq;
using AutoMapper;
using System.Web;
using Model.TCMR;
using Elasticsearch.Net;
using Business.CommonBusiness.Elasticsearch;
using Nest;
using Dapper;

#pragma warning disable 1591
namespace Business.CommonBusiness
{
    public partial class BaoCaoBusiness : GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>
    {
        /// <summary>
        /// Returns the opening stock held by the active child facilities of cs. It takes the
        /// so_luong of active lines on receipts (types 1 to 3) into warehouses those children
        /// manage and subtracts the so_luong of active lines on issues (types 4 to 8) out of them.
        /// Only transactions dated strictly before the first day of the month count. The figures
        /// come from SQL through Query, not from Elasticsearch.
        /// </summary>
        public decimal LayDuLieuTonTuyenDuoiTuElastiSearch(List<int> coso, BaoCaoSearchBO SearchParam, decimal vatTu, int cs)
        {
            var client = GetElasticClient();
            var vacxin = GetBusiness<VatTuBusiness>().GetVacxinMoRong().ToList();
            var kho = GetBusiness<KhoBusiness>();
            // With a null provider ParseExact uses the current culture, so the '/' in the pattern
            // stands for that culture's date separator. The result is midnight on the 1st of the
            // month, and input not in this shape throws FormatException.
            DateTime ngaybatdau = DateTime.ParseExact(SearchParam.THANG_NAM, "MM/yyyy", null);
            Console.WriteLine(ngaybatdau);
            decimal LayDuLieuNhap = 0;
            decimal LayDuLieuXuat = 0;
            // One parameter set serves both queries below, because they bind the same three names.
            DynamicParameters param = new DynamicParameters();

            // trunc drops the time of day, so with the strict < a transaction on the 1st of the
            // month is left out at any hour, while one late on the last day of the previous month
            // is kept. Receipts are matched on the receiving warehouse (kho_nhap) and issues below
            // on the issuing one (kho_xuat).
            string QueryNhap = @"select gdvt.so_luong
                                from  giao_dich_vat_tu gdvt
                                join giao_dich gd on gd.giao_dich_id= gdvt.giao_dich_id
                                join kho on kho.kho_id= gd.kho_nhap
                                where gd.is_active=0 and gd.loai_giao_dich  IN (1,2,3)
                                    and gdvt.vat_tu_id= :pvatTu
                                    and gdvt.is_active='0'
                                    and kho.co_so_quan_ly in (select coso_id from cosotiemchung where coso_id_cha = :pcs and is_active = 0)
                                    and trunc (gd.ngay_giao_dich) < TO_DATE(:pngaythang,'dd-mm-yyyy')";

            string QueryXuat = @"select gdvt.so_luong
                                from  giao_dich_vat_tu gdvt
                                join giao_dich gd on gd.giao_dich_id= gdvt.giao_dich_id
                                join kho on kho.kho_id= gd.kho_xuat
                                where gd.is_active=0 and gd.loai_giao_dich  IN (4,5,6,7,8)
                                    and gdvt.vat_tu_id= :pvatTu
                                    and gdvt.is_active='0'
                                    and kho.co_so_quan_ly in (select coso_id from cosotiemchung where coso_id_cha = :pcs and is_active = 0)
                                    and trunc (gd.ngay_giao_dich) < TO_DATE(:pngaythang,'dd-mm-yyyy')";
            param.Add("pvatTu", vatTu);
            param.Add("pcs", cs);
            // Example: for month 03, pngaythang is the 1st formatted as 01-03-yyyy, which matches
            // the 'dd-mm-yyyy' mask that TO_DATE applies in both queries.
            param.Add("pngaythang", ngaybatdau.ToString("dd-MM-yyyy"));
            // Each row is one transaction line, so the lists hold one quantity per line. They are
            // summed in C# rather than with SQL SUM.
            var kq = Query<decimal>(QueryNhap, param).ToList();
            var kq2 = Query<decimal>(QueryXuat, param).ToList();
            Console.WriteLine(kq);
            // An empty result leaves a total at 0. The returned difference is negative when issues
            // exceed receipts, e.g. 40 received and 55 issued give -15.
            foreach (var item in kq)
            {
                LayDuLieuNhap = LayDuLieuNhap + item;
            }
            foreach (var item in kq2)
            {
                LayDuLieuXuat = LayDuLieuXuat + item;
            }
            return LayDuLieuNhap - LayDuLieuXuat;
        }

        /// <summary>
        /// Works like the opening-stock method above, but counts transactions through the last day
        /// of the month inclusive. That gives the child facilities' stock at the end of the month
        /// instead of at its start.
        /// </summary>
        public decimal LayDuLieuSoHienConElastiSearch(List<int> coso, BaoCaoSearchBO SearchParam, decimal vatTu, int cs)
        {
            var client = GetElasticClient();
            var vacxin = GetBusiness<VatTuBusiness>().GetVacxinMoRong().ToList();
            var kho = GetBusiness<KhoBusiness>();
            DateTime ngaybatdau = DateTime.ParseExact(SearchParam.THANG_NAM, "MM/yyyy", null);
            DateTime ngayketthuc = ngaybatdau.AddMonths(1);
            // Example: for a February THANG_NAM, ngaybatdau is the 1st of February and ngayketthuc
            // the 1st of March. ngayketthucthang is then the 28th, or the 29th in a leap year,
            // since AddMonths and AddDays(-1) follow the real month length.
            DateTime ngayketthucthang = ngayketthuc.AddDays(-1);

            decimal LayDuLieuNhap = 0;
            decimal LayDuLieuXuat = 0;
            DynamicParameters param = new DynamicParameters();

            string QueryNhap = @"select gdvt.so_luong
                                from  giao_dich_vat_tu gdvt
                                join giao_dich gd on gd.giao_dich_id= gdvt.giao_dich_id
                                join kho on kho.kho_id= gd.kho_nhap
                                where gd.is_active=0 and gd.loai_giao_dich  IN (1,2,3)
                                    and gdvt.vat_tu_id= :pvatTu
                                    and gdvt.is_active='0'
                                    and kho.co_so_quan_ly in (select coso_id from cosotiemchung where coso_id_cha = :pcs and is_active = 0)
                                    and trunc (gd.ngay_giao_dich) <= TO_DATE(:pngaythang,'dd-mm-yyyy')";

            string QueryXuat = @"select gdvt.so_luong
                                from  giao_dich_vat_tu gdvt
                                join giao_dich gd on gd.giao_dich_id= gdvt.giao_dich_id
                                join kho on kho.kho_id= gd.kho_xuat
                                where gd.is_active=0 and gd.loai_giao_dich  IN (4,5,6,7,8)
                                    and gdvt.vat_tu_id= :pvatTu
                                    and gdvt.is_active='0'
                                    and kho.co_so_quan_ly in (select coso_id from cosotiemchung where coso_id_cha = :pcs and is_active = 0)
                                    and trunc (gd.ngay_giao_dich) <= TO_DATE(:pngaythang,'dd-mm-yyyy')";
            param.Add("pvatTu", vatTu);
            param.Add("pcs", cs);
            // The bound is the month's last day and the queries use <= against
            // trunc(ngay_giao_dich), so every transaction on that day counts whatever its time.
            param.Add("pngaythang", ngayketthucthang.ToString("dd-MM-yyyy"));
            var kq = Query<decimal>(QueryNhap, param).ToList();
            var kq2 = Query<decimal>(QueryXuat, param).ToList();
            Console.WriteLine(kq);

            foreach (var item in kq)
            {
                LayDuLieuNhap = LayDuLieuNhap + item;
            }
            foreach (var item in kq2)
            {
                LayDuLieuXuat = LayDuLieuXuat + item;
            }
            return LayDuLieuNhap - LayDuLieuXuat;
        }

        /// <summary>
        /// Returns one SoLieuBomKimTiemBO per selected facility, each holding one DsVatTuBO per
        /// vaccine from GetLoaiVatTu134MoRong. When the facility query finds no rows, the result is
        /// an empty list.
        /// </summary>
        public List<SoLieuBomKimTiemBO> LayDuLieuBaoCaoSuDungVacXinElastiscSearch(BaoCaoSearchBO SearchParam)
        {
            // Any exception anywhere, including a bad THANG_NAM or a facility with no warehouse,
            // is passed on to the caller.
            try
            {
                var result = new List<SoLieuBomKimTiemBO>();
                DynamicParameters param = new DynamicParameters();
                List<CoSoBO> dvcs = new List<CoSoBO>();
                var dscon = new List<int>();
                // The three branches cover every combination of the two filters. VUNG_MIEN_ID -1
                // lists all qualifying facilities whatever TINH_ID holds, and a region with
                // TINH_ID -1 narrows them to that region. A region together with a province
                // switches to HINHTHUC 3 facilities of that province, labelled by HUYEN.TENHUYEN
                // instead of TINH.TENTINH.
                if (SearchParam.VUNG_MIEN_ID == -1)
                {
                    param.Add("P_TINH_ID", SearchParam.TINH_ID);
                    // NLSSORT with the Vietnamese sort orders the rows by TEN_DIAPHUONG in
                    // Vietnamese collation, and the report keeps that order.
                    string query = @"SELECT CS.COSO_ID, 
                                       T.TENTINH AS TEN_DIAPHUONG 
                                      FROM COSOTIEMCHUNG CS
                                      INNER JOIN TINH T ON CS.TINH_ID = T.TINH_ID
                                      WHERE 
                                      CS.IS_ACTIVE = 0
                                      AND CS.HINHTHUC = 2
                                      AND CS.PHANLOAI = 0
                                      AND CS.LINH_VUC = 1
                                      ORDER BY NLSSORT(TEN_DIAPHUONG, 'nls_sort = Vietnamese') ASC";
                    dvcs = Query<CoSoBO>(query, param).ToList();
                    Console.WriteLine(dvcs);
                    // One extra query per facility loads the ids of its active children into
                    // COSO_CON. A facility with no children gets an empty list.
                    foreach (var ds in dvcs)
                    {
                        string query1 = "SELECT coso_id\r\n" +
                                           "FROM COSOTIEMCHUNG\r\n" +
                                           "WHERE IS_ACTIVE = 0 AND COSO_ID_CHA = :pCOSO_ID_CHA";
                        DynamicParameters paramcon = new DynamicParameters();
                        paramcon.Add("pCOSO_ID_CHA", ds.COSO_ID);
                        var dscoso = Query<int>(query1, paramcon).ToList();
                        ds.COSO_CON = dscoso;

                    }
                    Console.WriteLine(dvcs);
                }
                else if (SearchParam.VUNG_MIEN_ID != -1 && SearchParam.TINH_ID == -1)
                {   
                    string query = @"SELECT CS.COSO_ID, T.TENTINH AS TEN_DIAPHUONG FROM COSOTIEMCHUNG CS
                              INNER JOIN TINH T ON CS.TINH_ID = T.TINH_ID
                              WHERE  CS.VUNG_MIEN_ID = :pVUNG_MIEN_ID 
                              AND CS.IS_ACTIVE = 0
                              AND CS.HINHTHUC = 2
                              AND CS.PHANLOAI = 0
                              AND CS.LINH_VUC = 1
                              ORDER BY NLSSORT(TEN_DIAPHUONG, 'nls_sort = Vietnamese') ASC";

                    param.Add("pVUNG_MIEN_ID", SearchParam.VUNG_MIEN_ID);
                    param.Add("pTINH_ID", SearchParam.TINH_ID);
                    dvcs = Query<CoSoBO>(query, param).ToList();
                    // Child lookup as in the first branch, one query per facility.
                    foreach (var ds in dvcs)
                    {
                        string query1 = "SELECT coso_id\r\n" +
                                           "FROM COSOTIEMCHUNG\r\n" +
                                           "WHERE IS_ACTIVE = 0 AND COSO_ID_CHA = :pCOSO_ID_CHA";
                        DynamicParameters paramcon = new DynamicParameters();
                        paramcon.Add("pCOSO_ID_CHA", ds.COSO_ID);
                        var dscoso = Query<int>(query1, paramcon).ToList();
                        ds.COSO_CON = dscoso; 

                    }
                    Console.WriteLine(dvcs);
                }
                else if (SearchParam.VUNG_MIEN_ID != -1 && SearchParam.TINH_ID != -1)
                {
                    // Only facilities in the chosen province with HINHTHUC 3 qualify here, and
                    // each row is named after its HUYEN rather than its TINH.
                    string query = @"SELECT CS.COSO_ID, H.TENHUYEN AS TEN_DIAPHUONG FROM COSOTIEMCHUNG CS
                              INNER JOIN HUYEN H ON CS.HUYEN_ID = H.HUYEN_ID
                              WHERE  CS.VUNG_MIEN_ID = :pVUNG_MIEN_ID
                              AND CS.TINH_ID = :pTINH_ID
                              AND CS.HINHTHUC = 3 
                              AND CS.IS_ACTIVE = 0
                              AND CS.PHANLOAI = 0
                              AND CS.LINH_VUC = 1
                              ORDER BY NLSSORT(TEN_DIAPHUONG, 'nls_sort = Vietnamese') ASC";

                    param.Add("pVUNG_MIEN_ID", SearchParam.VUNG_MIEN_ID);
                    param.Add("pTINH_ID", SearchParam.TINH_ID);
                    dvcs = Query<CoSoBO>(query, param).ToList();
                    // Child lookup as in the other branches, one query per facility.
                    foreach (var ds in dvcs)
                    {
                        string query1 = "SELECT coso_id\r\n" +
                                           "FROM COSOTIEMCHUNG\r\n" +
                                           "WHERE IS_ACTIVE = 0 AND COSO_ID_CHA = :pCOSO_ID_CHA";
                        DynamicParameters paramcon = new DynamicParameters();
                        paramcon.Add("pCOSO_ID_CHA", ds.COSO_ID);
                        var dscoso = Query<int>(query1, paramcon).ToList();
                        ds.COSO_CON = dscoso; 

                    }
                    Console.WriteLine(dvcs);
                }
                // Every search below reads GiaoDichElasticBO documents from this index and type.
                var index = "tc_gd";
                var type = "giao_dich";
                var client = GetElasticClient();
                // Each facility gets one DsVatTuBO per entry of this list, in this list's order,
                // even when all of that vaccine's figures are 0.
                var vacxin = GetBusiness<VatTuBusiness>().GetLoaiVatTu134MoRong().ToList();
                Console.WriteLine(vacxin);
                var kho = GetBusiness<KhoBusiness>();
                // Example: for a March THANG_NAM, thangNam is the 1st of March at midnight and
                // toiNgay the 31st at midnight, so toiNgay.Date equals toiNgay. All the range
                // bounds below use these two values.
                var thangNam = DateTime.ParseExact(SearchParam.THANG_NAM, "MM/yyyy", null);                
                var toiNgay = thangNam.AddMonths(1).AddDays(-1);
                // Per facility and vaccine the loop runs six Elasticsearch searches and four SQL
                // queries through the two helpers. The work therefore grows with the number of
                // facilities times the number of vaccines.
                foreach (var item in dvcs)
                {
                    // One report row per facility. Its DS_VAT_TU is filled only after every
                    // vaccine has been processed.
                    var ketqua = new SoLieuBomKimTiemBO();
                    // GetKhoByCoSoID must return a warehouse for every listed facility. A null
                    // here fails the whole report.
                    var itemkho = kho.GetKhoByCoSoID(item.COSO_ID);
                    var danhsach = item.COSO_CON;
                    Console.WriteLine(danhsach);
                    // The row's KHO_ID takes the warehouse's CO_SO_QUAN_LY, while every search
                    // below filters on the warehouse's KHO_ID.
                    ketqua.KHO_ID = itemkho.CO_SO_QUAN_LY;
                    ketqua.TEN_DIA_PHUONG = item.TEN_DIAPHUONG;
                    var ketquavatt = new List<DsVatTuBO>();
                    foreach (var itemvacxin in vacxin)
                    {
                        var ketquaitemvt = new DsVatTuBO();
                        // The first two searches (opening stock) keep transactions whose
                        // NGAY_BAT_DAU is before the month, the others those whose NGAY_BAT_DAU lies
                        // within the month; all need NGAY_GIAO_DICH no later than the month's last
                        // day. Receipts (types 1 to 3) count when they enter the facility's
                        // warehouse, and issues (types 4 to 8) when they leave it.
                        // Size caps how many documents come back, so hits beyond ElasticCountSize
                        // are not counted.
                        var searchResponse = client.Search<GiaoDichElasticBO>(s => s
                                .Index(index).Type(type).Query(q =>
                                 (q.Bool(b => b.Should(sh =>
                                        (sh.DateRange(dr => dr
                                       .Field(f => f.NGAY_BAT_DAU)
                                       .LessThan(thangNam)
                                      ))
                                     &&
                                          (sh.DateRange(dr => dr
                                         .Field(f => f.NGAY_BAT_DAU)
                                       .LessThanOrEquals(toiNgay)
                                      ))
                                      &&
                                          (sh.DateRange(dr => dr
                                       .Field(f => f.NGAY_GIAO_DICH)
                                       .LessThanOrEquals(toiNgay.Date)
                                      )))
                                    .Filter(fq =>
                                        fq.DateRange(dr => dr
                                       .Field(f => f.NGAY_GIAO_DICH)
                                       .LessThanOrEquals(toiNgay.Date)
                                      )
                                     &&
                                        fq
                                         .DateRange(dr => dr
                                       .Field(f => f.NGAY_BAT_DAU)
                                       .LessThan(thangNam)
                                      )
                                      &&
                                        fq
                                         .DateRange(dr => dr
                                       .Field(f => f.NGAY_BAT_DAU)
                                       .LessThanOrEquals(toiNgay)
                                   )
                                   && fq.Terms(c => c.Field(f => f.LOAI_GIAO_DICH).Terms(1, 2, 3))
                                   && fq.Term(f => f.KHO_NHAP_ID, itemkho.KHO_ID)
                            ))))
                                .Sort(sort => sort.Ascending(f =>f.NGAY_BAT_DAU))
                                .Size(Helpers.Configculi.GetConfigCuLi.ElasticCountSize)
                                );
                        // The bool query carries a filter, so in Elasticsearch its should clause
                        // is optional and only adds to the score. The filter alone decides which
                        // documents match, and the ascending NGAY_BAT_DAU sort sets their order.
                        var dt = searchResponse.Documents.ToList();
                        decimal valueNhap = 0;

                        // A document can carry lines for several materials. Only active lines
                        // (IS_ACTIVE 0) of the current vaccine are added, so a receipt listing
                        // three vaccines adds to one total in each of three iterations of the
                        // vaccine loop.
                        foreach (var itemnhap in dt)
                        {
                            foreach (var vatt in itemnhap.DANH_SACH_GIAO_DICH_VAT_TU)
                            {
                                if (vatt.VAT_TU_ID == itemvacxin.VAT_TU_ID && vatt.IS_ACTIVE == 0)
                                {
                                    valueNhap = valueNhap + vatt.SO_LUONG;
                                }
                            }
                        }
                        // Same search as the one above for opening receipts, but for issues of
                        // types 4 to 8, matched on KHO_XUAT_ID instead of KHO_NHAP_ID.
                        var searchResponse1 = client.Search<GiaoDichElasticBO>(s => s
                       .Index(index).Type(type).Query(q =>
                        (q.Bool(b => b.Should(sh =>
                               (sh.DateRange(dr => dr
                                  .Field(f => f.NGAY_BAT_DAU)
                                  .LessThan(thangNam)
                                 ))
                                &&
                                     (sh.DateRange(dr => dr
                                    .Field(f => f.NGAY_BAT_DAU)
                                  .LessThanOrEquals(toiNgay)
                                 ))
                                 &&
                                     (sh.DateRange(dr => dr
                                  .Field(f => f.NGAY_GIAO_DICH)
                                  .LessThanOrEquals(toiNgay.Date)
                                 )))
                               .Filter(fq =>
                                   fq.DateRange(dr => dr
                                  .Field(f => f.NGAY_GIAO_DICH)
                                  .LessThanOrEquals(toiNgay.Date)
                                 )
                                &&
                                   fq
                                    .DateRange(dr => dr
                                  .Field(f => f.NGAY_BAT_DAU)
                                  .LessThan(thangNam)
                                 )
                                 &&
                                   fq
                                    .DateRange(dr => dr
                                  .Field(f => f.NGAY_BAT_DAU)
                                  .LessThanOrEquals(toiNgay)
                              )
                              && fq.Terms(c => c.Field(f => f.LOAI_GIAO_DICH).Terms(4, 5, 6, 7, 8))
                              && fq.Term(f => f.KHO_XUAT_ID, itemkho.KHO_ID)
                       ))))
                           .Sort(sort => sort.Ascending(f => (f.NGAY_BAT_DAU)))
                           .Size(Helpers.Configculi.GetConfigCuLi.ElasticCountSize)
                           );
                        var dtXuat = searchResponse1.Documents.ToList();
                        decimal valueXuat = 0;

                        foreach (var itemxuat in dtXuat)
                        {
                            foreach (var vatt in itemxuat.DANH_SACH_GIAO_DICH_VAT_TU)
                            {
                                if (vatt.VAT_TU_ID == itemvacxin.VAT_TU_ID && vatt.IS_ACTIVE == 0)
                                {
                                    valueXuat = valueXuat + vatt.SO_LUONG;
                                }
                            }
                        }
                        // Opening stock is receipts minus issues before the month, e.g. 120
                        // received and 20 issued give 100.
                        var valueTon = valueNhap - valueXuat;
                        // Receipts into the warehouse whose NGAY_BAT_DAU lies from thangNam to
                        // toiNgay inclusive and whose NGAY_GIAO_DICH is no later than toiNgay.
                        // They are summed into SO_NHAN.
                        var searchResponse2 = client.Search<GiaoDichElasticBO>(s => s
                       .Index(index).Type(type).Query(q =>
                        (q.Bool(b => b.Should(sh =>
                               (sh.DateRange(dr => dr
                                  .Field(f => f.NGAY_BAT_DAU)
                                  .GreaterThanOrEquals(thangNam)
                                 ))
                                &&
                                     (sh.DateRange(dr => dr
                                    .Field(f => f.NGAY_BAT_DAU)
                                  .LessThanOrEquals(toiNgay)
                                 ))
                                 &&
                                     (sh.DateRange(dr => dr
                                  .Field(f => f.NGAY_GIAO_DICH)
                                  .LessThanOrEquals(toiNgay.Date)
                                 )))
                               .Filter(fq =>
                                   fq.DateRange(dr => dr
                                  .Field(f => f.NGAY_GIAO_DICH)
                                  .LessThanOrEquals(toiNgay.Date)
                                 )
                                &&
                                   fq
                                    .DateRange(dr => dr
                                  .Field(f => f.NGAY_BAT_DAU)
                                  .GreaterThanOrEquals(thangNam)
                                 )
                                 &&
                                   fq
                                    .DateRange(dr => dr
                                  .Field(f => f.NGAY_BAT_DAU)
                                  .LessThanOrEquals(toiNgay)
                              )
                              && fq.Terms(c => c.Field(f => f.LOAI_GIAO_DICH).Terms(1, 2, 3))
                              && fq.Term(f => f.KHO_NHAP_ID, itemkho.KHO_ID)
                       ))))
                           .Sort(sort => sort.Ascending(f => (f.NGAY_BAT_DAU)))
                           .Size(Helpers.Configculi.GetConfigCuLi.ElasticCountSize)
                           );
                        var dtNhan = searchResponse2.Documents.ToList();
                        decimal valueNhan = 0;
                        foreach (var itemnhan in dtNhan)
                        {
                            foreach (var vatt in itemnhan.DANH_SACH_GIAO_DICH_VAT_TU)
                            {
                                if (vatt.VAT_TU_ID == itemvacxin.VAT_TU_ID && vatt.IS_ACTIVE == 0)
                                {
                                    valueNhan = valueNhan + vatt.SO_LUONG;
                                }
                            }
                        }
                        // Only type 5 issues out of the warehouse within the month count, and they
                        // are summed into SO_DUNG.
                        var searchResponse3 = client.Search<GiaoDichElasticBO>(s => s
                       .Index(index).Type(type).Query(q =>
                        (q.Bool(b => b.Should(sh =>
                               (sh.DateRange(dr => dr
                                  .Field(f => f.NGAY_BAT_DAU)
                                  .GreaterThanOrEquals(thangNam)
                                 ))
                                &&
                                     (sh.DateRange(dr => dr
                                    .Field(f => f.NGAY_BAT_DAU)
                                  .LessThanOrEquals(toiNgay)
                                 ))
                                 &&
                                     (sh.DateRange(dr => dr
                                  .Field(f => f.NGAY_GIAO_DICH)
                                  .LessThanOrEquals(toiNgay.Date)
                                 )))
                               .Filter(fq =>
                                   fq.DateRange(dr => dr
                                  .Field(f => f.NGAY_GIAO_DICH)
                                  .LessThanOrEquals(toiNgay.Date)
                                 )
                                &&
                                   fq
                                    .DateRange(dr => dr
                                  .Field(f => f.NGAY_BAT_DAU)
                                  .GreaterThanOrEquals(thangNam)
                                 )
                                 &&
                                   fq
                                    .DateRange(dr => dr
                                  .Field(f => f.NGAY_BAT_DAU)
                                  .LessThanOrEquals(toiNgay)
                              )
                              && fq.Terms(c => c.Field(f => f.LOAI_GIAO_DICH).Terms(5))
                              && fq.Term(f => f.KHO_XUAT_ID, itemkho.KHO_ID)
                       ))))
                           .Sort(sort => sort.Ascending(f => (f.NGAY_BAT_DAU)))
                           .Size(Helpers.Configculi.GetConfigCuLi.ElasticCountSize)
                           );
                        var dtDung = searchResponse3.Documents.ToList();
                        decimal valueDung = 0;
                        foreach (var itemdung in dtDung)
                        {
                            foreach (var vatt in itemdung.DANH_SACH_GIAO_DICH_VAT_TU)
                            {
                                if (vatt.VAT_TU_ID == itemvacxin.VAT_TU_ID && vatt.IS_ACTIVE == 0)
                                {
                                    valueDung = valueDung + vatt.SO_LUONG;
                                }
                            }
                        }
                        // Only type 6 issues out of the warehouse within the month count, and they
                        // are summed into SO_HUY.
                        var searchResponse4 = client.Search<GiaoDichElasticBO>(s => s
                       .Index(index).Type(type).Query(q =>
                        (q.Bool(b => b.Should(sh =>
                               (sh.DateRange(dr => dr
                                  .Field(f => f.NGAY_BAT_DAU)
                                  .GreaterThanOrEquals(thangNam)
                                 ))
                                &&
                                     (sh.DateRange(dr => dr
                                    .Field(f => f.NGAY_BAT_DAU)
                                  .LessThanOrEquals(toiNgay)
                                 ))
                                 &&
                                     (sh.DateRange(dr => dr
                                  .Field(f => f.NGAY_GIAO_DICH)
                                  .LessThanOrEquals(toiNgay.Date)
                                 )))
                               .Filter(fq =>
                                   fq.DateRange(dr => dr
                                  .Field(f => f.NGAY_GIAO_DICH)
                                  .LessThanOrEquals(toiNgay.Date)
                                 )
                                &&
                                   fq
                                    .DateRange(dr => dr
                                  .Field(f => f.NGAY_BAT_DAU)
                                  .GreaterThanOrEquals(thangNam)
                                 )
                                 &&
                                   fq
                                    .DateRange(dr => dr
                                  .Field(f => f.NGAY_BAT_DAU)
                                  .LessThanOrEquals(toiNgay)
                              )
                              && fq.Terms(c => c.Field(f => f.LOAI_GIAO_DICH).Terms(6))
                              && fq.Term(f => f.KHO_XUAT_ID, itemkho.KHO_ID)
                       ))))
                           .Sort(sort => sort.Ascending(f => (f.NGAY_BAT_DAU)))
                           .Size(Helpers.Configculi.GetConfigCuLi.ElasticCountSize)
                           );

                        decimal valueHuy = 0;

                        // Enumerates Documents directly and sums the matching active lines of the
                        // current vaccine, as the other totals do.
                        foreach (var itemhuy in searchResponse4.Documents)
                        {
                            foreach (var vatt in itemhuy.DANH_SACH_GIAO_DICH_VAT_TU)
                            {
                                if (vatt.VAT_TU_ID == itemvacxin.VAT_TU_ID && vatt.IS_ACTIVE == 0)
                                {
                                    valueHuy = valueHuy + vatt.SO_LUONG;
                                }
                            }
                        }
                        
                        // The child facilities' opening stock comes from SQL through the helper,
                        // with this facility's COSO_ID as the parent id, not from the
                        // Elasticsearch documents.
                        var valuetondd = LayDuLieuTonTuyenDuoiTuElastiSearch(danhsach, SearchParam,itemvacxin.VAT_TU_ID, item.COSO_ID);
                        // The month-end figure applies only receipts and the type 5 and type 6
                        // movements of the month. Type 4 issues go into SO_CAP below and are not
                        // subtracted here, and neither are types 7 and 8. Example: SO_TON 100,
                        // SO_NHAN 50, SO_DUNG 30 and SO_HUY 5 give 115.
                        var value = valueTon + valueNhan - valueDung - valueHuy;
                        // The term and range queries are joined with &&, which NEST turns into one
                        // bool query whose clauses must all match. This search has no sort. It
                        // finds type 4 issues out of the warehouse with NGAY_BAT_DAU inside the
                        // month.
                        var searchResponse6 = client.Search<GiaoDichElasticBO>(s => s
                       .Index(index)
                       .Type(type)
                       .Query(  q => 
                           ( q.Term(f => f.LOAI_GIAO_DICH, 4)
                           && q.Term(f => f.KHO_XUAT_ID, itemkho.KHO_ID)
                           && q.DateRange(dr => dr.Field(f => f.NGAY_BAT_DAU).GreaterThanOrEquals(thangNam).LessThanOrEquals(toiNgay))
                           && q.DateRange(dr => dr.Field(f => f.NGAY_GIAO_DICH).LessThanOrEquals(toiNgay.Date)))
                    )
                           .Size(Helpers.Configculi.GetConfigCuLi.ElasticCountSize)
                           );
                        var lanhai = searchResponse6.Documents.ToList();
                        decimal valueCap = 0;

                        // The type 4 quantities of the current vaccine are summed into SO_CAP on
                        // their own, apart from the month-end figure.
                        foreach (var itemcap in lanhai)
                        {
                            foreach (var vatt in itemcap.DANH_SACH_GIAO_DICH_VAT_TU)
                            {
                                if (vatt.VAT_TU_ID == itemvacxin.VAT_TU_ID && vatt.IS_ACTIVE == 0)
                                {
                                    valueCap = valueCap + vatt.SO_LUONG;
                                }
                            }
                        }
                        // The DsVatTuBO receives the figures computed above.
                        // SO_HIEN_CON_TUYEN_DUOI calls the closing-stock helper, which adds two
                        // more SQL queries per vaccine.
                        ketquaitemvt.VAT_TU_ID = itemvacxin.VAT_TU_ID;
                        ketquaitemvt.TEN_VAT_TU = itemvacxin.TEN_VAT_TU;
                        ketquaitemvt.SO_TON = valueTon;
                        ketquaitemvt.TON_TUYEN_DUOI = valuetondd;
                        ketquaitemvt.SO_NHAN = valueNhan;
                        ketquaitemvt.SO_DUNG = valueDung;
                        ketquaitemvt.SO_HUY = valueHuy;
                        ketquaitemvt.SO_CAP = valueCap;
                        ketquaitemvt.SO_HIEN_CON = value;
                        ketquaitemvt.SO_HIEN_CON_TUYEN_DUOI = LayDuLieuSoHienConElastiSearch(danhsach, SearchParam, itemvacxin.VAT_TU_ID, item.COSO_ID);
                        Console.WriteLine(ketquaitemvt);
                        ketquavatt.Add(ketquaitemvt);
                        Console.WriteLine(ketquaitemvt);
                    }
                    // Facilities are added in the order of dvcs, so the report follows the
                    // Vietnamese name order of the facility query.
                    ketqua.DS_VAT_TU = ketquavatt;
                    result.Add(ketqua);
                }
               
                return result;
            }
            catch
            {
                throw;
            }
        }
    }
}
