/*
 * Finds, for one item, the earliest expiry date among lots that still have stock within an area
 * chosen by SearchParam.CAP_ID, by netting receipts against issues in one Oracle query. Each
 * method picks an area clause from CAP_ID, splices it into a fixed SQL template, binds parameters
 * in the order their placeholders appear, and runs the text through context.Database.SqlQuery.
 * Receipts are transaction types 1 to 3, counted at the facility owning the receiving warehouse.
 * Issues are types 4 to 8, counted at the facility owning the issuing warehouse. Both are summed
 * per lot and subtracted, and the smallest expiry among lots with a positive balance is returned.
 * The first method bounds facilities by HINHTHUC against the level; the other two instead exclude
 * one facility given by CO_SO_ID_SEARCH, and the third checks TCMR on VAT_TU itself rather than
 * through VACXIN_2.
 */
using Business.Business;
using Model;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Data.Entity.Validation;
using Oracle.ManagedDataAccess.Client;
using System.Data.Common;

namespace Business.CommonBusiness
{
    public partial class BaoCaoBusiness : GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>
    {
        /// <summary>
        /// Returns the earliest HAN_DUNG among lots of VAT_TU_ID with positive net stock up to
        /// SearchParam.TOI_NGAY, over facilities in the CAP_ID area whose HINHTHUC passes the level
        /// bound. CAP_ID 1 to 4 selects which COSOTIEMCHUNG column (VUNG_MIEN_ID, TINH_ID, HUYEN_ID
        /// or XA_ID) must equal the value from BuildQueryGetParentId. A CAP_ID outside 0 to 4
        /// leaves both the area clause and the HINHTHUC clause empty.
        /// </summary>
        public DateTime? GetHanDungGanNhatTuyenDuoi(BaoCaoSearchBO SearchParam, int VAT_TU_ID)
        {
            try
            {
                // Area clause spliced into both CTEs; it stays empty for CAP_ID 0, so nothing is
                // filtered by area and no PARENTID value is bound below.
                string whereSQL_Y_te_tu_nhan_1 = String.Empty;
                // hinhThucDK goes into the receipts CTE and hinhThucDKCC into the issues CTE;
                // every branch below assigns them the same text.
                string hinhThucDK = string.Empty;
                string hinhThucDKCC = string.Empty;


                // CAP_ID 0 gets no area clause, so the query covers every facility that passes the
                // HINHTHUC bound.
                if (SearchParam.CAP_ID == 0)
                {
                    // The HINHTHUC lower bound tracks the level: CAP_ID 0 to 4 keep
                    // facilities whose HINHTHUC is greater than the CAP_ID. Receipts and issues
                    // must use the same bound, or the two sides of the balance would cover
                    // different facilities.
                    hinhThucDK = " AND coso.HINHTHUC IS NOT NULL AND coso.HINHTHUC > 0 ";
                    hinhThucDKCC = " AND coso.HINHTHUC IS NOT NULL AND coso.HINHTHUC > 0 ";
                }
                // neu la cap tong cuc
                else if (SearchParam.CAP_ID == 1)
                {
                    // lay theo vung mien 
                    whereSQL_Y_te_tu_nhan_1 = " AND coso.VUNG_MIEN_ID=:PARENTID_1 ";

                    hinhThucDK = " AND coso.HINHTHUC IS NOT NULL AND coso.HINHTHUC > 1 ";
                    hinhThucDKCC = " AND coso.HINHTHUC IS NOT NULL AND coso.HINHTHUC > 1 ";
                }
                // neu la cap vung ( vien )
                else if (SearchParam.CAP_ID == 2)
                {
                    // Lay theo Tinh
                    whereSQL_Y_te_tu_nhan_1 = " AND coso.TINH_ID=:PARENTID_1 ";

                    hinhThucDK = " AND coso.HINHTHUC IS NOT NULL AND coso.HINHTHUC > 2 ";
                    hinhThucDKCC = " AND coso.HINHTHUC IS NOT NULL AND coso.HINHTHUC > 2 ";

                }
                // neu la tinh
                else if (SearchParam.CAP_ID == 3)
                {
                    // Lay theo Huyen
                    whereSQL_Y_te_tu_nhan_1 = " AND coso.HUYEN_ID=:PARENTID_1 ";

                    // At CAP_ID 3 the level bound keeps facilities whose HINHTHUC is greater than 3.
                    hinhThucDK = " AND coso.HINHTHUC IS NOT NULL AND coso.HINHTHUC > 3 ";
                    hinhThucDKCC = " AND coso.HINHTHUC IS NOT NULL AND coso.HINHTHUC > 3 ";

                }
                // neu la Huyen
                else if (SearchParam.CAP_ID == 4)
                {
                    // Neu la huyen thi luon luon la Xa/Phuong
                    // lay Xa/phuong tu F5 Huyen
                    whereSQL_Y_te_tu_nhan_1 = " AND coso.XA_ID=:PARENTID_1 ";

                    // At CAP_ID 4 a facility with HINHTHUC 4 is dropped and one with HINHTHUC 5 is
                    // kept.
                    hinhThucDK = " AND coso.HINHTHUC IS NOT NULL AND coso.HINHTHUC > 4 ";
                    hinhThucDKCC = " AND coso.HINHTHUC IS NOT NULL AND coso.HINHTHUC > 4 ";

                }

                // Three CTEs: receipts per lot, issues per lot, then their difference. Groups are
                // keyed by item, expiry, manufacturer and lot number; the left join matches issues
                // on item, manufacturer and lot number only and takes the expiry from the receipts
                // side. NVL turns a lot with no issues into 0 issued, and issues with no matching
                // receipt never appear. Example: L1 received 100 and issued 60 leaves 40; L2
                // received 50 and issued 50 leaves 0 and is dropped; L3 received 30 with no issues
                // leaves 30; the result is the earlier of the L1 and L3 expiries.
                string sql = @"WITH SO_NHAP_HIEN_TAI_tbl AS
                          (SELECT gdct.VAT_TU_ID AS VAT_TU_ID,
                            vx.VACXIN_ID         AS VACXIN_ID,
                            SUM(gdct.SO_LUONG)        AS SO_NHAP_HIEN_TAI,
                            gdct.HAN_DUNG        AS HanDungGanNhatTaiTuyenDuoi,
                            gdct.NHA_SAN_XUAT_ID,
                            gdct.SO_LO
                          FROM GIAO_DICH gd,
                            GIAO_DICH_VAT_TU gdct,
                            VAT_TU vt,
                            VACXIN_2 vx,
                            KHO kho,
                            COSOTIEMCHUNG coso
                          WHERE gd.IS_ACTIVE            =0
                          AND gdct.IS_ACTIVE            =0
                          AND gdct.GIAO_DICH_ID         = gd.GIAO_DICH_ID
                          AND gdct.VAT_TU_ID            =vt.VAT_TU_ID
                          AND gd.NGAY_GIAO_DICH        IS NOT NULL
                          AND vt.VAT_TU_ID              =vx.VAT_TU_ID 
                          AND vx.TCMR                   =1
                          AND gd.KHO_NHAP               = kho.KHO_ID
                          AND kho.CO_SO_QUAN_LY         =coso.COSO_ID
                          AND TO_NUMBER(gdct.SO_LUONG) >= 0
                          AND gd.LOAI_GIAO_DICH        IN (1,2,3)
                          " + whereSQL_Y_te_tu_nhan_1 + @"
                          AND gdct.VAT_TU_ID = :VAT_TU_ID_1
                          AND TRUNC(gd.NGAY_GIAO_DICH) <= TO_DATE(:TOI_NGAY_1,'DD/MM/YYYY')
                           
                          " + hinhThucDK + @"
                          GROUP BY gdct.VAT_TU_ID ,vx.VACXIN_ID,gdct.HAN_DUNG,gdct.NHA_SAN_XUAT_ID,gdct.SO_LO
                          ),
                          SO_XUAT_HIEN_TAI_tbl AS(
                            SELECT gdct.VAT_TU_ID AS VAT_TU_ID,
                              vx.VACXIN_ID         AS VACXIN_ID,
                              SUM(gdct.SO_LUONG)     AS SO_XUAT_HIEN_TAI,
                              gdct.HAN_DUNG AS HanDungGanNhatTaiTuyenDuoi,
                              gdct.NHA_SAN_XUAT_ID,
                              gdct.SO_LO
                            FROM GIAO_DICH gd,
                              GIAO_DICH_VAT_TU gdct,
                              VAT_TU vt,
                              VACXIN_2 vx,
                              KHO kho,
                              COSOTIEMCHUNG coso
                            WHERE gd.IS_ACTIVE            =0
                            AND gdct.IS_ACTIVE            =0
                            AND gdct.GIAO_DICH_ID         = gd.GIAO_DICH_ID
                            AND gdct.VAT_TU_ID            =vt.VAT_TU_ID
                            AND gd.NGAY_GIAO_DICH        IS NOT NULL
                            AND vt.VAT_TU_ID              =vx.VAT_TU_ID 
                            AND vx.TCMR                   =1
                            AND gd.KHO_XUAT               =kho.KHO_ID
                            AND kho.CO_SO_QUAN_LY         =coso.COSO_ID
                            AND TO_NUMBER(gdct.SO_LUONG) >= 0
                            AND gd.LOAI_GIAO_DICH         IN (4,5,6,7,8)
                            " + whereSQL_Y_te_tu_nhan_1 + @"
                            AND gdct.VAT_TU_ID = :VAT_TU_ID_2
                            AND TRUNC(gd.NGAY_GIAO_DICH) <= TO_DATE(:TOI_NGAY_2,'DD/MM/YYYY')
                              
                            " + hinhThucDKCC + @"
                            GROUP BY gdct.VAT_TU_ID,vx.VACXIN_ID,gdct.HAN_DUNG,gdct.NHA_SAN_XUAT_ID,gdct.SO_LO
                          ),
                          HAN_DUNG_GAN_NHAT_tbl AS (
                          SELECT NVL(tbl1.SO_NHAP_HIEN_TAI,0) -  NVL(tbl2.SO_XUAT_HIEN_TAI,0) AS SO_HIEN_CON, tbl1.HanDungGanNhatTaiTuyenDuoi
                          FROM SO_NHAP_HIEN_TAI_tbl tbl1 LEFT JOIN SO_XUAT_HIEN_TAI_tbl tbl2 
                          ON tbl1.VAT_TU_ID = tbl2.VAT_TU_ID AND tbl1.NHA_SAN_XUAT_ID = tbl2.NHA_SAN_XUAT_ID AND tbl1.SO_LO = tbl2.SO_LO
                          )
                          SELECT MIN(tbl.HanDungGanNhatTaiTuyenDuoi) AS HAN_DUNG_GAN_NHAT FROM HAN_DUNG_GAN_NHAT_tbl tbl
                          WHERE tbl.SO_HIEN_CON > 0";


                // Values are added in the order their placeholders appear in the SQL text: area,
                // item and date for receipts, then the same three for issues.
                List<OracleParameter> paramList = new List<OracleParameter>();
                // Bound only when CAP_ID is above 0, matching the empty area clause for CAP_ID 0.
                if (SearchParam.CAP_ID > 0) paramList.Add(new OracleParameter("PARENTID_1", BuildQueryGetParentId(SearchParam)));
                paramList.Add(new OracleParameter("VAT_TU_ID_1", VAT_TU_ID));
                // The bound value is read with the DD/MM/YYYY mask and compared with the truncated
                // transaction date, so every transaction on the end day counts whatever its time
                // of day.
                paramList.Add(new OracleParameter("TOI_NGAY_1", SearchParam.TOI_NGAY));

                // BuildQueryGetParentId is called again to supply the area value for the issues
                // CTE.
                if (SearchParam.CAP_ID > 0) paramList.Add(new OracleParameter("PARENTID_2", BuildQueryGetParentId(SearchParam)));
                paramList.Add(new OracleParameter("VAT_TU_ID_2", VAT_TU_ID));
                paramList.Add(new OracleParameter("TOI_NGAY_2", SearchParam.TOI_NGAY));

                // MIN without GROUP BY yields exactly one row, holding NULL when no lot has a
                // positive balance, so FirstOrDefault returns that NULL rather than depending on
                // an empty result.
                var lstResult = context.Database.SqlQuery<DateTime?>(sql, paramList.ToArray()).FirstOrDefault();

                return lstResult;
            }
            catch (Exception ex)
            {
                // Any exception from building or running the query is swallowed and reported as
                // null, which callers cannot tell apart from no remaining stock.
                return null;
            }
        }

