/*
 * Queries Oracle transaction data for one vaccine item over a date range, optionally narrowed by
 * lot. Results are either distinct (item name, lot) pairs or per-warehouse quantity totals split
 * by transaction type. Every method builds the SQL in a StringBuilder and collects OracleParameter
 * objects in a list as it goes. A lot condition is added only when SO_LO has text, and the query
 * then runs through context.Database.SqlQuery and is materialized with ToList. The methods differ
 * mainly in how they restrict which facility's warehouses count: one CO_SO_ID, a facility plus its
 * children, or a level/category/locality selector.
 */
namespace Business.Business
{
    using Business;
    using global::Business.CommonBusiness;
    using global::Business.CommonBusiness.NghiepVuKho.TruyVanVacXin;
    using DAL;
    using Model;
    using Model.TCMR;
    using System;
    using System.Collections.Generic;
    using System.Data.Entity;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Text;

    public partial class VacXin2Business : GenericBussiness<VACXIN_2>
    {
        /// <summary>
        /// Returns the distinct item-name and lot pairs that appear on active transaction lines of
        /// item VAC_XIN_ID, for warehouses managed by facility CO_SO_ID, within the inclusive date
        /// range.
        /// </summary>
        public List<VacxinTheoLoBO> GetDanhSachVacxinTruyVanTheoLo(SearchParamTruyVanVXLoBO SearchParam)
        {
            VacxinTheoLoBO entity = new VacxinTheoLoBO();
            List<Oracle.ManagedDataAccess.Client.OracleParameter> lstSearchParam = new List<Oracle.ManagedDataAccess.Client.OracleParameter>();
            StringBuilder sqlCommand = new StringBuilder();

            // The KHO join ties each line to exactly one warehouse. For types 1, 2 and 3 that is
            // the receiving KHO_NHAP, and for types 4 to 8 it is the issuing KHO_XUAT. Any other
            // type matches no warehouse, so its lines drop out. Rows must have IS_ACTIVE = 0 in
            // every joined table, and the item must be of LOAI_VAT_TU_ID 1 or 2.
            sqlCommand.Append(@" SELECT DISTINCT vt.TEN_VAT_TU, gdvt.SO_LO 
                            FROM  GIAO_DICH gd
                            JOIN GIAO_DICH_VAT_TU gdvt ON gdvt.GIAO_DICH_ID = gd.GIAO_DICH_ID AND gdvt.IS_ACTIVE =0 
                            JOIN VAT_TU vt ON vt.VAT_TU_ID = gdvt.VAT_TU_ID AND vt.IS_ACTIVE =0
                            JOIN KHO k ON k.IS_ACTIVE = 0 AND ((k.KHO_ID = gd.KHO_NHAP and gd.loai_giao_dich in (1, 2, 3)) 
                                OR (k.KHO_ID = gd.KHO_XUAT AND gd.loai_giao_dich in (4, 5, 6, 7, 8 )) )
                            JOIN COSOTIEMCHUNG cs ON cs.COSO_ID = k.CO_SO_QUAN_LY AND cs.IS_ACTIVE = 0
                            WHERE gd.IS_ACTIVE            = 0 AND vt.LOAI_VAT_TU_ID IN (1,2) 
                            AND vt.VAT_TU_ID  =:pVAT_TU_ID ");
            // VAC_XIN_ID is compared directly with VAT_TU.VAT_TU_ID here, not with a VACXIN_2 id.
            lstSearchParam.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("pVAT_TU_ID", SearchParam.VAC_XIN_ID));
            // A null, empty or whitespace-only lot adds no condition, so all lots of the item are
            // listed. Otherwise the trimmed text is matched as a substring via INSTR > 0. For
            // example, " AB1 " becomes "AB1" and matches lots "AB1" and "XAB12".
            if(!String.IsNullOrWhiteSpace(SearchParam.SO_LO)){
                sqlCommand.Append(@" AND INSTR(gdvt.SO_LO,:pSO_LO)   > 0 ");
                lstSearchParam.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("pSO_LO", SearchParam.SO_LO.Trim()));
            }
            // TU_NGAY and TOI_NGAY are parsed by Oracle with the DD/MM/YYYY mask, so they must be
            // strings in that format. TRUNC removes the time part on both sides, so both end days
            // are included. A transaction at 23:59 on TOI_NGAY still counts.
            sqlCommand.Append(@"   AND TRUNC(gd.NGAY_GIAO_DICH) >= TRUNC(to_date(:pTU_NGAY, 'DD/MM/YYYY'))
                            AND TRUNC(gd.NGAY_GIAO_DICH) <= TRUNC(to_date(:pTOI_NGAY, 'DD/MM/YYYY')) 
                            AND cs.COSO_ID = :pCO_SO_ID
                            ORDER BY gdvt.SO_LO ");
            lstSearchParam.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("pTU_NGAY", SearchParam.TU_NGAY));
            lstSearchParam.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("pTOI_NGAY", SearchParam.TOI_NGAY));
            lstSearchParam.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("pCO_SO_ID", SearchParam.CO_SO_ID));
            
            // SqlQuery maps the result columns to VacxinTheoLoBO properties by name. ToList
            // executes the query here rather than deferring it.
            return context.Database.SqlQuery<VacxinTheoLoBO>(sqlCommand.ToString(), lstSearchParam.ToArray()).ToList();
        }
        /// <summary>
        /// Same lot listing as the method above, except that the facility is chosen by the
        /// CAP/PHAN_LOAI/DIA_PHUONG_ID selector instead of a single CO_SO_ID. DIA_PHUONG_ID comes
        /// from the argument, not from SearchParam.
        /// </summary>
        public List<VacxinTheoLoBO> GetDanhSachVacxinTruyVanTheoLo1(SearchParamTruyVanVXLoBO SearchParam, int DIA_PHUONG_ID)
        {
            VacxinTheoLoBO entity = new VacxinTheoLoBO();
            List<Oracle.ManagedDataAccess.Client.OracleParameter> lstSearchParam = new List<Oracle.ManagedDataAccess.Client.OracleParameter>();
            StringBuilder sqlCommand = new StringBuilder();

            sqlCommand.Append(@" SELECT DISTINCT vt.TEN_VAT_TU, gdvt.SO_LO 
                            FROM  GIAO_DICH gd
                            JOIN GIAO_DICH_VAT_TU gdvt ON gdvt.GIAO_DICH_ID = gd.GIAO_DICH_ID AND gdvt.IS_ACTIVE =0 
                            JOIN VAT_TU vt ON vt.VAT_TU_ID = gdvt.VAT_TU_ID AND vt.IS_ACTIVE =0
                            JOIN KHO k ON k.IS_ACTIVE = 0 AND ((k.KHO_ID = gd.KHO_NHAP and gd.loai_giao_dich in (1, 2, 3)) 
                                OR (k.KHO_ID = gd.KHO_XUAT AND gd.loai_giao_dich in (4, 5, 6, 7, 8 )) )
                            JOIN COSOTIEMCHUNG cs ON cs.COSO_ID = k.CO_SO_QUAN_LY AND cs.IS_ACTIVE = 0
                            WHERE gd.IS_ACTIVE            = 0 AND vt.LOAI_VAT_TU_ID IN (1,2) 
                            AND vt.VAT_TU_ID  =:pVAT_TU_ID ");
            lstSearchParam.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("pVAT_TU_ID", SearchParam.VAC_XIN_ID));
            if (!String.IsNullOrWhiteSpace(SearchParam.SO_LO))
            {
                sqlCommand.Append(@" AND INSTR(gdvt.SO_LO,:pSO_LO)   > 0 ");
                lstSearchParam.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("pSO_LO", SearchParam.SO_LO.Trim()));
            }
            // With PHAN_LOAI 0, CAP picks the locality column compared with DIA_PHUONG_ID: 4 uses
            // XA_ID, 3 uses HUYEN_ID, 2 uses TINH_ID and 81 uses VUNG_MIEN_ID. CAP 1 matches every
            // active facility. With PHAN_LOAI 1 or 2, CAP 3 or 2 matches only the facility whose
            // COSO_ID equals DIA_PHUONG_ID. Any other combination matches nothing and returns an
            // empty list. Example: CAP=3, PHAN_LOAI=0, DIA_PHUONG_ID=15 selects facilities with
            // HUYEN_ID 15.
            sqlCommand.Append(@"   AND TRUNC(gd.NGAY_GIAO_DICH) >= TRUNC(to_date(:pTU_NGAY, 'DD/MM/YYYY'))
                            AND TRUNC(gd.NGAY_GIAO_DICH) <= TRUNC(to_date(:pTOI_NGAY, 'DD/MM/YYYY')) 
                            AND (
                                (:pHINHTHUC = 4 AND :pPHANLOAI = 0 AND cs.XA_ID = :pDIA_PHUONG_ID)
                                OR (:pHINHTHUC = 3 AND :pPHANLOAI = 0 AND cs.HUYEN_ID = :pDIA_PHUONG_ID)
                                OR (:pHINHTHUC = 2 AND :pPHANLOAI = 0 AND cs.TINH_ID = :pDIA_PHUONG_ID)
                                OR (:pHINHTHUC = 81 AND :pPHANLOAI = 0 AND cs.VUNG_MIEN_ID = :pDIA_PHUONG_ID)
                                OR (:pHINHTHUC = 1 AND :pPHANLOAI = 0 AND cs.IS_ACTIVE = 0)
                                
                                OR (:pHINHTHUC = 3 AND :pPHANLOAI IN(1,2) AND cs.COSO_ID = :pDIA_PHUONG_ID)
                                OR (:pHINHTHUC = 2 AND :pPHANLOAI IN(1,2) AND cs.COSO_ID = :pDIA_PHUONG_ID)
                                ) ORDER BY gdvt.SO_LO ");
            lstSearchParam.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("pTU_NGAY", SearchParam.TU_NGAY));
            lstSearchParam.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("pTOI_NGAY", SearchParam.TOI_NGAY));
            lstSearchParam.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("pHINHTHUC", SearchParam.CAP));
            lstSearchParam.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("pPHANLOAI", SearchParam.PHAN_LOAI));
            lstSearchParam.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("pDIA_PHUONG_ID", DIA_PHUONG_ID));

            return context.Database.SqlQuery<VacxinTheoLoBO>(sqlCommand.ToString(), lstSearchParam.ToArray()).ToList();
        }
        /// <summary>
        /// Returns quantity totals for one VACXIN_2 vaccine, with one row per warehouse of facility
        /// CO_SO_ID or of any facility whose COSO_ID_CHA is CO_SO_ID. VAC_XIN_ID is matched against
        /// VACXIN_2.VACXIN_ID through the item's VAT_TU_ID.
        /// </summary>
        public List<SoLieuLoVacXinBO> GetSoluongVacxinByParams(SearchParamTruyVanVXLoBO SearchParam)
        {
            List<Oracle.ManagedDataAccess.Client.OracleParameter> lstSearchParam = new List<Oracle.ManagedDataAccess.Client.OracleParameter>();
            StringBuilder sqlCommand = new StringBuilder();

            // Each SUM counts a line's SO_LUONG only when the grouped warehouse is on the matching
            // side. Types 1 and 2 received go to SO_NHAN and type 3 received goes to
            // SO_NHAP_TRA_LAI. Types 4, 7, 5 and 6 issued go to SO_XUAT_CAP_PHAT, SO_XUAT_TRA_LAI,
            // SO_XUAT_SU_DUNG and SO_XUAT_HUY. Type 8 is not summed here.
            sqlCommand.Append(@"  SELECT tbl.HINHTHUC CAP_ID,tbl.COSO_ID CO_SO_ID, tbl.TENCOSO TEN_DIA_PHUONG, SUM(
                            CASE
                              WHEN ((tbl.LOAI_GIAO_DICH = 1 OR tbl.LOAI_GIAO_DICH  = 2) AND tbl.KHO_NHAP  = tbl.KHO_ID)
                              THEN tbl.SO_LUONG ELSE 0
                            END) SO_NHAN ,
                            SUM(
                            CASE
                              WHEN (tbl.LOAI_GIAO_DICH = 3 AND tbl.KHO_NHAP = tbl.KHO_ID)
                              THEN tbl.SO_LUONG ELSE 0
                            END) SO_NHAP_TRA_LAI ,
                            SUM(
                            CASE
                              WHEN (tbl.LOAI_GIAO_DICH = 4 AND tbl.KHO_XUAT         = tbl.KHO_ID)
                              THEN tbl.SO_LUONG ELSE 0
                            END) SO_XUAT_CAP_PHAT ,
                            SUM(
                            CASE
                              WHEN (tbl.LOAI_GIAO_DICH = 7 AND tbl.KHO_XUAT         = tbl.KHO_ID)
                              THEN tbl.SO_LUONG ELSE 0
                            END) SO_XUAT_TRA_LAI ,
                            SUM(
                            CASE
                              WHEN (tbl.LOAI_GIAO_DICH = 5 AND tbl.KHO_XUAT         =tbl.KHO_ID)
                              THEN tbl.SO_LUONG ELSE 0
                            END) SO_XUAT_SU_DUNG ,
                            SUM(
                            CASE
                              WHEN (tbl.LOAI_GIAO_DICH = 6 AND tbl.KHO_XUAT         = tbl.KHO_ID)
                              THEN tbl.SO_LUONG ELSE 0
                            END) SO_XUAT_HUY
                          FROM
                            ( 
                              SELECT gd.LOAI_GIAO_DICH, gd.KHO_NHAP, gd.KHO_XUAT, gdvt.SO_LUONG,cs.HINHTHUC, cs.TENCOSO ,cs.COSO_ID ,gdvt.SO_LO,k.KHO_ID
                                FROM GIAO_DICH gd
                                JOIN GIAO_DICH_VAT_TU gdvt ON gdvt.GIAO_DICH_ID = gd.GIAO_DICH_ID AND gdvt.IS_ACTIVE   =0
                                JOIN VACXIN_2 vx2 ON gdvt.VAT_TU_ID = vx2.VAT_TU_ID AND vx2.IS_ACTIVE = 0
                                JOIN KHO k ON (k.KHO_ID = gd.KHO_NHAP OR k.KHO_ID = gd.KHO_XUAT) AND k.IS_ACTIVE   =0
                                JOIN COSOTIEMCHUNG cs ON cs.COSO_ID = k.CO_SO_QUAN_LY AND cs.IS_ACTIVE = 0     
                                WHERE gd.IS_ACTIVE            = 0
                                AND vx2.VACXIN_ID  =:vacxinId ");
            lstSearchParam.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("pVACXIN_ID", SearchParam.VAC_XIN_ID));
            // Unlike the listing methods, only null or empty skips the lot filter, and the value
            // is bound without trimming. A lot of " " is therefore searched literally.
            if (!String.IsNullOrEmpty(SearchParam.SO_LO))
            {
                sqlCommand.Append(@" AND INSTR(gdvt.SO_LO,:soLo)   > 0 ");
                lstSearchParam.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("pSO_LO", SearchParam.SO_LO));
            }
            // Grouping includes KHO_ID, so a facility managing two warehouses returns two rows.
            // Each row carries the facility's HINHTHUC as CAP_ID and TENCOSO as TEN_DIA_PHUONG.
            sqlCommand.Append(@"   AND TRUNC(gd.NGAY_GIAO_DICH) >= TRUNC(to_date(:tungay, 'DD/MM/YYYY'))
                                                    AND TRUNC(gd.NGAY_GIAO_DICH) <= TRUNC(to_date(:toingay, 'DD/MM/YYYY')) 
                                                    AND (cs.COSO_ID = :pCO_SO_ID_1 OR cs.COSO_ID_CHA = :pCO_SO_ID_2)
                                                )tbl
                                                GROUP BY tbl.KHO_ID,tbl.COSO_ID,tbl.HINHTHUC, tbl.TENCOSO ");
            lstSearchParam.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("pTU_NGAY", SearchParam.TU_NGAY));
            lstSearchParam.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("pTOI_NGAY", SearchParam.TOI_NGAY));
            // CO_SO_ID is supplied twice under two names, once for the facility itself and once
            // for its children.
            lstSearchParam.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("pCO_SO_ID_1", SearchParam.CO_SO_ID));
            lstSearchParam.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("pCO_SO_ID_2", SearchParam.CO_SO_ID));

            return context.Database.SqlQuery<SoLieuLoVacXinBO>(sqlCommand.ToString(), lstSearchParam.ToArray()).ToList();
        }

        /// <summary>
        /// Returns the same per-warehouse totals as GetSoluongVacxinByParams, but for facility
        /// CO_SO_ID alone, with no child facilities. The lot substring filter is always part of the
        /// query.
        /// </summary>
        public List<SoLieuLoVacXinBO> GetSoluongVacxinTaiKhoDonVi(SearchParamTruyVanVXLoBO SearchParam)
        {
            List<Oracle.ManagedDataAccess.Client.OracleParameter> lstSearchParam = new List<Oracle.ManagedDataAccess.Client.OracleParameter>();
            StringBuilder sqlCommand = new StringBuilder();

            sqlCommand.Append(@"  SELECT tbl.HINHTHUC CAP_ID,tbl.COSO_ID CO_SO_ID, tbl.TENCOSO TEN_DIA_PHUONG, SUM(
                            CASE
                              WHEN ((tbl.LOAI_GIAO_DICH = 1 OR tbl.LOAI_GIAO_DICH  = 2) AND tbl.KHO_NHAP  = tbl.KHO_ID)
                              THEN tbl.SO_LUONG ELSE 0
                            END) SO_NHAN ,
                            SUM(
                            CASE
                              WHEN (tbl.LOAI_GIAO_DICH = 3 AND tbl.KHO_NHAP = tbl.KHO_ID)
                              THEN tbl.SO_LUONG ELSE 0
                            END) SO_NHAP_TRA_LAI ,
                            SUM(
                            CASE
                              WHEN (tbl.LOAI_GIAO_DICH = 4 AND tbl.KHO_XUAT         = tbl.KHO_ID)
                              THEN tbl.SO_LUONG ELSE 0
                            END) SO_XUAT_CAP_PHAT ,
                            SUM(
                            CASE
                              WHEN (tbl.LOAI_GIAO_DICH = 7 AND tbl.KHO_XUAT         = tbl.KHO_ID)
                              THEN tbl.SO_LUONG ELSE 0
                            END) SO_XUAT_TRA_LAI ,
                            SUM(
                            CASE
                              WHEN (tbl.LOAI_GIAO_DICH = 5 AND tbl.KHO_XUAT         =tbl.KHO_ID)
                              THEN tbl.SO_LUONG ELSE 0
                            END) SO_XUAT_SU_DUNG ,
                            SUM(
                            CASE
                              WHEN (tbl.LOAI_GIAO_DICH = 6 AND tbl.KHO_XUAT         = tbl.KHO_ID)
                              THEN tbl.SO_LUONG ELSE 0
                            END) SO_XUAT_HUY
                          FROM
                            ( 
                              SELECT gd.LOAI_GIAO_DICH,gd.KHO_NHAP, gd.KHO_XUAT, gdvt.SO_LUONG,cs.HINHTHUC, cs.TENCOSO ,cs.COSO_ID ,gdvt.SO_LO,k.KHO_ID
                                FROM GIAO_DICH gd
                                JOIN GIAO_DICH_VAT_TU gdvt ON gdvt.GIAO_DICH_ID = gd.GIAO_DICH_ID AND gdvt.IS_ACTIVE   =0
                                JOIN VACXIN_2 vx2 ON gdvt.VAT_TU_ID = vx2.VAT_TU_ID AND vx2.IS_ACTIVE = 0
                                JOIN KHO k ON (k.KHO_ID = gd.KHO_NHAP OR k.KHO_ID = gd.KHO_XUAT) AND k.IS_ACTIVE   =0
                                JOIN COSOTIEMCHUNG cs ON cs.COSO_ID = k.CO_SO_QUAN_LY AND cs.IS_ACTIVE = 0                              
                                WHERE gd.IS_ACTIVE            = 0
                                AND vx2.VACXIN_ID  =:vacxinId
                                AND INSTR(gdvt.SO_LO,:soLo)   > 0
                                AND TRUNC(gd.NGAY_GIAO_DICH) >= TRUNC(to_date(:tungay, 'DD/MM/YYYY'))
                                AND TRUNC(gd.NGAY_GIAO_DICH) <= TRUNC(to_date(:toingay, 'DD/MM/YYYY')) 
                                AND cs.COSO_ID = :pCO_SO_ID 
                            )tbl
                           GROUP BY tbl.KHO_ID,tbl.COSO_ID,tbl.HINHTHUC, tbl.TENCOSO ");
            // All five parameters are always added, because every condition in the text is fixed.
            lstSearchParam.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("pVACXIN_ID", SearchParam.VAC_XIN_ID));
            lstSearchParam.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("pSO_LO", SearchParam.SO_LO));
            lstSearchParam.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("pTU_NGAY", SearchParam.TU_NGAY));
            lstSearchParam.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("pTOI_NGAY", SearchParam.TOI_NGAY));
            lstSearchParam.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("pCO_SO_ID", SearchParam.CO_SO_ID));

            return context.Database.SqlQuery<SoLieuLoVacXinBO>(sqlCommand.ToString(), lstSearchParam.ToArray()).ToList();
        }

        /// <summary>
        /// Extended totals that also return PHAN_LOAI and the parent facility id, and add
        /// SO_XUAT_KIEM_DINH for type-8 issues. Facilities are chosen by the same
        /// CAP/PHAN_LOAI/DIA_PHUONG_ID selector as GetDanhSachVacxinTruyVanTheoLo1, here read from
        /// SearchParam.DIA_PHUONG_ID. The item is matched on VAT_TU_ID as in the listing methods.
        /// </summary>
        public List<SoLieuLoVacXinBO> GetSoluongVacxinByParamsNew(SearchParamTruyVanVXLoBO SearchParam)
        {
            List<Oracle.ManagedDataAccess.Client.OracleParameter> lstSearchParam = new List<Oracle.ManagedDataAccess.Client.OracleParameter>();
            StringBuilder sqlCommand = new StringBuilder();

            sqlCommand.Append(@" SELECT * FROM (
                            SELECT tbl.HINHTHUC CAP_ID, tbl.PHANLOAI PHAN_LOAI,tbl.COSO_ID CO_SO_ID,tbl.COSO_ID_CHA CO_SO_CHA_ID, tbl.TENCOSO TEN_DIA_PHUONG, SUM(
                            CASE
                              WHEN ((tbl.LOAI_GIAO_DICH = 1 OR tbl.LOAI_GIAO_DICH  = 2) AND tbl.KHO_NHAP  = tbl.KHO_ID)
                              THEN tbl.SO_LUONG ELSE 0
                            END) SO_NHAN ,
                            SUM(
                            CASE
                              WHEN (tbl.LOAI_GIAO_DICH = 3 AND tbl.KHO_NHAP = tbl.KHO_ID)
                              THEN tbl.SO_LUONG ELSE 0
                            END) SO_NHAP_TRA_LAI ,
                            SUM(
                            CASE
                              WHEN (tbl.LOAI_GIAO_DICH = 4 AND tbl.KHO_XUAT         = tbl.KHO_ID)
                              THEN tbl.SO_LUONG ELSE 0
                            END) SO_XUAT_CAP_PHAT ,
                            SUM(
                            CASE
                              WHEN (tbl.LOAI_GIAO_DICH = 7 AND tbl.KHO_XUAT         = tbl.KHO_ID)
                              THEN tbl.SO_LUONG ELSE 0
                            END) SO_XUAT_TRA_LAI ,
                            SUM(
                            CASE
                              WHEN (tbl.LOAI_GIAO_DICH = 5 AND tbl.KHO_XUAT         =tbl.KHO_ID)
                              THEN tbl.SO_LUONG ELSE 0
                            END) SO_XUAT_SU_DUNG ,
                            SUM(
                            CASE
                              WHEN (tbl.LOAI_GIAO_DICH = 6 AND tbl.KHO_XUAT         = tbl.KHO_ID)
                              THEN tbl.SO_LUONG ELSE 0
                            END) SO_XUAT_HUY,
                            SUM(
                            CASE
                              WHEN (tbl.LOAI_GIAO_DICH = 8 AND tbl.KHO_XUAT         = tbl.KHO_ID)
                              THEN tbl.SO_LUONG ELSE 0
                            END) SO_XUAT_KIEM_DINH
                          FROM
                            ( 
                              SELECT gd.LOAI_GIAO_DICH,gd.KHO_NHAP, gd.KHO_XUAT, gdvt.SO_LUONG,cs.HINHTHUC,cs.PHANLOAI, cs.TENCOSO,cs.COSO_ID_CHA ,cs.COSO_ID ,gdvt.SO_LO,k.KHO_ID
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
                                WHERE gd.IS_ACTIVE            = 0 AND vt.LOAI_VAT_TU_ID IN (1,2) 
                                AND vt.VAT_TU_ID  =:pVAT_TU_ID ");
            lstSearchParam.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("pVAT_TU_ID", SearchParam.VAC_XIN_ID));
            // Unlike the other methods, a non-blank lot is matched exactly after trimming, not as
            // a substring. "AB1" does not match "AB12".
            if(!String.IsNullOrWhiteSpace(SearchParam.SO_LO)){
                sqlCommand.Append(@" AND gdvt.SO_LO = :pSO_LO ");
                lstSearchParam.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("pSO_LO", SearchParam.SO_LO.Trim()));
            }
            // The selector works as in GetDanhSachVacxinTruyVanTheoLo1: PHAN_LOAI 0 picks a
            // locality column by CAP (4 XA, 3 HUYEN, 2 TINH, 81 VUNG_MIEN, 1 all). PHAN_LOAI 1 or
            // 2 with CAP 3 or 2 picks one facility by COSO_ID.
            sqlCommand.Append(@"   AND TRUNC(gd.NGAY_GIAO_DICH) >= TRUNC(to_date(:pTU_NGAY, 'DD/MM/YYYY'))
                            AND TRUNC(gd.NGAY_GIAO_DICH) <= TRUNC(to_date(:pTOI_NGAY, 'DD/MM/YYYY')) 
                            AND (
                                 (:pHINHTHUC = 4 AND :pPHANLOAI = 0 AND cs.XA_ID = :pDIA_PHUONG_ID)
                                OR (:pHINHTHUC = 3 AND :pPHANLOAI = 0 AND cs.HUYEN_ID = :pDIA_PHUONG_ID)
                                OR (:pHINHTHUC = 2 AND :pPHANLOAI = 0 AND cs.TINH_ID = :pDIA_PHUONG_ID)
                                OR (:pHINHTHUC = 81 AND :pPHANLOAI = 0 AND cs.VUNG_MIEN_ID = :pDIA_PHUONG_ID)
                                OR (:pHINHTHUC = 1 AND :pPHANLOAI = 0 AND cs.IS_ACTIVE = 0)
                                
                                OR (:pHINHTHUC = 3 AND :pPHANLOAI IN(1,2) AND cs.COSO_ID = :pDIA_PHUONG_ID)
                                OR (:pHINHTHUC = 2 AND :pPHANLOAI IN(1,2) AND cs.COSO_ID = :pDIA_PHUONG_ID)
                                )
                             )tbl
                             GROUP BY tbl.KHO_ID,tbl.COSO_ID_CHA,tbl.COSO_ID,tbl.HINHTHUC, tbl.PHANLOAI, tbl.TENCOSO                             
                             ORDER BY tbl.HINHTHUC, tbl.TENCOSO
                             )
                             WHERE SO_NHAN > 0 OR SO_NHAP_TRA_LAI > 0 OR SO_XUAT_CAP_PHAT > 0 OR SO_XUAT_TRA_LAI > 0 OR SO_XUAT_SU_DUNG > 0 OR SO_XUAT_HUY > 0 OR SO_XUAT_KIEM_DINH > 0 ");
            lstSearchParam.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("pTU_NGAY", SearchParam.TU_NGAY));
            lstSearchParam.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("pTOI_NGAY", SearchParam.TOI_NGAY));
            lstSearchParam.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("pHINHTHUC", SearchParam.CAP));
            lstSearchParam.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("pPHANLOAI", SearchParam.PHAN_LOAI));
            // Unlike GetDanhSachVacxinTruyVanTheoLo1, the locality or facility id is taken from
            // SearchParam.DIA_PHUONG_ID, not from a separate argument.
            lstSearchParam.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("pDIA_PHUONG_ID", SearchParam.DIA_PHUONG_ID));

            // Columns map by name onto SoLieuLoVacXinBO, including PHAN_LOAI, CO_SO_CHA_ID and
            // SO_XUAT_KIEM_DINH, which the older total queries do not return.
            return context.Database.SqlQuery<SoLieuLoVacXinBO>(sqlCommand.ToString(), lstSearchParam.ToArray()).ToList();
        }
    }
}
