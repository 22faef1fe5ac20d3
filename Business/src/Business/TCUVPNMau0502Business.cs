/*
 * Builds Oracle report queries, runs them through Dapper and reshapes the rows for report 0502.
 * GetSoLieuBaoCao0205 and its CongDon variant pass work to GetSoLieuBaoCaoTiemChungUonVanPhuNu.
 * That method builds a WITH query whose COSO_TEMPT body comes from BuildQueryAllLocationsTHQLDTCS,
 * and both methods add bind values to the same DynamicParameters.
 * LayDoiTuongPhuNuTiemVacXinUonVanTheoTuanThai_BC0502 returns rows per person and spreads each
 * person's So_Mui_Uv records into numbered date, status and week slots; the weeks come from
 * LaySoTuanNgayTiemNgayMangThai2. Each public entry point has a twin that takes a TCMR_TYPE and
 * runs on its NIIS_VALUE connection string instead of the configured DapperContext one. Every
 * query opens and disposes its own connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.OleDb;
using System.Data;

using System.ServiceModel;
using log4net;
using Model.TCMR;
using System.DirectoryServices.Protocols;
using Newtonsoft.Json;
using Oracle.ManagedDataAccess.Client;
using Dapper;
using System.Configuration;
using Business.CommonBusiness;
using Business.CommonBusiness.BaoCao;
using System.Globalization;
using ModelTCMR = Model.TCMR;

namespace Business.Business
{
    /// <summary>
    /// Has no fields, so no state is carried between calls. The search objects passed in are
    /// changed, though: the report methods overwrite NAM and the CongDon methods overwrite
    /// ThucHienTuNgay, and a caller that reuses the object sees those values.
    /// </summary>
    public class TCUVPNMau0502Business
    {
        /// <summary>
        /// Reads the DapperContext entry from the application config. If that name is missing,
        /// ConnectionStrings returns null and reading ConnectionString throws.
        /// </summary>
        public IDbConnection GetDbConnection()
        {
            // The connection is returned unopened; Query opens it.
            return new OracleConnection(ConfigurationManager.ConnectionStrings["DapperContext"].ConnectionString);
        }
        /// <summary>
        /// Used through the Query overload that takes a connection string, which the TCMR_TYPE
        /// methods feed with cnn.NIIS_VALUE.
        /// </summary>
        public IDbConnection GetDbConnection(string connectionString)
        {
            return new OracleConnection(connectionString);
        }

        /// <summary>
        /// Runs one SQL statement on a new connection made from the DapperContext setting, then
        /// closes it. With the default buffered = true, Dapper has already read every row into
        /// memory before Close, so the returned sequence can still be enumerated after the using
        /// block disposes the connection.
        /// </summary>
        public IEnumerable<K> Query<K>(string query,
         object param = null, IDbTransaction transaction = null,
         bool buffered = true, int? commandTimeout = null,
         CommandType? commandType = CommandType.Text)
        {
            using (IDbConnection dbConnection = GetDbConnection())
            {
                dbConnection.Open();
                // Dapper maps each result column to the property of K with the same name, which is
                // why the SQL aliases columns to match the result types.
                var result = dbConnection.Query<K>(query, param, transaction, buffered, commandTimeout, commandType);
                dbConnection.Close();
                return result;
            }
        }

        /// <summary>
        /// Same as the overload above, but on the given connection string. The connection string is
        /// the second positional parameter, so callers pass the DynamicParameters by name (param:
        /// p) to keep them from landing in connectionStr.
        /// </summary>
        public IEnumerable<K> Query<K>(string query,string connectionStr,
         object param = null, IDbTransaction transaction = null,
         bool buffered = true, int? commandTimeout = null,
         CommandType? commandType = CommandType.Text)
        {
            using (IDbConnection dbConnection = GetDbConnection(connectionStr))
            {
                dbConnection.Open();
                // With buffered left true, the rows are materialised here, before the connection
                // is closed.
                var result = dbConnection.Query<K>(query, param, transaction, buffered, commandTimeout, commandType);
                dbConnection.Close();
                return result;
            }
        }
        #region "BC_0502 - Tiêm chủng uốn ván phụ nữ"
        /// <summary>
        /// Returns the body of the COSO_TEMPT block, chosen by scope, and adds the matching bind
        /// value to p. A CO_SO_ID above 0 wins over CAP_ID. Otherwise CAP_ID 0, 1, 2 or 3 selects
        /// national, VUNG_MIEN_ID, TINH_ID or HUYEN_ID scope, and each of the last three needs its
        /// id to be above 0. Every branch outputs LocationId, dpID and TEN_DIA_PHUONG, which the
        /// caller joins and groups on, and also PHANLOAI and HINHTHUC, which the caller's EXISTS
        /// filter reads.
        /// </summary>
        private string BuildQueryAllLocationsTHQLDTCS(TCUVPN0502SearchBO SearchParam, DynamicParameters p)
        {
            // Stays empty when no branch matches, for example CAP_ID 2 with TINH_ID 0. The WITH
            // block then has no body, Oracle rejects the statement, and the caller's catch returns
            // an empty list.
            string query = "";
            // A CO_SO_ID of 0 means no single facility was chosen. A negative value matches
            // neither this branch nor the later one.
            if (SearchParam.CO_SO_ID == 0)
            {
                // Starts from TINH so that every active province gives a row even when it has no
                // matching COSOTIEMCHUNG row. Such rows carry a null LocationId, join nothing
                // later, and come out with all sums at zero.
                if (SearchParam.CAP_ID == 0)
                {
                    query += @"select cs.COSO_ID as LocationId, t.tinh_id as dpID, cs.TENCOSO, t.TENTINH  as TEN_DIA_PHUONG, cs.HINHTHUC, cs.PHANLOAI
                            FROM TINH t
                            left join (select  TENCOSO, COSO_ID, HINHTHUC,PHANLOAI, TINH_ID from COSOTIEMCHUNG 
                            where  is_active = 0 and phanloai = 2
                             ) cs  
                            on t.TINH_ID = cs.TINH_ID 
                            where t.is_active = 0 ";
                }
                else if (SearchParam.CAP_ID == 1 && SearchParam.VUNG_MIEN_ID > 0)
                {
                    // Same shape as the national branch. The region id limits both the joined
                    // facility subquery and TINH.VUNG_MIEN.
                    query += @"select cs.COSO_ID as LocationId, t.tinh_id as dpID, cs.TENCOSO, t.TENTINH  as TEN_DIA_PHUONG,  cs.HINHTHUC , cs.PHANLOAI
                            FROM TINH t
                            left join (select  TENCOSO, COSO_ID, HINHTHUC,PHANLOAI, TINH_ID from COSOTIEMCHUNG 
                            where vung_mien_id = :p_Vung_Mien_Id and is_active = 0  and phanloai = 2
                             ) cs  
                            on t.TINH_ID = cs.TINH_ID 
                            where t.is_active = 0  AND VUNG_MIEN = :p_Vung_Mien_Id";
                    // One parameter supplies both :p_Vung_Mien_Id markers in the text above.
                    p.Add("p_Vung_Mien_Id", SearchParam.VUNG_MIEN_ID);
                }
                else if (SearchParam.CAP_ID == 2 && SearchParam.TINH_ID > 0)
                {
                    // Province scope has two halves. The first lists HINHTHUC 2 facilities under
                    // their own name, with their huyen_id as dpID. The second lists every active
                    // facility without XA_ID under its HUYEN name, and applies no PHANLOAI test.
                    // UNION removes only rows that match in every column, so a facility in both
                    // halves stays twice under different TEN_DIA_PHUONG values and the outer GROUP
                    // BY keeps those as separate rows.
                    query += @"select cs.COSO_ID AS LocationId, cs.huyen_id as dpID, cs.TENCOSO AS TEN_DIA_PHUONG , cs.tencoso  as tenBV, cs.phanloai, cs.hinhthuc
                            FROM COSOTIEMCHUNG cs
                            WHERE cs.IS_ACTIVE= 0 AND cs.PHANLOAI = 2 AND cs.HINHTHUC = 2 
                            AND cs.TINH_ID = :p_Tinh_Id and cs.XA_ID is null 
                            union 
                            select  cs.LocationId, h.huyen_id as dpID, h.tenhuyen as TEN_DIA_PHUONG ,   cs.tencoso  as tenBV, cs.phanloai, cs.hinhthuc
                            from HUYEN h
                            join  (  select COSO_ID AS LocationId, tinh_id, huyen_id, tencoso ,phanloai, hinhthuc
                            FROM COSOTIEMCHUNG  
                            WHERE   IS_ACTIVE= 0  AND TINH_ID = :p_Tinh_Id and XA_ID is null  )
                            cs on cs.huyen_id = h.huyen_id
                             ";
                    // Bound once and read by both halves of the union.
                    p.Add("p_Tinh_Id", SearchParam.TINH_ID);
                }
                else if (SearchParam.CAP_ID == 3 && SearchParam.HUYEN_ID > 0)
                {
                    // District scope gives each HINHTHUC 3 facility of the district its own row.
                    // Its COSO_ID serves as dpID, so the final ORDER BY sorts by facility id.
                    query += @" select cs.COSO_ID AS LocationId,  cs.COSO_ID AS dpID, cs.TENCOSO AS TEN_DIA_PHUONG, cs.tencoso as tenBV, cs.phanloai, cs.hinhthuc
                            FROM COSOTIEMCHUNG cs 
                            WHERE cs.IS_ACTIVE= 0 AND cs.PHANLOAI = 2 AND  cs.HINHTHUC = 3 AND cs.HUYEN_ID= :p_Huyen_Id";
                    p.Add("p_Huyen_Id", SearchParam.HUYEN_ID);

                }
            }
            else if (SearchParam.CO_SO_ID > 0)
            {
                // A single facility gives one row, with its own id as both LocationId and dpID.
                // CAP_ID and the region, province and district ids are not read on this path.
                query += @"select cs.COSO_ID AS LocationId, cs.COSO_ID as dpID, cs.TENCOSO AS TEN_DIA_PHUONG, cs.tencoso as tenBV, cs.phanloai, cs.hinhthuc
                       FROM COSOTIEMCHUNG cs WHERE cs.IS_ACTIVE= 0 AND cs.PHANLOAI = 2 AND cs.coso_id = :p_Co_So_Id";
                p.Add("p_Co_So_Id", SearchParam.CO_SO_ID);
            }
            // Also used verbatim by both report overloads, so a change to the output columns
            // affects both.
            return query;
        }



        /// <summary>
        /// Runs the report on the default connection. The callee already turns failures into an
        /// empty list, so the null check here only keeps the non-null return.
        /// </summary>
        public List<TCUVPNMau0502KetQuaBO> GetSoLieuBaoCao0205(TCUVPN0502SearchBO SearchParam)
        {
            // SearchParam is passed through as is; the callee overwrites its NAM.
            var result = GetSoLieuBaoCaoTiemChungUonVanPhuNu( SearchParam);
            if (result != null)
            {
                return result;
            }
            return new List<TCUVPNMau0502KetQuaBO>();
        }
        /// <summary>
        /// Same as the method above, but on the connection string held in cnn.NIIS_VALUE.
        /// </summary>
        public List<TCUVPNMau0502KetQuaBO> GetSoLieuBaoCao0205(Model.TCMR.TCMR_TYPE cnn, TCUVPN0502SearchBO SearchParam)
        {
            var result = GetSoLieuBaoCaoTiemChungUonVanPhuNu(cnn, SearchParam);
            if (result != null)
            {
                return result;
            }
            return new List<TCUVPNMau0502KetQuaBO>();
        }


        /// <summary>
        /// Cumulative variant. It sets the execution start to January 1 of NAM, or of the current
        /// year when NAM is 0 or less, then runs the same report, so PNUV counts from the start of
        /// the year up to ThucHienToiNgay.
        /// </summary>
        public List<TCUVPNMau0502KetQuaBO> GetSoLieuBaoCao0205CongDon(TCUVPN0502SearchBO SearchParam)
        {
            // A NAM of 0 or less keeps the current year.
            var Year = DateTime.Now.Year;
            if (SearchParam.NAM > 0)
            {
                Year = Convert.ToInt32(SearchParam.NAM);
            }
            // ToShortDateString follows the current culture, while the SQL parses this value with
            // 'DD/MM/YYYY'. The two agree only when the culture's short date pattern is
            // day/month/year. This line also overwrites the caller's ThucHienTuNgay.
            SearchParam.ThucHienTuNgay =new DateTime(Year, 1, 1).ToShortDateString();
            // ThucHienToiNgay is left as the caller set it; the report still needs it to be
            // non-empty.
            var result = GetSoLieuBaoCaoTiemChungUonVanPhuNu(SearchParam);
            if (result != null)
            {
                return result;
            }
            return new List<TCUVPNMau0502KetQuaBO>();
        }
        /// <summary>
        /// TCMR_TYPE twin of the cumulative method. It also writes ThucHienTuNgay on the object
        /// passed in.
        /// </summary>
        public List<TCUVPNMau0502KetQuaBO> GetSoLieuBaoCao0205CongDon(Model.TCMR.TCMR_TYPE cnn, TCUVPN0502SearchBO SearchParam)
        {
            var Year = DateTime.Now.Year;
            if (SearchParam.NAM > 0)
            {
                Year = Convert.ToInt32(SearchParam.NAM);
            }
            // Same culture dependency as in the other CongDon overload.
            SearchParam.ThucHienTuNgay = new DateTime(Year, 1, 1).ToShortDateString();
            var result = GetSoLieuBaoCaoTiemChungUonVanPhuNu(cnn, SearchParam);
            if (result != null)
            {
                return result;
            }
            return new List<TCUVPNMau0502KetQuaBO>();
        }

        /// <summary>
        /// Builds the report with one summed row per dpID and TEN_DIA_PHUONG. SDT keeps So_Mui_Uv
        /// rows with TRANG_THAI_MUI_TIEM 2, Gioi_Tinh 1 and at least one active Lich_Su_Mang_Thai
        /// row, given at in-scope facilities since the start of the year. From SDT, DEM counts
        /// distinct people aged 15 to 35 per facility, PNUV counts rows per So_Mui_Uv value in the
        /// ThucHien window, and PUST counts distinct follow-ups per reaction parent. These are
        /// left-joined onto COSO_TEMPT and summed. Any exception returns an empty list.
        /// </summary>
        public List<TCUVPNMau0502KetQuaBO> GetSoLieuBaoCaoTiemChungUonVanPhuNu(TCUVPN0502SearchBO SearchParam)
        {
            try
            {

                // Filled in two places: by this method, and by BuildQueryAllLocationsTHQLDTCS
                // while the query string is built.
                var p = new DynamicParameters();
                string queryAndWithCondition = "";
                string queryAndWithConditionCoSoTemp = "";
                // year is taken from NAM as passed in, before NAM is replaced below. It sets only
                // the SDT start date.
                int year = DateTime.Now.Year;
                if (SearchParam.NAM > 0)
                {
                    year = Convert.ToInt32(SearchParam.NAM);
                }
                // TOI_NGAY must be non-null and have at least three '/'-separated parts. Otherwise
                // Split or ElementAt(2) throws and the catch returns an empty list.
                string[] NAM_To_Ngay = SearchParam.TOI_NGAY.Split('/');
                // NAM is overwritten with the third part of TOI_NGAY; for example, a
                // day/month/year value ending in /2021 gives 2021. That value, bound as p_NAM,
                // drives the age test in DEM, while the SDT window keeps the earlier year.
                SearchParam.NAM = NAM_To_Ngay.Count() > 0 || NAM_To_Ngay != null ? Convert.ToInt32(NAM_To_Ngay.ElementAt(2)) : DateTime.Now.Year;
                // Both SDT bounds come from ToShortDateString and are parsed in SQL as
                // 'DD/MM/YYYY'. SDT therefore covers January 1 of year through today, and the + 1
                // day bound includes all of today.
                string Tu_Ngay_Dau_Nam = new DateTime(year, 1, 1).ToShortDateString();
                string Den_Ngay_Hien_Tai = DateTime.Now.ToShortDateString();

                p.Add("p_Tu_Ngay_Dau_Nam", Tu_Ngay_Dau_Nam);
                p.Add("p_Den_Ngay_Hien_Tai", Den_Ngay_Hien_Tai);

                // The type filter built here is spliced into SDT's EXISTS on COSO_TEMPT and tests
                // the PHANLOAI and HINHTHUC columns output by the scope query. When a facility is
                // chosen, no extra filter is added.
                if (SearchParam.CO_SO_ID == 0)
                {
                    // Narrower scopes admit fewer HINHTHUC values: 0 to 3 nationally, 1 to 3 by
                    // region, 2 and 3 by province, and only 3 by district.
                    if (SearchParam.CAP_ID == 0)
                    {
                        queryAndWithConditionCoSoTemp += @" and PHANLOAI = 2 and HINHTHUC in (0,1,2,3) ";
                    }
                    else if (SearchParam.CAP_ID == 1 && SearchParam.VUNG_MIEN_ID > 0)
                    {
                        queryAndWithConditionCoSoTemp += " and PHANLOAI = 2 and HINHTHUC in (1,2,3)";
                    }
                    else if (SearchParam.CAP_ID == 2 && SearchParam.TINH_ID > 0)
                    {
                        queryAndWithConditionCoSoTemp += @" and PHANLOAI = 2 AND HINHTHUC in (2, 3) ";
                    }
                    else if (SearchParam.CAP_ID == 3 && SearchParam.HUYEN_ID > 0)
                    {
                        queryAndWithConditionCoSoTemp += @" and PHANLOAI = 2 AND HINHTHUC = 3 ";
                    }
                }

                // With LoaiNgaySinh 1, TU_NGAY and TOI_NGAY also bound the birth date, inclusive
                // at both ends because of the + 1 day bound. This filter is appended only to PNUV,
                // so DEM and PUST still count people outside that birth range.
                if (SearchParam.LoaiNgaySinh == 1)
                {
                    if (!string.IsNullOrEmpty(SearchParam.TU_NGAY))
                    {
                        // The filter refers to the uv alias, so it only works inside PNUV, where
                        // SDT is aliased uv.
                        queryAndWithCondition += " and uv.ngay_sinh >= to_date(:ngaySinhTuNgay, 'dd/mm/yyyy') ";
                        p.Add("ngaySinhTuNgay", SearchParam.TU_NGAY);
                    }
                    if (!string.IsNullOrEmpty(SearchParam.TOI_NGAY))
                    {
                        queryAndWithCondition += " AND uv.ngay_sinh < (To_Date(:ngaySinhToiNgay, 'DD/MM/YYYY') + INTERVAL '1' DAY )";
                        p.Add("ngaySinhToiNgay", SearchParam.TOI_NGAY);
                    }
                }
                // PNUV and PUST always reference :p_Thuc_Hien_Tu_Ngay and :p_Thuc_Hien_Toi_Ngay.
                // If either value is empty, its marker has no parameter and the statement fails
                // into the empty-list catch.
                if (!string.IsNullOrEmpty(SearchParam.ThucHienTuNgay))
                {
                    p.Add("p_Thuc_Hien_Tu_Ngay", SearchParam.ThucHienTuNgay);
                }
                // p_NAM is added only inside this branch, yet DEM always uses :p_Nam, so
                // ThucHienToiNgay is required for the age count as well.
                if (!string.IsNullOrEmpty(SearchParam.ThucHienToiNgay))
                {
                    p.Add("p_Thuc_Hien_Toi_Ngay", SearchParam.ThucHienToiNgay);
                    p.Add("p_NAM", SearchParam.NAM);
                }

                // BuildQueryAllLocationsTHQLDTCS runs during this concatenation and adds its scope
                // parameter to p, so p is complete only after this line. Values reach the SQL as
                // bind parameters; the spliced strings are fixed fragments chosen above.
                string query = @"WITH COSO_TEMPT AS (" + BuildQueryAllLocationsTHQLDTCS(SearchParam, p) + @"
                  ),
              -- tính số DT là nữ đang mang thai hoặc đang trong độ tuổi sinh đẻ             
           SDT as (       
                  SELECT dt.Doi_Tuong_2_Id,
                lst.Co_So_Id,
                lst.Ke_Hoach_Tiem_Id,
                lst.So_Mui_Uv,
                dt.Ngay_sinh,
                lst.Ngay_Tiem
              FROM Lich_Su_Tiem_2 lst
              JOIN Doi_Tuong_2 dt
              ON lst.Doi_Tuong_Id = dt.Doi_Tuong_2_Id
              AND  EXISTS
                                            (SELECT 1 FROM COSO_TEMPT  where LocationId = lst.co_so_id 
                                              " + queryAndWithConditionCoSoTemp + @" --Trường hợp Chọn Tỉnh thì phải thêm điều kiện lấy những bệnh viện thuộc những huyện của Tỉnh đó quản lý
                                            )
            AND EXISTS (SELECT 1 FROM Lich_Su_Mang_Thai lsmt WHERE dt.Doi_Tuong_2_Id       = lsmt.Doi_Tuong_Id
            AND lsmt.Is_Active           = 0)
              AND dt.Gioi_Tinh           = 1
              WHERE dt.Is_Active         = 0
              AND dt.Gioi_Tinh           = 1
              AND lst.Is_Active           = 0
              AND lst.So_Mui_Uv          IS NOT NULL
              AND lst.TRANG_THAI_MUI_TIEM = 2
              AND (lst.Ngay_Tiem) >= To_Date(:p_Tu_Ngay_Dau_Nam, 'DD/MM/YYYY')
              AND (lst.Ngay_Tiem)  < To_Date(:p_Den_Ngay_Hien_Tai, 'DD/MM/YYYY')+ INTERVAL '1' DAY
                 ) ,
                 --Đếm số đối tượng có độ tuổi 15-35
                    DEM as (
                    select distinct co_so_id,  count(DISTINCT doi_tuong_2_id)  as cn 
                    from SDT 
                    where :p_Nam - Extract(YEAR FROM SDT.Ngay_Sinh) BETWEEN 15 AND 35 
                    group by  co_so_id) , 
                 -- Thống kê số mũi tiêm của Phụ nữ tiêm uốn ván
            PNUV as (       SELECT uv.co_so_id ,
                              sum( case when uv.So_Mui_Uv =1 then 1 else 0 end ) UV1,
                              sum( case when uv.So_Mui_Uv =2 then 1 else 0 end ) UV2,
                              sum( case when uv.So_Mui_Uv =3 then 1 else 0 end ) UV3,
                              sum( case when uv.So_Mui_Uv =4 then 1 else 0 end ) UV4,
                              sum( case when uv.So_Mui_Uv =5 then 1 else 0 end ) UV5,
                              sum( case when uv.So_Mui_Uv  >= 5 then 1 else 0 end ) UV5plus
                              FROM SDT uv
                              where uv.Ngay_Tiem >=  To_Date(:p_Thuc_Hien_Tu_Ngay, 'DD/MM/YYYY') and uv.Ngay_Tiem <  To_Date(:p_Thuc_Hien_Toi_Ngay, 'DD/MM/YYYY')+ INTERVAL '1' DAY
                            " + queryAndWithCondition + @"
                              group by  uv.co_so_id
                          ),
                 -- Thống kê Phản ứng sau tiêm của phụ nữ
            PUST as (
                  select l.co_so_id,
                  COUNT(DISTINCT
                    CASE
                      WHEN pu.Phan_Ung_Cha_Id = 2
                      THEN St.Theo_Doi_Sau_Tiem_Id
                      ELSE NULL
                    END) pu_nhe,
                    COUNT(DISTINCT
                    CASE
                      WHEN pu.Phan_Ung_Cha_Id = 3
                      THEN St.Theo_Doi_Sau_Tiem_Id
                      ELSE NULL
                    END) Pu_Nang 
                  
                  FROM  SDT l
                  LEFT JOIN Theo_Doi_Sau_Tiem St
                  ON l.Ke_Hoach_Tiem_Id = St.Ke_Hoach_Tiem_Id
                  AND l.Doi_Tuong_2_Id    = St.Doi_Tuong_Id
                  AND 0                 = St.Is_Active
                  LEFT JOIN Lich_Su_Phan_Ung_Sau_Tiem Lsst
                  ON St.Theo_Doi_Sau_Tiem_Id = Lsst.Theo_Doi_Sau_Tiem_Id
                  AND 0                      = Lsst.Is_Active
                  AND TRUNC(Lsst.Ngay_Phan_Ung) BETWEEN trunc(To_Date(:p_Thuc_Hien_Tu_Ngay, 'DD/MM/YYYY'),'year') AND To_Date(:p_Thuc_Hien_Toi_Ngay, 'DD/MM/YYYY') + INTERVAL '1' DAY
                  LEFT JOIN Phan_Ung_Sau_Tiem Pu
                  ON Lsst.Phan_Ung_Id                = Pu.Phan_Ung_Sau_Tiem_Id
                  AND 0                              = Pu.Is_Active
                  GROUP BY l.co_so_id
          )
            -- Tổng hợp dữ liệu cần lấy
              SELECT  cs.TEN_DIA_PHUONG, sum( NVL(DEM.cn, 0)) SO_DOI_TUONG,
              sum( NVL(PNUV.UV1, 0)) UV1,
              sum( NVL(PNUV.UV2, 0)) UV2,
              sum( NVL(PNUV.UV3, 0)) UV3,
              sum( NVL(PNUV.UV4, 0)) UV4,
              sum( NVL(PNUV.UV5,  0)) UV5,
              sum( NVL(PNUV.UV5plus,  0)) UV5_Plus,
              sum( NVL(PUST.pu_nhe,  0)) PU_NHE,
              sum( NVL(PUST.pu_nang, 0)) PU_NGHIEMTRONG
             FROM  COSO_TEMPT cs
             left JOIN DEM on DEM.co_so_id = cs.locationid
             left join PNUV on  cs.LocationId = PNUV.co_so_id
             left join PUST on cs.LocationId = PUST.co_so_id
             group by  
             cs.dpID,
             cs.TEN_DIA_PHUONG
             order by cs.dpID
             ";
                // Sums cover every facility that shares a dpID and TEN_DIA_PHUONG; for example,
                // two facilities in one province with DEM counts 3 and 4 give SO_DOI_TUONG 7. A
                // row with So_Mui_Uv 5 counts in both UV5 and UV5_Plus, so values 5 and 6 for one
                // person give UV5 1 and UV5_Plus 2. DEM counts per facility, so a person injected
                // at two facilities of one province adds 2.
                List<TCUVPNMau0502KetQuaBO> result = Query<TCUVPNMau0502KetQuaBO>(query, param: p).ToList();

                if (result != null)
                {
                    return result;
                }
                return new List<TCUVPNMau0502KetQuaBO>();
            }
            catch (Exception ex)
            {
                // Exceptions stop here and become an empty list; nothing is rethrown.
                return new List<TCUVPNMau0502KetQuaBO>();
            }
        }

        /// <summary>
        /// Returns one object per person in scope with their So_Mui_Uv history. Pn_Temp1 keeps
        /// Gioi_Tinh 1 people who are registered at an in-scope facility, aged 15 to 35 by P_NAM,
        /// and have an active Lich_Su_Mang_Thai row. That row's Ngay_Mang_Thai must lie between 280
        /// days before TuNgay and the end of ToiNgay, and its Ngay_Sinh_Em_Be must be on or after
        /// TuNgay or null. Unlike the report methods, exceptions reach the caller.
        /// </summary>
        public List<SoTiemUonVanA23PhuNuBO> LayDoiTuongPhuNuTiemVacXinUonVanTheoTuanThai_BC0502(

        GetTcte02InputViewBO SearchParam)
        {
            // Stays empty when CoSoId is 0 or less and CapId is outside 0 to 3, which leaves
            // COSO_TEMPT without a body.
            string condition_Cap_Dia_Phuong = "";
            // A chosen facility takes precedence over CapId. The outer SQL reads only COSO_ID from
            // this block.
            if (SearchParam.CoSoId > 0)
            {
                condition_Cap_Dia_Phuong = @"SELECT COSO_ID,
                                TENCOSO,   
                                XA_ID ID
                              FROM COSOTIEMCHUNG
                              WHERE IS_ACTIVE =0
                              AND COSOTIEMCHUNG.COSO_ID = :P_COSO_ID";
            }
            else if (SearchParam.CapId == 3)
            {
                // District scope needs both P_HUYEN_ID and P_TINH_ID to match, and keeps only
                // PHANLOAI 2.
                condition_Cap_Dia_Phuong = @"SELECT COSO_ID,
                                TENCOSO,   
                                XA_ID ID
                              FROM COSOTIEMCHUNG
                              WHERE IS_ACTIVE =0
                              AND HUYEN_ID    = :P_HUYEN_ID
                              AND TINH_ID = :P_TINH_ID
                              AND PHANLOAI    = 2
                             
                                                ";
            }
            else if (SearchParam.CapId == 2)
            {
                // Province scope joins HUYEN, so only facilities whose district is active and
                // belongs to P_TINH_ID count.
                condition_Cap_Dia_Phuong = @"SELECT COSOTIEMCHUNG.COSO_ID,
                                HUYEN.TENHUYEN TENCOSO,   
                                HUYEN.HUYEN_ID ID
                              FROM COSOTIEMCHUNG, HUYEN
                              WHERE COSOTIEMCHUNG.HUYEN_ID    = HUYEN.HUYEN_ID
                              AND COSOTIEMCHUNG.TINH_ID    = HUYEN.TINH_ID
                              AND COSOTIEMCHUNG.IS_ACTIVE = 0
                              AND HUYEN.IS_ACTIVE =0
                              AND COSOTIEMCHUNG.PHANLOAI    = 2
                              AND HUYEN.TINH_ID    = :P_TINH_ID";
            }
            else if (SearchParam.CapId == 1)
            {
                // Region scope goes through TINH.VUNG_MIEN; inactive provinces are left out.
                condition_Cap_Dia_Phuong = @"SELECT COSOTIEMCHUNG.COSO_ID,
                            TINH.TENTINH TENCOSO, 
                            TINH.TINH_ID ID
                            FROM COSOTIEMCHUNG, TINH
                            WHERE COSOTIEMCHUNG.IS_ACTIVE =0
                                AND COSOTIEMCHUNG.TINH_ID    = TINH.TINH_ID
                                and TINH.IS_ACTIVE = 0
                              AND COSOTIEMCHUNG.PHANLOAI    =2
                                AND TINH.VUNG_MIEN = :P_VUNG_MIEN_ID";
            }
            else if (SearchParam.CapId == 0)
            {
                // National scope covers every active PHANLOAI 2 facility in an active province.
                condition_Cap_Dia_Phuong = @"SELECT COSOTIEMCHUNG.COSO_ID, 
                            TINH.TENTINH TENCOSO, 
                            TINH.TINH_ID ID
                            FROM COSOTIEMCHUNG, TINH
                            WHERE COSOTIEMCHUNG.IS_ACTIVE =0
                                AND COSOTIEMCHUNG.TINH_ID    = TINH.TINH_ID
                              AND COSOTIEMCHUNG.PHANLOAI    = 2
                                and TINH.IS_ACTIVE = 0";
            }
            // Dtql_Temp takes the Pn_Temp1 people's active status-2 So_Mui_Uv rows in the TuNgay
            // to ToiNgay window, at any facility, because its EXISTS tests the registration
            // facility T2.Co_So_Id. Dtngoai_Temp takes rows given at an in-scope facility
            // T1.Co_So_Id to anyone with a pregnancy row in the same window, wherever they are
            // registered. The final union marks the first set QUAN_LY 1. From the second set it
            // keeps, as QUAN_LY 0, only people registered outside scope at a facility other than
            // the injecting one, again aged 15 to 35.
            string query = @"
            WITH COSO_TEMPT AS
              (" + condition_Cap_Dia_Phuong + @"
              ),
                Pn_Temp1 AS
                  (SELECT Dt.Doi_Tuong_2_Id Doi_Tuong_Id,
                    Dt.Co_So_Id,
                    Dt.Ngay_Sinh,
                    :p_Nam - Extract(YEAR FROM Dt.Ngay_Sinh),
                    Lsmt.Trang_Thai,
                    Lsmt.Ngay_Mang_Thai
                  FROM Doi_Tuong_2 Dt
                  JOIN Lich_Su_Mang_Thai Lsmt
                  ON Dt.Doi_Tuong_2_Id         = Lsmt.Doi_Tuong_Id
                  AND Lsmt.Is_Active           = 0
                  AND ((Lsmt.Ngay_Mang_Thai)  >= (To_Date(:p_Tu_Ngay, 'DD/MM/YYYY')  - 280)
                  AND (Lsmt.Ngay_Mang_Thai)    < (To_Date(:p_Toi_Ngay, 'DD/MM/YYYY') + INTERVAL '1' DAY))
                  AND ((Lsmt.Ngay_Sinh_Em_Be) >= (To_Date(:p_Tu_Ngay, 'DD/MM/YYYY'))
                  OR (Lsmt.Ngay_Sinh_Em_Be)   IS NULL)
                  WHERE Dt.Gioi_Tinh           = 1
                  AND EXISTS
                    (SELECT Coso_Id FROM Coso_Tempt cs WHERE cs.Coso_Id = Dt.Co_So_Id
                    )
                  AND Dt.Is_Active = 0
 AND :p_Nam - Extract(YEAR FROM Dt.Ngay_Sinh) BETWEEN 15 AND 35
                  ),
                  Dtql_Temp AS
                  (SELECT T2.Doi_Tuong_Id Doi_Tuong_Id,
                    T2.Co_So_Id Coso_Dk,
                    T1.Co_So_Id Coso_Tiem,
                    T1.Ke_Hoach_Tiem_Id,
                    T1.So_Mui_Uv
                  FROM Lich_Su_Tiem_2 T1
                  JOIN Pn_Temp1 T2
                  ON T1.Doi_Tuong_Id         = T2.Doi_Tuong_Id
                  WHERE    T1.Is_Active           = 0
                  AND T1.So_Mui_Uv          IS NOT NULL
                  AND T1.TRANG_THAI_MUI_TIEM = 2
                  AND EXISTS
                    (SELECT Coso_Id FROM Coso_Tempt cs WHERE cs.Coso_Id = T2.Co_So_Id
                    )
                  AND T1.Ngay_Tiem >= To_Date(:p_Tu_Ngay, 'DD/MM/RRRR')
                  AND T1.Ngay_Tiem  < To_Date(:p_Toi_Ngay, 'DD/MM/RRRR') + INTERVAL '1' DAY
       
                  ) ,
                  Dtngoai_Temp AS
                  (SELECT T2.Doi_Tuong_2_Id Doi_Tuong_Id,
                    T2.Co_So_Id Coso_Dk,
                    T1.Co_So_Id Coso_Tiem,
                    T1.Ke_Hoach_Tiem_Id,
                    T1.So_Mui_Uv
                  FROM Lich_Su_Tiem_2 T1
                  JOIN Doi_Tuong_2 T2
                  ON T1.Doi_Tuong_Id = T2.Doi_Tuong_2_Id
                   JOIN Lich_Su_Mang_Thai T3
                  ON T2.Doi_Tuong_2_Id       = T3.Doi_Tuong_Id
                  AND T3.Is_Active           = 0
                  AND T2.Gioi_Tinh           = 1
                  AND ((T3.Ngay_Mang_Thai)  >= (To_Date(:p_Tu_Ngay, 'DD/MM/YYYY')  - 280)
                  AND (T3.Ngay_Mang_Thai)    < (To_Date(:p_Toi_Ngay, 'DD/MM/YYYY') + INTERVAL '1' DAY))
                  AND ((T3.Ngay_Sinh_Em_Be) >= (To_Date(:p_Tu_Ngay, 'DD/MM/YYYY'))
                  OR (T3.Ngay_Sinh_Em_Be)   IS NULL)
                  WHERE T2.Is_Active         = 0
                  AND T2.Gioi_Tinh           = 1
                  AND T1.Is_Active           = 0
                  AND T1.So_Mui_Uv          IS NOT NULL
                  AND T1.TRANG_THAI_MUI_TIEM = 2
                  AND EXISTS
                    (SELECT Coso_Id FROM Coso_Tempt WHERE Coso_Tempt.Coso_Id = T1.Co_So_Id
                    )
                  AND (T1.Ngay_Tiem) >= To_Date(:p_Tu_Ngay, 'DD/MM/RRRR')
                  AND (T1.Ngay_Tiem)  < To_Date(:p_Toi_Ngay, 'DD/MM/RRRR')+ INTERVAL '1' DAY
                  )
                SELECT 
                  ls.QUAN_LY,
                  d.DOI_TUONG_2_ID DOI_TUONG_ID,
                  INITCAP (d.HO_TEN) AS HO_TEN,
                  d.MA_DOI_TUONG,
                  d.NGAY_SINH,
                  d.SO_DIEN_THOAI,
                  d.GIOI_TINH,
                  dt.TEN_DAN_TOC DAN_TOC,
                  d.DIA_CHI_DANG_KY   AS DIA_CHI,
                  t_dk.TENTINH        AS TEN_TINH,
                  h2.TENHUYEN         AS TEN_HUYEN,
                  x2.TENXA            AS TEN_XA,
                  ta2.TEN_THON_AP     AS TEN_THON_AP,
                  d.TIEM_CHUNG_DAY_DU AS TCDD,
                  l.NGAY_TIEM,
                  l.VACXIN_ID,
                  l.SO_MUI_UV SO_MUI_UV,
                  l.TRANG_THAI_MUI_TIEM,
                  lsmt.LAN_MANG_THAI,
                  lsmt.NGAY_MANG_THAI,
                  (
                  CASE
                    WHEN ADD_MONTHS (lsmt.NGAY_MANG_THAI, 10) >= TRUNC (SYSDATE)
                    THEN 1
                    ELSE NULL
                  END) AS TINH_TRANG_MANG_THAI
                FROM
                  (SELECT T1.Doi_Tuong_Id,
                    1 AS QUAN_LY
                  FROM Dtql_Temp T1
                 
                  UNION ALL
                  SELECT t.Doi_Tuong_Id,
                    0 AS QUAN_LY
                  FROM Dtngoai_Temp t
                  WHERE t.Coso_Dk   != t.Coso_Tiem
                  AND NOT EXISTS (SELECT 1 FROM Coso_Tempt cs WHERE cs.Coso_Id = t.Coso_Dk)
                  AND EXISTS (SELECT 1 FROM Doi_Tuong_2 d2 WHERE d2.Doi_Tuong_2_Id = t.Doi_Tuong_Id
                  AND :p_Nam - Extract(YEAR FROM d2.Ngay_Sinh) BETWEEN 15 AND 35)
                  ) Ls
                JOIN DOI_TUONG_2 d
                ON d.DOI_TUONG_2_ID = ls.Doi_Tuong_Id
                LEFT JOIN LICH_SU_TIEM_2 l
                ON(d.DOI_TUONG_2_ID        = l.DOI_TUONG_ID
                AND l.IS_ACTIVE            = 0
                AND l.TRANG_THAI_MUI_TIEM IN(2, 3)
                AND l.SO_MUI_UV           IS NOT NULL)
                JOIN TINH t_dk
                ON d.TINH_DANG_KY_ID = t_dk.TINH_ID
                JOIN HUYEN h2
                ON d.HUYEN_DANG_KY_ID = h2.HUYEN_ID
                JOIN XA x2
                ON d.XA_DANG_KY_ID = x2.XA_ID
                LEFT JOIN THON_AP ta2
                ON d.THON_AP_DANG_KY_ID = ta2.THON_AP_ID
                LEFT JOIN DAN_TOC dt
                ON dt.DAN_TOC_ID = d.DAN_TOC_ID
                LEFT JOIN LICH_SU_MANG_THAI lsmt
                ON(l.LICH_SU_MANG_THAI_ID = lsmt.LICH_SU_MANG_THAI_ID
                AND lsmt.DOI_TUONG_ID     = d.DOI_TUONG_2_ID
                AND lsmt.IS_ACTIVE        = 0) 
       ";
            // Receives one merged object per group.
            var cfg = new List<SoTiemUonVanA23PhuNuBO>();


            // All seven values are added whichever scope branch was taken. P_TU_NGAY, P_TOI_NGAY
            // and P_NAM are used by every branch; the other four are read only by the branch that
            // names them.
            var p = new DynamicParameters();
            // TuNgay and ToiNgay are parsed in SQL with 'DD/MM/YYYY', and with 'DD/MM/RRRR' in the
            // injection filters, so they must be day/month/year strings.
            p.Add("P_TU_NGAY", SearchParam.TuNgay);
            p.Add("P_TOI_NGAY", SearchParam.ToiNgay);
            // P_NAM minus the birth year is the age tested against 15 to 35; for example, 2021 -
            // 1990 = 31 passes.
            p.Add("P_NAM", SearchParam.Year);
            p.Add("P_TINH_ID", SearchParam.TinhId);
            p.Add("P_HUYEN_ID", SearchParam.HuyenId);
            p.Add("P_COSO_ID", SearchParam.CoSoId);
            p.Add("P_VUNG_MIEN_ID", SearchParam.VungMienId);

            // ls comes from UNION ALL over injection rows, so a person with three qualifying rows
            // appears three times in ls. Each copy is joined to all of that person's active status
            // 2 or 3 So_Mui_Uv rows, with no date limit. Inner joins to TINH, HUYEN and XA drop
            // people missing any of those registration ids. TINH_TRANG_MANG_THAI is 1 when
            // Ngay_Mang_Thai plus ten months is today or later.
            List<SoTiemUonVanA23PhuNuBO> result = Query<SoTiemUonVanA23PhuNuBO>(query, param: p).ToList();
            //0Trường hợp nhiều viên chức ql cùng quản lý 1 đối tượng
            foreach (var re in result.GroupBy(z=>new {z.QUAN_LY, z.DOI_TUONG_ID, z.HO_TEN, z.MA_DOI_TUONG, z.NGAY_SINH, z.SO_DIEN_THOAI, z.DIA_CHI, z.TEN_TINH, z.TEN_HUYEN, z.TEN_XA,z.TEN_THON_AP,z.DAN_TOC}))
            {
                // Identity fields come from the group key. TINH_TRANG_MANG_THAI is the maximum
                // over the group: 1 if any joined row has 1, and null when all rows are null.
                var re2 = new SoTiemUonVanA23PhuNuBO
                {
                    QUAN_LY = re.Key.QUAN_LY,
                    DOI_TUONG_ID = re.Key.DOI_TUONG_ID,
                    HO_TEN = re.Key.HO_TEN,
                    MA_DOI_TUONG = re.Key.MA_DOI_TUONG,
                    NGAY_SINH = re.Key.NGAY_SINH,
                    SO_DIEN_THOAI = re.Key.SO_DIEN_THOAI,
                    DIA_CHI = re.Key.DIA_CHI,
                    TEN_TINH = re.Key.TEN_TINH,
                    TEN_HUYEN = re.Key.TEN_HUYEN,
                    TEN_XA = re.Key.TEN_XA,
                    TEN_THON_AP = re.Key.TEN_THON_AP,
                    DAN_TOC = re.Key.DAN_TOC,
                    TINH_TRANG_MANG_THAI = re.Max(z => z.TINH_TRANG_MANG_THAI)
                };
                // Each row fills the slot for its So_Mui_Uv value. A later row with the same value
                // overwrites an earlier one, so the values that remain come from the last such row
                // in query order. Values above 5 fill only the 5plus date below.
                foreach (var re1 in re)
                {
                    if (re1.SO_MUI_UV == 1)
                    {
                        re2.Ngay_tiem_UV_1 = re1.NGAY_TIEM;
                        // LAN_MANG_THAI is taken from whichever numbered row was processed last,
                        // not from a particular slot.
                        re2.LAN_MANG_THAI = re1.LAN_MANG_THAI;
                        re2.TrangThai_1 = re1.TRANG_THAI_MUI_TIEM;

                        // Weeks are computed only when both dates exist and the injection falls
                        // after Ngay_Mang_Thai, so the helper never receives an earlier injection
                        // date. Otherwise ThangThai_1 keeps its default.
                        if (re1.NGAY_MANG_THAI != null && re1.NGAY_TIEM != null && re2.Ngay_tiem_UV_1 > re1.NGAY_MANG_THAI)
                        {
                            // The null checks above guarantee that both casts have values.
                            re2.ThangThai_1 = LaySoTuanNgayTiemNgayMangThai2((DateTime)re2.Ngay_tiem_UV_1, (DateTime)re1.NGAY_MANG_THAI);
                        }
                    }
                    else if (re1.SO_MUI_UV == 2)
                    {
                        re2.Ngay_tiem_UV_2 = re1.NGAY_TIEM;
                        re2.LAN_MANG_THAI = re1.LAN_MANG_THAI;
                        re2.TrangThai_2 = re1.TRANG_THAI_MUI_TIEM;
                        // Same rule as slot 1: weeks only for an injection dated after
                        // Ngay_Mang_Thai.
                        if (re1.NGAY_MANG_THAI != null && re1.NGAY_TIEM != null && re2.Ngay_tiem_UV_2 > re1.NGAY_MANG_THAI)
                        {
                            re2.ThangThai_2 = LaySoTuanNgayTiemNgayMangThai2((DateTime)re2.Ngay_tiem_UV_2, (DateTime)re1.NGAY_MANG_THAI);
                        }
                    }
                    else if (re1.SO_MUI_UV == 3)
                    {
                        re2.Ngay_tiem_UV_3 = re1.NGAY_TIEM;
                        re2.LAN_MANG_THAI = re1.LAN_MANG_THAI;
                        re2.TrangThai_3 = re1.TRANG_THAI_MUI_TIEM;
                        // Same rule for slot 3.
                        if (re1.NGAY_MANG_THAI != null && re1.NGAY_TIEM != null && re2.Ngay_tiem_UV_3 > re1.NGAY_MANG_THAI)
                        {
                            re2.ThangThai_3 = LaySoTuanNgayTiemNgayMangThai2((DateTime)re2.Ngay_tiem_UV_3, (DateTime)re1.NGAY_MANG_THAI);
                        }
                    }
                    else if (re1.SO_MUI_UV == 4)
                    {
                        re2.Ngay_tiem_UV_4 = re1.NGAY_TIEM;
                        re2.LAN_MANG_THAI = re1.LAN_MANG_THAI;
                        re2.TrangThai_4 = re1.TRANG_THAI_MUI_TIEM;
                        // Same rule for slot 4.
                        if (re1.NGAY_MANG_THAI != null && re1.NGAY_TIEM != null && re2.Ngay_tiem_UV_4 > re1.NGAY_MANG_THAI)
                        {
                            re2.ThangThai_4 = LaySoTuanNgayTiemNgayMangThai2((DateTime)re2.Ngay_tiem_UV_4, (DateTime)re1.NGAY_MANG_THAI);
                        }
                    }
                    else if (re1.SO_MUI_UV == 5)
                    {
                        // A value of 5 fills this slot and, through the separate check below,
                        // Ngay_tiem_UV_5plus as well.
                        re2.Ngay_tiem_UV_5 = re1.NGAY_TIEM;
                        re2.LAN_MANG_THAI = re1.LAN_MANG_THAI;
                        re2.TrangThai_5 = re1.TRANG_THAI_MUI_TIEM;
                        if (re1.NGAY_MANG_THAI != null && re1.NGAY_TIEM != null && re2.Ngay_tiem_UV_5 > re1.NGAY_MANG_THAI)
                        {
                            re2.ThangThai_5 = LaySoTuanNgayTiemNgayMangThai2((DateTime)re2.Ngay_tiem_UV_5, (DateTime)re1.NGAY_MANG_THAI);
                        }
                    }
                    // Not chained to the branches above, so 5 sets both dates and 6 or more sets
                    // only this one. With several such rows the last one processed wins; for
                    // example, rows 5 then 6 leave the date of the 6 row.
                    if (re1.SO_MUI_UV >= 5)
                    {
                        re2.Ngay_tiem_UV_5plus = re1.NGAY_TIEM;
                    }
                }
                // Objects are added in the order GroupBy first meets each key, which follows the
                // SQL row order. The SQL has no ORDER BY.
                cfg.Add(re2);
            }
            return cfg;
            
        }
        /// <summary>
        /// Returns a week distance between Ngay_Mang_Thai and the injection, using week numbers
        /// from the current culture. In the same year it is injection week minus pregnancy week,
        /// with 1 whenever the difference is 0 or less; weeks 10 and 22 give 12. In a later year it
        /// is the weeks from the pregnancy week to the week of December 31 (at least 1) plus the
        /// injection's week number; week 40 of a 52-week year and week 5 give 12 + 5 = 17. Years in
        /// between add nothing.
        /// </summary>
        public int LaySoTuanNgayTiemNgayMangThai2(DateTime NgayTiem, DateTime NgayMangThai)
        {
            // CalendarWeekRule and FirstDayOfWeek come from the current culture, so the same dates
            // can give different week numbers under different cultures.
            CultureInfo ci = CultureInfo.CurrentCulture;
            Calendar cal = ci.Calendar;
            CalendarWeekRule cwr = ci.DateTimeFormat.CalendarWeekRule;
            DayOfWeek fdow = ci.DateTimeFormat.FirstDayOfWeek;
            int YearsInterval = NgayTiem.Year - NgayMangThai.Year;
            int WeekInterval = 0;
            if (YearsInterval > 0)
            {
                // Builds December 31 of the pregnancy year by parsing a string. The '/' in the
                // format is the culture's date separator, so this parse also depends on the
                // current culture.
                DateTime time = DateTime.ParseExact("31/12/" + NgayMangThai.Year.ToString(), "dd/MM/yyyy", CultureInfo.CurrentCulture);
                int WeekOfMangThai = cal.GetWeekOfYear(NgayMangThai, cwr, fdow);
                int WeekOfEndYear = cal.GetWeekOfYear(time, cwr, fdow);
                // Kept at 1 or more, so a pregnancy that starts in the last week of the year still
                // counts as 1 week.
                int WeekMangThai2 = ((WeekOfEndYear - WeekOfMangThai) > 0 ? (WeekOfEndYear - WeekOfMangThai) : 1);
                WeekInterval = cal.GetWeekOfYear(NgayTiem, cwr, fdow) + WeekMangThai2;
            }
            else
            {
                int WeekOfMangThai = cal.GetWeekOfYear(NgayMangThai, cwr, fdow);
                int WeekOfNgayTiem = cal.GetWeekOfYear(NgayTiem, cwr, fdow);
                // A difference of 0 or less becomes 1. The callers pass only injections after the
                // pregnancy date, but such an injection can fall in the same week, and then the
                // result is 1.
                WeekInterval = (WeekOfNgayTiem - WeekOfMangThai) > 0 ? (WeekOfNgayTiem - WeekOfMangThai) : 1;
            }
            return WeekInterval;
        }

        /// <summary>
        /// TCMR_TYPE twin of the report method above, running the same SQL on cnn.NIIS_VALUE. The
        /// SQL text and parameter rules exist in both copies, so an edit to one must be made in the
        /// other.
        /// </summary>
        public List<TCUVPNMau0502KetQuaBO> GetSoLieuBaoCaoTiemChungUonVanPhuNu(TCMR_TYPE cnn, TCUVPN0502SearchBO SearchParam)
        {
            try
            {

                var p = new DynamicParameters();
                string queryAndWithCondition = "";
                string queryAndWithConditionCoSoTemp = "";
                int year = DateTime.Now.Year;
                if (SearchParam.NAM > 0)
                {
                    year = Convert.ToInt32(SearchParam.NAM);
                }
                // As in the other overload, TOI_NGAY needs at least three '/'-parts, and its year
                // replaces NAM after year has been read from the incoming NAM.
                string[] NAM_To_Ngay = SearchParam.TOI_NGAY.Split('/');
                SearchParam.NAM = NAM_To_Ngay.Count() > 0 || NAM_To_Ngay != null ? Convert.ToInt32(NAM_To_Ngay.ElementAt(2)) : DateTime.Now.Year;
                string Tu_Ngay_Dau_Nam = new DateTime(year, 1, 1).ToShortDateString();
                string Den_Ngay_Hien_Tai = DateTime.Now.ToShortDateString();

                p.Add("p_Tu_Ngay_Dau_Nam", Tu_Ngay_Dau_Nam);
                p.Add("p_Den_Ngay_Hien_Tai", Den_Ngay_Hien_Tai);

                // The HINHTHUC filter narrows with the scope, exactly as in the default-connection
                // overload.
                if (SearchParam.CO_SO_ID == 0)
                {
                    if (SearchParam.CAP_ID == 0)
                    {
                        queryAndWithConditionCoSoTemp += @" and PHANLOAI = 2 and HINHTHUC in (0,1,2,3) ";
                    }
                    else if (SearchParam.CAP_ID == 1 && SearchParam.VUNG_MIEN_ID > 0)
                    {
                        queryAndWithConditionCoSoTemp += " and PHANLOAI = 2 and HINHTHUC in (1,2,3)";
                    }
                    else if (SearchParam.CAP_ID == 2 && SearchParam.TINH_ID > 0)
                    {
                        queryAndWithConditionCoSoTemp += @" and PHANLOAI = 2 AND HINHTHUC in (2, 3) ";
                    }
                    else if (SearchParam.CAP_ID == 3 && SearchParam.HUYEN_ID > 0)
                    {
                        queryAndWithConditionCoSoTemp += @" and PHANLOAI = 2 AND HINHTHUC = 3 ";
                    }
                }

                // Here too the birth-date bounds apply only inside PNUV.
                if (SearchParam.LoaiNgaySinh == 1)
                {
                    if (!string.IsNullOrEmpty(SearchParam.TU_NGAY))
                    {
                        queryAndWithCondition += " and uv.ngay_sinh >= to_date(:ngaySinhTuNgay, 'dd/mm/yyyy') ";
                        p.Add("ngaySinhTuNgay", SearchParam.TU_NGAY);
                    }
                    if (!string.IsNullOrEmpty(SearchParam.TOI_NGAY))
                    {
                        queryAndWithCondition += " AND uv.ngay_sinh < (To_Date(:ngaySinhToiNgay, 'DD/MM/YYYY') + INTERVAL '1' DAY )";
                        p.Add("ngaySinhToiNgay", SearchParam.TOI_NGAY);
                    }
                }
                // p_Thuc_Hien_Tu_Ngay, p_Thuc_Hien_Toi_Ngay and p_NAM must all be bound for the
                // statement to run.
                if (!string.IsNullOrEmpty(SearchParam.ThucHienTuNgay))
                {
                    p.Add("p_Thuc_Hien_Tu_Ngay", SearchParam.ThucHienTuNgay);
                }
                if (!string.IsNullOrEmpty(SearchParam.ThucHienToiNgay))
                {
                    p.Add("p_Thuc_Hien_Toi_Ngay", SearchParam.ThucHienToiNgay);
                    p.Add("p_NAM", SearchParam.NAM);
                }

                // COSO_TEMPT is built during this concatenation, so its bind value is added to p
                // before Query runs.
                string query = @"WITH COSO_TEMPT AS (" + BuildQueryAllLocationsTHQLDTCS(SearchParam, p) + @"
                  ),
              -- tính số DT là nữ đang mang thai hoặc đang trong độ tuổi sinh đẻ             
           SDT as (       
                  SELECT dt.Doi_Tuong_2_Id,
                lst.Co_So_Id,
                lst.Ke_Hoach_Tiem_Id,
                lst.So_Mui_Uv,
                dt.Ngay_sinh,
                lst.Ngay_Tiem
              FROM Lich_Su_Tiem_2 lst
              JOIN Doi_Tuong_2 dt
              ON lst.Doi_Tuong_Id = dt.Doi_Tuong_2_Id
              AND  EXISTS
                                            (SELECT 1 FROM COSO_TEMPT  where LocationId = lst.co_so_id 
                                              " + queryAndWithConditionCoSoTemp + @" --Trường hợp Chọn Tỉnh thì phải thêm điều kiện lấy những bệnh viện thuộc những huyện của Tỉnh đó quản lý
                                            )
            AND EXISTS (SELECT 1 FROM Lich_Su_Mang_Thai lsmt WHERE dt.Doi_Tuong_2_Id       = lsmt.Doi_Tuong_Id
            AND lsmt.Is_Active           = 0)
              AND dt.Gioi_Tinh           = 1
              WHERE dt.Is_Active         = 0
              AND dt.Gioi_Tinh           = 1
              AND lst.Is_Active           = 0
              AND lst.So_Mui_Uv          IS NOT NULL
              AND lst.TRANG_THAI_MUI_TIEM = 2
              AND (lst.Ngay_Tiem) >= To_Date(:p_Tu_Ngay_Dau_Nam, 'DD/MM/YYYY')
              AND (lst.Ngay_Tiem)  < To_Date(:p_Den_Ngay_Hien_Tai, 'DD/MM/YYYY')+ INTERVAL '1' DAY
                 ) ,
                 --Đếm số đối tượng có độ tuổi 15-35
                    DEM as (
                    select distinct co_so_id,  count(DISTINCT doi_tuong_2_id)  as cn 
                    from SDT 
                    where :p_Nam - Extract(YEAR FROM SDT.Ngay_Sinh) BETWEEN 15 AND 35 
                    group by  co_so_id) , 
                 -- Thống kê số mũi tiêm của Phụ nữ tiêm uốn ván
            PNUV as (       SELECT uv.co_so_id ,
                              sum( case when uv.So_Mui_Uv =1 then 1 else 0 end ) UV1,
                              sum( case when uv.So_Mui_Uv =2 then 1 else 0 end ) UV2,
                              sum( case when uv.So_Mui_Uv =3 then 1 else 0 end ) UV3,
                              sum( case when uv.So_Mui_Uv =4 then 1 else 0 end ) UV4,
                              sum( case when uv.So_Mui_Uv =5 then 1 else 0 end ) UV5,
                              sum( case when uv.So_Mui_Uv  >= 5 then 1 else 0 end ) UV5plus
                              FROM SDT uv
                              where uv.Ngay_Tiem >=  To_Date(:p_Thuc_Hien_Tu_Ngay, 'DD/MM/YYYY') and uv.Ngay_Tiem <  To_Date(:p_Thuc_Hien_Toi_Ngay, 'DD/MM/YYYY')+ INTERVAL '1' DAY
                            " + queryAndWithCondition + @"
                              group by  uv.co_so_id
                          ),
                 -- Thống kê Phản ứng sau tiêm của phụ nữ
            PUST as (
                  select l.co_so_id,
                  COUNT(DISTINCT
                    CASE
                      WHEN pu.Phan_Ung_Cha_Id = 2
                      THEN St.Theo_Doi_Sau_Tiem_Id
                      ELSE NULL
                    END) pu_nhe,
                    COUNT(DISTINCT
                    CASE
                      WHEN pu.Phan_Ung_Cha_Id = 3
                      THEN St.Theo_Doi_Sau_Tiem_Id
                      ELSE NULL
                    END) Pu_Nang 
                  
                  FROM  SDT l
                  LEFT JOIN Theo_Doi_Sau_Tiem St
                  ON l.Ke_Hoach_Tiem_Id = St.Ke_Hoach_Tiem_Id
                  AND l.Doi_Tuong_2_Id    = St.Doi_Tuong_Id
                  AND 0                 = St.Is_Active
                  LEFT JOIN Lich_Su_Phan_Ung_Sau_Tiem Lsst
                  ON St.Theo_Doi_Sau_Tiem_Id = Lsst.Theo_Doi_Sau_Tiem_Id
                  AND 0                      = Lsst.Is_Active
                  AND TRUNC(Lsst.Ngay_Phan_Ung) BETWEEN trunc(To_Date(:p_Thuc_Hien_Tu_Ngay, 'DD/MM/YYYY'),'year') AND To_Date(:p_Thuc_Hien_Toi_Ngay, 'DD/MM/YYYY') + INTERVAL '1' DAY
                  LEFT JOIN Phan_Ung_Sau_Tiem Pu
                  ON Lsst.Phan_Ung_Id                = Pu.Phan_Ung_Sau_Tiem_Id
                  AND 0                              = Pu.Is_Active
                  GROUP BY l.co_so_id
          )
            -- Tổng hợp dữ liệu cần lấy
              SELECT  cs.TEN_DIA_PHUONG, sum( NVL(DEM.cn, 0)) SO_DOI_TUONG,
              sum( NVL(PNUV.UV1, 0)) UV1,
              sum( NVL(PNUV.UV2, 0)) UV2,
              sum( NVL(PNUV.UV3, 0)) UV3,
              sum( NVL(PNUV.UV4, 0)) UV4,
              sum( NVL(PNUV.UV5,  0)) UV5,
              sum( NVL(PNUV.UV5plus,  0)) UV5_Plus,
              sum( NVL(PUST.pu_nhe,  0)) PU_NHE,
              sum( NVL(PUST.pu_nang, 0)) PU_NGHIEMTRONG
             FROM  COSO_TEMPT cs
             left JOIN DEM on DEM.co_so_id = cs.locationid
             left join PNUV on  cs.LocationId = PNUV.co_so_id
             left join PUST on cs.LocationId = PUST.co_so_id
             group by  
             cs.dpID,
             cs.TEN_DIA_PHUONG
             order by cs.dpID
             ";
                // The connection string goes in as the second positional argument and the
                // parameters by name.
                List<TCUVPNMau0502KetQuaBO> result = Query<TCUVPNMau0502KetQuaBO>(query, cnn.NIIS_VALUE, param: p).ToList();

                if (result != null)
                {
                    return result;
                }
                return new List<TCUVPNMau0502KetQuaBO>();
            }
            catch (Exception ex)
            {
                // Failures become an empty list, as in the default-connection overload.
                return new List<TCUVPNMau0502KetQuaBO>();
            }
        }

        /// <summary>
        /// TCMR_TYPE twin of the person-level method, running on cnn.NIIS_VALUE. It has no
        /// try/catch, so database or parse errors reach the caller.
        /// </summary>
        public List<SoTiemUonVanA23PhuNuBO> LayDoiTuongPhuNuTiemVacXinUonVanTheoTuanThai_BC0502(

        ModelTCMR.TCMR_TYPE cnn,
        GetTcte02InputViewBO SearchParam)
        {
            // Stays empty for CoSoId 0 or less with CapId outside 0 to 3.
            string condition_Cap_Dia_Phuong = "";
            if (SearchParam.CoSoId > 0)
            {
                // A chosen facility wins over every CapId value.
                condition_Cap_Dia_Phuong = @"SELECT COSO_ID,
                                TENCOSO,   
                                XA_ID ID
                              FROM COSOTIEMCHUNG
                              WHERE IS_ACTIVE =0
                              AND COSOTIEMCHUNG.COSO_ID = :P_COSO_ID";
            }
            else if (SearchParam.CapId == 3)
            {
                // District scope matches on both P_HUYEN_ID and P_TINH_ID.
                condition_Cap_Dia_Phuong = @"SELECT COSO_ID,
                                TENCOSO,   
                                XA_ID ID
                              FROM COSOTIEMCHUNG
                              WHERE IS_ACTIVE =0
                              AND HUYEN_ID    = :P_HUYEN_ID
                              AND TINH_ID = :P_TINH_ID
                              AND PHANLOAI    = 2
                             
                                                ";
            }
            else if (SearchParam.CapId == 2)
            {
                // Province scope counts only facilities of active districts in P_TINH_ID.
                condition_Cap_Dia_Phuong = @"SELECT COSOTIEMCHUNG.COSO_ID,
                                HUYEN.TENHUYEN TENCOSO,   
                                HUYEN.HUYEN_ID ID
                              FROM COSOTIEMCHUNG, HUYEN
                              WHERE COSOTIEMCHUNG.HUYEN_ID    = HUYEN.HUYEN_ID
                              AND COSOTIEMCHUNG.TINH_ID    = HUYEN.TINH_ID
                              AND COSOTIEMCHUNG.IS_ACTIVE = 0
                              AND HUYEN.IS_ACTIVE =0
                              AND COSOTIEMCHUNG.PHANLOAI    = 2
                              AND HUYEN.TINH_ID    = :P_TINH_ID";
            }
            else if (SearchParam.CapId == 1)
            {
                // Region scope goes through TINH.VUNG_MIEN, with active provinces only.
                condition_Cap_Dia_Phuong = @"SELECT COSOTIEMCHUNG.COSO_ID,
                            TINH.TENTINH TENCOSO, 
                            TINH.TINH_ID ID
                            FROM COSOTIEMCHUNG, TINH
                            WHERE COSOTIEMCHUNG.IS_ACTIVE =0
                                AND COSOTIEMCHUNG.TINH_ID    = TINH.TINH_ID
                                and TINH.IS_ACTIVE = 0
                              AND COSOTIEMCHUNG.PHANLOAI    =2
                                AND TINH.VUNG_MIEN = :P_VUNG_MIEN_ID";
            }
            else if (SearchParam.CapId == 0)
            {
                // National scope covers all active PHANLOAI 2 facilities in active provinces.
                condition_Cap_Dia_Phuong = @"SELECT COSOTIEMCHUNG.COSO_ID, 
                            TINH.TENTINH TENCOSO, 
                            TINH.TINH_ID ID
                            FROM COSOTIEMCHUNG, TINH
                            WHERE COSOTIEMCHUNG.IS_ACTIVE =0
                                AND COSOTIEMCHUNG.TINH_ID    = TINH.TINH_ID
                              AND COSOTIEMCHUNG.PHANLOAI    = 2
                                and TINH.IS_ACTIVE = 0";
            }
            // Same SQL as the default-connection overload. Pn_Temp1's age and pregnancy window
            // limit only Dtql_Temp; Dtngoai_Temp repeats the window itself, and the union repeats
            // the age test for its QUAN_LY 0 rows.
            string query = @"
            WITH COSO_TEMPT AS
              (" + condition_Cap_Dia_Phuong + @"
              ),
                Pn_Temp1 AS
                  (SELECT Dt.Doi_Tuong_2_Id Doi_Tuong_Id,
                    Dt.Co_So_Id,
                    Dt.Ngay_Sinh,
                    :p_Nam - Extract(YEAR FROM Dt.Ngay_Sinh),
                    Lsmt.Trang_Thai,
                    Lsmt.Ngay_Mang_Thai
                  FROM Doi_Tuong_2 Dt
                  JOIN Lich_Su_Mang_Thai Lsmt
                  ON Dt.Doi_Tuong_2_Id         = Lsmt.Doi_Tuong_Id
                  AND Lsmt.Is_Active           = 0
                  AND ((Lsmt.Ngay_Mang_Thai)  >= (To_Date(:p_Tu_Ngay, 'DD/MM/YYYY')  - 280)
                  AND (Lsmt.Ngay_Mang_Thai)    < (To_Date(:p_Toi_Ngay, 'DD/MM/YYYY') + INTERVAL '1' DAY))
                  AND ((Lsmt.Ngay_Sinh_Em_Be) >= (To_Date(:p_Tu_Ngay, 'DD/MM/YYYY'))
                  OR (Lsmt.Ngay_Sinh_Em_Be)   IS NULL)
                  WHERE Dt.Gioi_Tinh           = 1
                  AND EXISTS
                    (SELECT Coso_Id FROM Coso_Tempt cs WHERE cs.Coso_Id = Dt.Co_So_Id
                    )
                  AND Dt.Is_Active = 0
 AND :p_Nam - Extract(YEAR FROM Dt.Ngay_Sinh) BETWEEN 15 AND 35
                  ),
                  Dtql_Temp AS
                  (SELECT T2.Doi_Tuong_Id Doi_Tuong_Id,
                    T2.Co_So_Id Coso_Dk,
                    T1.Co_So_Id Coso_Tiem,
                    T1.Ke_Hoach_Tiem_Id,
                    T1.So_Mui_Uv
                  FROM Lich_Su_Tiem_2 T1
                  JOIN Pn_Temp1 T2
                  ON T1.Doi_Tuong_Id         = T2.Doi_Tuong_Id
                  WHERE    T1.Is_Active           = 0
                  AND T1.So_Mui_Uv          IS NOT NULL
                  AND T1.TRANG_THAI_MUI_TIEM = 2
                  AND EXISTS
                    (SELECT Coso_Id FROM Coso_Tempt cs WHERE cs.Coso_Id = T2.Co_So_Id
                    )
                  AND T1.Ngay_Tiem >= To_Date(:p_Tu_Ngay, 'DD/MM/RRRR')
                  AND T1.Ngay_Tiem  < To_Date(:p_Toi_Ngay, 'DD/MM/RRRR') + INTERVAL '1' DAY
       
                  ) ,
                  Dtngoai_Temp AS
                  (SELECT T2.Doi_Tuong_2_Id Doi_Tuong_Id,
                    T2.Co_So_Id Coso_Dk,
                    T1.Co_So_Id Coso_Tiem,
                    T1.Ke_Hoach_Tiem_Id,
                    T1.So_Mui_Uv
                  FROM Lich_Su_Tiem_2 T1
                  JOIN Doi_Tuong_2 T2
                  ON T1.Doi_Tuong_Id = T2.Doi_Tuong_2_Id
                   JOIN Lich_Su_Mang_Thai T3
                  ON T2.Doi_Tuong_2_Id       = T3.Doi_Tuong_Id
                  AND T3.Is_Active           = 0
                  AND T2.Gioi_Tinh           = 1
                  AND ((T3.Ngay_Mang_Thai)  >= (To_Date(:p_Tu_Ngay, 'DD/MM/YYYY')  - 280)
                  AND (T3.Ngay_Mang_Thai)    < (To_Date(:p_Toi_Ngay, 'DD/MM/YYYY') + INTERVAL '1' DAY))
                  AND ((T3.Ngay_Sinh_Em_Be) >= (To_Date(:p_Tu_Ngay, 'DD/MM/YYYY'))
                  OR (T3.Ngay_Sinh_Em_Be)   IS NULL)
                  WHERE T2.Is_Active         = 0
                  AND T2.Gioi_Tinh           = 1
                  AND T1.Is_Active           = 0
                  AND T1.So_Mui_Uv          IS NOT NULL
                  AND T1.TRANG_THAI_MUI_TIEM = 2
                  AND EXISTS
                    (SELECT Coso_Id FROM Coso_Tempt WHERE Coso_Tempt.Coso_Id = T1.Co_So_Id
                    )
                  AND (T1.Ngay_Tiem) >= To_Date(:p_Tu_Ngay, 'DD/MM/RRRR')
                  AND (T1.Ngay_Tiem)  < To_Date(:p_Toi_Ngay, 'DD/MM/RRRR')+ INTERVAL '1' DAY
                  )
                SELECT 
                  ls.QUAN_LY,
                  d.DOI_TUONG_2_ID DOI_TUONG_ID,
                  INITCAP (d.HO_TEN) AS HO_TEN,
                  d.MA_DOI_TUONG,
                  d.NGAY_SINH,
                  d.SO_DIEN_THOAI,
                  d.GIOI_TINH,
                  dt.TEN_DAN_TOC DAN_TOC,
                  d.DIA_CHI_DANG_KY   AS DIA_CHI,
                  t_dk.TENTINH        AS TEN_TINH,
                  h2.TENHUYEN         AS TEN_HUYEN,
                  x2.TENXA            AS TEN_XA,
                  ta2.TEN_THON_AP     AS TEN_THON_AP,
                  d.TIEM_CHUNG_DAY_DU AS TCDD,
                  l.NGAY_TIEM,
                  l.VACXIN_ID,
                  l.SO_MUI_UV SO_MUI_UV,
                  l.TRANG_THAI_MUI_TIEM,
                  lsmt.LAN_MANG_THAI,
                  lsmt.NGAY_MANG_THAI,
                  (
                  CASE
                    WHEN ADD_MONTHS (lsmt.NGAY_MANG_THAI, 10) >= TRUNC (SYSDATE)
                    THEN 1
                    ELSE NULL
                  END) AS TINH_TRANG_MANG_THAI
                FROM
                  (SELECT T1.Doi_Tuong_Id,
                    1 AS QUAN_LY
                  FROM Dtql_Temp T1
                 
                  UNION ALL
                  SELECT t.Doi_Tuong_Id,
                    0 AS QUAN_LY
                  FROM Dtngoai_Temp t
                  WHERE t.Coso_Dk   != t.Coso_Tiem
                  AND NOT EXISTS (SELECT 1 FROM Coso_Tempt cs WHERE cs.Coso_Id = t.Coso_Dk)
                  AND EXISTS (SELECT 1 FROM Doi_Tuong_2 d2 WHERE d2.Doi_Tuong_2_Id = t.Doi_Tuong_Id
                  AND :p_Nam - Extract(YEAR FROM d2.Ngay_Sinh) BETWEEN 15 AND 35)
                  ) Ls
                JOIN DOI_TUONG_2 d
                ON d.DOI_TUONG_2_ID = ls.Doi_Tuong_Id
                LEFT JOIN LICH_SU_TIEM_2 l
                ON(d.DOI_TUONG_2_ID        = l.DOI_TUONG_ID
                AND l.IS_ACTIVE            = 0
                AND l.TRANG_THAI_MUI_TIEM IN(2, 3)
                AND l.SO_MUI_UV           IS NOT NULL)
                JOIN TINH t_dk
                ON d.TINH_DANG_KY_ID = t_dk.TINH_ID
                JOIN HUYEN h2
                ON d.HUYEN_DANG_KY_ID = h2.HUYEN_ID
                JOIN XA x2
                ON d.XA_DANG_KY_ID = x2.XA_ID
                LEFT JOIN THON_AP ta2
                ON d.THON_AP_DANG_KY_ID = ta2.THON_AP_ID
                LEFT JOIN DAN_TOC dt
                ON dt.DAN_TOC_ID = d.DAN_TOC_ID
                LEFT JOIN LICH_SU_MANG_THAI lsmt
                ON(l.LICH_SU_MANG_THAI_ID = lsmt.LICH_SU_MANG_THAI_ID
                AND lsmt.DOI_TUONG_ID     = d.DOI_TUONG_2_ID
                AND lsmt.IS_ACTIVE        = 0) 
       ";
            // One merged object per person is collected here.
            var cfg = new List<SoTiemUonVanA23PhuNuBO>();


            var p = new DynamicParameters();
            // Same bindings as the other overload; TuNgay and ToiNgay must be day/month/year
            // strings.
            p.Add("P_TU_NGAY", SearchParam.TuNgay);
            p.Add("P_TOI_NGAY", SearchParam.ToiNgay);
            p.Add("P_NAM", SearchParam.Year);
            p.Add("P_TINH_ID", SearchParam.TinhId);
            p.Add("P_HUYEN_ID", SearchParam.HuyenId);
            p.Add("P_COSO_ID", SearchParam.CoSoId);
            p.Add("P_VUNG_MIEN_ID", SearchParam.VungMienId);

            // Rows arrive repeated once per qualifying injection because of the UNION ALL, and the
            // grouping below collapses the repeats.
            List<SoTiemUonVanA23PhuNuBO> result = Query<SoTiemUonVanA23PhuNuBO>(query, cnn.NIIS_VALUE,param: p).ToList();
            //0Trường hợp nhiều viên chức ql cùng quản lý 1 đối tượng
            foreach (var re in result.GroupBy(z=>new {z.QUAN_LY, z.DOI_TUONG_ID, z.HO_TEN, z.MA_DOI_TUONG, z.NGAY_SINH, z.SO_DIEN_THOAI, z.DIA_CHI, z.TEN_TINH, z.TEN_HUYEN, z.TEN_XA,z.TEN_THON_AP,z.DAN_TOC}))
            {
                // One object per person, with the pregnancy flag taken as the group maximum.
                var re2 = new SoTiemUonVanA23PhuNuBO
                {
                    QUAN_LY = re.Key.QUAN_LY,
                    DOI_TUONG_ID = re.Key.DOI_TUONG_ID,
                    HO_TEN = re.Key.HO_TEN,
                    MA_DOI_TUONG = re.Key.MA_DOI_TUONG,
                    NGAY_SINH = re.Key.NGAY_SINH,
                    SO_DIEN_THOAI = re.Key.SO_DIEN_THOAI,
                    DIA_CHI = re.Key.DIA_CHI,
                    TEN_TINH = re.Key.TEN_TINH,
                    TEN_HUYEN = re.Key.TEN_HUYEN,
                    TEN_XA = re.Key.TEN_XA,
                    TEN_THON_AP = re.Key.TEN_THON_AP,
                    DAN_TOC = re.Key.DAN_TOC,
                    TINH_TRANG_MANG_THAI = re.Max(z => z.TINH_TRANG_MANG_THAI)
                };
                // Slot filling matches the other overload: for each So_Mui_Uv value, the last row
                // processed wins.
                foreach (var re1 in re)
                {
                    if (re1.SO_MUI_UV == 1)
                    {
                        re2.Ngay_tiem_UV_1 = re1.NGAY_TIEM;
                        re2.LAN_MANG_THAI = re1.LAN_MANG_THAI;
                        re2.TrangThai_1 = re1.TRANG_THAI_MUI_TIEM;

                        // Weeks only for injections dated after Ngay_Mang_Thai.
                        if (re1.NGAY_MANG_THAI != null && re1.NGAY_TIEM != null && re2.Ngay_tiem_UV_1 > re1.NGAY_MANG_THAI)
                        {
                            re2.ThangThai_1 = LaySoTuanNgayTiemNgayMangThai2((DateTime)re2.Ngay_tiem_UV_1, (DateTime)re1.NGAY_MANG_THAI);
                        }
                    }
                    else if (re1.SO_MUI_UV == 2)
                    {
                        re2.Ngay_tiem_UV_2 = re1.NGAY_TIEM;
                        re2.LAN_MANG_THAI = re1.LAN_MANG_THAI;
                        re2.TrangThai_2 = re1.TRANG_THAI_MUI_TIEM;
                        if (re1.NGAY_MANG_THAI != null && re1.NGAY_TIEM != null && re2.Ngay_tiem_UV_2 > re1.NGAY_MANG_THAI)
                        {
                            re2.ThangThai_2 = LaySoTuanNgayTiemNgayMangThai2((DateTime)re2.Ngay_tiem_UV_2, (DateTime)re1.NGAY_MANG_THAI);
                        }
                    }
                    else if (re1.SO_MUI_UV == 3)
                    {
                        re2.Ngay_tiem_UV_3 = re1.NGAY_TIEM;
                        re2.LAN_MANG_THAI = re1.LAN_MANG_THAI;
                        re2.TrangThai_3 = re1.TRANG_THAI_MUI_TIEM;
                        if (re1.NGAY_MANG_THAI != null && re1.NGAY_TIEM != null && re2.Ngay_tiem_UV_3 > re1.NGAY_MANG_THAI)
                        {
                            re2.ThangThai_3 = LaySoTuanNgayTiemNgayMangThai2((DateTime)re2.Ngay_tiem_UV_3, (DateTime)re1.NGAY_MANG_THAI);
                        }
                    }
                    else if (re1.SO_MUI_UV == 4)
                    {
                        re2.Ngay_tiem_UV_4 = re1.NGAY_TIEM;
                        re2.LAN_MANG_THAI = re1.LAN_MANG_THAI;
                        re2.TrangThai_4 = re1.TRANG_THAI_MUI_TIEM;
                        if (re1.NGAY_MANG_THAI != null && re1.NGAY_TIEM != null && re2.Ngay_tiem_UV_4 > re1.NGAY_MANG_THAI)
                        {
                            // Same week rule for slot 4.
                            re2.ThangThai_4 = LaySoTuanNgayTiemNgayMangThai2((DateTime)re2.Ngay_tiem_UV_4, (DateTime)re1.NGAY_MANG_THAI);
                        }
                    }
                    else if (re1.SO_MUI_UV == 5)
                    {
                        re2.Ngay_tiem_UV_5 = re1.NGAY_TIEM;
                        re2.LAN_MANG_THAI = re1.LAN_MANG_THAI;
                        re2.TrangThai_5 = re1.TRANG_THAI_MUI_TIEM;
                        if (re1.NGAY_MANG_THAI != null && re1.NGAY_TIEM != null && re2.Ngay_tiem_UV_5 > re1.NGAY_MANG_THAI)
                        {
                            // Same week rule for slot 5.
                            re2.ThangThai_5 = LaySoTuanNgayTiemNgayMangThai2((DateTime)re2.Ngay_tiem_UV_5, (DateTime)re1.NGAY_MANG_THAI);
                        }
                    }
                    // A value of 5 or more also sets the 5plus date, independently of the numbered
                    // branch above.
                    if (re1.SO_MUI_UV >= 5)
                    {
                        re2.Ngay_tiem_UV_5plus = re1.NGAY_TIEM;
                    }
                }
                cfg.Add(re2);
            }
            // An empty list when the SQL returns no rows.
            return cfg;
            
        }
        #endregion
    }
}
