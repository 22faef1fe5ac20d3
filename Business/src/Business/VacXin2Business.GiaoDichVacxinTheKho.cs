/*
 * Reads stock-card (thẻ kho) data for one vaccine at one vaccination facility with raw Oracle SQL
 * run through the shared `context.Database.SqlQuery`, and adds `VACXIN_2` records built from
 * supply items. The three stock queries use the same rule: transaction types 1–3 count against the
 * receiving warehouse `KHO_NHAP` and types 4–8 against the issuing warehouse `KHO_XUAT`, and only
 * rows with `IS_ACTIVE = 0` are used. Opening balance (`TON_DAU`) is receipts minus issues before
 * a point in time, for one lot key: manufacturer, lot number, unit price and expiry day. It is
 * computed either for one given timestamp or per row inside the list query. Two further queries
 * return a count telling whether a vaccine has exactly one active antigen link and whether that
 * link is a specific antigen id. The name check and the insert are separate calls that share
 * nothing but the entity context.
 */
namespace Business.Business
{
    using System;
    using System.Data.Entity;
    using System.Collections.Generic;
    using System.Linq;
    using System.Web;
    using Model.TCMR;
    using global::Business.CommonBusiness;
    using Oracle.ManagedDataAccess.Client;
    using System.Text;
    using System.Linq.Expressions;

