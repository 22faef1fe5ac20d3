/*
 * Builds report rows that pair places or facilities with items, and computes one item's on-hand
 * balance at one facility, against the Oracle tables COSOTIEMCHUNG, KHO, VAT_TU and the GIAO_DICH
 * tables. Both report methods pick one of four place queries by Cap, wrap it as tbl1 and cross it
 * with every active VAT_TU row having TCMR = 1, so each tbl1 row gets one row per such item. The
 * ElasticSearch variant returns that grid with SO_LUONG at 0 and then fills quantities from
 * LayDuLieuBaoCaoCapPhatVacXinVatTuElastic. The other variant computes quantities in SQL from
 * transactions in the date range. LaySoDuLieuTon stands apart from both, summing receipts minus
 * issues up to a date through the Entity Framework context.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Business.Business;
using Dapper;
using System.Data;
using Oracle.ManagedDataAccess.Client;
using System.Text;

using System.Data.Entity;
using Business.CommonBusiness.Elasticsearch;

namespace Business.CommonBusiness
{
    public partial class BaoCaoBusiness : GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>
    {

        /// <summary>
        /// Returns one row per place, item, PHANLOAI and warehouse, with SO_LUONG taken from the
        /// Elastic lookup rather than from SQL. Cap 3, 2, 1 or 0 picks the level, and DiaPhuongId
        /// is compared with HUYEN_ID, TINH_ID or TINH.VUNG_MIEN, or not used at Cap 0. cosoid only
        /// matters at Cap 3 and 2. TuNgay, DenNgay and KHO_ID reach only the Elastic lookup, since
        /// the SQL built here has no date placeholders.
        /// </summary>
        public List<BaoCaoCapPhatVacxinBO> GetSoLieuBaoCaoCapPhatVacxinSuDungElasticSearch(Int16 Cap, int DiaPhuongId, string TuNgay, string DenNgay, int? cosoid,int KHO_ID)
        {
            #region query Sqlit lay DS co so/ địa phương
            // Each branch must yield the four columns TEN_DIA_PHUONG, COSO_ID_CHA, PHANLOAI and
            // KHO_ID, because tbl1 and the outer query read them by name.
            string queryCoSoYTe = "";

            if (Cap == 3)
            {
                // Cap 3 takes active facilities in HUYEN :diaPhuongId whose parent is a facility
                // of the same HUYEN with no XA_ID and PHANLOAI 0, and whose HINHTHUC is 4 with
                // PHANLOAI 0 or 3 with PHANLOAI 0, 1 or 2. The UNION ALL part adds the PHANLOAI 1
                // or 2 children of :CO_SO_ID in that HUYEN. A facility appears once per KHO it
                // manages, so a facility with two warehouses gives two tbl1 rows.
                queryCoSoYTe = @"  
                        SELECT TEN_DIA_PHUONG, COSO_ID_CHA, PHANLOAI, KHO_ID  FROM (
                            SELECT DISTINCT
                                COSOTIEMCHUNG.TENCOSO TEN_DIA_PHUONG,
                                COSOTIEMCHUNG.COSO_ID_CHA,
                                COSOTIEMCHUNG.PHANLOAI,
                                KHO.KHO_ID
                            FROM COSOTIEMCHUNG, KHO
                            WHERE 
                                  KHO.CO_SO_QUAN_LY = COSOTIEMCHUNG.COSO_ID
                                  AND COSOTIEMCHUNG.IS_ACTIVE = 0
                                  AND(( COSOTIEMCHUNG.HINHTHUC  = 4
                                  AND COSOTIEMCHUNG.PHANLOAI     = 0)
                                  OR( COSOTIEMCHUNG.HINHTHUC  = 3
                                  AND COSOTIEMCHUNG.PHANLOAI     = 2)
                                  OR( COSOTIEMCHUNG.HINHTHUC  = 3
                                  AND COSOTIEMCHUNG.PHANLOAI     = 1)
                                  OR( COSOTIEMCHUNG.HINHTHUC  = 3
                                  AND COSOTIEMCHUNG.PHANLOAI     = 0))
                                  AND COSOTIEMCHUNG.HUYEN_ID  = :diaPhuongId
                                  AND  COSOTIEMCHUNG.COSO_ID_CHA in (SELECT COSO_ID FROM COSOTIEMCHUNG cs where cs.HUYEN_ID = :diaPhuongId1 and cs.XA_ID is null and cs.PHANLOAI = 0 and cs.IS_ACTIVE = 0)
                          UNION ALL
                            SELECT cs.TENCOSO TEN_DIA_PHUONG,
                                  cs.COSO_ID_CHA,
                                  cs.PHANLOAI,
                                  k.KHO_ID
                            FROM COSOTIEMCHUNG cs, KHO k
                            WHERE k.CO_SO_QUAN_LY = cs.COSO_ID
                                AND cs.PHANLOAI      IN (1,2)
                                AND cs.COSO_ID_CHA    = :CO_SO_ID
                                AND cs.IS_ACTIVE      = 0
                                AND cs.HUYEN_ID  = :diaPhuongId
                                AND k.IS_ACTIVE       =0 )
                      ";
            }
            else if (Cap == 2)
            {
                // Cap 2 names each HUYEN by TENHUYEN, from active facilities in TINH :diaPhuongId
                // whose parent is a facility of that TINH with no HUYEN_ID and PHANLOAI 0. The
                // separate PHANLOAI = 0 test leaves only the HINHTHUC 3 or 2 branches of the OR
                // with PHANLOAI 0 able to match. The UNION ALL part adds the PHANLOAI 1 or 2
                // children of :CO_SO_ID under their own TENCOSO, with no TINH test.
                queryCoSoYTe = @" SELECT TEN_DIA_PHUONG, COSO_ID_CHA, PHANLOAI, KHO_ID  FROM (
                                SELECT DISTINCT HUYEN.TENHUYEN TEN_DIA_PHUONG,
                                      COSOTIEMCHUNG.COSO_ID_CHA,
                                      COSOTIEMCHUNG.PHANLOAI,
                                      KHO.KHO_ID
                                FROM COSOTIEMCHUNG,
                                      HUYEN,
                                      KHO
                                WHERE COSOTIEMCHUNG.HUYEN_ID   = HUYEN.HUYEN_ID
                                AND COSOTIEMCHUNG.TINH_ID      = HUYEN.TINH_ID
                                AND KHO.CO_SO_QUAN_LY          = COSOTIEMCHUNG.COSO_ID
                                AND COSOTIEMCHUNG.IS_ACTIVE    = 0
                                AND(( COSOTIEMCHUNG.HINHTHUC  = 3
                                  AND COSOTIEMCHUNG.PHANLOAI     = 0)
                                  OR( COSOTIEMCHUNG.HINHTHUC  = 2
                                  AND COSOTIEMCHUNG.PHANLOAI     = 2)
                                  OR( COSOTIEMCHUNG.HINHTHUC  = 2
                                  AND COSOTIEMCHUNG.PHANLOAI     = 1)
                                  OR( COSOTIEMCHUNG.HINHTHUC  = 2
                                  AND COSOTIEMCHUNG.PHANLOAI     = 0))
                                AND HUYEN.IS_ACTIVE            = 0
                                AND COSOTIEMCHUNG.PHANLOAI     = 0
                                AND HUYEN.TINH_ID              = :diaPhuongId
                                AND COSOTIEMCHUNG.COSO_ID_CHA IN
                                      (SELECT COSO_ID
                                      FROM COSOTIEMCHUNG cs
                                      WHERE cs.TINH_ID = :diaPhuongId
                                          AND cs.HUYEN_ID IS NULL
                                          AND cs.PHANLOAI  = 0
                                          AND cs.IS_ACTIVE = 0
                                      )
                                      UNION ALL
                                SELECT cs.TENCOSO TEN_DIA_PHUONG,
                                      cs.COSO_ID_CHA,
                                      cs.PHANLOAI,
                                      k.KHO_ID
                                FROM COSOTIEMCHUNG cs, KHO k
                                WHERE k.CO_SO_QUAN_LY = cs.COSO_ID
                                    AND cs.PHANLOAI      IN (1,2)
                                    AND cs.COSO_ID_CHA    = :CO_SO_ID
                                    AND cs.IS_ACTIVE      = 0
                                    AND k.IS_ACTIVE       =0 )
                        ";
            }
            else if (Cap == 1)
            {
                // Cap 1 names each TINH whose VUNG_MIEN equals :diaPhuongId, from facilities that
                // have a parent and have HINHTHUC 2 with PHANLOAI 0, or HINHTHUC 1 with PHANLOAI
                // 0, 1 or 2. PHANLOAI is fixed at 0 and :CO_SO_ID is not referenced.
                queryCoSoYTe = @"  SELECT DISTINCT
                                  TINH.TENTINH TEN_DIA_PHUONG,
                                  COSOTIEMCHUNG.COSO_ID_CHA,
                                  0 as PHANLOAI,
                                  KHO.KHO_ID
                            FROM COSOTIEMCHUNG, TINH, KHO
                            WHERE
                                KHO.CO_SO_QUAN_LY = COSOTIEMCHUNG.COSO_ID
                                AND COSOTIEMCHUNG.TINH_ID = TINH.TINH_ID
                                AND COSOTIEMCHUNG.IS_ACTIVE = 0
                                AND TINH.IS_ACTIVE = 0
                                AND(( COSOTIEMCHUNG.HINHTHUC  = 2
                                  AND COSOTIEMCHUNG.PHANLOAI     = 0)
                                  OR( COSOTIEMCHUNG.HINHTHUC  = 1
                                  AND COSOTIEMCHUNG.PHANLOAI     = 2)
                                  OR( COSOTIEMCHUNG.HINHTHUC  = 1
                                  AND COSOTIEMCHUNG.PHANLOAI     = 1)
                                  OR( COSOTIEMCHUNG.HINHTHUC  = 1
                                  AND COSOTIEMCHUNG.PHANLOAI     = 0))
                                AND TINH.VUNG_MIEN = :diaPhuongId
                                AND COSOTIEMCHUNG.COSO_ID_CHA is not null
                 ";
            }
            else if (Cap == 0)
            {
                // Cap 0 names each active VUNG_MIEN from facilities with HINHTHUC 1 and a parent;
                // neither DiaPhuongId nor cosoid is used at this level.
                queryCoSoYTe = @"  SELECT DISTINCT VUNG_MIEN.TEN_VUNG_MIEN TEN_DIA_PHUONG,
                                COSOTIEMCHUNG.COSO_ID_CHA,
                                0 AS PHANLOAI,
                                KHO.KHO_ID
                            FROM COSOTIEMCHUNG,
                                VUNG_MIEN,
                                KHO
                            WHERE 
                              KHO.CO_SO_QUAN_LY        = COSOTIEMCHUNG.COSO_ID
                              AND COSOTIEMCHUNG.VUNG_MIEN_ID      = VUNG_MIEN.VUNG_MIEN_ID
                              AND COSOTIEMCHUNG.IS_ACTIVE    = 0
                              AND VUNG_MIEN.IS_ACTIVE             = 0
                              AND COSOTIEMCHUNG.HINHTHUC             = 1
                              AND COSOTIEMCHUNG.COSO_ID_CHA IS NOT NULL
                 ";
            }
            #endregion

            // The cross join of tbl1 and tbl2 gives every tbl1 row every item; for example 3 tbl1
            // rows with distinct KHO_ID and 12 items give 36 rows. SO_LUONG is fixed at 0 here and
            // filled in afterwards. KHO_ID is kept so the Elastic figures can be matched per
            // warehouse. Rows are ordered by STT_TCMR, then PHANLOAI.
            string query = @"          WITH
                      tbl1 AS
                          ( " + queryCoSoYTe + @" ),
                      tbl2 AS
                          (SELECT vt.VAT_TU_ID,
                                    vt.TEN_VAT_TU,
                                    vt.STT_TCMR
                              FROM VAT_TU vt
                              WHERE vt.TCMR = 1
                              AND vt.IS_ACTIVE = 0
                          ) 
                    SELECT temp.TEN_DIA_PHUONG,
                          temp.TEN_VAT_TU,
                          temp.PHANLOAI,
                          0 SO_LUONG,
                          temp.KHO_ID
                    FROM
                          (SELECT tbl1.KHO_ID,
                                tbl1.TEN_DIA_PHUONG,
                                tbl1.PHANLOAI,
                                tbl2.TEN_VAT_TU,
                                tbl2.VAT_TU_ID,
                                tbl2.STT_TCMR
                          FROM tbl1, tbl2) temp
                    
                    Group by temp.TEN_DIA_PHUONG, temp.TEN_VAT_TU, temp.STT_TCMR, temp.PHANLOAI,temp.KHO_ID
                    ORDER BY temp.STT_TCMR, temp.PHANLOAI";
            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("diaPhuongId", DiaPhuongId);
            // Holds the same value as diaPhuongId, for the extra placeholder in the Cap 3 parent
            // subquery.
            parameters.Add("diaPhuongId1", DiaPhuongId);
            // cosoid may be null. At Cap 3 and 2 a null makes COSO_ID_CHA = :CO_SO_ID never true,
            // so the UNION ALL part adds no rows.
            parameters.Add("CO_SO_ID", cosoid);
            parameters.Add("tuNgay", TuNgay);
            parameters.Add("denNgay", DenNgay);

            // The grid is held in a list so that matching rows can be updated in place by index.
            List<BaoCaoCapPhatVacxinBO> data = Query<BaoCaoCapPhatVacxinBO>(query, parameters, commandType: CommandType.Text).ToList();

            // The result is a list of lists of ResultLine, and each line's Name, KhoID and Value
            // are read below.
            List<List<ResultLine>> listResultLine = LayDuLieuBaoCaoCapPhatVacXinVatTuElastic(TuNgay, DenNgay, KHO_ID);

            foreach (var item in listResultLine)
            {
                foreach (var vattu in item)
                {
                    // Names match after both sides are upper-cased and stripped of all spaces, so
                    // "bcg 1" matches "BCG1". KhoID must also equal the row's KHO_ID. FindIndex
                    // returns only the first match, so one row per name and warehouse is updated,
                    // and a later line with the same name and warehouse overwrites an earlier
                    // value. Lines with no matching row are ignored.
                    var _index = data.FindIndex(t => t.TEN_VAT_TU.ToUpper().Replace(" ","") == vattu.Name.ToUpper().Trim().Replace(" ", "") && t.KHO_ID == vattu.KhoID);
                    if (_index >= 0)
                        data[_index].SO_LUONG = vattu.Value;
                }
            }

            return data;
        }
        /// <summary>
        /// Returns the same report with quantities computed in SQL instead of ElasticSearch. The
        /// final SELECT has no KHO_ID, so the rows of one place, item and PHANLOAI are summed
        /// across that place's warehouses.
        /// </summary>
        public List<BaoCaoCapPhatVacxinBO> GetSoLieuBaoCaoCapPhatVacxin(Int16 Cap, int DiaPhuongId, string TuNgay, string DenNgay, int? cosoid,int KHO_ID)
        {
            #region query Sqlit lay DS co so/ địa phương
            string queryCoSoYTe = "";

            if (Cap == 3)
            {
                // Cap 3 here takes only HINHTHUC 4 with PHANLOAI 0 in the first part, a narrower
                // filter than the Elastic variant's. The parent test and the UNION ALL part are
                // the same.
                queryCoSoYTe = @"  
                        SELECT TEN_DIA_PHUONG, COSO_ID_CHA, PHANLOAI, KHO_ID  FROM (
                            SELECT DISTINCT
                                COSOTIEMCHUNG.TENCOSO TEN_DIA_PHUONG,
                                COSOTIEMCHUNG.COSO_ID_CHA,
                                COSOTIEMCHUNG.PHANLOAI,
                                KHO.KHO_ID
                            FROM COSOTIEMCHUNG, KHO
                            WHERE 
                                  KHO.CO_SO_QUAN_LY = COSOTIEMCHUNG.COSO_ID
                                  AND COSOTIEMCHUNG.IS_ACTIVE = 0
                                  AND COSOTIEMCHUNG.HINHTHUC  = 4
                                  AND COSOTIEMCHUNG.PHANLOAI     = 0
                                  AND COSOTIEMCHUNG.HUYEN_ID  = :diaPhuongId
                                  AND  COSOTIEMCHUNG.COSO_ID_CHA in (SELECT COSO_ID FROM COSOTIEMCHUNG cs where cs.HUYEN_ID = :diaPhuongId1 and cs.XA_ID is null and cs.PHANLOAI = 0 and cs.IS_ACTIVE = 0)
                          UNION ALL
                            SELECT cs.TENCOSO TEN_DIA_PHUONG,
                                  cs.COSO_ID_CHA,
                                  cs.PHANLOAI,
                                  k.KHO_ID
                            FROM COSOTIEMCHUNG cs, KHO k
                            WHERE k.CO_SO_QUAN_LY = cs.COSO_ID
                                AND cs.PHANLOAI      IN (1,2)
                                AND cs.COSO_ID_CHA    = :CO_SO_ID
                                AND cs.IS_ACTIVE      = 0
                                AND cs.HUYEN_ID  = :diaPhuongId
                                AND k.IS_ACTIVE       =0 )
                      ";
            }
            else if (Cap == 2)
            {
                // Cap 2 here requires HINHTHUC 3 with PHANLOAI 0 in the first part; the rest
                // matches the Elastic variant.
                queryCoSoYTe = @" SELECT TEN_DIA_PHUONG, COSO_ID_CHA, PHANLOAI, KHO_ID  FROM (
                                SELECT DISTINCT HUYEN.TENHUYEN TEN_DIA_PHUONG,
                                      COSOTIEMCHUNG.COSO_ID_CHA,
                                      COSOTIEMCHUNG.PHANLOAI,
                                      KHO.KHO_ID
                                FROM COSOTIEMCHUNG,
                                      HUYEN,
                                      KHO
                                WHERE COSOTIEMCHUNG.HUYEN_ID   = HUYEN.HUYEN_ID
                                AND COSOTIEMCHUNG.TINH_ID      = HUYEN.TINH_ID
                                AND KHO.CO_SO_QUAN_LY          = COSOTIEMCHUNG.COSO_ID
                                AND COSOTIEMCHUNG.IS_ACTIVE    = 0
                                AND COSOTIEMCHUNG.HINHTHUC     = 3
                                AND HUYEN.IS_ACTIVE            = 0
                                AND COSOTIEMCHUNG.PHANLOAI     = 0
                                AND HUYEN.TINH_ID              = :diaPhuongId
                                AND COSOTIEMCHUNG.COSO_ID_CHA IN
                                      (SELECT COSO_ID
                                      FROM COSOTIEMCHUNG cs
                                      WHERE cs.TINH_ID = :diaPhuongId
                                          AND cs.HUYEN_ID IS NULL
                                          AND cs.PHANLOAI  = 0
                                          AND cs.IS_ACTIVE = 0
                                      )
                                      UNION ALL
                                SELECT cs.TENCOSO TEN_DIA_PHUONG,
                                      cs.COSO_ID_CHA,
                                      cs.PHANLOAI,
                                      k.KHO_ID
                                FROM COSOTIEMCHUNG cs, KHO k
                                WHERE k.CO_SO_QUAN_LY = cs.COSO_ID
                                    AND cs.PHANLOAI      IN (1,2)
                                    AND cs.COSO_ID_CHA    = :CO_SO_ID
                                    AND cs.IS_ACTIVE      = 0
                                    AND k.IS_ACTIVE       =0 )
                        ";
            }
            else if (Cap == 1)
            {
                // Cap 1 here takes only facilities with HINHTHUC 2.
                queryCoSoYTe = @"  SELECT DISTINCT
                                   TINH.TENTINH TEN_DIA_PHUONG,
                                   COSOTIEMCHUNG.COSO_ID_CHA,
                                   0 as PHANLOAI,
                                   KHO.KHO_ID
                             FROM COSOTIEMCHUNG, TINH, KHO
                             WHERE
                                 KHO.CO_SO_QUAN_LY = COSOTIEMCHUNG.COSO_ID
                                 AND COSOTIEMCHUNG.TINH_ID = TINH.TINH_ID
                                 AND COSOTIEMCHUNG.IS_ACTIVE = 0
                                 AND TINH.IS_ACTIVE = 0
                                 AND COSOTIEMCHUNG.HINHTHUC             = 2
                                 AND TINH.VUNG_MIEN = :diaPhuongId
                                 AND COSOTIEMCHUNG.COSO_ID_CHA is not null
                  ";
            }
            else if (Cap == 0)
            {
                // Cap 0 is the same as in the Elastic variant.
                queryCoSoYTe = @"  SELECT DISTINCT VUNG_MIEN.TEN_VUNG_MIEN TEN_DIA_PHUONG,
                                 COSOTIEMCHUNG.COSO_ID_CHA,
                                 0 AS PHANLOAI,
                                 KHO.KHO_ID
                             FROM COSOTIEMCHUNG,
                                 VUNG_MIEN,
                                 KHO
                             WHERE 
                               KHO.CO_SO_QUAN_LY        = COSOTIEMCHUNG.COSO_ID
                               AND COSOTIEMCHUNG.VUNG_MIEN_ID      = VUNG_MIEN.VUNG_MIEN_ID
                               AND COSOTIEMCHUNG.IS_ACTIVE    = 0
                               AND VUNG_MIEN.IS_ACTIVE             = 0
                               AND COSOTIEMCHUNG.HINHTHUC             = 1
                               AND COSOTIEMCHUNG.COSO_ID_CHA IS NOT NULL
                  ";
            }
            #endregion

            // For each receiving warehouse KHO_NHAP and item, tbl3 gives the quantity of
            // LOAI_GIAO_DICH 4 minus that of type 3. It counts only transactions sent from a
            // warehouse of an active facility with PHANLOAI 0 and LINH_VUC 1. The date test sits
            // inside that subquery but refers to gd, so it keeps transactions whose TRUNC date
            // lies between tuNgay and denNgay, both inclusive. For example, 100 as type 4 and 20
            // as type 3 into one warehouse give 80. The left join with NVL shows 0 for items with
            // no movement.
            string query = @"          WITH
                       tbl1 AS
                           ( " + queryCoSoYTe + @" ),
                       tbl2 AS
                           (SELECT vt.VAT_TU_ID,
                                     vt.TEN_VAT_TU,
                                     vt.STT_TCMR
                               FROM VAT_TU vt
                               WHERE vt.TCMR = 1
                               AND vt.IS_ACTIVE = 0
                           ) ,
                       tbl3 AS
                             (SELECT k.KHO_ID,
            gdvt.VAT_TU_ID,
            SUM(
              CASE
             WHEN gd.LOAI_GIAO_DICH = 4
             THEN gdvt.SO_LUONG
             ELSE 0
            END) - SUM (
              CASE
             WHEN gd.LOAI_GIAO_DICH = 3
             THEN gdvt.SO_LUONG
             ELSE 0
            END) SO_LUONG 
             FROM GIAO_DICH gd
             JOIN GIAO_DICH_VAT_TU gdvt
             ON gdvt.IS_ACTIVE = 0
             AND gdvt.GIAO_DICH_ID = gd.GIAO_DICH_ID
             JOIN VAT_TU vt
             ON vt.IS_ACTIVE = 0
             AND vt.VAT_TU_ID = gdvt.VAT_TU_ID
             AND vt.TCMR = 1
             JOIN KHO k
             ON k.IS_ACTIVE = 0
             AND k.KHO_ID = gd.KHO_NHAP
             WHERE gd.IS_ACTIVE = 0
                                     AND gd.LOAI_GIAO_DICH in (3,4)
             AND gd.KHO_XUAT      IN
              (SELECT KHO_ID
              FROM KHO
              WHERE CO_SO_QUAN_LY IN
                (SELECT COSO_ID
                FROM COSOTIEMCHUNG cs
                WHERE cs.IS_ACTIVE = 0
                AND cs.PHANLOAI = 0
                AND cs.LINH_VUC = 1
                AND TRUNC(gd.NGAY_GIAO_DICH) >= to_date(:tuNgay, 'DD/MM/YYYY')
                AND TRUNC(gd.NGAY_GIAO_DICH) <= to_date(:denNgay, 'DD/MM/YYYY')
               )
              )
             GROUP BY k.KHO_ID, gdvt.VAT_TU_ID, vt.TEN_VAT_TU)
                     SELECT temp.TEN_DIA_PHUONG,
                           temp.TEN_VAT_TU,
                           temp.PHANLOAI,
                           SUM(NVL(tbl3.SO_LUONG, 0)) SO_LUONG
                     FROM
                           (SELECT tbl1.KHO_ID,
                                 tbl1.TEN_DIA_PHUONG,
                                 tbl1.PHANLOAI,
                                 tbl2.TEN_VAT_TU,
                                 tbl2.VAT_TU_ID,
                                 tbl2.STT_TCMR
                           FROM tbl1, tbl2) temp
                     LEFT JOIN tbl3
                         ON temp.KHO_ID = tbl3.KHO_ID
                         AND temp.VAT_TU_ID = tbl3.VAT_TU_ID
                     Group by temp.TEN_DIA_PHUONG, temp.TEN_VAT_TU, temp.STT_TCMR, temp.PHANLOAI
                     ORDER BY temp.STT_TCMR, temp.PHANLOAI";
            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("diaPhuongId", DiaPhuongId);
            parameters.Add("diaPhuongId1", DiaPhuongId);
            parameters.Add("CO_SO_ID", cosoid);
            // tuNgay and denNgay must be DD/MM/YYYY text, because another form makes to_date raise
            // an Oracle error.
            parameters.Add("tuNgay", TuNgay);
            parameters.Add("denNgay", DenNgay);

            // Grouping without KHO_ID gives each place, item and PHANLOAI once, with the total
            // over its warehouses, ordered by STT_TCMR then PHANLOAI.
            return Query<BaoCaoCapPhatVacxinBO>(query, parameters, commandType: CommandType.Text).ToList();
        }

        /// <summary>
        /// Returns the balance of item vatTuId across the active warehouses managed by facility
        /// coSoId as of the end of day thoiGian, given as DD/MM/YYYY. The balance is receipts of
        /// LOAI_GIAO_DICH 1, 2 or 3 into a warehouse minus issues of types 4 to 8 out of it. For
        /// example, 500 received and 120 issued up to that day give 380. Later transactions and
        /// inactive rows are left out.
        /// </summary>
        public decimal LaySoDuLieuTon(string thoiGian, string vatTuId, decimal coSoId)
        {
            List<OracleParameter> listParam = new List<OracleParameter>();
            StringBuilder strQuery = new StringBuilder();
            try
            {
                // The inner query ties each transaction line to one warehouse: KHO_NHAP for types
                // 1 to 3 and KHO_XUAT for types 4 to 8. Other types find no warehouse and drop
                // out, and the outer CASE tests repeat that pairing along with the date cut-off.
                // The inner join to VAT_TU_NHA_SAN_XUAT keeps only lines whose NHA_SAN_XUAT_ID has
                // an active link to the item. The LEFT JOIN to NHA_SAN_XUAT removes no lines.
                strQuery.Append(@"SELECT  
                            SUM(
                            CASE
                              WHEN (TongNhapXuat.LOAI_GIAO_DICH IN (1, 2, 3)
                              AND TRUNC(TongNhapXuat.NGAY_GIAO_DICH)   <= to_date(:toiNgay1, 'DD/MM/YYYY')
                              AND TongNhapXuat.KHO_NHAP          = TongNhapXuat.KHO_ID)
                              THEN TongNhapXuat.SO_LUONG
                              ELSE 0
                            END) - SUM(
                            CASE
                              WHEN (TongNhapXuat.LOAI_GIAO_DICH IN (4, 5, 6, 7, 8)
                              AND TRUNC(TongNhapXuat.NGAY_GIAO_DICH)   <= to_date(:toiNgay2, 'DD/MM/YYYY')
                              AND TongNhapXuat.KHO_XUAT          = TongNhapXuat.KHO_ID)
                              THEN TongNhapXuat.SO_LUONG
                              ELSE 0
                            END) AS SO_LUONG
                        FROM
                            (SELECT vt.VAT_TU_ID, 
                              gd.GIAO_DICH_ID,
                              gd.LOAI_GIAO_DICH,
                              gd.KHO_NHAP,
                              gd.KHO_XUAT,
                              gd.NGAY_GIAO_DICH,
                              k.KHO_ID,
                              gdvt.SO_LUONG
                            FROM GIAO_DICH gd
                              JOIN GIAO_DICH_VAT_TU gdvt  ON gdvt.GIAO_DICH_ID = gd.GIAO_DICH_ID AND gdvt.IS_ACTIVE   =0
                              JOIN VAT_TU vt ON gdvt.VAT_TU_ID = vt.VAT_TU_ID  AND vt.IS_ACTIVE  = 0
                              JOIN KHO k  ON k.IS_ACTIVE = 0   
                                          AND ((k.KHO_ID         = gd.KHO_NHAP    AND gd.loai_giao_dich IN (1, 2, 3))
                                                OR (k.KHO_ID           = gd.KHO_XUAT    AND gd.loai_giao_dich IN (4, 5, 6, 7, 8 )) )
                              JOIN COSOTIEMCHUNG cs ON cs.COSO_ID = k.CO_SO_QUAN_LY AND cs.IS_ACTIVE = 0 
                              JOIN VAT_TU_NHA_SAN_XUAT vtnsx  ON vtnsx.IS_ACTIVE  = 0  AND gdvt.NHA_SAN_XUAT_ID = vtnsx.NHA_SAN_XUAT_ID
                                                              AND vtnsx.VAT_TU_ID      = vt.VAT_TU_ID    AND vt.VAT_TU_ID         = vtnsx.VAT_TU_ID
                              LEFT JOIN NHA_SAN_XUAT nsx ON vtnsx.NHA_SAN_XUAT_ID = nsx.NHA_SAN_XUAT_ID  AND nsx.IS_ACTIVE = 0
                              WHERE gd.IS_ACTIVE       = 0
                              AND vt.VAT_TU_ID         = :pVatTuId 
                              AND cs.COSO_ID     =:pCoSoId    
                            ) TongNhapXuat  ");

                // param query so lieu tac dong ton
                listParam.Add(new OracleParameter("toiNgay1", thoiGian));
                // The cut-off is bound twice, once for each CASE, because each placeholder takes
                // its own parameter. Keep the Add calls in the same order as the placeholders
                // appear in the query text.
                listParam.Add(new OracleParameter("toiNgay2", thoiGian));
                listParam.Add(new OracleParameter("pVatTuId", vatTuId));
                listParam.Add(new OracleParameter("pCoSoId", coSoId));
                // Runs the query through the Entity Framework context rather than Dapper, binding
                // parameters in order as OracleParameter objects. FirstOrDefault yields 0 when no
                // row comes back. SUM over an empty set gives NULL, which is also read as 0.
                return this.context.Database.SqlQuery<decimal?>(strQuery.ToString(), listParam.ToArray()).FirstOrDefault() ?? 0;
            }
            catch (Exception)
            {
                // Any failure, including a bad date string or a connection error, is passed on
                // to the caller so that it is not mistaken for a real zero balance.
                throw;
            }
        }
    }
}