        /// <summary>
        /// Same balance-and-minimum as GetHanDungGanNhatTuyenDuoi, but instead of a HINHTHUC level
        /// bound it keeps any facility with a non-null HINHTHUC and removes the facility
        /// CO_SO_ID_SEARCH from both receipts and issues. CAP_ID 0 or any value outside 1 to 4 adds
        /// no area clause.
        /// </summary>
        public DateTime? GetHanDungGanNhat_AllTuyenDuoi(BaoCaoSearchBO SearchParam, int VAT_TU_ID, decimal CO_SO_ID_SEARCH)
        {
            try
            {
                // Only the area clause varies here; no HINHTHUC bound is built, so facilities of
                // every HINHTHUC inside the area count.
                string whereSQL_Y_te_tu_nhan_1 = String.Empty;


                // neu la cap tong cuc
                if (SearchParam.CAP_ID == 1)
                {
                    // lay theo vung mien 
                    whereSQL_Y_te_tu_nhan_1 = " AND coso.VUNG_MIEN_ID=:PARENTID_1 ";
                }
                // neu la cap vung ( vien )
                else if (SearchParam.CAP_ID == 2)
                {
                    // Lay theo Tinh
                    whereSQL_Y_te_tu_nhan_1 = " AND coso.TINH_ID=:PARENTID_1 ";

                }
                // neu la tinh
                else if (SearchParam.CAP_ID == 3)
                {
                    // Lay theo Huyen
                    whereSQL_Y_te_tu_nhan_1 = " AND coso.HUYEN_ID=:PARENTID_1 ";

                }
                // neu la Huyen
                else if (SearchParam.CAP_ID == 4)
                {
                    // Neu la huyen thi luon luon la Xa/Phuong
                    // lay Xa/phuong tu F5 Huyen
                    whereSQL_Y_te_tu_nhan_1 = " AND coso.XA_ID=:PARENTID_1 ";

                }

                // Excluding CO_SO_ID_SEARCH on both sides drops its own receipts and issues, but a
                // transfer from it into another facility in the area still counts as a receipt
                // there. Example: with A excluded and B included, 100 doses moved from A to B
                // appear as 100 received at B and no matching issue, so that lot's balance rises
                // by 100.
                string sql = @"WITH SO_NHAP_HIEN_TAI_tbl AS
                          (SELECT gdct.VAT_TU_ID AS VAT_TU_ID,
                            vx.VACXIN_ID         AS VACXIN_ID,
                            SUM(gdct.SO_LUONG)        AS SO_NHAP_HIEN_TAI,
                            gdct.HAN_DUNG        AS HanDungGanNhatTaiTuyenDuoi,
                            gdct.NHA_SAN_XUAT_ID,
                            gdct.SO_LO
                          FROM GIAO_DICH gd,
                            GIAO_DICH_VAT_TU gdct,
                            VAT_TU vt,
                            VACXIN_2 vx,
                            KHO kho,
                            COSOTIEMCHUNG coso
                          WHERE gd.IS_ACTIVE            =0
                          AND gdct.IS_ACTIVE            =0
                          AND gdct.GIAO_DICH_ID         = gd.GIAO_DICH_ID
                          AND gdct.VAT_TU_ID            =vt.VAT_TU_ID
                          AND gd.NGAY_GIAO_DICH        IS NOT NULL
                          AND vt.VAT_TU_ID              =vx.VAT_TU_ID 
                          AND vx.TCMR                   =1
                          AND gd.KHO_NHAP               = kho.KHO_ID
                          AND kho.CO_SO_QUAN_LY         =coso.COSO_ID
                          AND TO_NUMBER(gdct.SO_LUONG) >= 0
                          AND gd.LOAI_GIAO_DICH        IN (1,2,3)
                          " + whereSQL_Y_te_tu_nhan_1 + @"
                          AND gdct.VAT_TU_ID = :VAT_TU_ID_1
                          AND TRUNC(gd.NGAY_GIAO_DICH) <= TO_DATE(:TOI_NGAY_1,'DD/MM/YYYY')
                           
                           AND coso.HINHTHUC IS NOT NULL AND coso.COSO_ID             !=:CO_SO_ID1 
                          GROUP BY gdct.VAT_TU_ID ,vx.VACXIN_ID,gdct.HAN_DUNG,gdct.NHA_SAN_XUAT_ID,gdct.SO_LO
                          ),
                          SO_XUAT_HIEN_TAI_tbl AS(
                            SELECT gdct.VAT_TU_ID AS VAT_TU_ID,
                              vx.VACXIN_ID         AS VACXIN_ID,
                              SUM(gdct.SO_LUONG)     AS SO_XUAT_HIEN_TAI,
                              gdct.HAN_DUNG AS HanDungGanNhatTaiTuyenDuoi,
                              gdct.NHA_SAN_XUAT_ID,
                              gdct.SO_LO
                            FROM GIAO_DICH gd,
                              GIAO_DICH_VAT_TU gdct,
                              VAT_TU vt,
                              VACXIN_2 vx,
                              KHO kho,
                              COSOTIEMCHUNG coso
                            WHERE gd.IS_ACTIVE            =0
                            AND gdct.IS_ACTIVE            =0
                            AND gdct.GIAO_DICH_ID         = gd.GIAO_DICH_ID
                            AND gdct.VAT_TU_ID            =vt.VAT_TU_ID
                            AND gd.NGAY_GIAO_DICH        IS NOT NULL
                            AND vt.VAT_TU_ID              =vx.VAT_TU_ID 
                            AND vx.TCMR                   =1
                            AND gd.KHO_XUAT               =kho.KHO_ID
                            AND kho.CO_SO_QUAN_LY         =coso.COSO_ID
                            AND TO_NUMBER(gdct.SO_LUONG) >= 0
                            AND gd.LOAI_GIAO_DICH         IN (4,5,6,7,8)
                            " + whereSQL_Y_te_tu_nhan_1 + @"
                            AND gdct.VAT_TU_ID = :VAT_TU_ID_2
                            AND TRUNC(gd.NGAY_GIAO_DICH) <= TO_DATE(:TOI_NGAY_2,'DD/MM/YYYY')
                             
                            AND coso.HINHTHUC IS NOT NULL AND coso.COSO_ID             !=:CO_SO_ID2 
                            GROUP BY gdct.VAT_TU_ID,vx.VACXIN_ID,gdct.HAN_DUNG,gdct.NHA_SAN_XUAT_ID,gdct.SO_LO
                          ),
                          HAN_DUNG_GAN_NHAT_tbl AS (
                          SELECT NVL(tbl1.SO_NHAP_HIEN_TAI,0) -  NVL(tbl2.SO_XUAT_HIEN_TAI,0) AS SO_HIEN_CON, tbl1.HanDungGanNhatTaiTuyenDuoi
                          FROM SO_NHAP_HIEN_TAI_tbl tbl1 LEFT JOIN SO_XUAT_HIEN_TAI_tbl tbl2 
                          ON tbl1.VAT_TU_ID = tbl2.VAT_TU_ID AND tbl1.NHA_SAN_XUAT_ID = tbl2.NHA_SAN_XUAT_ID AND tbl1.SO_LO = tbl2.SO_LO
                          )
                          SELECT MIN(tbl.HanDungGanNhatTaiTuyenDuoi) AS HAN_DUNG_GAN_NHAT FROM HAN_DUNG_GAN_NHAT_tbl tbl
                          WHERE tbl.SO_HIEN_CON > 0";


                // Order follows the placeholders in the text: area, item, date and excluded
                // facility for receipts, then the same four for issues.
                List<OracleParameter> paramList = new List<OracleParameter>();
                if (SearchParam.CAP_ID > 0) paramList.Add(new OracleParameter("PARENTID_1", BuildQueryGetParentId(SearchParam)));
                paramList.Add(new OracleParameter("VAT_TU_ID_1", VAT_TU_ID));
                paramList.Add(new OracleParameter("TOI_NGAY_1", SearchParam.TOI_NGAY));

                // CO_SO_ID1 is added after the date because its placeholder follows TOI_NGAY_1 in
                // the receipts CTE.
                paramList.Add(new OracleParameter("CO_SO_ID1", CO_SO_ID_SEARCH));

                if (SearchParam.CAP_ID > 0) paramList.Add(new OracleParameter("PARENTID_2", BuildQueryGetParentId(SearchParam)));
                paramList.Add(new OracleParameter("VAT_TU_ID_2", VAT_TU_ID));
                paramList.Add(new OracleParameter("TOI_NGAY_2", SearchParam.TOI_NGAY));

                paramList.Add(new OracleParameter("CO_SO_ID2", CO_SO_ID_SEARCH));

                // Reads the single aggregate row; null when no lot has a positive balance.
                var lstResult = context.Database.SqlQuery<DateTime?>(sql, paramList.ToArray()).FirstOrDefault();

                return lstResult;
            }
            catch (Exception ex)
            {
                // As in the first method, an exception becomes null.
                return null;
            }
        }