    public partial class VacXin2Business : GenericBussiness<VACXIN_2>
    {
        /// <summary>
        /// Lists the facility's transaction lines for one vaccine, newest first, without an opening
        /// balance per row. Dates come back as strings: `NGAY_GIAO_DICH` as 'dd/mm/yyyy
        /// HH24:MI:SS', the same text format `LayTonDauNgayGiaoDich` parses. Together with
        /// `NHA_SAN_XUAT_ID`, `SO_LO`, `DON_GIA` and `HAN_DUNG`, each row has the fields that
        /// method takes for its lot key.
        /// </summary>
        public List<DoiTuongTheKhoBO> GetDanhSachGiaoDichVacxinTheKhoKhongConTonDauByParams(SearchParamTruyVanVXLoBO SearchParam)
        {
            // The SQL text and its parameters grow side by side. Each `Add` below must follow the
            // order in which its placeholder appears in the text, because ODP.NET binds by
            // position unless `BindByName` is set.
            List<OracleParameter> param = new List<OracleParameter>();
            StringBuilder strQuery = new StringBuilder();

            // The `KHO` join matches a transaction to the receiving warehouse for types 1–3 and to
            // the issuing warehouse for types 4–8, so each line is tied to the facility whose
            // warehouse it entered or left. The manufacturer join is a LEFT JOIN, so lines with no
            // matching active manufacturer still appear with a null name. Only supply types 1 and
            // 2 are kept.
            strQuery.Append(@" SELECT gd.LOAI_GIAO_DICH, TO_CHAR(gd.NGAY_GIAO_DICH, 'dd/mm/yyyy HH24:MI:SS') NGAY_GIAO_DICH,
                                 gd.MA_GIAO_DICH, nsx.TEN_NHA_SAN_XUAT, gdvt.DON_GIA,  gdvt.SO_LO, TO_CHAR(gdvt.HAN_DUNG, 'dd/mm/yyyy') HAN_DUNG,  gd.GHI_CHU   ,
                                 gdvt.SO_LUONG, gdvt.NHA_SAN_XUAT_ID
                            
                            FROM GIAO_DICH gd
                                                        JOIN GIAO_DICH_VAT_TU gdvt ON gdvt.GIAO_DICH_ID = gd.GIAO_DICH_ID AND gdvt.IS_ACTIVE   =0
                                                        JOIN VAT_TU vt ON gdvt.VAT_TU_ID = vt.VAT_TU_ID AND vt.IS_ACTIVE = 0
                                                        JOIN KHO k ON k.IS_ACTIVE = 0 AND ((k.KHO_ID = gd.KHO_NHAP and gd.loai_giao_dich in (1, 2, 3)) 
                                                            OR (k.KHO_ID = gd.KHO_XUAT AND gd.loai_giao_dich in (4, 5, 6, 7, 8 )) )
                                                        JOIN COSOTIEMCHUNG cs ON cs.COSO_ID = k.CO_SO_QUAN_LY AND cs.IS_ACTIVE = 0  
                                                        LEFT JOIN XA x ON x.XA_ID = cs.XA_ID and x.IS_ACTIVE = 0
                                                        LEFT JOIN HUYEN h ON h.HUYEN_ID = cs.HUYEN_ID and h.IS_ACTIVE = 0
                                                        LEFT JOIN TINH t ON t.TINH_ID = cs.TINH_ID and t.IS_ACTIVE = 0
                                                        LEFT JOIN VUNG_MIEN v ON v.VUNG_MIEN_ID = cs.VUNG_MIEN_ID and v.IS_ACTIVE = 0
                                                        LEFT JOIN NHA_SAN_XUAT nsx ON nsx.NHA_SAN_XUAT_ID =gdvt.NHA_SAN_XUAT_ID and nsx.IS_ACTIVE =0
                                                        
                                                  WHERE gd.IS_ACTIVE            = 0 AND vt.LOAI_VAT_TU_ID IN (1,2) 
                                                        AND vt.VAT_TU_ID  =:VAT_TU_ID  ");
            // First placeholder in the text, so it is added first. `VAC_XIN_ID` is matched against
            // `VAT_TU_ID`, not a `VACXIN_2` id.
            param.Add(new OracleParameter("VAT_TU_ID", SearchParam.VAC_XIN_ID));

            // A blank or whitespace-only lot filter is ignored.
            if (!string.IsNullOrWhiteSpace(SearchParam.SO_LO))
            {
                // `INSTR > 0` is a substring match, not equality. For example, a filter "AB1" also
                // keeps lot "XAB12". The value is trimmed before binding.
                strQuery.Append(" AND INSTR(gdvt.SO_LO,:pSO_LO)   > 0 ");
                param.Add(new OracleParameter("pSO_LO", SearchParam.SO_LO.Trim()));
            }
            if (SearchParam.TU_NGAY != null)
            {
                // `TRUNC` drops the time of day, so the bound is inclusive of the whole `TU_NGAY`
                // day. The bound value is parsed as 'DD/MM/YYYY' text by Oracle.
                strQuery.Append(" AND TRUNC(gd.NGAY_GIAO_DICH) >= to_date(:TU_NGAY, 'DD/MM/YYYY') ");
                param.Add(new OracleParameter("TU_NGAY", SearchParam.TU_NGAY));
            }
            if (SearchParam.TOI_NGAY != null)
            {
                // Also inclusive, because of `TRUNC`: a transaction at 23:59 on the `TOI_NGAY` day
                // is still returned.
                strQuery.Append("  AND TRUNC(gd.NGAY_GIAO_DICH) <= to_date(:TOI_NGAY, 'DD/MM/YYYY') ");
                param.Add(new OracleParameter("TOI_NGAY", SearchParam.TOI_NGAY));
            }

            // The facility filter comes after the optional filters in the text, so its parameter
            // is added last to keep positional binding aligned.
            strQuery.Append(@"   AND cs.COSO_ID = :CO_SO_ID                                
                            ORDER BY gd.NGAY_GIAO_DICH DESC
                           ");
            param.Add(new OracleParameter("CO_SO_ID", SearchParam.CO_SO_ID));

            // `ToList` runs the query at once. Columns map onto `DoiTuongTheKhoBO` properties by
            // name.
            return context.Database.SqlQuery<DoiTuongTheKhoBO>(strQuery.ToString(), param.ToArray()).ToList();
        }

        // lay ton dau giao dich
        public decimal? LayTonDauNgayGiaoDich(SearchParamTruyVanVXLoBO SearchParam, string NGAY_GIAO_DICH, decimal NHA_SAN_XUAT_ID, string SO_LO, decimal DON_GIA, string HAN_DUNG)
        {
            // Returns receipts minus issues for one lot key before the instant `NGAY_GIAO_DICH`,
            // at all active warehouses of the facility. The subquery pairs each line of the
            // vaccine with every facility warehouse that is either its `KHO_NHAP` or its
            // `KHO_XUAT`. The first CASE then keeps a pair only when that warehouse is the
            // receiver of a type 1–3 transaction, and the second only when it is the issuer of a
            // type 4–8 transaction. A transfer between two warehouses of the same facility is
            // therefore added once and subtracted once. The time test is strict `<`, so a
            // transaction at exactly the given instant is not included. Example: receipts of 100
            // and 50 and an issue of 30, all earlier and with the same manufacturer, lot, price
            // and expiry, give 120.
            List<OracleParameter> param = new List<OracleParameter>();
            StringBuilder strQuery = new StringBuilder();

            strQuery.Append(@"SELECT  SUM(CASE
                                WHEN tb_GIAODICH.LOAI_GIAO_DICH      IN (1,2,3)
                                AND tb_GIAODICH.KHO_NHAP             IS NOT NULL
                                AND tb_GIAODICH.NGAY_GIAO_DICH < TO_DATE(:NGAY_GIAO_DICH_1,'DD/MM/YYYY HH24:MI:SS')
                                AND tb_GIAODICH.NHA_SAN_XUAT_ID =:pNhaSanXuatId1
                                AND tb_GIAODICH.SO_LO =:pSO_LO1
                                AND tb_GIAODICH.DON_GIA =:pDonGia1
                                AND trunc(tb_GIAODICH.HAN_DUNG) =to_date(:pHanDung1,'dd-MM-yyyy')
                                AND tb_GIAODICH.KHO_NHAP = tb_GIAODICH.KHO_ID
                                THEN tb_GIAODICH.SO_LUONG
                                ELSE 0
                             END)  
                             -
                            SUM(  CASE
                                  WHEN tb_GIAODICH.LOAI_GIAO_DICH      IN (4,5,6,7,8)
                                  AND tb_GIAODICH.KHO_XUAT             IS NOT NULL
                                  AND tb_GIAODICH.KHO_XUAT = tb_GIAODICH.KHO_ID
                                  AND tb_GIAODICH.NGAY_GIAO_DICH < TO_DATE(:NGAY_GIAO_DICH_2,'DD/MM/YYYY HH24:MI:SS')
                                  AND tb_GIAODICH.NHA_SAN_XUAT_ID =:pNhaSanXuatId2
                                  AND tb_GIAODICH.SO_LO =:pSO_LO2
                                  AND tb_GIAODICH.DON_GIA =:pDonGia2
                                  AND trunc(tb_GIAODICH.HAN_DUNG) =to_date(:pHanDung2,'dd-MM-yyyy')
                                  THEN tb_GIAODICH.SO_LUONG
                                  ELSE 0
                             END) 
                             as kq
                             FROM
                                                  (SELECT gd.GIAO_DICH_ID, gd.LOAI_GIAO_DICH ,gd.KHO_NHAP , gd.KHO_XUAT, kho.KHO_ID ,gd.NGAY_GIAO_DICH, gdvt.SO_LUONG
                                                       , gdvt.VAT_TU_ID, gdvt.NHA_SAN_XUAT_ID, gdvt.SO_LO,
                                                       gdvt.HAN_DUNG, gdvt.DON_GIA                                                      
                                                      FROM GIAO_DICH gd, GIAO_DICH_VAT_TU gdvt,
                                                        KHO kho,
                                                        COSOTIEMCHUNG coso
                                                      WHERE gd.IS_ACTIVE = 0 
                                                      AND gdvt.IS_ACTIVE =0
                                                      AND kho.IS_ACTIVE             = 0
                                                      AND coso.IS_ACTIVE            = 0
                                                      AND gdvt.GIAO_DICH_ID         = gd.GIAO_DICH_ID
                                                      AND gdvt.VAT_TU_ID            =:VAT_TU_ID 
                                                      AND (gd.KHO_NHAP               =kho.KHO_ID OR gd.KHO_XUAT =kho.KHO_ID)
                                                      AND kho.CO_SO_QUAN_LY         =coso.COSO_ID 
                                                      AND coso.COSO_ID = :CO_SO_ID 
                                                      ORDER BY gd.NGAY_GIAO_DICH DESC)  tb_GIAODICH ");
            // The date and lot-key values are each added twice, because each CASE has its own
            // placeholders and positional binding needs one parameter per occurrence. Keep these
            // five in the same order as the conditions in the first CASE.
            param.Add(new OracleParameter("NGAY_GIAO_DICH_1", NGAY_GIAO_DICH));
            param.Add(new OracleParameter("pNhaSanXuatId1", NHA_SAN_XUAT_ID));
            param.Add(new OracleParameter("pSO_LO1", SO_LO));
            param.Add(new OracleParameter("pDonGia1", DON_GIA));
            param.Add(new OracleParameter("pHanDung1", HAN_DUNG));

            // Second copies, in the order of the conditions inside the second CASE.
            param.Add(new OracleParameter("NGAY_GIAO_DICH_2", NGAY_GIAO_DICH));
            param.Add(new OracleParameter("pNhaSanXuatId2", NHA_SAN_XUAT_ID));
            param.Add(new OracleParameter("pSO_LO2", SO_LO));
            param.Add(new OracleParameter("pDonGia2", DON_GIA));
            param.Add(new OracleParameter("pHanDung2", HAN_DUNG));

            // The vaccine and facility placeholders sit in the subquery after both CASE blocks, so
            // they are added last.
            param.Add(new OracleParameter("VAT_TU_ID", SearchParam.VAC_XIN_ID));
            param.Add(new OracleParameter("CO_SO_ID", SearchParam.CO_SO_ID));

            decimal? output;
            // `SUM` over no matching rows is NULL, and `FirstOrDefault` gives null when no row
            // comes back. Both cases are turned into 0, so callers get 0 rather than null for a
            // lot with no history.
            return ((output = context.Database.SqlQuery<decimal?>(strQuery.ToString(), param.ToArray()).FirstOrDefault()) != null)
                ? (decimal?)output : (decimal?)0;
        }


        // hàm lấy toàn bộ giao dịch theo vac xin, đã cộng tồn đầu theo dtl
        public List<DoiTuongTheKhoBO> GetAllDanhSachGiaoDichVacxinXemTheKhoByParams(SearchParamTruyVanVXLoBO SearchParam)
        {
            // Builds two CTEs in one statement. `DS_GIAODICH` is the filtered list that is shown.
            // `DS_GIAODICH_2` is every line of the vaccine at the facility, with no lot or date
            // filter, so each row's `TON_DAU` still counts history before `TU_NGAY`. Unlike the
            // first method, this list has no supply-type restriction and keeps `GIAO_DICH_ID` and
            // raw dates for the correlated subquery.
            List<OracleParameter> param = new List<OracleParameter>();
            StringBuilder strQuery = new StringBuilder();
            strQuery.Append(@" with  DS_GIAODICH AS  (SELECT gd.GIAO_DICH_ID, gd.LOAI_GIAO_DICH, gd.NGAY_GIAO_DICH,
                                 gd.MA_GIAO_DICH, nsx.TEN_NHA_SAN_XUAT, gdvt.DON_GIA,  gdvt.SO_LO, gdvt.HAN_DUNG,  gd.GHI_CHU,
                                 gdvt.SO_LUONG, gdvt.NHA_SAN_XUAT_ID,gd.KHO_NHAP , gd.KHO_XUAT, k.KHO_ID                            
                            FROM GIAO_DICH gd
                                                        JOIN GIAO_DICH_VAT_TU gdvt ON gdvt.GIAO_DICH_ID = gd.GIAO_DICH_ID AND gdvt.IS_ACTIVE   =0
                                                        JOIN VAT_TU vt ON gdvt.VAT_TU_ID = vt.VAT_TU_ID AND vt.IS_ACTIVE = 0
                                                        JOIN KHO k ON k.IS_ACTIVE = 0 AND ((k.KHO_ID = gd.KHO_NHAP and gd.loai_giao_dich in (1, 2, 3)) 
                                                            OR (k.KHO_ID = gd.KHO_XUAT AND gd.loai_giao_dich in (4, 5, 6, 7, 8 )) )
                                                        JOIN COSOTIEMCHUNG cs ON cs.COSO_ID = k.CO_SO_QUAN_LY AND cs.IS_ACTIVE = 0  
                                                        LEFT JOIN XA x ON x.XA_ID = cs.XA_ID and x.IS_ACTIVE = 0
                                                        LEFT JOIN HUYEN h ON h.HUYEN_ID = cs.HUYEN_ID and h.IS_ACTIVE = 0
                                                        LEFT JOIN TINH t ON t.TINH_ID = cs.TINH_ID and t.IS_ACTIVE = 0
                                                        LEFT JOIN VUNG_MIEN v ON v.VUNG_MIEN_ID = cs.VUNG_MIEN_ID and v.IS_ACTIVE = 0
                                                        LEFT JOIN NHA_SAN_XUAT nsx ON nsx.NHA_SAN_XUAT_ID =gdvt.NHA_SAN_XUAT_ID and nsx.IS_ACTIVE =0                                                        
                                                 WHERE gd.IS_ACTIVE            = 0                                                         
                                                        AND vt.VAT_TU_ID  =:VAT_TU_ID_1  AND cs.COSO_ID = :CO_SO_ID_1 ");
            // `_1` and `_2` names give the repeated vaccine and facility values separate
            // placeholders in the two CTEs.
            param.Add(new OracleParameter("VAT_TU_ID_1", SearchParam.VAC_XIN_ID));
            param.Add(new OracleParameter("CO_SO_ID_1", SearchParam.CO_SO_ID));

            // These optional filters are appended before the first CTE is closed, so they narrow
            // only the displayed rows and never the history used for `TON_DAU`.
            if (!string.IsNullOrWhiteSpace(SearchParam.SO_LO))
            {
                // Substring match on the trimmed lot, as in the first method.
                strQuery.Append(" AND INSTR(gdvt.SO_LO,:pSO_LO)   > 0 ");
                param.Add(new OracleParameter("pSO_LO", SearchParam.SO_LO.Trim()));
            }
            if (SearchParam.TU_NGAY != null)
            {
                // Inclusive day bound; times are truncated before comparison.
                strQuery.Append(" AND TRUNC(gd.NGAY_GIAO_DICH) >= to_date(:TU_NGAY, 'DD/MM/YYYY') ");
                param.Add(new OracleParameter("TU_NGAY", SearchParam.TU_NGAY));
            }
            if (SearchParam.TOI_NGAY != null)
            {
                // Inclusive upper day bound.
                strQuery.Append("  AND TRUNC(gd.NGAY_GIAO_DICH) <= to_date(:TOI_NGAY, 'DD/MM/YYYY') ");
                param.Add(new OracleParameter("TOI_NGAY", SearchParam.TOI_NGAY));
            }
            // Closes `DS_GIAODICH` and opens `DS_GIAODICH_2`. `TON_DAU` for each shown row sums
            // the history rows that come before it in (date, `GIAO_DICH_ID`) order. Only history
            // rows with the same manufacturer, lot, price and expiry day count, and two nulls are
            // treated as equal. Receipts are added, and issues are subtracted. Example: two
            // transactions at the same instant with ids 10 and 11: row 11 counts row 10, but row
            // 10 does not count row 11. Lines sharing one `GIAO_DICH_ID` do not count each other.
            strQuery.Append(@"                       ORDER BY gd.NGAY_GIAO_DICH DESC , gd.GIAO_DICH_ID DESC          )   ,                                                        
                                     DS_GIAODICH_2 AS  (SELECT gd.GIAO_DICH_ID, gd.LOAI_GIAO_DICH ,gd.KHO_NHAP , gd.KHO_XUAT, kho.KHO_ID ,gd.NGAY_GIAO_DICH, gdvt.SO_LUONG
                                                                                       , gdvt.VAT_TU_ID, gdvt.NHA_SAN_XUAT_ID, gdvt.SO_LO,
                                                                                       gdvt.HAN_DUNG, gdvt.DON_GIA                                                      
                                                                                      FROM GIAO_DICH gd, GIAO_DICH_VAT_TU gdvt,
                                                                                        KHO kho,
                                                                                        COSOTIEMCHUNG coso
                                                                                      WHERE gd.IS_ACTIVE = 0 
                                                                                      AND gdvt.IS_ACTIVE =0
                                                                                      AND kho.IS_ACTIVE             = 0
                                                                                      AND coso.IS_ACTIVE            = 0
                                                                                      AND gdvt.GIAO_DICH_ID         = gd.GIAO_DICH_ID
                                                                                      AND gdvt.VAT_TU_ID            =:VAT_TU_ID_2 
                                                                                      AND (gd.KHO_NHAP               =kho.KHO_ID OR gd.KHO_XUAT =kho.KHO_ID)
                                                                                      AND kho.CO_SO_QUAN_LY         =coso.COSO_ID 
                                                                                      AND coso.COSO_ID = :CO_SO_ID_2 
                                                                                      ORDER BY gd.NGAY_GIAO_DICH DESC, gd.GIAO_DICH_ID DESC ) 

                                SELECT  ALL_GIAODICH.LOAI_GIAO_DICH,
                                        TO_CHAR(ALL_GIAODICH.NGAY_GIAO_DICH, 'dd/mm/yyyy HH24:MI:SS') NGAY_GIAO_DICH,
                                        ALL_GIAODICH.MA_GIAO_DICH,
                                        ALL_GIAODICH.TEN_NHA_SAN_XUAT,
                                        ALL_GIAODICH.DON_GIA, 
                                        ALL_GIAODICH.SO_LO,
                                        TO_CHAR(ALL_GIAODICH.HAN_DUNG, 'dd/mm/yyyy') HAN_DUNG,  
                                        ALL_GIAODICH.GHI_CHU  ,
                                        ALL_GIAODICH.SO_LUONG,
                                        ALL_GIAODICH.NHA_SAN_XUAT_ID, 
                                       ( SELECT  SUM(CASE
                                                                WHEN DS_GIAODICH_2.LOAI_GIAO_DICH      IN (1,2,3)
                                                                AND DS_GIAODICH_2.KHO_NHAP             IS NOT NULL
                                                               AND(
                                                                DS_GIAODICH_2.NGAY_GIAO_DICH < ALL_GIAODICH.NGAY_GIAO_DICH 
                                                                OR ( DS_GIAODICH_2.NGAY_GIAO_DICH = ALL_GIAODICH.NGAY_GIAO_DICH 
                                                                    AND  DS_GIAODICH_2.GIAO_DICH_ID < ALL_GIAODICH.GIAO_DICH_ID)
                                                                    )
                                                                AND ( DS_GIAODICH_2.NHA_SAN_XUAT_ID = ALL_GIAODICH.NHA_SAN_XUAT_ID
                                                                         OR ( ALL_GIAODICH.NHA_SAN_XUAT_ID IS NULL AND DS_GIAODICH_2.NHA_SAN_XUAT_ID IS NULL )                                                                       
                                                                                )
                                                                  AND (DS_GIAODICH_2.SO_LO =ALL_GIAODICH.SO_LO
                                                                       OR ( ALL_GIAODICH.SO_LO IS NULL AND DS_GIAODICH_2.SO_LO IS NULL )                                                                       
                                                                          )
                                                                  AND ( DS_GIAODICH_2.DON_GIA = ALL_GIAODICH.DON_GIA
                                                                       OR ( ALL_GIAODICH.DON_GIA IS NULL AND DS_GIAODICH_2.DON_GIA IS NULL )                                                                       
                                                                      )
                                                                  AND ( trunc(DS_GIAODICH_2.HAN_DUNG) = trunc(ALL_GIAODICH.HAN_DUNG) 
                                                                       OR ( ALL_GIAODICH.HAN_DUNG IS NULL AND DS_GIAODICH_2.HAN_DUNG IS NULL )
                                                                       )
                                                                AND DS_GIAODICH_2.KHO_NHAP = DS_GIAODICH_2.KHO_ID
                                                                THEN DS_GIAODICH_2.SO_LUONG
                                                                ELSE 0
                                                             END)  
                                                             -
                                                            SUM(  CASE
                                                                  WHEN DS_GIAODICH_2.LOAI_GIAO_DICH      IN (4,5,6,7,8)
                                                                  AND DS_GIAODICH_2.KHO_XUAT             IS NOT NULL
                                                                  AND DS_GIAODICH_2.KHO_XUAT = DS_GIAODICH_2.KHO_ID
                                                                AND(
                                                                DS_GIAODICH_2.NGAY_GIAO_DICH < ALL_GIAODICH.NGAY_GIAO_DICH 
                                                                OR ( DS_GIAODICH_2.NGAY_GIAO_DICH = ALL_GIAODICH.NGAY_GIAO_DICH 
                                                                    AND  DS_GIAODICH_2.GIAO_DICH_ID < ALL_GIAODICH.GIAO_DICH_ID)
                                                                    )
                                                                 AND ( DS_GIAODICH_2.NHA_SAN_XUAT_ID = ALL_GIAODICH.NHA_SAN_XUAT_ID
                                                                         OR ( ALL_GIAODICH.NHA_SAN_XUAT_ID IS NULL AND DS_GIAODICH_2.NHA_SAN_XUAT_ID IS NULL )                                                                       
                                                                                )
                                                                  AND (DS_GIAODICH_2.SO_LO =ALL_GIAODICH.SO_LO
                                                                       OR ( ALL_GIAODICH.SO_LO IS NULL AND DS_GIAODICH_2.SO_LO IS NULL )                                                                       
                                                                          )
                                                                  AND ( DS_GIAODICH_2.DON_GIA = ALL_GIAODICH.DON_GIA
                                                                       OR ( ALL_GIAODICH.DON_GIA IS NULL AND DS_GIAODICH_2.DON_GIA IS NULL )                                                                       
                                                                      )
                                                                  AND ( trunc(DS_GIAODICH_2.HAN_DUNG) = trunc(ALL_GIAODICH.HAN_DUNG) 
                                                                       OR ( ALL_GIAODICH.HAN_DUNG IS NULL AND DS_GIAODICH_2.HAN_DUNG IS NULL )
                                                                       )
                                                                  THEN DS_GIAODICH_2.SO_LUONG
                                                                  ELSE 0
                                                             END)                               
                                         FROM DS_GIAODICH_2 
                                        ) AS TON_DAU
                                FROM DS_GIAODICH ALL_GIAODICH
                                ORDER BY ALL_GIAODICH.NGAY_GIAO_DICH  ");
            // Null or 1 sorts newest first, and any other value sorts oldest first. Rows with the
            // same timestamp have no fixed order in the final result.
            if (SearchParam.SAP_XEP_ID == null || SearchParam.SAP_XEP_ID == 1)
            {
                strQuery.Append(" DESC ");
            } else
            {
                strQuery.Append(" ASC ");
            }
            // These two placeholders appear in `DS_GIAODICH_2`, after every optional filter in the
            // text, so they are added only after all of the first CTE's parameters.
            param.Add(new OracleParameter("VAT_TU_ID_2", SearchParam.VAC_XIN_ID));
            param.Add(new OracleParameter("CO_SO_ID_2", SearchParam.CO_SO_ID));
            return context.Database.SqlQuery<DoiTuongTheKhoBO>(strQuery.ToString(), param.ToArray()).ToList();
        }

        /// <summary>
        /// Counts rows where the given vaccine is active, has exactly one active antigen link, and
        /// that link is `KHANG_NGUYEN_ID` 291. The result is nonzero when all three hold and 0
        /// otherwise. `COUNT(1)` always returns one row, so `FirstOrDefault` never falls back to
        /// its default here.
        /// </summary>
        public int KiemTraVacXinChuaDuyNhatKNUonVan(decimal VacxinID)
        {
            List<OracleParameter> param = new List<OracleParameter>();
            string strSql = @"SELECT count(1)
                        FROM
                          (SELECT vx.VACXIN_ID
                          FROM VACXIN_2 vx
                          JOIN Vacxin_Khang_Nguyen vxkn ON Vx.Vacxin_Id   =Vxkn.Vacxin_Id AND vxkn.is_active=0
                          WHERE vx.is_active=0
                          GROUP BY vx.VACXIN_ID
                          HAVING COUNT(vxkn.KHANG_NGUYEN_ID)=1
                          )tb1
                        JOIN VACXIN_2 vx ON vx.VACXIN_ID=tb1.VACXIN_ID
                        JOIN Vacxin_Khang_Nguyen vxkn ON Vx.Vacxin_Id =Vxkn.Vacxin_Id AND vx.is_active =0 AND vxkn.is_active         =0
                        WHERE Vxkn.KHANG_NGUYEN_ID = 291 and Vxkn.Vacxin_Id= :vacXinID";
            param.Add(new OracleParameter("vacXinID", VacxinID));

            return context.Database.SqlQuery<int>(strSql, param.ToArray()).FirstOrDefault();
        }

        /// <summary>
        /// Same test as `KiemTraVacXinChuaDuyNhatKNUonVan`, but the single active antigen link must
        /// be `KHANG_NGUYEN_ID` 12.
        /// </summary>
        public int KiemTraVacXinChuaDuyNhatKNDai(decimal VacxinID)
        {
            List<OracleParameter> param = new List<OracleParameter>();
            string strSql = @"SELECT count(1)
                        FROM
                          (SELECT vx.VACXIN_ID
                          FROM VACXIN_2 vx
                          JOIN Vacxin_Khang_Nguyen vxkn ON Vx.Vacxin_Id   =Vxkn.Vacxin_Id AND vxkn.is_active=0
                          WHERE vx.is_active=0
                          GROUP BY vx.VACXIN_ID
                          HAVING COUNT(vxkn.KHANG_NGUYEN_ID)=1
                          )tb1
                        JOIN VACXIN_2 vx ON vx.VACXIN_ID=tb1.VACXIN_ID
                        JOIN Vacxin_Khang_Nguyen vxkn ON Vx.Vacxin_Id =Vxkn.Vacxin_Id AND vx.is_active =0 AND vxkn.is_active         =0
                        WHERE Vxkn.KHANG_NGUYEN_ID = 12 and Vxkn.Vacxin_Id= :vacXinID";
            param.Add(new OracleParameter("vacXinID", VacxinID));

            return context.Database.SqlQuery<int>(strSql, param.ToArray()).FirstOrDefault();
        }

		/// <summary>
		/// Returns 1 when no active vaccine has this name and 0 when one exists. The comparison
		/// ignores case. Only the input is trimmed, so a stored name with surrounding spaces does
		/// not match its trimmed form. The filter and count are translated by LINQ to Entities and
		/// run in the database.
		/// </summary>
		public byte CheckAddVacXinByVatTu(string TEN_VAT_TU)
		{
			// Both `Where` calls combine as AND, and `Count() == 0` means no active vaccine has
			// this name.
			if (context.VACXIN_2.Where(i => i.TEN_VACXIN.ToLower().Equals(TEN_VAT_TU.Trim().ToLower())).Where(i => i.IS_ACTIVE == 0).Count() == 0)
			{
				return 1;
			}

			return 0;
		}

		/// <summary>
		/// Creates an active `VACXIN_2` linked to the given supply item. The item name fills both
		/// `TEN_VACXIN` and `TEN_THUONG_MAI`, and the creation time is taken from the server clock.
		/// No duplicate-name check is done here; `CheckAddVacXinByVatTu` is the separate check for
		/// that.
		/// </summary>
		public void AddVacXinByVatTu(VAT_TU VAT_TU)
		{
			VACXIN_2 item = new VACXIN_2()
			{
				VAT_TU_ID = VAT_TU.VAT_TU_ID,
				TEN_VACXIN = VAT_TU.TEN_VAT_TU,
				TEN_THUONG_MAI = VAT_TU.TEN_VAT_TU,
				LOAI_VAT_TU = (short)VAT_TU.LOAI_VAT_TU_ID,
				TCMR = VAT_TU.TCMR,
				NGAY_TAO = DateTime.Now,
				IS_ACTIVE = (short)0
			};

			// `Insert` hands the new entity to the base class, and `Save` is then called so the
			// record is written in this same call.
			Insert(item);
			Save();
		}
	}         
}
