/*
 * Builds Oracle SQL for report form 03TTTCTE01 and runs it through Dapper's Query to return one
 * row per location. LayDuLieuBaoCao_03TTTCTE01_TiemDuocHuyenXa is self-contained: it uses CTEs and
 * adds a totals row. The other four methods share one pattern. They select all locations from
 * BuildQueryAllLocations_03TTTCTE01 and LEFT JOIN an aggregated DATA2 subquery on LocationId, so
 * locations without data still appear with 0. Their SELECT, FROM, WHERE, GROUP BY and ORDER BY
 * pieces come from shared helpers, so the order of the appends matters. PARENTID and COSO_ID are
 * bound after the SQL is built, using the same conditions in each method.
 */
using Business.Business;
using Business.CommonBusiness.BaoCao;
using Dapper;
using Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using Oracle.ManagedDataAccess.Client;
using static Business.CommonBusiness.ENums;


namespace Business.CommonBusiness
{
  public partial class BaoCaoBusiness : GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>
  {
    #region 03TTTCTE01_PHU_SO3
    /// <summary>
    /// Returns vaccination counts by vaccine and dose for each site in the selected scope, followed
    /// by one totals row. Site rows cover TU_NGAY..TOI_NGAY. The totals row covers the year-to-date
    /// ending at TOI_NGAY.
    /// </summary>
    public List<TCTEVXCBMoRongMau03TTTCTE01> LayDuLieuBaoCao_03TTTCTE01_TiemDuocHuyenXa(BaoCaoSearchBO SearchParam)
    {
      DynamicParameters parameters = new DynamicParameters();
      string whereCOSO_ID = "";

      // At CAP_ID 3 the scope is the active child sites of CO_SO_ID. At any other level it is the
      // single site CO_SO_ID. Both branches open the COSO_TEMP CTE without closing it, so that the
      // optional type filter can be appended.
      if (SearchParam.CAP_ID == 3)
      {
        // A child site with PHANLOAI 0 takes its display name from its active XA row; any other
        // site uses its own TENCOSO.
        whereCOSO_ID += @" COSO_TEMP AS
                          (SELECT cs.COSO_ID DIA_PHUONG_ID,
                            (
                            CASE
                              WHEN CS.PHANLOAI = 0
                              THEN
                                (SELECT TENXA FROM XA WHERE XA_ID = CS.XA_ID AND IS_ACTIVE = 0
                                )
                              ELSE CS.TENCOSO
                            END) TEN_DIA_PHUONG,
                            cs.PHANLOAI
                          FROM COSOTIEMCHUNG cs
                          WHERE cs.IS_ACTIVE = 0 
                          AND cs.COSO_ID_CHA = :CO_SO_ID ";
      }
      else
      {
        whereCOSO_ID += @" COSO_TEMP AS
                          (SELECT cs.COSO_ID DIA_PHUONG_ID,
                            CS.TENCOSO TEN_DIA_PHUONG,
                            cs.PHANLOAI
                          FROM COSOTIEMCHUNG cs
                          WHERE cs.IS_ACTIVE = 0 
                          AND cs.COSO_ID = :CO_SO_ID ";
      }


      // Bound in both branches, because each branch's text references :CO_SO_ID.
      parameters.Add("CO_SO_ID", SearchParam.CO_SO_ID);

      // Dapper expands the list into an Oracle IN list. An empty list adds no filter, so sites of
      // every PHANLOAI stay in scope.
      if(SearchParam.LST_LOAI_CO_SO.Count > 0)
      {
        whereCOSO_ID += " AND cs.PHANLOAI IN :P_LOAI_CO_SO ";
        parameters.Add("P_LOAI_CO_SO", SearchParam.LST_LOAI_CO_SO);
      }

      // Closes the COSO_TEMP parenthesis. It must come after the optional PHANLOAI filter, or that
      // filter would fall outside the CTE.
      whereCOSO_ID += ") ";

      // CS_DATA_TEMP LEFT JOINs COSO_TEMP to DATA_TEMP, so a site with no shots still gets a row
      // of zeros. The UNION ALL row uses DIA_PHUONG_ID 99999999999, PHANLOAI 100 and a null name.
      // Ordering by PHANLOAI puts it after every row whose PHANLOAI is below 100. Site rows are
      // then sorted with the Vietnamese collation.
      StringBuilder sql = new StringBuilder();
      // DATA_TEMP counts distinct LICH_SU_TIEM_ID per site and day, so each shot is counted once
      // per column. It only counts shots with TRANG_THAI_MUI_TIEM 2, on active, still-followed
      // children under 730 days old at injection. Its window starts on 1 January of TU_NGAY's
      // year, not on TU_NGAY, so the totals row can reuse it. The WHERE conditions on LST and DT
      // drop sites without matching shots from DATA_TEMP, and CS_DATA_TEMP restores them. BCG,
      // QUINVAXEM, BOPV, IPV and SOI are split by VACXIN_ID and THU_TU_MUI_TIEM. VGB is split by
      // the VGBSS_24H flag instead of the dose number.
      sql.AppendFormat(@"WITH {0},
                                      DATA_TEMP AS
                                      (SELECT CAP.DIA_PHUONG_ID DIA_PHUONG_ID,
                                        TRUNC(LST.NGAY_TIEM) NGAY_TIEM,
                                        COUNT( DISTINCT
                                        CASE
                                          WHEN LST.VACXIN_ID      = 2
                                          AND LST.THU_TU_MUI_TIEM = 1
                                          THEN LST.LICH_SU_TIEM_ID
                                          ELSE NULL
                                        END) BCG,
                                        COUNT( DISTINCT
                                        CASE
                                          WHEN LST.VACXIN_ID = 1
                                          AND LST.VGBSS_24H  = 0
                                          THEN LST.LICH_SU_TIEM_ID
                                          ELSE NULL
                                        END) VGB24,
                                        COUNT( DISTINCT
                                        CASE
                                          WHEN LST.VACXIN_ID = 1
                                          AND LST.VGBSS_24H  = 1
                                          THEN LST.LICH_SU_TIEM_ID
                                          ELSE NULL
                                        END) VGBS24,
                                        COUNT( DISTINCT
                                        CASE
                                          WHEN LST.VACXIN_ID      = 3
                                          AND LST.THU_TU_MUI_TIEM = 1
                                          THEN LST.LICH_SU_TIEM_ID
                                          ELSE NULL
                                        END) QUINVAXEM1,
                                        COUNT( DISTINCT
                                        CASE
                                          WHEN LST.VACXIN_ID      = 3
                                          AND LST.THU_TU_MUI_TIEM = 2
                                          THEN LST.LICH_SU_TIEM_ID
                                          ELSE NULL
                                        END) QUINVAXEM2,
                                        COUNT( DISTINCT
                                        CASE
                                          WHEN LST.VACXIN_ID      = 3
                                          AND LST.THU_TU_MUI_TIEM = 3
                                          THEN LST.LICH_SU_TIEM_ID
                                          ELSE NULL
                                        END) QUINVAXEM3,
                                        COUNT( DISTINCT
                                        CASE
                                          WHEN LST.VACXIN_ID      = 4
                                          AND LST.THU_TU_MUI_TIEM = 1
                                          THEN LST.LICH_SU_TIEM_ID
                                          ELSE NULL
                                        END) BOPV1,
                                        COUNT( DISTINCT
                                        CASE
                                          WHEN LST.VACXIN_ID      = 4
                                          AND LST.THU_TU_MUI_TIEM = 2
                                          THEN LST.LICH_SU_TIEM_ID
                                          ELSE NULL
                                        END) BOPV2,
                                        COUNT( DISTINCT
                                        CASE
                                          WHEN LST.VACXIN_ID      = 4
                                          AND LST.THU_TU_MUI_TIEM = 3
                                          THEN LST.LICH_SU_TIEM_ID
                                          ELSE NULL
                                        END) BOPV3,
                                        COUNT (DISTINCT
                                        CASE
                                          WHEN LST.VACXIN_ID      = 52
                                          AND LST.THU_TU_MUI_TIEM = 1
                                          THEN LST.LICH_SU_TIEM_ID
                                          ELSE NULL
                                        END) IPV,
                                        COUNT (DISTINCT
                                        CASE
                                          WHEN LST.VACXIN_ID      = 8
                                          AND LST.THU_TU_MUI_TIEM = 1
                                          THEN LST.LICH_SU_TIEM_ID
                                          ELSE NULL
                                        END) SOI,
                                        0 DPV
                                      FROM COSO_TEMP CAP
                                      LEFT JOIN LICH_SU_TIEM_2 LST 
                                      ON LST.CO_SO_ID = CAP.DIA_PHUONG_ID
                                      LEFT JOIN DOI_TUONG_2 DT
                                      ON LST.DOI_TUONG_ID                            = DT.DOI_TUONG_2_ID
                                      WHERE DT.IS_ACTIVE                             = 0
                                      AND LST.TRANG_THAI_MUI_TIEM                    = 2
                                      AND NVL(DT.NGUNG_THEO_DOI,0)                   = 0
                                      AND LST.IS_ACTIVE                              = 0
                                      AND TRUNC(LST.NGAY_TIEM)                      >= TRUNC(TO_DATE(:P_TUNGAY, 'DD/MM/RRRR'),'year')
                                      AND TRUNC(LST.NGAY_TIEM)                      <= TRUNC(TO_DATE(:P_TOINGAY, 'DD/MM/RRRR'))
                                      AND TRUNC(LST.NGAY_TIEM) - TRUNC(DT.NGAY_SINH) < 730
                                      GROUP BY CAP.DIA_PHUONG_ID,
                                        TRUNC(LST.NGAY_TIEM)
                                      ),
                                      CS_DATA_TEMP AS
                                      (SELECT T1.TEN_DIA_PHUONG,
                                        T1.DIA_PHUONG_ID,
                                        T1.PHANLOAI,
                                        0 SODT,
                                        NVL(SUM(T.BCG),0) BCG,
                                        NVL(SUM(T.VGB24),0) VGB24,
                                        NVL(SUM(T.VGBS24),0) VGBS24,
                                        NVL(SUM(T.QUINVAXEM1),0) QUINVAXEM1,
                                        NVL(SUM(T.QUINVAXEM2),0) QUINVAXEM2,
                                        NVL(SUM(T.QUINVAXEM3),0) QUINVAXEM3,
                                        NVL(SUM(T.BOPV1),0) BOPV1,
                                        NVL(SUM(T.BOPV2),0) BOPV2,
                                        NVL(SUM(T.BOPV3),0) BOPV3,
                                        NVL(SUM(T.IPV),0) IPV,
                                        NVL(SUM(T.SOI),0) SOI,
                                        0 DPV
                                      FROM COSO_TEMP T1
                                      LEFT JOIN DATA_TEMP T
                                      ON T1.DIA_PHUONG_ID = T.DIA_PHUONG_ID
                                      AND T.NGAY_TIEM    >= TRUNC(TO_DATE(:P_TUNGAY, 'DD/MM/RRRR'))
                                      GROUP BY T1.DIA_PHUONG_ID,
                                        T1.TEN_DIA_PHUONG,
                                        T1.PHANLOAI
                                      UNION ALL
                                      SELECT  NULL AS TEN_DIA_PHUONG,
                                        99999999999 DIA_PHUONG_ID,
                                        100 PHANLOAI,
                                        0 SODT,
                                        NVL(SUM(T.BCG),0) BCG,
                                        NVL(SUM(T.VGB24),0) VGB24,
                                        NVL(SUM(T.VGBS24),0) VGBS24,
                                        NVL(SUM(T.QUINVAXEM1),0) QUINVAXEM1,
                                        NVL(SUM(T.QUINVAXEM2),0) QUINVAXEM2,
                                        NVL(SUM(T.QUINVAXEM3),0) QUINVAXEM3,
                                        NVL(SUM(T.BOPV1),0) BOPV1,
                                        NVL(SUM(T.BOPV2),0) BOPV2,
                                        NVL(SUM(T.BOPV3),0) BOPV3,
                                        NVL(SUM(T.IPV),0) IPV,
                                        NVL(SUM(T.SOI),0) SOI,
                                        NVL(SUM(T.DPV),0) DPV
                                      FROM DATA_TEMP T
                                      WHERE NGAY_TIEM >= TRUNC(TO_DATE(:P_TOINGAY, 'DD/MM/RRRR'),'year')
                                      )
                                    SELECT TEN_DIA_PHUONG TEN_DIA_PHUONG,
                                      0 SO_TRE_DUOI_1_TUOI,
                                      BCG BCG,
                                      VGB24 VGBSS_TRUOC_24,
                                      VGBS24 VGBSS_SAU_24,
                                      QUINVAXEM1 QUINVAXEM1,
                                      QUINVAXEM2 QUINVAXEM2,
                                      QUINVAXEM3 QUINVAXEM3,
                                      BOPV1 BOPV1,
                                      BOPV2 BOPV2,
                                      BOPV3 BOPV3,
                                      IPV IPV,
                                      SOI SOI,
                                      0 SO_TRE_DUOC_BAO_VE_UVSS
                                    FROM  CS_DATA_TEMP A
                                    ORDER BY A.PHANLOAI, NLSSORT(A.TEN_DIA_PHUONG, 'NLS_SORT=vietnamese')", whereCOSO_ID);

      parameters.Add("P_NAM", SearchParam.YEAR);
      // Both dates are parsed with 'DD/MM/RRRR'. For TU_NGAY 15/03 and TOI_NGAY 31/03 of one year,
      // DATA_TEMP spans 01/01 to 31/03. Site rows sum only 15/03 to 31/03, while the totals row
      // sums 01/01 to 31/03.
      parameters.Add("P_TUNGAY", SearchParam.TU_NGAY);
      parameters.Add("P_TOINGAY", SearchParam.TOI_NGAY);

      // Columns map onto TCTEVXCBMoRongMau03TTTCTE01 by alias. SO_TRE_DUOI_1_TUOI and
      // SO_TRE_DUOC_BAO_VE_UVSS are always 0 here.
      return Query<TCTEVXCBMoRongMau03TTTCTE01>(sql.ToString(), parameters).ToList();
    }

    /// <summary>
    /// Counts, for each location, the children in the under-one cohort for SearchParam.YEAR. Every
    /// location from the location list gets a row, with 0 where it has no children.
    /// </summary>
    public List<BaoCaoSoDoiTuongBO> LayDuLieuBaoCao_03TTTCTE01_SoDoiTuong(BaoCaoSearchBO SearchParam)
    {
      DynamicParameters parameters = new DynamicParameters();

      // YEAR is written into the SQL text as the NAM column rather than bound. NVL2 turns the null
      // that the LEFT JOIN gives a location without data into 0.
      String sqlBaoCao = "SELECT AllLocation.TEN_DIA_PHUONG AS TEN_CO_SO, 0 AS BAO_CAO_ID,  0 AS XA_ID , 0 AS CO_SO_ID, " + SearchParam.YEAR + " AS NAM, NVL2(DATA2.SO_TRE_DUOI_1T,DATA2.SO_TRE_DUOI_1T,0) AS SO_TRE_DUOI_1T ";
      sqlBaoCao += " FROM (SELECT ";
      // The helper writes the location list and receives parameters by ref, so it can add its own
      // bind values before the later Add calls.
      sqlBaoCao += BuildQueryAllLocations_03TTTCTE01(SearchParam, ref parameters);
      sqlBaoCao += ") AllLocation ";

      //Lay du lieu bao cao 
      sqlBaoCao += " LEFT JOIN (SELECT ";
      // This fragment opens DATA2's select list. It must end ready for the SUM that follows and
      // must yield the LocationId column that the final ON clause joins on.
      sqlBaoCao += BuildQuerySelectLocationsForLichSuTiem_03TTTCTE01(SearchParam);
      // If YEAR is the current year, children born the year before are counted. For any other
      // YEAR, children born in YEAR itself are counted. For example, asking for the current year
      // counts births of the previous calendar year.
      sqlBaoCao += "  SUM (CASE WHEN EXTRACT (YEAR FROM sysdate) = :P_NAM1 AND EXTRACT (YEAR FROM sdt.NGAY_SINH) = :P_NAM2 - 1 THEN 1  WHEN EXTRACT (YEAR FROM sysdate) != :P_NAM3 AND EXTRACT (YEAR FROM sdt.NGAY_SINH) = :P_NAM4 THEN 1 ELSE 0 END) AS SO_TRE_DUOI_1T ";
      sqlBaoCao += " FROM DOI_TUONG_2 sdt ";
      // Adds the location tables to the FROM clause. The alias l used in the next condition comes
      // from this fragment.
      sqlBaoCao += BuildQueryFromLocationsForLichSuTiem_03TTTCTE01(SearchParam);
      sqlBaoCao += " WHERE l.IS_ACTIVE=" + (short)TrangThai.Active;
      sqlBaoCao += " AND NVL(sdt.NGUNG_THEO_DOI,0) = 0 AND sdt.IS_ACTIVE = " + (short)TrangThai.Active;
      // LOAI_SO_LIEU 1 matches children by their registered commune; any other value matches by
      // their CO_SO_ID. The text ends in "= " and is completed by the where-fragment appended
      // next.
      if (SearchParam.LOAI_SO_LIEU == 1)
        sqlBaoCao += " AND sdt.XA_DANG_KY_ID= ";
      else
        sqlBaoCao += " AND sdt.CO_SO_ID= ";

      sqlBaoCao += BuildQueryWhereLocationsForLichSuTiem_03TTTCTE01(SearchParam);
      // The GROUP BY and ORDER BY fragments must list the same location columns as the select
      // fragment, so that DATA2 has one row per LocationId.
      sqlBaoCao += "GROUP BY ";
      sqlBaoCao += BuildQueryGroupByAllLocations_03TTTCTE01(SearchParam);
      sqlBaoCao += BuildQueryOrderByLocationsForLichSuTiem_03TTTCTE01(SearchParam);
      // Joins the per-location aggregate back onto the full location list.
      sqlBaoCao += ") DATA2  ON DATA2.LocationId=AllLocation.LocationId ";


      if (SearchParam.CAP_ID > 0)
      {
        // PARENTID is bound at every level above 0, except when site-based data (LOAI_SO_LIEU 0)
        // is requested at level 4.
        if (SearchParam.LOAI_SO_LIEU != 0 || SearchParam.CAP_ID != 4)
        {
          parameters.Add("PARENTID", BuildQueryGetParentId(SearchParam));
        }
      }

      // COSO_ID is bound only for site-based data with a selected site (CO_SO_ID of 0 or more)
      // or at level 4, which must match when the helpers reference :COSO_ID.
      if (SearchParam.LOAI_SO_LIEU == 0 && (SearchParam.CO_SO_ID > -1 || SearchParam.CAP_ID == 4))
      {
        parameters.Add("COSO_ID", SearchParam.CO_SO_ID);
      }

      // Each year placeholder in the SQL has its own name, so each one needs its own value even
      // though all four hold YEAR.
      parameters.Add("P_NAM1", SearchParam.YEAR);
      parameters.Add("P_NAM2", SearchParam.YEAR);
      parameters.Add("P_NAM3", SearchParam.YEAR);
      parameters.Add("P_NAM4", SearchParam.YEAR);

      return Query<BaoCaoSoDoiTuongBO>(sqlBaoCao, parameters).ToList();
    }

    /// <summary>
    /// Counts, for each location, the children flagged TRE_DUOC_BAO_VE_UVSS who were born between
    /// TU_NGAY and TOI_NGAY. Every location from the location list gets a row, with 0 where no
    /// children match.
    /// </summary>
    public List<TCTEBVUVSS> LayDuLieuBaoCao_03TTTCTE01_BVUVSS(BaoCaoSearchBO SearchParam)
    {
      DynamicParameters parameters = new DynamicParameters();

      String sqlBaoCao = "SELECT AllLocation.TEN_DIA_PHUONG AS TEN_DIA_PHUONG,  NVL2(DATA2.SO_TRE_DUOC_BAO_VE_UVSS,DATA2.SO_TRE_DUOC_BAO_VE_UVSS,0) AS SO_TRE_DUOC_BAO_VE_UVSS  ";
      sqlBaoCao += "FROM (SELECT ";
      sqlBaoCao += BuildQueryAllLocations_03TTTCTE01(SearchParam, ref parameters);
      sqlBaoCao += ") AllLocation ";

      //Lay du lieu bao cao 
      sqlBaoCao += " LEFT JOIN (SELECT ";
      sqlBaoCao += BuildQuerySelectLocationsForLichSuTiem_03TTTCTE01(SearchParam);
      sqlBaoCao += " COUNT (dt.DOI_TUONG_2_ID) AS SO_TRE_DUOC_BAO_VE_UVSS ";
      sqlBaoCao += " FROM DOI_TUONG_2 dt  ";
      sqlBaoCao += BuildQueryFromLocationsForLichSuTiem_03TTTCTE01(SearchParam);
      sqlBaoCao += " WHERE dt.IS_ACTIVE=" + (short)TrangThai.Active;
      sqlBaoCao += " AND NVL(dt.NGUNG_THEO_DOI,0) = 0 ";
      sqlBaoCao += " AND dt.TRE_DUOC_BAO_VE_UVSS=1 ";
      // Both bounds are inclusive and are parsed with 'DD/MM/YYYY'. The birth date is truncated,
      // so a time of day on TOI_NGAY still matches.
      sqlBaoCao += " AND (TRUNC(dt.NGAY_SINH) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY') ) ";

      // The location column is chosen the same way as in the cohort query. The trailing "= " is
      // completed by the where-fragment.
      if (SearchParam.LOAI_SO_LIEU == 1)
        sqlBaoCao += " AND dt.XA_DANG_KY_ID= ";
      else
        sqlBaoCao += " AND dt.CO_SO_ID= ";

      sqlBaoCao += BuildQueryWhereLocationsForLichSuTiem_03TTTCTE01(SearchParam);
      sqlBaoCao += "GROUP BY ";
      sqlBaoCao += BuildQueryGroupByAllLocations_03TTTCTE01(SearchParam);
      sqlBaoCao += BuildQueryOrderByLocationsForLichSuTiem_03TTTCTE01(SearchParam);
      sqlBaoCao += ") DATA2  ON DATA2.LocationId=AllLocation.LocationId ";


      // Same PARENTID and COSO_ID binding rules as the other location-list queries, since the same
      // helpers produce the SQL text.
      if (SearchParam.CAP_ID > 0)
      {
        if (SearchParam.LOAI_SO_LIEU != 0 || SearchParam.CAP_ID != 4)
        {
          parameters.Add("PARENTID", BuildQueryGetParentId(SearchParam));
        }
      }

      if (SearchParam.LOAI_SO_LIEU == 0 && (SearchParam.CO_SO_ID > -1 || SearchParam.CAP_ID == 4))
      {
        parameters.Add("COSO_ID", SearchParam.CO_SO_ID);
      }

      // Named to match :TU_NGAY and :TOI_NGAY in the birth-date filter.
      parameters.Add("TU_NGAY", SearchParam.TU_NGAY);
      parameters.Add("TOI_NGAY", SearchParam.TOI_NGAY);

      return Query<TCTEBVUVSS>(sqlBaoCao, parameters).ToList();
    }

    /// <summary>
    /// Cumulative version of the protected-child count. It counts flagged children born from 1
    /// January of YEAR up to TOI_NGAY, ignoring TU_NGAY.
    /// </summary>
    public List<TCTEBVUVSS> LayDuLieuBaoCao_03TTTCTE01_BVUVSS_CongDonByDiaPhuong(BaoCaoSearchBO SearchParam)
    {
      DynamicParameters parameters = new DynamicParameters();

      String sqlBaoCao = "SELECT AllLocation.TEN_DIA_PHUONG AS TEN_DIA_PHUONG,  NVL2(DATA2.SO_TRE_DUOC_BAO_VE_UVSS,DATA2.SO_TRE_DUOC_BAO_VE_UVSS,0) AS SO_TRE_DUOC_BAO_VE_UVSS ";
      sqlBaoCao += "FROM (SELECT ";
      sqlBaoCao += BuildQueryAllLocations_03TTTCTE01(SearchParam, ref parameters);
      sqlBaoCao += ") AllLocation ";

      //Lay du lieu bao cao 
      sqlBaoCao += " LEFT JOIN (SELECT ";
      sqlBaoCao += BuildQuerySelectLocationsForLichSuTiem_03TTTCTE01(SearchParam);
      sqlBaoCao += " COUNT (dt.DOI_TUONG_2_ID) AS SO_TRE_DUOC_BAO_VE_UVSS ";
      sqlBaoCao += " FROM DOI_TUONG_2 dt  ";
      sqlBaoCao += BuildQueryFromLocationsForLichSuTiem_03TTTCTE01(SearchParam);
      sqlBaoCao += " WHERE dt.IS_ACTIVE=" + (short)TrangThai.Active;
      sqlBaoCao += "  AND NVL(dt.NGUNG_THEO_DOI,0) = 0 ";
      sqlBaoCao += " AND dt.TRE_DUOC_BAO_VE_UVSS=1 ";
      // Compares only the birth year. With YEAR set to a given year and TOI_NGAY 30/06 of that
      // year, births from 01/01 to 30/06 are counted.
      sqlBaoCao += " AND EXTRACT(year FROM DT.NGAY_SINH) >=:YEAR ";
      sqlBaoCao += " AND TRUNC(dt.NGAY_SINH) <=  TO_DATE(:TOI_NGAY,'DD/MM/YYYY') ";

      if (SearchParam.LOAI_SO_LIEU == 1)
        sqlBaoCao += " AND dt.XA_DANG_KY_ID= ";
      else
        sqlBaoCao += " AND dt.CO_SO_ID= ";

      sqlBaoCao += BuildQueryWhereLocationsForLichSuTiem_03TTTCTE01(SearchParam);
      sqlBaoCao += "GROUP BY ";
      sqlBaoCao += BuildQueryGroupByAllLocations_03TTTCTE01(SearchParam);
      sqlBaoCao += BuildQueryOrderByLocationsForLichSuTiem_03TTTCTE01(SearchParam);
      sqlBaoCao += ") DATA2  ON DATA2.LocationId=AllLocation.LocationId ";


      // Same binding rules as the sibling methods. YEAR and TOI_NGAY are added below for the
      // birth-date filter.
      if (SearchParam.CAP_ID > 0)
      {
        if (SearchParam.LOAI_SO_LIEU != 0 || SearchParam.CAP_ID != 4)
        {
          parameters.Add("PARENTID", BuildQueryGetParentId(SearchParam));
        }
      }

      if (SearchParam.LOAI_SO_LIEU == 0 && (SearchParam.CO_SO_ID > -1 || SearchParam.CAP_ID == 4))
      {
        parameters.Add("COSO_ID", SearchParam.CO_SO_ID);
      }

      parameters.Add("YEAR", SearchParam.YEAR);
      parameters.Add("TOI_NGAY", SearchParam.TOI_NGAY);

      return Query<TCTEBVUVSS>(sqlBaoCao, parameters).ToList();
    }

    /// <summary>
    /// Returns vaccination counts per location for shots given between TU_NGAY and TOI_NGAY. The
    /// count columns come from the two BuildQuerySelectData03TTTCTE01 helpers.
    /// </summary>
    public List<TCTEVXCBMoRongMau03TTTCTE01> LayDuLieuBaoCao_03TTTCTE01(BaoCaoSearchBO SearchParam)
    {
      DynamicParameters parameters = new DynamicParameters();

      // These four columns are always 0 in this result.
      String sqlBaoCao = "SELECT AllLocation.TEN_DIA_PHUONG AS TEN_DIA_PHUONG, 0 AS SO_TRE_DUOI_1_TUOI,  0 AS SO_TCDD , 0 AS SO_TIEM_DU_8MUI, 0 AS SO_TRE_DUOC_BAO_VE_UVSS , ";
      // The outer column list must match the aliases that the FromTable fragment produces inside
      // DATA2.
      sqlBaoCao += BuildQuerySelectData03TTTCTE01FromJoin();
      sqlBaoCao += "FROM (SELECT ";
      sqlBaoCao += BuildQueryAllLocations_03TTTCTE01(SearchParam, ref parameters);
      sqlBaoCao += ") AllLocation ";

      //Lay du lieu bao cao 
      sqlBaoCao += " LEFT JOIN (SELECT ";
      sqlBaoCao += BuildQuerySelectLocationsForLichSuTiem_03TTTCTE01(SearchParam);
      sqlBaoCao += BuildQuerySelectData03TTTCTE01FromTable();
      // Comma joins with their join conditions in the WHERE clause. Each shot can have several
      // LICH_SU_TIEM_KHANG_NGUYEN rows, so a shot can appear more than once before aggregation.
      sqlBaoCao += " FROM DOI_TUONG_2 dt, LICH_SU_TIEM_2 lst, LICH_SU_TIEM_KHANG_NGUYEN kn ";
      sqlBaoCao += BuildQueryFromLocationsForLichSuTiem_03TTTCTE01(SearchParam);
      sqlBaoCao += " WHERE dt.IS_ACTIVE=" + (short)TrangThai.Active;
      sqlBaoCao += " AND l.IS_ACTIVE=" + (short)TrangThai.Active;
      sqlBaoCao += "  AND lst.IS_ACTIVE=" + (short)TrangThai.Active;
      // Only shots with TRANG_THAI_MUI_TIEM 2 are counted, the same status TiemDuocHuyenXa uses.
      sqlBaoCao += "  AND lst.TRANG_THAI_MUI_TIEM = 2";
      sqlBaoCao += " AND dt.DOI_TUONG_2_ID=lst.DOI_TUONG_ID";
      sqlBaoCao += " AND NVL(dt.NGUNG_THEO_DOI,0) = 0 ";
      sqlBaoCao += " AND lst.NGAY_TIEM IS NOT NULL ";
      sqlBaoCao += " AND lst.LICH_SU_TIEM_ID=kn.LICH_SU_TIEM_ID";
      sqlBaoCao += " AND  (TRUNC(lst.NGAY_TIEM) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY') ) ";
      // The age limit is inclusive, so a shot on day 730 of life still counts. TiemDuocHuyenXa
      // uses a strict < 730.
      sqlBaoCao += " AND TRUNC(lst.NGAY_TIEM) - TRUNC(dt.NGAY_SINH)  <= 365 * 2 ";

      // Site-based data here matches on the site that gave the shot (lst.CO_SO_ID), not the
      // child's site. LOAI_SO_LIEU 1 still uses the child's registered commune.
      if (SearchParam.LOAI_SO_LIEU == 1)
        sqlBaoCao += " AND dt.XA_DANG_KY_ID= ";
      else
        sqlBaoCao += " AND lst.CO_SO_ID= ";

      sqlBaoCao += BuildQueryWhereLocationsForLichSuTiem_03TTTCTE01(SearchParam);
      sqlBaoCao += "GROUP BY ";
      sqlBaoCao += BuildQueryGroupByAllLocations_03TTTCTE01(SearchParam);
      sqlBaoCao += BuildQueryOrderByLocationsForLichSuTiem_03TTTCTE01(SearchParam);
      sqlBaoCao += ") DATA2  ON DATA2.LocationId=AllLocation.LocationId ";


      // Same PARENTID and COSO_ID binding rules as the other location-list queries.
      if (SearchParam.CAP_ID > 0)
      {
        if (SearchParam.LOAI_SO_LIEU != 0 || SearchParam.CAP_ID != 4)
        {
          parameters.Add("PARENTID", BuildQueryGetParentId(SearchParam));
        }
      }

      if (SearchParam.LOAI_SO_LIEU == 0 && (SearchParam.CO_SO_ID > -1 || SearchParam.CAP_ID == 4))
      {
        parameters.Add("COSO_ID", SearchParam.CO_SO_ID);
      }

      // Parsed with 'DD/MM/YYYY'. Because NGAY_TIEM is truncated, shots at any time on TOI_NGAY
      // are included.
      parameters.Add("TU_NGAY", SearchParam.TU_NGAY);
      parameters.Add("TOI_NGAY", SearchParam.TOI_NGAY);

      // Rows come back in the order of the outer query; no ORDER BY is appended after the join.
      return Query<TCTEVXCBMoRongMau03TTTCTE01>(sqlBaoCao, parameters).ToList();
    }
    #endregion 03TTTCTE01_PHU_SO3
  }
}