        /// <summary>
        /// Same as GetHanDungGanNhat_AllTuyenDuoi except the TCMR check is made on VAT_TU directly
        /// and VACXIN_2 is not joined, so an item needs no VACXIN_2 row to be counted.
        /// </summary>
        public DateTime? GetHanDungGanNhat_AllTuyenDuoiTheoVatTu(BaoCaoSearchBO SearchParam, int VAT_TU_ID, decimal CO_SO_ID_SEARCH)
        {
            try
            {
                string whereSQL_Y_te_tu_nhan_1 = String.Empty;


                // neu la cap tong cuc
                if (SearchParam.CAP_ID == 1)
                {
                    // lay theo vung mien 
                    whereSQL_Y_te_tu_nhan_1 = " AND coso.VUNG_MIEN_ID=:PARENTID_1 ";
                }
                // neu la cap vung ( vien )
                else if (SearchParam.CAP_ID == 2)
                {
                    // Lay theo Tinh
                    whereSQL_Y_te_tu_nhan_1 = " AND coso.TINH_ID=:PARENTID_1 ";

                }
                // neu la tinh
                else if (SearchParam.CAP_ID == 3)
                {
                    // Lay theo Huyen
                    whereSQL_Y_te_tu_nhan_1 = " AND coso.HUYEN_ID=:PARENTID_1 ";

                }
                // neu la Huyen
                else if (SearchParam.CAP_ID == 4)
                {
                    // Neu la huyen thi luon luon la Xa/Phuong
                    // lay Xa/phuong tu F5 Huyen
                    whereSQL_Y_te_tu_nhan_1 = " AND coso.XA_ID=:PARENTID_1 ";

                }

                // VACXIN_ID is the literal 0 and is left out of GROUP BY, so each group is keyed
                // only by item, expiry, manufacturer and lot number. On both sides, rows whose
                // SO_LUONG converts to a negative number are filtered out before summing.
                string sql = @"WITH SO_NHAP_HIEN_TAI_tbl AS 
                          (SELECT gdct.VAT_TU_ID    AS VAT_TU_ID,
                              0       AS VACXIN_ID,
                              SUM(gdct.SO_LUONG) AS SO_NHAP_HIEN_TAI,
                              gdct.HAN_DUNG      AS HanDungGanNhatTaiTuyenDuoi,
                              gdct.NHA_SAN_XUAT_ID,
                              gdct.SO_LO 
                          FROM GIAO_DICH gd,
                              GIAO_DICH_VAT_TU gdct,
                              VAT_TU vt,      
                              KHO kho,
                              COSOTIEMCHUNG coso 
                          WHERE gd.IS_ACTIVE            =0 
                          AND gdct.IS_ACTIVE            =0 
                          AND gdct.GIAO_DICH_ID         = gd.GIAO_DICH_ID 
                          AND gdct.VAT_TU_ID            =vt.VAT_TU_ID 
                          AND gd.NGAY_GIAO_DICH        IS NOT NULL   
                          AND vt.TCMR                   =1 
                          AND gd.KHO_NHAP               = kho.KHO_ID 
                          AND kho.CO_SO_QUAN_LY         =coso.COSO_ID 
                          AND TO_NUMBER(gdct.SO_LUONG) >= 0 
                          AND gd.LOAI_GIAO_DICH        IN (1,2,3) 
                          " + whereSQL_Y_te_tu_nhan_1 + @"
                          AND gdct.VAT_TU_ID            = :VAT_TU_ID_1 
                          AND TRUNC(gd.NGAY_GIAO_DICH) <= TO_DATE(:TOI_NGAY_1,'DD/MM/YYYY')   
                          AND coso.HINHTHUC            IS NOT NULL
                          AND coso.COSO_ID             !=:CO_SO_ID1  
                          GROUP BY gdct.VAT_TU_ID , 
                            gdct.HAN_DUNG,
                            gdct.NHA_SAN_XUAT_ID,
                            gdct.SO_LO 
                          ),
                            SO_XUAT_HIEN_TAI_tbl AS( 
                        SELECT gdct.VAT_TU_ID     AS VAT_TU_ID,
                            0      AS VACXIN_ID,
                            SUM(gdct.SO_LUONG) AS SO_XUAT_HIEN_TAI,
                            gdct.HAN_DUNG      AS HanDungGanNhatTaiTuyenDuoi,
                            gdct.NHA_SAN_XUAT_ID,
                            gdct.SO_LO 
                        FROM GIAO_DICH gd,
                            GIAO_DICH_VAT_TU gdct,
                            VAT_TU vt, 
                            KHO kho,
                            COSOTIEMCHUNG coso 
                        WHERE gd.IS_ACTIVE            =0 
                        AND gdct.IS_ACTIVE            =0 
                        AND gdct.GIAO_DICH_ID         = gd.GIAO_DICH_ID 
                        AND gdct.VAT_TU_ID            =vt.VAT_TU_ID 
                        AND gd.NGAY_GIAO_DICH        IS NOT NULL   
                        AND vt.TCMR                   =1 
                        AND gd.KHO_XUAT               =kho.KHO_ID 
                        AND kho.CO_SO_QUAN_LY         =coso.COSO_ID 
                        AND TO_NUMBER(gdct.SO_LUONG) >= 0 
                        AND gd.LOAI_GIAO_DICH        IN (4,5,6,7,8) 
                            " + whereSQL_Y_te_tu_nhan_1 + @"
                            AND gdct.VAT_TU_ID            = :VAT_TU_ID_2 
                            AND TRUNC(gd.NGAY_GIAO_DICH) <= TO_DATE(:TOI_NGAY_2,'DD/MM/YYYY')   
                            AND coso.HINHTHUC            IS NOT NULL
                            AND coso.COSO_ID             !=:CO_SO_ID2  
                            GROUP BY gdct.VAT_TU_ID, 
                              gdct.HAN_DUNG,
                              gdct.NHA_SAN_XUAT_ID,
                              gdct.SO_LO  ),
                                HAN_DUNG_GAN_NHAT_tbl AS ( 
                            SELECT NVL(tbl1.SO_NHAP_HIEN_TAI,0) - NVL(tbl2.SO_XUAT_HIEN_TAI,0) AS SO_HIEN_CON,
                              tbl1.HanDungGanNhatTaiTuyenDuoi 
                            FROM SO_NHAP_HIEN_TAI_tbl tbl1
                            LEFT JOIN SO_XUAT_HIEN_TAI_tbl tbl2  
                            ON tbl1.VAT_TU_ID        = tbl2.VAT_TU_ID
                            AND tbl1.NHA_SAN_XUAT_ID = tbl2.NHA_SAN_XUAT_ID
                            AND tbl1.SO_LO           = tbl2.SO_LO  ) 
                            SELECT MIN(tbl.HanDungGanNhatTaiTuyenDuoi) AS HAN_DUNG_GAN_NHAT
                            FROM HAN_DUNG_GAN_NHAT_tbl tbl 
                            WHERE tbl.SO_HIEN_CON > 0";


                // Same parameter order as in GetHanDungGanNhat_AllTuyenDuoi, since the
                // placeholders sit in the same places in this template.
                List<OracleParameter> paramList = new List<OracleParameter>();
                if (SearchParam.CAP_ID > 0) paramList.Add(new OracleParameter("PARENTID_1", BuildQueryGetParentId(SearchParam)));
                paramList.Add(new OracleParameter("VAT_TU_ID_1", VAT_TU_ID));
                paramList.Add(new OracleParameter("TOI_NGAY_1", SearchParam.TOI_NGAY));

                paramList.Add(new OracleParameter("CO_SO_ID1", CO_SO_ID_SEARCH));

                if (SearchParam.CAP_ID > 0) paramList.Add(new OracleParameter("PARENTID_2", BuildQueryGetParentId(SearchParam)));
                paramList.Add(new OracleParameter("VAT_TU_ID_2", VAT_TU_ID));
                paramList.Add(new OracleParameter("TOI_NGAY_2", SearchParam.TOI_NGAY));

                paramList.Add(new OracleParameter("CO_SO_ID2", CO_SO_ID_SEARCH));

                // FirstOrDefault reads the one row produced by the MIN aggregate.
                var lstResult = context.Database.SqlQuery<DateTime?>(sql, paramList.ToArray()).FirstOrDefault();

                return lstResult;
            }
            catch (Exception ex)
            {
                // Errors are returned as null, like the other two methods.
                return null;
            }
        }
    }
}
