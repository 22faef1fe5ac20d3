/*
 * Builds and runs one Oracle query that reports, per vaccine lot of a single vaccination facility,
 * the quantities received, distributed, held at the previous month's end, currently on hand, used
 * and destroyed. Transaction lines up to the end date are tied to the facility's warehouse,
 * grouped by vaccine, manufacturer, lot and expiry, and summed with conditional CASE expressions.
 * Usage and destruction come from a separate CTE that correlated subqueries sum per group. The
 * rows are mapped onto VacxinNhapCapPhatTonBO through the Entity Framework context.
 */
#region

using System.Collections.Generic;
using System.Linq;
using System.Text;
using Business.Business;
using Oracle.ManagedDataAccess.Client;
using System.Data.SqlClient;
using System.Data.Entity;

#endregion

namespace Business.CommonBusiness
{
    public partial class BaoCaoBusiness : GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>
    {
        /// <summary>
        /// Returns one row per STT_TCMR, vaccine, manufacturer, lot number and expiry date for the
        /// facility in SearchParam.CO_SO_ID. Only items with TCMR = 1 count, and only rows whose
        /// IS_ACTIVE is 0 in each joined table. TU_NGAY and TOI_NGAY bound the reporting window,
        /// and NGAY_CUOI_THANG_TRUOC is the cutoff for the opening balance. A group appears only if
        /// it has at least one qualifying transaction on or before TOI_NGAY, so an empty list comes
        /// back when nothing matches.
        /// </summary>
        public List<VacxinNhapCapPhatTonBO> LaySoLuongVacxinNhapCapPhatVaTonTheoLo(BaoCaoSearchBO SearchParam)
        {
            // Filled after the SQL is built, in the same order as the named placeholders occur in
            // the text. Each occurrence has its own name and entry, which is why one search value
            // is added several times.
            List<OracleParameter> paramList = new List<OracleParameter>();
            StringBuilder sqlQuery = new StringBuilder();

            // ds_su_dung holds issue lines of type 5, 6 or 8 whose issuing warehouse (KHO_XUAT,
            // equal to KHO_ID through the join) belongs to the facility. They are dated TU_NGAY to
            // TOI_NGAY inclusive after TRUNC drops the time, so SU_DUNG and HUY cover only the
            // report period. The SU_DUNG (type 5) and HUY (type 6) subqueries scan the whole CTE
            // and keep the rows that match the current group's item, manufacturer, lot and expiry.
            // NVL puts the same fixed value on both sides, so a null lot or manufacturer still
            // matches another null. If the CTE is empty, SUM yields NULL instead of 0.
            sqlQuery.Append(@"   WITH ds_su_dung AS
                              (SELECT gdvt.VAT_TU_ID,
                                      vt.TEN_VAT_TU,
                                      nsx.NHA_SAN_XUAT_ID,
                                      gdvt.SO_LO, 
                                      gdvt.HAN_DUNG, 
                                      gdvt.SO_LUONG,
                                      gd.KHO_NHAP,
                                      gd.KHO_XUAT,
                                      k.KHO_ID,
                                      gd.LOAI_GIAO_DICH,
                                      cs.COSO_ID 
                                    FROM GIAO_DICH gd
                                    JOIN GIAO_DICH_VAT_TU gdvt
                                    ON gdvt.GIAO_DICH_ID = gd.GIAO_DICH_ID
                                    AND gdvt.IS_ACTIVE   =0
                                    JOIN VAT_TU vt
                                    ON gdvt.VAT_TU_ID = vt.VAT_TU_ID
                                    AND vt.IS_ACTIVE  = 0
                                    JOIN KHO k
                                    ON k.IS_ACTIVE         = 0
                                    AND   k.KHO_ID           = gd.KHO_XUAT
                                    AND (gd.LOAI_GIAO_DICH  =5  OR gd.LOAI_GIAO_DICH  =6 OR gd.LOAI_GIAO_DICH  =8 )
                                    JOIN COSOTIEMCHUNG cs
                                    ON cs.COSO_ID    = k.CO_SO_QUAN_LY
                                    AND cs.IS_ACTIVE = 0
                                    LEFT JOIN NHA_SAN_XUAT nsx
                                    ON nsx.NHA_SAN_XUAT_ID =gdvt.NHA_SAN_XUAT_ID
                                    AND nsx.IS_ACTIVE      =0 
                                    WHERE gd.IS_ACTIVE     = 0 
                                    AND vt.TCMR            =1
                                    AND cs.COSO_ID       = :pCoSoId2
                                    AND TRUNC(gd.NGAY_GIAO_DICH) <= TRUNC( to_date(:pToiNgay1, 'DD/MM/YYYY') )
                                    AND TRUNC(gd.NGAY_GIAO_DICH) >= TRUNC( to_date(:pTuNgay1, 'DD/MM/YYYY') ))
                                ");
            // Each CASE adds SO_LUONG only for matching transaction types and dates, and 0
            // otherwise. NHAP_KHO sums types 1–3 from TU_NGAY on. CAP_PHAT is type 4 minus type 3
            // from TU_NGAY on; for example, 100 issued as type 4 and 20 as type 3 give 80.
            // TON_THANG_TRUOC is receipts into the facility warehouse minus issues out of it up to
            // NGAY_CUOI_THANG_TRUOC. SO_HIEN_CON takes the same difference with no date test, so
            // it spans everything the inner source allows up to TOI_NGAY; receipts of 500 and
            // issues of 320 give 180.
            sqlQuery.Append(@"   SELECT ds_vat_tu.VAT_TU_ID,
                                  ds_vat_tu.TEN_VAT_TU,
                                  ds_vat_tu.TEN_NHA_SAN_XUAT,
                                  ds_vat_tu.NHA_SAN_XUAT_ID,
                                  ds_vat_tu.SO_LO, 
                                  TO_CHAR( ds_vat_tu.HAN_DUNG, 'dd/mm/yyyy') HAN_DUNG, 
                                  SUM (
                                  CASE
                                    WHEN (ds_vat_tu.LOAI_GIAO_DICH =1
                                    OR ds_vat_tu.LOAI_GIAO_DICH   =2
                                    OR ds_vat_tu.LOAI_GIAO_DICH   =3)
                                    AND TRUNC(ds_vat_tu.NGAY_GIAO_DICH) >= TRUNC( to_date(:pTuNgay2, 'DD/MM/YYYY') )
                                    THEN ds_vat_tu.SO_LUONG
                                    ELSE 0
                                  END) AS NHAP_KHO ,
                                  SUM (
			                      CASE
				                    WHEN ds_vat_tu.LOAI_GIAO_DICH =4
				                    AND TRUNC(ds_vat_tu.NGAY_GIAO_DICH) >= TRUNC( to_date(:pTuNgay3, 'DD/MM/YYYY') )
				                    THEN ds_vat_tu.SO_LUONG
				                    ELSE 0
			                      END) - SUM (
			                      CASE
				                    WHEN ds_vat_tu.LOAI_GIAO_DICH =3
				                    AND TRUNC(ds_vat_tu.NGAY_GIAO_DICH) >= TRUNC( to_date(:pTuNgay4, 'DD/MM/YYYY') )
				                    THEN ds_vat_tu.SO_LUONG
				                    ELSE 0
			                      END)
			                      AS CAP_PHAT ,
                                  SUM(
                                  CASE
                                    WHEN ds_vat_tu.LOAI_GIAO_DICH       IN (1,2,3)
                                    AND ds_vat_tu.KHO_NHAP              IS NOT NULL
                                    AND TRUNC(ds_vat_tu.NGAY_GIAO_DICH) <= TRUNC( to_date( :pNgayCuoiThangTruoc1, 'DD/MM/YYYY') )
                                    AND ds_vat_tu.KHO_NHAP               = ds_vat_tu.KHO_ID
                                    THEN ds_vat_tu.SO_LUONG
                                    ELSE 0
                                  END) - SUM (
                                  CASE
                                    WHEN ds_vat_tu.LOAI_GIAO_DICH       IN (4,5,6,7,8)
                                    AND ds_vat_tu.KHO_XUAT              IS NOT NULL
                                    AND TRUNC(ds_vat_tu.NGAY_GIAO_DICH) <= TRUNC( to_date(:pNgayCuoiThangTruoc2, 'DD/MM/YYYY') )
                                    AND ds_vat_tu.KHO_XUAT               = ds_vat_tu.KHO_ID
                                    THEN ds_vat_tu.SO_LUONG
                                    ELSE 0
                                  END) AS TON_THANG_TRUOC ,
                                  (SUM(
                                  CASE
                                    WHEN ds_vat_tu.LOAI_GIAO_DICH IN (1,2,3)
                                    AND ds_vat_tu.KHO_NHAP        IS NOT NULL
                                    THEN ds_vat_tu.SO_LUONG
                                    ELSE 0
                                  END) - SUM (
                                  CASE
                                    WHEN ds_vat_tu.LOAI_GIAO_DICH IN (4,5,6,7,8)
                                    AND ds_vat_tu.KHO_XUAT        IS NOT NULL
                                    THEN ds_vat_tu.SO_LUONG
                                    ELSE 0
                                  END)) AS SO_HIEN_CON ,
                                  (SELECT SUM(
                                    CASE
                                      WHEN ds_su_dung.KHO_XUAT         = ds_su_dung.KHO_ID
                                      AND NVL(ds_su_dung.NHA_SAN_XUAT_ID, 9999999999999) = NVL(ds_vat_tu.NHA_SAN_XUAT_ID, 9999999999999)
                                      AND NVL(ds_su_dung.SO_LO, '9999999999999') = NVL(ds_vat_tu.SO_LO, '9999999999999')
                                      AND NVL(ds_su_dung.VAT_TU_ID, 9999999999999) = NVL(ds_vat_tu.VAT_TU_ID, 9999999999999)
                                      AND NVL( TRUNC(ds_su_dung.HAN_DUNG), to_date('01/01/1001', 'dd/mm/yyyy')) = NVL(ds_vat_tu.HAN_DUNG, to_date('01/01/1001', 'dd/mm/yyyy'))
                                      AND ds_su_dung.LOAI_GIAO_DICH  in (5)
                                      THEN ds_su_dung.SO_LUONG
                                      ELSE 0
                                    END )
                                  FROM
                                     ds_su_dung
                                  ) AS SU_DUNG,
                                  (SELECT SUM(
                                    CASE
                                      WHEN ds_su_dung.KHO_XUAT         = ds_su_dung.KHO_ID
                                        AND NVL(ds_su_dung.NHA_SAN_XUAT_ID, 9999999999999) = NVL(ds_vat_tu.NHA_SAN_XUAT_ID, 9999999999999)
                                      AND NVL(ds_su_dung.SO_LO, '9999999999999') = NVL(ds_vat_tu.SO_LO, '9999999999999')
                                      AND NVL(ds_su_dung.VAT_TU_ID, 9999999999999) = NVL(ds_vat_tu.VAT_TU_ID, 9999999999999)
                                      AND NVL( TRUNC(ds_su_dung.HAN_DUNG), to_date('01/01/1001', 'dd/mm/yyyy')) = NVL(ds_vat_tu.HAN_DUNG, to_date('01/01/1001', 'dd/mm/yyyy'))
                                      AND ds_su_dung.LOAI_GIAO_DICH =6
                                      THEN ds_su_dung.SO_LUONG
                                      ELSE 0
                                    END )
                                  FROM
                                     ds_su_dung
                                  ) AS HUY
                                FROM
                                  (SELECT gdvt.VAT_TU_ID,
                                    vt.TEN_VAT_TU,
                                    nsx.TEN_NHA_SAN_XUAT,
                                    nsx.NHA_SAN_XUAT_ID,
                                    gdvt.SO_LO ,
                                    gdvt.HAN_DUNG, 
                                    gd.LOAI_GIAO_DICH,
                                    gd.NGAY_GIAO_DICH,
                                    gdvt.SO_LUONG,
                                    gd.KHO_NHAP,
                                    gd.KHO_XUAT,
                                    k.KHO_ID,
                                    vt.STT_TCMR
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
                                  AND gd.loai_giao_dich IN (4, 5, 6, 7, 8 )) )
                                  JOIN COSOTIEMCHUNG cs
                                  ON cs.COSO_ID    = k.CO_SO_QUAN_LY
                                  AND cs.IS_ACTIVE = 0
                                  LEFT JOIN NHA_SAN_XUAT nsx
                                  ON nsx.NHA_SAN_XUAT_ID =gdvt.NHA_SAN_XUAT_ID
                                  AND nsx.IS_ACTIVE      =0 
                                  WHERE gd.IS_ACTIVE            = 0
                                  AND vt.TCMR                   =1
                                  AND cs.COSO_ID                =:pCoSoId1
                                  AND TRUNC(gd.NGAY_GIAO_DICH) <= TRUNC( to_date(:pToiNgay2, 'DD/MM/YYYY') )
                                  ORDER BY vt.TEN_VAT_TU,
                                    vt.VAT_TU_ID
                                  ) ds_vat_tu
                                GROUP BY ds_vat_tu.STT_TCMR,
                                  ds_vat_tu.VAT_TU_ID,
                                  ds_vat_tu.TEN_VAT_TU,
                                  ds_vat_tu.TEN_NHA_SAN_XUAT,
                                  ds_vat_tu.NHA_SAN_XUAT_ID,
                                  ds_vat_tu.SO_LO, 
                                  ds_vat_tu.HAN_DUNG 
                                ORDER BY ds_vat_tu.STT_TCMR, ds_vat_tu.TEN_VAT_TU,
                                  ds_vat_tu.VAT_TU_ID                          
                         ");
            // pCoSoId2 and pCoSoId1 carry the same facility id. Both the CTE and the inner source
            // are therefore limited to warehouses whose CO_SO_QUAN_LY is that facility.
            paramList.Add(new OracleParameter("pCoSoId2", SearchParam.CO_SO_ID));
            // TOI_NGAY is bound twice. pToiNgay1 ends the CTE window, and pToiNgay2 is the only
            // date limit on the inner source, so it also caps SO_HIEN_CON.
            paramList.Add(new OracleParameter("pToiNgay1", SearchParam.TOI_NGAY));
            // The SQL parses every date placeholder with the DD/MM/YYYY mask.
            paramList.Add(new OracleParameter("pTuNgay1", SearchParam.TU_NGAY));
            // pTuNgay2 to pTuNgay4 start the window for NHAP_KHO and for both halves of CAP_PHAT.
            paramList.Add(new OracleParameter("pTuNgay2", SearchParam.TU_NGAY));
            paramList.Add(new OracleParameter("pTuNgay3", SearchParam.TU_NGAY));
            paramList.Add(new OracleParameter("pTuNgay4", SearchParam.TU_NGAY));
            // The cutoff is compared inclusively with the truncated transaction date, so
            // transactions on that day count toward the previous-month balance.
            paramList.Add(new OracleParameter("pNgayCuoiThangTruoc1", SearchParam.NGAY_CUOI_THANG_TRUOC));
            paramList.Add(new OracleParameter("pNgayCuoiThangTruoc2", SearchParam.NGAY_CUOI_THANG_TRUOC));
            // pCoSoId1 filters the inner source ds_vat_tu. It joins KHO on KHO_NHAP for types 1–3
            // and on KHO_XUAT for types 4–8, so each line counts against the facility warehouse on
            // the side that the transaction type affects.
            paramList.Add(new OracleParameter("pCoSoId1", SearchParam.CO_SO_ID));
            paramList.Add(new OracleParameter("pToiNgay2", SearchParam.TOI_NGAY));

            // SqlQuery maps result columns to VacxinNhapCapPhatTonBO properties by name; HAN_DUNG
            // arrives as dd/mm/yyyy text produced by TO_CHAR. ToList runs the query at once.
            return context.Database.SqlQuery<VacxinNhapCapPhatTonBO>(sqlQuery.ToString(), paramList.ToArray()).ToList();
        }
    }
}
