/*
 * Produces ledger rows of receipts and issues of one vaccine at one facility, each row with a
 * stock balance, from two sources that return the same GiaoDichSoQuanLyBO shape. The first method
 * builds one parameterized Oracle query and hands it to the Entity Framework context. That query
 * has an inner list of transaction lines for the facility's warehouses, grouped into one row per
 * transaction and line attributes, with eight per-type quantity columns and a correlated subquery
 * for the balance. The second method reads the Elasticsearch index tc_gd instead, builds rows in
 * memory and runs two more searches for each row to get the balance. Both methods take the
 * vaccine, the facility and the date bounds from the same BaoCaoSearchBO.
 */
using AutoMapper;
using Business.Business;
using Business.CommonBusiness.Elasticsearch;
using DAL.Repository;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System;
using Oracle.ManagedDataAccess.Client;
using System.Text;
using DAL;
using Nest;

namespace Business.CommonBusiness
{
    public partial class BaoCaoBusiness : Business.GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>
    {
        /// <summary>
        /// Returns one row per transaction and distinct combination of its line attributes (lot,
        /// expiry, price, manufacturer, supplier, indicators, note, warehouses) for
        /// SearchParam.VAT_TU_ID at SearchParam.CO_SO_ID. The SQL is appended in three pieces, with
        /// the optional date filters between them. Rows come back ordered by transaction date, and
        /// both date columns are already formatted as dd/mm/yyyy text.
        /// </summary>
        public List<GiaoDichSoQuanLyBO> LayDuLieuSoQuanLyVacxinBKT(BaoCaoSearchBO SearchParam)
        {

            // Each placeholder in the text has its own entry and its own name, with suffix 1 for
            // the balance subquery and 2 for the row list, so the list holds one parameter per
            // placeholder in text order. A placeholder added to the SQL needs its parameter added
            // at the matching point in this list, or the two drift apart whenever binding is by
            // position.
            List<OracleParameter> parameter = new List<OracleParameter>();
            StringBuilder strQuery = new StringBuilder();

            // The outer select groups the row list ds_nhap_xuat by every descriptive column, and
            // each group has a single LOAI_GIAO_DICH, so at most one of the eight SUM(CASE)
            // columns is non-zero in a row. Example: two lines of one type 5 transaction with
            // identical lot, expiry, price, manufacturer and supplier, quantities 10 and 15, give
            // one row with SO_XUAT_SD 25 and zeros elsewhere. In SO_HIEN_CO, NVL puts the same
            // sentinel on both sides, so a null attribute matches a null one, which a plain
            // equality would not.
            strQuery.Append(@" SELECT TO_CHAR( ds_nhap_xuat.NGAY_GIAO_DICH, 'dd/mm/yyyy') NGAY_GIAO_DICH,
                                                      ds_nhap_xuat.GIAO_DICH_ID,
                                                      ds_nhap_xuat.MA_GIAO_DICH, 
                                                      ds_nhap_xuat.SO_LO,
                                                      TO_CHAR( ds_nhap_xuat.HAN_DUNG, 'dd/mm/yyyy') HAN_SU_DUNG,
                                                      ds_nhap_xuat.DON_GIA,
                                                      ds_nhap_xuat.TEN_NHA_SAN_XUAT,
                                                      ds_nhap_xuat.NHA_SAN_XUAT_ID,
                                                      ds_nhap_xuat.NHA_CUNG_CAP_ID,
                                                      ds_nhap_xuat.CHI_THI_DONG_BANG,
                                                      ds_nhap_xuat.CHI_THI_NHIET_DO,
                                                      ds_nhap_xuat.GHI_CHU,
                                                      ds_nhap_xuat.KHO_ID,
                                                      ds_nhap_xuat.KHO_NHAP,
                                                      ds_nhap_xuat.KHO_XUAT,
                                                      ds_nhap_xuat.LOAI_GIAO_DICH,
                                                      ds_nhap_xuat.TEN_KHO_NHAP,
                                                      ds_nhap_xuat.TEN_KHO_XUAT,
  
                                                      SUM (
                                                      CASE
                                                        WHEN ds_nhap_xuat.LOAI_GIAO_DICH =1
                                                        THEN ds_nhap_xuat.SO_LUONG
                                                        ELSE 0
                                                      END) AS SO_NHAP_NCC ,
                                                      SUM (
                                                      CASE
                                                        WHEN ds_nhap_xuat.LOAI_GIAO_DICH =2
                                                        THEN ds_nhap_xuat.SO_LUONG
                                                        ELSE 0
                                                      END) AS SO_NHAP_CP ,
                                                      SUM (
                                                      CASE
                                                        WHEN ds_nhap_xuat.LOAI_GIAO_DICH =3
                                                        THEN ds_nhap_xuat.SO_LUONG
                                                        ELSE 0
                                                      END) AS SO_NHAP_TL ,
                                                      SUM (
                                                      CASE
                                                        WHEN ds_nhap_xuat.LOAI_GIAO_DICH =4
                                                        THEN ds_nhap_xuat.SO_LUONG
                                                        ELSE 0
                                                      END) AS SO_XUAT_CP ,
                                                      SUM (
                                                      CASE
                                                        WHEN ds_nhap_xuat.LOAI_GIAO_DICH =5
                                                        THEN ds_nhap_xuat.SO_LUONG
                                                        ELSE 0
                                                      END) AS SO_XUAT_SD ,
                                                      SUM (
                                                      CASE
                                                        WHEN ds_nhap_xuat.LOAI_GIAO_DICH =6
                                                        THEN ds_nhap_xuat.SO_LUONG
                                                        ELSE 0
                                                      END) AS SO_XUAT_H ,
                                                      SUM (
                                                      CASE
                                                        WHEN ds_nhap_xuat.LOAI_GIAO_DICH =7
                                                        THEN ds_nhap_xuat.SO_LUONG
                                                        ELSE 0
                                                      END) AS SO_XUAT_TL ,
                                                      SUM (
                                                      CASE
                                                        WHEN ds_nhap_xuat.LOAI_GIAO_DICH =8
                                                        THEN ds_nhap_xuat.SO_LUONG
                                                        ELSE 0
                                                      END) AS SO_XUAT_KD,
  
                                                      (SELECT SUM(
                                                        CASE
                                                          WHEN DS_GIAODICH_2.LOAI_GIAO_DICH  IN (1,2,3)
                                                          AND DS_GIAODICH_2.KHO_NHAP         IS NOT NULL
                                                          AND NVL(DS_GIAODICH_2.NHA_SAN_XUAT_ID, 9999999999999) = NVL(ds_nhap_xuat.NHA_SAN_XUAT_ID, 9999999999999)
                                                          AND NVL(DS_GIAODICH_2.NHA_CUNG_CAP_ID, 9999999999999) = NVL(ds_nhap_xuat.NHA_CUNG_CAP_ID, 9999999999999)
                                                          AND NVL(DS_GIAODICH_2.SO_LO, '9999999999999') = NVL(ds_nhap_xuat.SO_LO, '9999999999999')
                                                          AND NVL(DS_GIAODICH_2.DON_GIA, 9999999999999) = NVL(ds_nhap_xuat.DON_GIA, 9999999999999)
                                                          AND NVL( TRUNC(DS_GIAODICH_2.HAN_DUNG), to_date('01/01/1001', 'dd/mm/yyyy')) = NVL(ds_nhap_xuat.HAN_DUNG, to_date('01/01/1001', 'dd/mm/yyyy'))
                                       
                                                          AND DS_GIAODICH_2.KHO_NHAP          = DS_GIAODICH_2.KHO_ID
                                                          THEN DS_GIAODICH_2.SO_LUONG
                                                          ELSE 0
                                                        END) - SUM (
                                                        CASE
                                                          WHEN DS_GIAODICH_2.LOAI_GIAO_DICH  IN (4,5,6,7,8)
                                                          AND DS_GIAODICH_2.KHO_XUAT         IS NOT NULL
                                                          AND DS_GIAODICH_2.KHO_XUAT          = DS_GIAODICH_2.KHO_ID
                                                           AND NVL(DS_GIAODICH_2.NHA_SAN_XUAT_ID, 9999999999999) = NVL(ds_nhap_xuat.NHA_SAN_XUAT_ID, 9999999999999)
                                                          AND NVL(DS_GIAODICH_2.NHA_CUNG_CAP_ID, 9999999999999) = NVL(ds_nhap_xuat.NHA_CUNG_CAP_ID, 9999999999999)
                                                          AND NVL(DS_GIAODICH_2.SO_LO, '9999999999999') = NVL(ds_nhap_xuat.SO_LO, '9999999999999')
                                                          AND NVL(DS_GIAODICH_2.DON_GIA, 9999999999999) = NVL(ds_nhap_xuat.DON_GIA, 9999999999999)
                                                          AND NVL( TRUNC(DS_GIAODICH_2.HAN_DUNG), to_date('01/01/1001', 'dd/mm/yyyy')) = NVL(ds_nhap_xuat.HAN_DUNG, to_date('01/01/1001', 'dd/mm/yyyy'))
                                       
                                                          THEN DS_GIAODICH_2.SO_LUONG
                                                          ELSE 0
                                                        END)
                                                      FROM
                                                        (SELECT gd.GIAO_DICH_ID,
                                                          gd.LOAI_GIAO_DICH ,
                                                          gd.KHO_NHAP ,
                                                          gd.KHO_XUAT,
                                                          kho.KHO_ID ,
                                                          gd.NGAY_GIAO_DICH,
                                                          gdvt.SO_LUONG,
                                                          gdvt.VAT_TU_ID,
                                                          gdvt.NHA_SAN_XUAT_ID,
                                                          gdvt.SO_LO,
                                                          gdvt.HAN_DUNG,
                                                          gdvt.DON_GIA ,
                                                          gdvt.NHA_CUNG_CAP_ID
                                                        FROM GIAO_DICH gd,
                                                          GIAO_DICH_VAT_TU gdvt,
                                                          KHO kho,
                                                          COSOTIEMCHUNG coso
                                                        WHERE gd.IS_ACTIVE    = 0
                                                        AND gdvt.IS_ACTIVE    =0
                                                        AND kho.IS_ACTIVE     = 0 
                                                        AND coso.IS_ACTIVE    = 0
                                                        AND gdvt.GIAO_DICH_ID = gd.GIAO_DICH_ID
                                                        AND gdvt.VAT_TU_ID    =:pVatTuId1
                                                        AND (gd.KHO_NHAP      =kho.KHO_ID
                                                        OR gd.KHO_XUAT        =kho.KHO_ID)
                                                        AND kho.CO_SO_QUAN_LY =coso.COSO_ID
                                                        AND coso.COSO_ID      = :pCoSoId1  ");

            // These bind the balance subquery DS_GIAODICH_2 to the vaccine and facility. That
            // subquery joins KHO on either side of a transaction, so a transfer between two
            // warehouses of the facility yields one row per warehouse. The CASE tests KHO_NHAP =
            // KHO_ID and KHO_XUAT = KHO_ID keep only the row on the side that counts, receipts for
            // types 1 to 3 and issues for types 4 to 8, so each line is counted at most once.
            parameter.Add(new OracleParameter("pVatTuId1", SearchParam.VAT_TU_ID));
            parameter.Add(new OracleParameter("pCoSoId1", SearchParam.CO_SO_ID));

            // The balance gets only this upper bound; TU_NGAY is never applied to it, so it always
            // sums from the first recorded transaction. With TOI_NGAY null it sums the whole
            // history. The bound does not depend on the row's own date, so every row with the same
            // lot attributes shows the same SO_HIEN_CO. TRUNC drops the time of day, so a
            // transaction late on the TOI_NGAY day still counts.
            if (SearchParam.TOI_NGAY != null)
            {
                strQuery.Append("  AND TRUNC(gd.NGAY_GIAO_DICH) <= to_date(:pToiNgay1, 'DD/MM/YYYY')   ");
                parameter.Add(new OracleParameter("pToiNgay1", SearchParam.TOI_NGAY));

            }
            // This closes the balance subquery and starts the list of transactions that become the
            // report rows. In the row list, KHO is joined only on the receiving warehouse for
            // types 1 to 3 and on the issuing warehouse for types 4 to 8.
            strQuery.Append(@" ORDER BY gd.NGAY_GIAO_DICH DESC, gd.GIAO_DICH_ID DESC
                                                        ) DS_GIAODICH_2
                                                      ) AS SO_HIEN_CO
                                                    FROM
                                                      (SELECT gd.NGAY_GIAO_DICH,
                                                        gd.GIAO_DICH_ID,
                                                        gd.MA_GIAO_DICH, 
                                                        gdvt.SO_LO,
                                                        gdvt.HAN_DUNG,
                                                        gdvt.DON_GIA,
                                                        nsx.TEN_NHA_SAN_XUAT,
                                                        gdvt.NHA_SAN_XUAT_ID,
                                                        gdvt.NHA_CUNG_CAP_ID,
                                                        ct1.TEN CHI_THI_DONG_BANG,
                                                        ct2.TEN CHI_THI_NHIET_DO,
                                                        gd.GHI_CHU,
                                                        k.KHO_ID,
                                                        gd.KHO_NHAP,
                                                        gd.KHO_XUAT,
                                                        gd.LOAI_GIAO_DICH,
                                                        gdvt.SO_LUONG,
                                                        gd_nhap.TEN_KHO_NHAP,
                                                        gd_xuat.TEN_KHO_XUAT
                                                      FROM GIAO_DICH gd
                                                      JOIN GIAO_DICH_VAT_TU gdvt
                                                      ON gdvt.GIAO_DICH_ID = gd.GIAO_DICH_ID
                                                      AND gdvt.IS_ACTIVE   =0
                                                      JOIN VAT_TU vt
                                                      ON gdvt.VAT_TU_ID = vt.VAT_TU_ID
                                                      AND vt.IS_ACTIVE  = 0
                                                      JOIN KHO k
                                                      ON k.IS_ACTIVE         = 0
                                                      AND ((k.KHO_ID         = gd.KHO_NHAP
                                                      AND gd.loai_giao_dich IN (1, 2, 3))
                                                      OR (k.KHO_ID           = gd.KHO_XUAT
                                                      AND gd.loai_giao_dich IN (4, 5, 6, 7, 8)) )
                                                      JOIN COSOTIEMCHUNG cs
                                                      ON cs.COSO_ID    = k.CO_SO_QUAN_LY 
                                                      LEFT JOIN XA x
                                                      ON x.XA_ID      = cs.XA_ID
                                                      AND x.IS_ACTIVE = 0
                                                      LEFT JOIN HUYEN h
                                                      ON h.HUYEN_ID   = cs.HUYEN_ID
                                                      AND h.IS_ACTIVE = 0
                                                      LEFT JOIN TINH t
                                                      ON t.TINH_ID    = cs.TINH_ID
                                                      AND t.IS_ACTIVE = 0
                                                      LEFT JOIN VUNG_MIEN v
                                                      ON v.VUNG_MIEN_ID = cs.VUNG_MIEN_ID
                                                      AND v.IS_ACTIVE   = 0
                                                      LEFT JOIN NHA_SAN_XUAT nsx
                                                      ON nsx.NHA_SAN_XUAT_ID =gdvt.NHA_SAN_XUAT_ID
                                                      AND nsx.IS_ACTIVE      =0
                                                      LEFT JOIN NHA_CUNG_CAP ncc
                                                      ON ncc.NHA_CUNG_CAP_ID =gdvt.NHA_CUNG_CAP_ID
                                                      AND ncc.IS_ACTIVE      =0
                                                      LEFT JOIN CHI_THI_TINH_TRANG_VAC_XIN ct1
                                                      ON ct1.CHI_THI_ID = gdvt.CHI_THI_DONG_BANG_ID
                                                      AND ct1.IS_ACTIVE =0
                                                      LEFT JOIN CHI_THI_TINH_TRANG_VAC_XIN ct2
                                                      ON ct2.CHI_THI_ID      = gdvt.CHI_THI_NHIET_DO_ID
                                                      AND ct2.IS_ACTIVE      =0 
                                                      LEFT JOIN
                                                        (SELECT cstc_nhap.TENCOSO TEN_KHO_NHAP , kn.KHO_ID
                                                         FROM KHO kn
                                                         JOIN COSOTIEMCHUNG cstc_nhap
                                                         ON kn.CO_SO_QUAN_LY       = cstc_nhap.COSO_ID and cstc_nhap.IS_ACTIVE =0
                                                                                              ) gd_nhap ON gd_nhap.KHO_ID = gd.KHO_NHAP
                                                      LEFT JOIN
                                                        (SELECT cstc_xuat.TENCOSO TEN_KHO_XUAT, kn.KHO_ID
                                                         FROM KHO kn
                                                         JOIN COSOTIEMCHUNG cstc_xuat
                                                         ON kn.CO_SO_QUAN_LY       = cstc_xuat.COSO_ID and cstc_xuat.IS_ACTIVE =0
                                                                                              ) gd_xuat ON gd_xuat.KHO_ID = gd.KHO_XUAT
                                                      WHERE gd.IS_ACTIVE     = 0
                                                      AND vt.VAT_TU_ID       =:pVatTuId2 
                                                      AND cs.COSO_ID         =:pCoSoId2    ");

            // These bind the row list to the same vaccine and facility as the balance. The values
            // equal pVatTuId1 and pCoSoId1, but each placeholder keeps its own entry. In this
            // list, TEN_KHO_NHAP and TEN_KHO_XUAT come from the gd_nhap and gd_xuat subqueries as
            // the TENCOSO of the facility that owns each warehouse. Each is null when that
            // warehouse id is null or no active facility owns it.
            parameter.Add(new OracleParameter("pVatTuId2", SearchParam.VAT_TU_ID));
            parameter.Add(new OracleParameter("pCoSoId2", SearchParam.CO_SO_ID));

            // TU_NGAY limits only the listed rows, never the balance. Both bounds are dd/MM/yyyy
            // text turned into dates by Oracle's to_date and compared with the truncated
            // transaction date, so each bound day is included in full.
            if (SearchParam.TU_NGAY != null)
            {
                strQuery.Append(" AND TRUNC(gd.NGAY_GIAO_DICH) >= to_date(:pTuNgay2, 'DD/MM/YYYY') ");
                parameter.Add(new OracleParameter("pTuNgay2", SearchParam.TU_NGAY));

            }
            // The end bound is repeated under a second name so that the row list and the balance
            // stop at the same day.
            if (SearchParam.TOI_NGAY != null)
            {
                strQuery.Append("  AND TRUNC(gd.NGAY_GIAO_DICH) <= to_date(:pToiNgay2, 'DD/MM/YYYY') ");
                parameter.Add(new OracleParameter("pToiNgay2", SearchParam.TOI_NGAY));

            }

            // The GROUP BY lists every non-aggregated column of the outer select, which Oracle
            // requires. It includes each ds_nhap_xuat column that the balance subquery reads. The
            // final ORDER BY names the qualified ds_nhap_xuat.NGAY_GIAO_DICH, which is the date
            // column, so rows sort by date and not by the formatted text alias of the same name.
            // Rows on the same date come in no defined order.
            strQuery.Append(@"  ORDER BY gd.NGAY_GIAO_DICH 
                          ) ds_nhap_xuat
                        GROUP BY ds_nhap_xuat.NGAY_GIAO_DICH,
                          ds_nhap_xuat.GIAO_DICH_ID,
                          ds_nhap_xuat.MA_GIAO_DICH, 
                          ds_nhap_xuat.SO_LO,
                          ds_nhap_xuat.HAN_DUNG,
                          ds_nhap_xuat.DON_GIA,
                          ds_nhap_xuat.TEN_NHA_SAN_XUAT,
                          ds_nhap_xuat.NHA_SAN_XUAT_ID,
                          ds_nhap_xuat.NHA_CUNG_CAP_ID,
                          ds_nhap_xuat.CHI_THI_DONG_BANG,
                          ds_nhap_xuat.CHI_THI_NHIET_DO,
                          ds_nhap_xuat.GHI_CHU,
                          ds_nhap_xuat.KHO_ID,
                          ds_nhap_xuat.KHO_NHAP,
                          ds_nhap_xuat.KHO_XUAT,
                          ds_nhap_xuat.LOAI_GIAO_DICH,
                          ds_nhap_xuat.TEN_KHO_NHAP,
                          ds_nhap_xuat.TEN_KHO_XUAT
                        ORDER BY ds_nhap_xuat.NGAY_GIAO_DICH   ");

            // Entity Framework runs the text with the parameter array and maps each result column
            // to the GiaoDichSoQuanLyBO property of the same name. The list is materialized before
            // returning, and no matching rows gives an empty list.
            return context.Database.SqlQuery<GiaoDichSoQuanLyBO>(strQuery.ToString(), parameter.ToArray()).ToList();

        }

        /// <summary>
        /// Builds the same row shape from the index tc_gd: one row per line of the vaccine in
        /// transactions dated TU_NGAY through TOI_NGAY, each with a balance from two further
        /// searches. Unlike the SQL version, both dates are required here and lines are not
        /// grouped. The balance also covers all lots of the vaccine in the facility's warehouse
        /// rather than one lot combination.
        /// </summary>
        public List<GiaoDichSoQuanLyBO> LayDuLieuSoQuanLyVacXinBKTElasticSearch(BaoCaoSearchBO SearchParam)
        {
            // Each line is attributed only to this one warehouse returned for the facility,
            // compared by KHO_ID against the transaction's receiving and issuing warehouse ids.
            var kho = GetBusiness<KhoBusiness>().GetKhoByCoSoID(SearchParam.CO_SO_ID);
            // ParseExact requires the pattern dd/MM/yyyy, read with the current culture because
            // the provider is null. A null, empty or differently shaped string throws before any
            // search runs. The parsed value is midnight with unspecified kind, which
            // ToUniversalTime treats as local time when it converts.
            DateTime tuNgay = DateTime.ParseExact(SearchParam.TU_NGAY, "dd/MM/yyyy", null);
            Console.WriteLine(tuNgay.ToUniversalTime());
            DateTime toiNgay = DateTime.ParseExact(SearchParam.TOI_NGAY, "dd/MM/yyyy", null);
            var index = "tc_gd";
            var type = "giao_dich";
            // The same client serves the listing search and both balance searches for every row.
            var esClient = GetElasticClient();
            // VAT_TU_ID arrives as text, and Int32.Parse throws on a non-numeric value. The number
            // is used both in the queries and in the per-line filters below, which compare it with
            // each line's VAT_TU_ID.
            int vatTuID = Int32.Parse(SearchParam.VAT_TU_ID);
            // The Should holds a single bool clause, so a document must match it. This selects
            // every transaction from tuNgay through toiNgay that has at least one line for this vaccine,
            // whatever warehouse it touches. The hits are read in pages of 1000 through a scroll
            // until every matching document is read.
            var res = esClient.Search<GiaoDichElasticBO>(s => s
            .Index("tc_gd")
            .Size(1000)
            .Scroll("1m")
            .Query(q => q
                .Bool(b => b
                    .Should(sh => sh.
                        Bool(mu => mu
                            .Must(
                                (m => m.DateRange(dr => dr.Field(f => f.NGAY_GIAO_DICH).GreaterThanOrEquals(tuNgay.ToUniversalTime()).LessThanOrEquals(toiNgay.ToUniversalTime()))),
                                (m => m.Terms(x => x.Field("DANH_SACH_GIAO_DICH_VAT_TU.VAT_TU_ID").Terms(vatTuID)))
                            )
                        )
                    )
                )
            )
            );
            // Each document here is a whole transaction with its list of lines. The loops below
            // turn every line of this vaccine into its own row, so a transaction carrying two lots
            // of it yields two rows.
            List<GiaoDichElasticBO> giaoDichs = ReadScroll(esClient, res);
            Console.WriteLine(giaoDichs);
            List<GiaoDichSoQuanLyBO> giaoDichSoQuanLyBOs = new List<GiaoDichSoQuanLyBO>();
            foreach (var gd in giaoDichs)
            {
                // The search matched transactions that have any line with this vaccine, so lines
                // of other items in the same transaction are skipped by the test below.
                foreach (var vt in gd.DANH_SACH_GIAO_DICH_VAT_TU)
                {
                    if (vt.VAT_TU_ID == vatTuID)
                    {
                        // Both dates are formatted with the same dd/MM/yyyy pattern the SQL
                        // version uses. The manufacturer name stays null when the line carries no
                        // NHA_SAN_XUAT object, because of the null-conditional access.
                        GiaoDichSoQuanLyBO giaoDichSoQuanLyBO = new GiaoDichSoQuanLyBO();
                        giaoDichSoQuanLyBO.MA_GIAO_DICH = gd.MA_GIAO_DICH;
                        giaoDichSoQuanLyBO.NGAY_GIAO_DICH = gd.NGAY_GIAO_DICH.ToString("dd/MM/yyyy");
                        giaoDichSoQuanLyBO.LOAI_GIAO_DICH = gd.LOAI_GIAO_DICH;
                        giaoDichSoQuanLyBO.SO_LO = vt.SO_LO;
                        giaoDichSoQuanLyBO.HAN_SU_DUNG = vt.HAN_DUNG.ToString("dd/MM/yyyy");
                        giaoDichSoQuanLyBO.TEN_NHA_SAN_XUAT = vt.NHA_SAN_XUAT?.TEN_NHA_SAN_XUAT;
                        giaoDichSoQuanLyBO.SO_NHAP_CP = Decimal.Zero;
                        giaoDichSoQuanLyBO.SO_NHAP_NCC = Decimal.Zero;
                        giaoDichSoQuanLyBO.SO_NHAP_TL = Decimal.Zero;
                        giaoDichSoQuanLyBO.SO_XUAT_CP = Decimal.Zero;
                        giaoDichSoQuanLyBO.SO_XUAT_SD = Decimal.Zero;
                        giaoDichSoQuanLyBO.SO_XUAT_TL = Decimal.Zero;
                        giaoDichSoQuanLyBO.SO_XUAT_H = Decimal.Zero;
                        // A warehouse name is filled only on the side that is this facility's
                        // warehouse. For a transfer into it, TEN_KHO_XUAT stays null. The name is
                        // the warehouse's own TEN_KHO, whereas the SQL version returns the name of
                        // the facility that owns the warehouse.
                        if (gd.KHO_NHAP_ID != null && gd.KHO_NHAP_ID == kho.KHO_ID)
                            giaoDichSoQuanLyBO.TEN_KHO_NHAP = gd.KHO_NHAP.TEN_KHO;
                        if (gd.KHO_XUAT_ID != null && gd.KHO_XUAT_ID == kho.KHO_ID)
                            giaoDichSoQuanLyBO.TEN_KHO_XUAT = gd.KHO_XUAT.TEN_KHO;
                        // The quantity goes to a column only when the transaction type matches and
                        // the facility's warehouse is on the matching side: receiving for types 1
                        // to 3, issuing for types 4 to 8. Any other combination leaves every
                        // quantity at zero, and the row is still added.
                        if (gd.LOAI_GIAO_DICH == 1 && gd.KHO_NHAP_ID != null && gd.KHO_NHAP_ID == kho.KHO_ID)
                        {
                            // Example: a type 1 line of 500 received by the facility's warehouse
                            // sets SO_NHAP_NCC to 500 and leaves the other columns at zero,
                            // because the else-if chain stops at the first branch that matches.
                            giaoDichSoQuanLyBO.SO_NHAP_NCC = vt.SO_LUONG;
                        }
                        else if (gd.LOAI_GIAO_DICH == 2 && gd.KHO_NHAP_ID != null && gd.KHO_NHAP_ID == kho.KHO_ID)
                        {
                            giaoDichSoQuanLyBO.SO_NHAP_CP = vt.SO_LUONG;
                        }
                        else if (gd.LOAI_GIAO_DICH == 3 && gd.KHO_NHAP_ID != null && gd.KHO_NHAP_ID == kho.KHO_ID)
                        {
                            giaoDichSoQuanLyBO.SO_NHAP_TL = vt.SO_LUONG;
                        }
                        else if (gd.LOAI_GIAO_DICH == 4 && gd.KHO_XUAT_ID != null && gd.KHO_XUAT_ID == kho.KHO_ID)
                        {
                            // Types 4 to 8 test the issuing side, so an issue out of the
                            // facility's warehouse is counted here whichever warehouse receives
                            // it.
                            giaoDichSoQuanLyBO.SO_XUAT_CP = vt.SO_LUONG;
                        }
                        else if (gd.LOAI_GIAO_DICH == 5 && gd.KHO_XUAT_ID != null && gd.KHO_XUAT_ID == kho.KHO_ID)
                        {
                            giaoDichSoQuanLyBO.SO_XUAT_SD = vt.SO_LUONG;
                        }
                        else if (gd.LOAI_GIAO_DICH == 6 && gd.KHO_XUAT_ID != null && gd.KHO_XUAT_ID == kho.KHO_ID)
                        {
                            giaoDichSoQuanLyBO.SO_XUAT_H = vt.SO_LUONG;
                        }
                        else if (gd.LOAI_GIAO_DICH == 7 && gd.KHO_XUAT_ID != null && gd.KHO_XUAT_ID == kho.KHO_ID)
                        {
                            giaoDichSoQuanLyBO.SO_XUAT_TL = vt.SO_LUONG;
                        }
                        else if (gd.LOAI_GIAO_DICH == 8 && gd.KHO_XUAT_ID != null && gd.KHO_XUAT_ID == kho.KHO_ID)
                        {
                            giaoDichSoQuanLyBO.SO_XUAT_KD = vt.SO_LUONG;
                        }
                        // This adds up inflow. It covers every transaction up to toiNgay with this
                        // vaccine received by the facility's warehouse and not issued by it. The
                        // query does not depend on the current row, so each row gets the same
                        // balance. Its hits are read through a scroll as above.
                        var resNhap = esClient.Search<GiaoDichElasticBO>(s => s
                        .Index("tc_gd")
                        .Size(1000)
                        .Scroll("1m")
                        .Query(q => q
                            .Bool(b => b
                                .Should(sh => sh.
                                    Bool(mu => mu
                                        .Must(
                                            (m => m.DateRange(dr => dr.Field(f => f.NGAY_GIAO_DICH).LessThanOrEquals(toiNgay.ToUniversalTime()))),
                                            (m => m.Terms(x => x.Field("DANH_SACH_GIAO_DICH_VAT_TU.VAT_TU_ID").Terms(vatTuID))),
                                            (m => m.Term(x => x.KHO_NHAP_ID, kho.KHO_ID))
                                        ).MustNot(
                                            (m => m.Term(x => x.KHO_XUAT_ID, kho.KHO_ID))
                                        )
                                    )
                                )
                             )
                         )
                        );
                        // The balance searches sit inside the line loop, so N rows cost 1 + 2N
                        // searches, each read to its end, and the same two totals are recomputed
                        // for every row.
                        List<GiaoDichElasticBO> giaoDichsNhap = ReadScroll(esClient, resNhap);

                        // Only lines of this vaccine are summed, because a matched transaction may
                        // carry other items. No transaction type is checked, so any transaction
                        // into the warehouse that is not also out of it counts as inflow. For
                        // example, receipts of 500 and 200 give 700.
                        decimal soHienCoNhap = default(decimal);
                        foreach (var gdNhap in giaoDichsNhap)
                        {
                            foreach (var vtNhap in gdNhap.DANH_SACH_GIAO_DICH_VAT_TU)
                            {
                                if (vtNhap.VAT_TU_ID == vatTuID)
                                {
                                    soHienCoNhap += vtNhap.SO_LUONG;
                                }
                            }
                        }
                        // This is the mirror query for outflow. It covers transactions whose
                        // issuing warehouse is the facility's warehouse and receiving warehouse is not.
                        var resXuat = esClient.Search<GiaoDichElasticBO>(s => s
                        .Index("tc_gd")
                        .Size(1000)
                        .Scroll("1m")
                        .Query(q => q
                            .Bool(b => b
                                .Should(sh => sh.
                                    Bool(mu => mu
                                        .Must(
                                            (m => m.DateRange(dr => dr.Field(f => f.NGAY_GIAO_DICH).LessThanOrEquals(toiNgay.ToUniversalTime()))),
                                            (m => m.Terms(x => x.Field("DANH_SACH_GIAO_DICH_VAT_TU.VAT_TU_ID").Terms(vatTuID))),
                                            (m => m.Term(x => x.KHO_XUAT_ID, kho.KHO_ID))
                                        ).MustNot(
                                            (m => m.Term(x => x.KHO_NHAP_ID, kho.KHO_ID))
                                        )
                                    )
                                )
                             )
                         )
                        );
                        List<GiaoDichElasticBO> giaoDichsXuat = ReadScroll(esClient, resXuat);

                        // Outflow is summed the same way over the issuing-side search. A
                        // transaction whose receiving and issuing warehouse are both this
                        // warehouse is excluded from both totals by the two MustNot clauses, so it
                        // leaves the balance unchanged.
                        decimal soHienCoXuat = default(decimal);
                        foreach (var gdXuat in giaoDichsXuat)
                        {

                            foreach (var vtXuat in gdXuat.DANH_SACH_GIAO_DICH_VAT_TU)
                            {
                                if (vtXuat.VAT_TU_ID == vatTuID)
                                {
                                    soHienCoXuat += vtXuat.SO_LUONG;
                                }
                            }
                        }
                        // Continuing the example, 700 received and 300 issued give SO_HIEN_CO 400.
                        // The result is negative whenever recorded issues exceed recorded receipts
                        // up to toiNgay.
                        giaoDichSoQuanLyBO.SO_HIEN_CO = soHienCoNhap - soHienCoXuat;
                        giaoDichSoQuanLyBO.GHI_CHU = gd.GHI_CHU;


                        // Rows are appended in the order the transactions came back from the
                        // scroll, and then by line within each transaction. No sort by date is
                        // applied here, unlike the ORDER BY in the SQL version.
                        giaoDichSoQuanLyBOs.Add(giaoDichSoQuanLyBO);
                    }
                }
            }
            // When no transaction matches, the caller gets an empty list rather than null.
            return giaoDichSoQuanLyBOs;
        }

    }
}
