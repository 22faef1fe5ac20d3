/*
 * Builds raw Oracle SQL text and runs it through the Entity Framework context's Database.SqlQuery,
 * with values supplied as OracleParameter objects. One method finds the earliest expiry date among
 * lots of one item that still have a positive balance in warehouses of facilities under a given
 * parent facility. Two methods look up a facility id from location ids, matching unselected levels
 * with IS NULL. Three report methods join a list of every location to per-location counts of
 * subjects. They assemble that SQL from the BuildQuery* helpers and inline blocks, in a fixed
 * order.
 */
using Business.Business;
using Dapper;
using Newtonsoft.Json;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace Business.CommonBusiness
{
    public partial class BaoCaoBusiness : GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>
    {
        #region HAN_DUNG_GAN_NHAT
        /// <summary>
        /// Returns the earliest expiry date among stock lots of VAT_TU_ID that still have stock
        /// left at facilities whose parent is CO_SO_ID_SEARCH, counting only transactions up to
        /// SearchParam.TOI_NGAY. It returns null both when no lot has a positive balance and when
        /// the query throws, and callers cannot tell these cases apart.
        /// </summary>
        public DateTime? GetHanDungGanNhat_AllTuyenDuoiCoSoChaId_TheoVatTu(BaoCaoSearchBO SearchParam, int VAT_TU_ID, decimal CO_SO_ID_SEARCH)
        {
            try
            {

                // Receipts (types 1,2,3, matched on the receiving warehouse) and issues (types 4
                // to 8, matched on the issuing warehouse) are summed separately per item, expiry,
                // manufacturer and lot. The receipt rows are then left-joined to the issue rows.
                // Example: lot A received 100, issued 100 gives 0 and is dropped; lot B received
                // 50, issued 20 gives 30 and is kept, so MIN returns the smallest expiry among
                // kept lots. Issues with no matching receipt row vanish. A NULL manufacturer or
                // lot never equals anything, so such a lot keeps its full received total.
                string queryCanhBao = @"WITH SO_NHAP_HIEN_TAI_tbl AS  
                      (SELECT gdct.VAT_TU_ID    AS VAT_TU_ID,
                          0                  AS VACXIN_ID,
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
                      AND gdct.VAT_TU_ID            = :VAT_TU_ID_1  
                      AND TRUNC(gd.NGAY_GIAO_DICH) <= TO_DATE(:TOI_NGAY_1,'DD/MM/YYYY')  
                      AND coso.HINHTHUC            IS NOT NULL  
                      AND coso.COSO_ID_CHA             =:CO_SO_ID1 
                      GROUP BY gdct.VAT_TU_ID ,
                          gdct.HAN_DUNG,
                          gdct.NHA_SAN_XUAT_ID,
                          gdct.SO_LO 
       
                      ),
                        SO_XUAT_HIEN_TAI_tbl AS(  
                    SELECT gdct.VAT_TU_ID     AS VAT_TU_ID,
                        0                  AS VACXIN_ID,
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
                    AND gdct.VAT_TU_ID            = :VAT_TU_ID_2  
                    AND TRUNC(gd.NGAY_GIAO_DICH) <= TO_DATE(:TOI_NGAY_2,'DD/MM/YYYY')  
                    AND coso.HINHTHUC            IS NOT NULL  
                    AND coso.COSO_ID_CHA             =:CO_SO_ID2 
                    GROUP BY gdct.VAT_TU_ID,
                        gdct.HAN_DUNG,
                        gdct.NHA_SAN_XUAT_ID,
                        gdct.SO_LO    
                      ),
                        HAN_DUNG_GAN_NHAT_tbl AS (  
                    SELECT NVL(tbl1.SO_NHAP_HIEN_TAI,0) - NVL(tbl2.SO_XUAT_HIEN_TAI,0) AS SO_HIEN_CON,
                        tbl1.HanDungGanNhatTaiTuyenDuoi  
                    FROM SO_NHAP_HIEN_TAI_tbl tbl1 
                    LEFT JOIN SO_XUAT_HIEN_TAI_tbl tbl2  
                    ON tbl1.VAT_TU_ID        = tbl2.VAT_TU_ID 
                    AND tbl1.NHA_SAN_XUAT_ID = tbl2.NHA_SAN_XUAT_ID 
                    AND tbl1.SO_LO           = tbl2.SO_LO 
                    AND tbl1.HanDungGanNhatTaiTuyenDuoi           = tbl2.HanDungGanNhatTaiTuyenDuoi )  
                    SELECT MIN(tbl.HanDungGanNhatTaiTuyenDuoi) AS HAN_DUNG_GAN_NHAT 
                    FROM HAN_DUNG_GAN_NHAT_tbl tbl  
                    WHERE tbl.SO_HIEN_CON > 0";

                // Each CTE has its own placeholders with a _1 or _2 suffix, so the same three
                // values are added twice.
                List<OracleParameter> sqlParams = new List<OracleParameter>();

                
                sqlParams.Add(new OracleParameter("VAT_TU_ID_1", VAT_TU_ID));
                // TO_DATE applies the mask DD/MM/YYYY to this value, so it must be text in that
                // form. TRUNC on the transaction date makes the whole end day inclusive.
                sqlParams.Add(new OracleParameter("TOI_NGAY_1", SearchParam.TOI_NGAY));
                sqlParams.Add(new OracleParameter("CO_SO_ID1", CO_SO_ID_SEARCH));


                sqlParams.Add(new OracleParameter("VAT_TU_ID_2", VAT_TU_ID));
                sqlParams.Add(new OracleParameter("TOI_NGAY_2", SearchParam.TOI_NGAY));
                sqlParams.Add(new OracleParameter("CO_SO_ID2", CO_SO_ID_SEARCH));

                var connection = this.context.Database.Connection;
                // The query yields one column and one row. MIN over no rows is NULL, which maps to
                // a null DateTime?.
                var queryResult = this.context.Database.SqlQuery<DateTime?>(queryCanhBao, sqlParams.ToArray()).FirstOrDefault();
                return queryResult;
            }
            catch (Exception ex)
            {
                // Any failure, such as a connection error or date text that TO_DATE rejects, ends
                // here and looks to the caller like "no stock left".
                return null;
            }
        }
        #endregion

        #region pha 2
        /// <summary>
        /// Finds the facility whose province, district and commune ids exactly match SearchParam. A
        /// level with id &lt;= 0 must be NULL on the row, so a province-only search finds the
        /// province-level row and not its districts. It returns 0 when nothing matches. There is no
        /// ORDER BY, so if several rows match, which id comes back is not fixed.
        /// </summary>
        public int getCoSoIdByParams(BaoCaoSearchBO SearchParam, int CapID)
        {
            string queryTinh = string.Empty;
            string queryHuyen = string.Empty;
            string queryXa = string.Empty;
            string queryVungMien = string.Empty;
            // Example: TINH_ID 5, HUYEN_ID 0, XA_ID 0 produce "TINH_ID = :TINH_ID AND HUYEN_ID IS
            // NULL AND XA_ID IS NULL", with only TINH_ID bound.
            if (SearchParam.TINH_ID <= 0)
            {
                queryTinh = "IS NULL";
            }
            else
            {
                queryTinh = " = :TINH_ID";
            }
            if (SearchParam.HUYEN_ID <= 0)
            {
                queryHuyen = "IS NULL";
            }
            else
            {
                queryHuyen = " = :HUYEN_ID";
            }
            if (SearchParam.XA_ID <= 0)
            {
                queryXa = "IS NULL";
            }
            else
            {
                queryXa = " = :XA_ID";
            }
            // Only the fixed fragments chosen above are concatenated into the text. The ids
            // themselves still go through bound parameters.
            string queryGetCosoId = @"SELECT cstc.COSO_ID 
                        FROM COSOTIEMCHUNG cstc 
                        WHERE cstc.TINH_ID " + queryTinh + @"   
                        AND cstc.HUYEN_ID " + queryHuyen + @"   
                        AND cstc.XA_ID " + queryXa + @"  
                        AND cstc.IS_ACTIVE = 0 ";
            // With CapID 1 the facility must also have HINHTHUC 1, PHANLOAI 0 and the given region
            // id.
            if (CapID == 1)
            {
                queryGetCosoId += " AND cstc.HINHTHUC = 1 AND cstc.PHANLOAI = 0 AND cstc.VUNG_MIEN_ID = :VUNG_MIEN_ID";
            }
            // A parameter is added only when its placeholder was emitted above, so these
            // conditions must stay in step with the ones that build the text.
            List<OracleParameter> sqlParams = new List<OracleParameter>();
            if (SearchParam.TINH_ID > 0)
            {
                sqlParams.Add(new OracleParameter("TINH_ID", SearchParam.TINH_ID));
            }
            if (SearchParam.HUYEN_ID > 0)
            {
                sqlParams.Add(new OracleParameter("HUYEN_ID", SearchParam.HUYEN_ID));
            }
            if (SearchParam.XA_ID > 0)
            {
                sqlParams.Add(new OracleParameter("XA_ID", SearchParam.XA_ID));
            }
            if (CapID == 1)
            {
                sqlParams.Add(new OracleParameter("VUNG_MIEN_ID", SearchParam.VUNG_MIEN_ID));
            }
            var connection = this.context.Database.Connection;
            // FirstOrDefault on int gives 0 when no row matches.
            int queryResult = this.context.Database.SqlQuery<int>(queryGetCosoId, sqlParams.ToArray()).FirstOrDefault();
            return queryResult;
        }

        /// <summary>
        /// Works like getCoSoIdByParams but takes the ids directly and has no commune condition, so
        /// rows with any XA_ID value, including NULL, can match.
        /// </summary>
        public int getCoSoIdCapPhatByDiaPhuong(int VUNG_MIEN_ID, int TINH_ID, int HUYEN_ID, int CapID)
        {
            string queryTinh = string.Empty;
            string queryHuyen = string.Empty;
            string queryVungMien = string.Empty;
            if (TINH_ID <= 0)
            {
                queryTinh = "IS NULL";
            }
            else
            {
                queryTinh = " = :TINH_ID";
            }
            if (HUYEN_ID <= 0)
            {
                queryHuyen = "IS NULL";
            }
            else
            {
                queryHuyen = " = :HUYEN_ID";
            }
            string queryGetCosoId = @"SELECT cstc.COSO_ID 
                        FROM COSOTIEMCHUNG cstc 
                        WHERE cstc.TINH_ID " + queryTinh + @"   
                        AND cstc.HUYEN_ID " + queryHuyen + @"   
                        AND cstc.IS_ACTIVE = 0 ";
            if (CapID == 1)
            {
                queryGetCosoId += " AND cstc.HINHTHUC = 1 AND cstc.PHANLOAI = 0 AND cstc.VUNG_MIEN_ID = :VUNG_MIEN_ID";
            }
            List<OracleParameter> sqlParams = new List<OracleParameter>();
            if (TINH_ID > 0)
            {
                sqlParams.Add(new OracleParameter("TINH_ID", TINH_ID));
            }
            if (HUYEN_ID > 0)
            {
                sqlParams.Add(new OracleParameter("HUYEN_ID", HUYEN_ID));
            }
            if (CapID == 1)
            {
                sqlParams.Add(new OracleParameter("VUNG_MIEN_ID", VUNG_MIEN_ID));
            }
            var connection = this.context.Database.Connection;
            int queryResult = this.context.Database.SqlQuery<int>(queryGetCosoId, sqlParams.ToArray()).FirstOrDefault();
            return queryResult;
        }
        #endregion
        //Bao cao 02| 05. Báo cáo số đối tượng được tổ chức tiêm chủng/ tổ chức cấp cứu | So_DOi_Tuong_TCTC
        #region Bao cao 02|05 So_DOi_Tuong_TCTC
        public List<BaoCaoSoDoiTuongBO> BaoCao_SoDoiTuongOld(BaoCaoSearchBO SearchParam)
        {
            // The report year is inserted as a literal, not a parameter. Each NVL2(x, x, 0) turns
            // the NULLs left by the outer LEFT JOIN into 0 for locations that have no subjects.
            string queryDataCanhBao = @"SELECT AllLocation.TEN_DIA_PHUONG AS TEN_CO_SO, 0 AS BAO_CAO_ID,  0 AS XA_ID , 0 AS CO_SO_ID, " + SearchParam.YEAR.ToString() + @" AS NAM, NVL2(DATA2.SO_TRE_DUOI_1T,DATA2.SO_TRE_DUOI_1T,0) AS SO_TRE_DUOI_1T,NVL2(DATA2.SO_TRE_18_THANG,DATA2.SO_TRE_18_THANG,0) AS SO_TRE_18_THANG,NVL2(DATA2.SO_DOI_TUONG_TIEM_VNNB_1_2,DATA2.SO_DOI_TUONG_TIEM_VNNB_1_2,0) AS SO_DOI_TUONG_TIEM_VNNB_1_2,NVL2(DATA2.SO_DOI_TUONG_TIEM_VNNB_3,DATA2.SO_DOI_TUONG_TIEM_VNNB_3,0) AS SO_DOI_TUONG_TIEM_VNNB_3,0 AS SO_DOI_TUONG_TIEM_THUONG_HAN,0 AS SO_DOI_TUONG_TIEM_TA,0 AS SO_PHU_NU_CO_THAI,0 AS SO_PHU_NU_DO_TUOI_SINH_DE,0 AS DAN_SO_TRUNG_BINH ";
            // The text is built in a fixed order: all locations, then a LEFT JOIN to a grouped
            // subquery over subjects. The helper fragments must be appended in this order for the
            // aliases l and LocationId to resolve.
            queryDataCanhBao += " FROM (SELECT ";
            queryDataCanhBao += this.BuildQueryAllLocations(SearchParam);
            queryDataCanhBao += ") AllLocation ";
            queryDataCanhBao += " LEFT JOIN (SELECT ";
            queryDataCanhBao += this.BuildQuerySelectLocationsForLichSuTiem(SearchParam);
            // Counts by age in days at TU_NGAY. Example: 200 days counts as under one year and 600
            // days counts in the 18-month column. A birth date after TU_NGAY gives a negative
            // difference and still counts in the first column.
            queryDataCanhBao += @" SUM (CASE WHEN TO_DATE(:TU_NGAY1,'DD/MM/YYYY') - sdt.NGAY_SINH <= 365 THEN 1 ELSE 0 END) AS SO_TRE_DUOI_1T, 
                                            SUM (CASE WHEN TO_DATE(:TU_NGAY2,'DD/MM/YYYY') - sdt.NGAY_SINH BETWEEN 540 AND 1800 THEN 1 ELSE 0 END) AS SO_TRE_18_THANG,  ";
            queryDataCanhBao += @" 0 AS SO_DOI_TUONG_TIEM_VNNB_1_2,
                                        0 AS SO_DOI_TUONG_TIEM_VNNB_3,
                                        0 AS SO_DOI_TUONG_TIEM_THUONG_HAN,
                                        0 AS SO_DOI_TUONG_TIEM_TA,
                                        0 AS SO_PHU_NU_CO_THAI,
                                        0 AS SO_PHU_NU_DO_TUOI_SINH_DE,
                                        0 AS DAN_SO_TRUNG_BINH ";
            queryDataCanhBao += " FROM DOI_TUONG_2 sdt ";
            queryDataCanhBao += this.BuildQueryFromLocationsForLichSuTiem(SearchParam);

            // The statement ends with "sdt.XA_DANG_KY_ID= " and the next helper supplies its
            // right-hand side.
            queryDataCanhBao += " WHERE l.IS_ACTIVE=" + HeThongConstant.DANG_SU_DUNG + "  AND sdt.IS_ACTIVE = " + HeThongConstant.DANG_SU_DUNG + " AND sdt.XA_DANG_KY_ID= ";
            queryDataCanhBao += this.BuildQueryWhereLocationsForLichSuTiem(SearchParam);
            queryDataCanhBao += "GROUP BY ";
            queryDataCanhBao += this.BuildQueryGroupByLocationsForLichSuTiem(SearchParam);
            queryDataCanhBao += this.BuildQueryOrderByLocationsForLichSuTiem(SearchParam);
            // Groups are joined back to the full location list by LocationId, so every location
            // appears even with no subjects.
            queryDataCanhBao += ") DATA2  ON DATA2.LocationId=AllLocation.LocationId ";
            List<OracleParameter> sqlParams = new List<OracleParameter>();

            //Tham số nếu chọn Cấp cụ thể
            if (SearchParam.CAP_ID > 0)
                sqlParams.Add(new OracleParameter("PARENTID", this.BuildQueryGetParentId(SearchParam)));//STT Vùng miền -> Id nếu ch?n c?p c? th?
            sqlParams.Add(new OracleParameter("TU_NGAY1", SearchParam.TU_NGAY));
            sqlParams.Add(new OracleParameter("TU_NGAY2", SearchParam.TU_NGAY));
            if (SearchParam.CAP_ID > 0)
                sqlParams.Add(new OracleParameter("PARENTID2", this.BuildQueryGetParentId(SearchParam)));

            return this.context.Database.SqlQuery<BaoCaoSoDoiTuongBO>(queryDataCanhBao, sqlParams.ToArray()).ToList();
        }

        /// <summary>
        /// Same layout as BaoCao_SoDoiTuongOld. The under-one count now depends on the year and the
        /// 18-month window is 540 to 720 days. Subjects with NGUNG_THEO_DOI set to a nonzero value
        /// are left out, and NULL counts as 0.
        /// </summary>
        public List<BaoCaoSoDoiTuongBO> BaoCao_SoDoiTuong(BaoCaoSearchBO SearchParam)
        {
            string queryDataCanhBao = @"SELECT AllLocation.TEN_DIA_PHUONG AS TEN_CO_SO, 0 AS BAO_CAO_ID,  0 AS XA_ID , 0 AS CO_SO_ID, " + SearchParam.YEAR.ToString() + @" AS NAM, NVL2(DATA2.SO_TRE_DUOI_1T,DATA2.SO_TRE_DUOI_1T,0) AS SO_TRE_DUOI_1T,NVL2(DATA2.SO_TRE_18_THANG,DATA2.SO_TRE_18_THANG,0) AS SO_TRE_18_THANG,NVL2(DATA2.SO_DOI_TUONG_TIEM_VNNB_1_2,DATA2.SO_DOI_TUONG_TIEM_VNNB_1_2,0) AS SO_DOI_TUONG_TIEM_VNNB_1_2,NVL2(DATA2.SO_DOI_TUONG_TIEM_VNNB_3,DATA2.SO_DOI_TUONG_TIEM_VNNB_3,0) AS SO_DOI_TUONG_TIEM_VNNB_3,0 AS SO_DOI_TUONG_TIEM_THUONG_HAN,0 AS SO_DOI_TUONG_TIEM_TA,0 AS SO_PHU_NU_CO_THAI,0 AS SO_PHU_NU_DO_TUOI_SINH_DE,0 AS DAN_SO_TRUNG_BINH ";
            queryDataCanhBao += " FROM (SELECT ";
            queryDataCanhBao += this.BuildQueryAllLocations(SearchParam);
            queryDataCanhBao += ") AllLocation ";
            queryDataCanhBao += " LEFT JOIN (SELECT ";
            queryDataCanhBao += this.BuildQuerySelectLocationsForLichSuTiem(SearchParam);
            // With report year Y, if the database clock is in year Y the column counts children
            // born in Y-1; otherwise it counts children born in Y. The 18-month column counts a
            // child whose age falls in 540 to 720 days at either TU_NGAY or TOI_NGAY.
            queryDataCanhBao += @"SUM(
                      CASE
                        WHEN extract(YEAR FROM sysdate) = :P_Nam1
                    AND extract(YEAR FROM sdt.NGAY_SINH) = :P_Nam2 - 1
                        THEN 1
                        WHEN extract (YEAR FROM sysdate)   != :P_Nam3
                        AND extract(YEAR FROM sdt.NGAY_SINH) = :P_Nam4
                       THEN 1
                        ELSE 0
                      END) SO_TRE_DUOI_1T,  SUM (CASE WHEN (TO_DATE(:TU_NGAY2,'DD/MM/YYYY') - sdt.NGAY_SINH BETWEEN 540 AND 720)  OR (TO_DATE(:TOI_NGAY2,'DD/MM/YYYY') - sdt.NGAY_SINH BETWEEN 540 AND 720) THEN 1 ELSE 0 END) AS SO_TRE_18_THANG,  
                                        0 AS SO_DOI_TUONG_TIEM_VNNB_1_2,
                                        0 AS SO_DOI_TUONG_TIEM_VNNB_3,
                                        0 AS SO_DOI_TUONG_TIEM_THUONG_HAN,
                                        0 AS SO_DOI_TUONG_TIEM_TA,
                                        0 AS SO_PHU_NU_CO_THAI,
                                        0 AS SO_PHU_NU_DO_TUOI_SINH_DE,
                                        0 AS DAN_SO_TRUNG_BINH ";
            queryDataCanhBao += " FROM DOI_TUONG_2 sdt ";
            queryDataCanhBao += this.BuildQueryFromLocationsForLichSuTiem(SearchParam);
            queryDataCanhBao += " WHERE l.IS_ACTIVE=" + HeThongConstant.DANG_SU_DUNG + " AND NVL(sdt.NGUNG_THEO_DOI,0) = 0  AND sdt.IS_ACTIVE = " + HeThongConstant.DANG_SU_DUNG + " AND sdt.XA_DANG_KY_ID= ";
            queryDataCanhBao += this.BuildQueryWhereLocationsForLichSuTiem(SearchParam);
            queryDataCanhBao += "GROUP BY ";
            queryDataCanhBao += this.BuildQueryGroupByLocationsForLichSuTiem(SearchParam);
            queryDataCanhBao += this.BuildQueryOrderByLocationsForLichSuTiem(SearchParam);
            queryDataCanhBao += ") DATA2  ON DATA2.LocationId=AllLocation.LocationId ";
            List<OracleParameter> sqlParams = new List<OracleParameter>();

            //Tham số nếu chọn Cấp cụ thể
            if (SearchParam.CAP_ID > 0)
                sqlParams.Add(new OracleParameter("PARENTID", this.BuildQueryGetParentId(SearchParam)));//STT Vùng miền -> Id nếu ch?n c?p c? th?
            // Each of the four year placeholders is distinct, so the same YEAR value is bound four
            // times, in the order they appear.
            sqlParams.Add(new OracleParameter("P_Nam1", SearchParam.YEAR));
            sqlParams.Add(new OracleParameter("P_Nam2", SearchParam.YEAR));
            sqlParams.Add(new OracleParameter("P_Nam3", SearchParam.YEAR));
            sqlParams.Add(new OracleParameter("P_Nam4", SearchParam.YEAR));

            // TU_NGAY2 and TOI_NGAY2 go through TO_DATE with mask DD/MM/YYYY, so both must be text
            // in that form.
            sqlParams.Add(new OracleParameter("TU_NGAY2", SearchParam.TU_NGAY));
            sqlParams.Add(new OracleParameter("TOI_NGAY2", SearchParam.TOI_NGAY));
            if (SearchParam.CAP_ID > 0)
                sqlParams.Add(new OracleParameter("PARENTID2", this.BuildQueryGetParentId(SearchParam)));

            return this.context.Database.SqlQuery<BaoCaoSoDoiTuongBO>(queryDataCanhBao, sqlParams.ToArray()).ToList();
        }
        #endregion

        //Bao cao 02| 03. Phục lục 1 - Danh sách trẻ dưới 1 và trẻ 18 tháng chưa được tiêm chủng |  BaoCao_SoDoiTuong_03_01
        public List<BaoCaoSoDoiTuongBO> BaoCao_SoDoiTuong_03_01(BaoCaoSearchBO SearchParam)
        {
            // Counts per location for report year Y, using birth-date bounds built as literals
            // from Y. The 18-month column covers births from 01/07 of Y-2 up to, but not
            // including, 01/07 of Y-1. The VNNB_1_2 column covers births in calendar year Y-1. The
            // VNNB_3 column covers births in Y-2 that also appear in lnb.
            string queryDataCanhBao = @"SELECT AllLocation.TEN_DIA_PHUONG AS TEN_CO_SO, " + SearchParam.YEAR.ToString() + @" AS NAM, NVL2(DATA2.SO_TRE_18_THANG,DATA2.SO_TRE_18_THANG,0) AS SO_TRE_18_THANG,NVL2(DATA2.SO_DOI_TUONG_TIEM_VNNB_1_2,DATA2.SO_DOI_TUONG_TIEM_VNNB_1_2,0) AS SO_DOI_TUONG_TIEM_VNNB_1_2,NVL2(DATA2.SO_DOI_TUONG_TIEM_VNNB_3,DATA2.SO_DOI_TUONG_TIEM_VNNB_3,0) AS SO_DOI_TUONG_TIEM_VNNB_3 ";
            queryDataCanhBao += " FROM (SELECT ";
            queryDataCanhBao += this.BuildQueryAllLocations(SearchParam);
            queryDataCanhBao += ") AllLocation ";
            queryDataCanhBao += " LEFT JOIN (SELECT ";
            queryDataCanhBao += this.BuildQuerySelectLocationsForLichSuTiem(SearchParam);
            queryDataCanhBao += @" SUM (CASE WHEN sdt.NGAY_SINH >= TO_DATE('01/07/' || " + (SearchParam.YEAR - 2).ToString() + @" , 'dd/MM/yyyy') AND sdt.NGAY_SINH < TO_DATE('01/07/' || " + (SearchParam.YEAR - 1).ToString() + @" , 'dd/MM/yyyy') THEN 1 ELSE 0 END) AS SO_TRE_18_THANG,  
                                          SUM (CASE WHEN sdt.NGAY_SINH >= TO_DATE('01/01/' || " + (SearchParam.YEAR - 1).ToString() + @" , 'dd/MM/yyyy') AND sdt.NGAY_SINH < TO_DATE('01/01/' || " + SearchParam.YEAR.ToString() + @" , 'dd/MM/yyyy') THEN 1 ELSE 0 END) AS SO_DOI_TUONG_TIEM_VNNB_1_2,  
                                          SUM (CASE WHEN sdt.NGAY_SINH >= TO_DATE('01/01/' || " + (SearchParam.YEAR - 2).ToString() + @" , 'dd/MM/yyyy') AND sdt.NGAY_SINH < TO_DATE('01/01/' || " + (SearchParam.YEAR - 1).ToString() + @" , 'dd/MM/yyyy')  
                                            AND lnb.doi_tuong_id = sdt.doi_tuong_2_id THEN 1 ELSE 0 END) AS SO_DOI_TUONG_TIEM_VNNB_3 ";
            queryDataCanhBao += " FROM DOI_TUONG_2 sdt ";
            // The _Join variant of the FROM helper is used here, and the lnb join below is
            // appended after it and before WHERE.
            queryDataCanhBao += this.BuildQueryFromLocationsForLichSuTiem_Join(SearchParam);
            // DISTINCT leaves at most one lnb row per subject, so a subject with several matching
            // history rows is not counted more than once in any SUM.
            queryDataCanhBao += @"left join (select DISTINCT DOI_TUONG_ID from lich_su_tiem_khang_nguyen where lich_su_tiem_khang_nguyen.KHANG_NGUYEN_ID =9 and lich_su_tiem_khang_nguyen.STT = 2) lnb on lnb.doi_tuong_id = sdt.doi_tuong_2_id  
                        WHERE l.IS_ACTIVE=" + HeThongConstant.DANG_SU_DUNG + " AND NVL(sdt.NGUNG_THEO_DOI,0) = 0  AND sdt.IS_ACTIVE = " + HeThongConstant.DANG_SU_DUNG + " AND sdt.XA_DANG_KY_ID= ";
            queryDataCanhBao += this.BuildQueryWhereLocationsForLichSuTiem(SearchParam);
            queryDataCanhBao += "GROUP BY ";
            queryDataCanhBao += this.BuildQueryGroupByLocationsForLichSuTiem(SearchParam);
            queryDataCanhBao += this.BuildQueryOrderByLocationsForLichSuTiem(SearchParam);
            queryDataCanhBao += ") DATA2  ON DATA2.LocationId=AllLocation.LocationId ";
            List<OracleParameter> sqlParams = new List<OracleParameter>();

            //Tham số nếu chọn Cấp cụ thể
            if (SearchParam.CAP_ID > 0)
                sqlParams.Add(new OracleParameter("PARENTID", this.BuildQueryGetParentId(SearchParam)));//STT Vùng miền -> Id nếu ch?n c?p c? th?
            // Only the two parent-id parameters are bound because the year bounds above are
            // literals in the text.
            if (SearchParam.CAP_ID > 0)
                sqlParams.Add(new OracleParameter("PARENTID2", this.BuildQueryGetParentId(SearchParam)));

            List<BaoCaoSoDoiTuongBO> result = new List<BaoCaoSoDoiTuongBO>();
            try
            {
                // The timeout, in seconds, is set on the shared context, so later queries through
                // the same context also use it.
                this.context.Database.CommandTimeout = 20;
                var list = this.context.Database.SqlQuery<BaoCaoSoDoiTuongBO>(queryDataCanhBao, sqlParams.ToArray()).ToList();
                return list;
            }
            catch (Exception ex)
            {
                // This is printed for any exception, not only a timeout, and the rethrow passes
                // the original exception on to the caller.
                Console.WriteLine("Got expected SqlException due to command timeout ");
                Console.WriteLine(ex);
                throw;
            }

            return result;
        }
    }
}
