/*
 * Builds and runs Oracle SQL that counts completed vaccine doses by antigen and dose order for the
 * BaoCaoBusiness reports. LayDuLieuBaoCao_VacXinXinCoBanTheoKhangNguyen_GhiVaoBangTam covers one
 * commune and one injection day. Its fixed query starts from every commune and birth-month pair
 * with a completed injection that day, then left-joins five grouped subqueries on that pair.
 * LayDuLieuBaoCao0201_VacXinXinCoBanTheoKhangNguyen covers a date range and builds its SQL from
 * Build* helpers driven by the search object. It then replaces each row's BCG count with a
 * per-location call. Both bind values through Dapper DynamicParameters, and rows map onto the
 * report DTOs by column alias.
 */
using System.Collections.Generic;
using System.Linq;
using Business.Business;
using Dapper;
using Business.CommonBusiness.BaoCao;
using System.Data;
using System.Dynamic;

namespace Business.CommonBusiness
{
    public partial class BaoCaoBusiness : GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>
    {
        


        //  Vắc xin và vắc xin phối hợp
        /// <summary>
        /// lấy dữ liệu tiêm vắc xin cơ bản theo kháng nguyên của một xã trong một ngày tiêm
        /// </summary>
        public List<TCTEVacXinCoBanTheoKhangNguyenNew> LayDuLieuBaoCao_VacXinXinCoBanTheoKhangNguyen_GhiVaoBangTam(string ngay_tiem, int year, int xa_id)
        {
            // The row set comes from AllLocation: one row per commune (:PARENTID) and birth month,
            // written as to_char(ngay_sinh,'yyyyMM'). A child born on 15 March 2023 gives
            // '202303'. A pair appears only if a completed injection (TRANG_THAI_MUI_TIEM = 2)
            // falls on :NGAY_TIEM. Each joined subquery groups by the same commune and birth-month
            // key, so it matches at most one row, and every AllLocation row yields exactly one
            // output row. NVL2(x, x, 0) returns x when it is not null and 0 otherwise. That turns
            // a pair with no match in a subquery into zeros instead of nulls.
            string query = @"SELECT AllLocation.LocationId                       AS DIA_PHUONG_ID,
                              AllLocation.tuoi_hien_tai                        AS TUOI_HIEN_TAI,
                              NVL2(DATA7.SO_TCDD,DATA7.SO_TCDD,0)               AS TCDD ,
                              NVL2(DATA7.SO_TIEM_DU_8MUI,DATA7.SO_TIEM_DU_8MUI,0)     AS SO_TIEM_DU_8MUI,
                              NVL2(DATA8.SO_TRE_DUOC_BAO_VE_UVSS,DATA8.SO_TRE_DUOC_BAO_VE_UVSS,0) AS PHONG_UVSS ,
                              NVL2(DATA2.BCG,DATA2.BCG,0)                       AS BCG,
                              NVL2(DATA2.VGBSS_TRUOC_24,DATA2.VGBSS_TRUOC_24,0) AS VGBSS_TRUOC_24,
                              NVL2(DATA2.VGBSS_SAU_24,DATA2.VGBSS_SAU_24,0)     AS VGBSS_SAU_24,
                              NVL2(DATA2.VGB1,DATA2.VGB1,0)                     AS VGB1,
                              NVL2(DATA2.VGB2,DATA2.VGB2,0)                     AS VGB2,
                              NVL2(DATA2.VGB3,DATA2.VGB3,0)                     AS VGB3,
                              NVL2(DATA2.VGB3,DATA2.VGB4,0)                     AS VGB4,
                              NVL2(DATA5.OPV1,DATA5.OPV1,0)                     AS OPV1,
                              NVL2(DATA5.OPV2,DATA5.OPV2,0)                     AS OPV2,
                              NVL2(DATA5.OPV3_PLUS,DATA5.OPV3_PLUS,0)           AS OPV3_PLUS,

                              NVL2(DATA5.IPV1,DATA5.IPV1,0)                     AS IPV1,
                              NVL2(DATA5.IPV2,DATA5.IPV2,0)                     AS IPV2,
                              NVL2(DATA5.IPV3_PLUS,DATA5.IPV3_PLUS,0)           AS IPV3_PLUS,
                              NVL2(DATA4.SO_IPV,DATA4.SO_IPV,0)                 AS DU_BL,

                              NVL2(DATA2.BACHHAU1,DATA2.BACHHAU1,0)             AS BACHHAU1,
                              NVL2(DATA2.BACHHAU2,DATA2.BACHHAU2,0)             AS BACHHAU2,
                              NVL2(DATA2.BACHHAU3,DATA2.BACHHAU3,0)             AS BACHHAU3,

                              NVL2(DATA2.HOGA1,DATA2.HOGA1,0)                   AS HOGA1,
                              NVL2(DATA2.HOGA2,DATA2.HOGA2,0)                   AS HOGA2,
                              NVL2(DATA2.HOGA3,DATA2.HOGA3,0)                   AS HOGA3,

                              NVL2(DATA2.UONVAN1,DATA2.UONVAN1,0)               AS UONVAN1,
                              NVL2(DATA2.UONVAN2,DATA2.UONVAN2,0)               AS UONVAN2,
                              NVL2(DATA2.UONVAN3,DATA2.UONVAN3,0)               AS UONVAN3,

                              NVL2(DATA2.HIB1,DATA2.HIB1,0)                     AS HIB1,
                              NVL2(DATA2.HIB2,DATA2.HIB2,0)                     AS HIB2,
                              NVL2(DATA2.HIB3,DATA2.HIB3,0)                     AS HIB3,
                             
                              NVL2(DATA2.SOI,DATA2.SOI,0)                       AS SOI  
                FROM (
                    select l.XA_ID AS LocationId, to_char(dt.ngay_sinh,'yyyyMM') as tuoi_hien_tai
                    from doi_tuong_2 dt, lich_su_tiem_2 lst, xa l
                    where dt.is_active = 0 and l.is_active = 0 and lst.is_active = 0
                    AND lst.TRANG_THAI_MUI_TIEM = 2 AND dt.DOI_TUONG_2_ID=lst.DOI_TUONG_ID  AND lst.NGAY_TIEM IS NOT NULL AND (TRUNC(lst.NGAY_TIEM) = TO_DATE(:NGAY_TIEM,'DD/MM/YYYY') ) AND l.XA_ID=:PARENTID 
                    GROUP BY  l.XA_ID, to_char(dt.ngay_sinh,'yyyyMM')  ORDER BY  l.XA_ID ASC, to_char(dt.ngay_sinh,'yyyyMM') DESC ) AllLocation  
            LEFT JOIN 
                (SELECT l.XA_ID AS LocationId,
                    SUM(CASE
                    WHEN kn.khang_nguyen_id = 3
                       and kn.STT = 1
                       AND (kn.vgbss_24h = 0 OR trunc(dt.ngay_sinh) = trunc(lst.ngay_tiem)) 
                    THEN 1
                    ELSE 0
                    END) AS vgbss_truoc_24,
                    SUM(CASE
                        WHEN kn.khang_nguyen_id = 3
                            and kn.STT = 1
                            and kn.vgbss_24h = 1
                            and trunc(lst.ngay_tiem) - trunc(dt.ngay_sinh) > 0  and lst.ngay_tiem - dt.ngay_sinh <= 7 -- điều kiện bổ sung
                           THEN 1
                        ELSE 0
                    END) AS vgbss_sau_24,
                    SUM(CASE
                        WHEN kn.khang_nguyen_id = 3
                             AND kn.stt = 1 
                             THEN 1
                        ELSE 0
                    END) AS vgb1,
                    SUM(CASE
                        WHEN kn.khang_nguyen_id = 3
                             AND kn.stt = 2
                          THEN 1
                        ELSE 0
                    END) AS vgb2,
                    SUM(CASE
                        WHEN kn.khang_nguyen_id = 3
                             AND kn.stt = 3
                            THEN 1
                        ELSE 0
                    END) AS vgb3,
                    count(CASE WHEN kn.khang_nguyen_id = 3 AND kn.stt = 4 THEN dt.doi_tuong_2_id END) AS vgb4,
                    count(CASE WHEN kn.khang_nguyen_id = 270 AND kn.stt = 1 THEN dt.doi_tuong_2_id END) AS bcg,
                    SUM(CASE
                        WHEN kn.khang_nguyen_id = 5
                             AND kn.stt = 1
                         THEN 1
                        ELSE 0
                    END) AS bachhau1,
                    SUM(CASE
                        WHEN kn.khang_nguyen_id = 5
                             AND kn.stt = 2
                        THEN 1
                        ELSE 0
                    END) AS bachhau2,
                    SUM(CASE
                        WHEN kn.khang_nguyen_id = 5
                             AND kn.stt = 3
                        THEN 1
                        ELSE 0
                    END) AS bachhau3,
                    SUM(CASE
                        WHEN kn.khang_nguyen_id = 290
                             AND kn.stt = 1
                        THEN 1
                        ELSE 0
                    END) AS hoga1,
                    SUM(CASE
                        WHEN kn.khang_nguyen_id = 290
                             AND kn.stt = 2
                        THEN 1
                        ELSE 0
                    END) AS hoga2,
                    SUM(CASE
                        WHEN kn.khang_nguyen_id = 290
                             AND kn.stt = 3
                        THEN 1
                        ELSE 0
                    END) AS hoga3,
                    SUM(CASE
                        WHEN kn.khang_nguyen_id = 291
                             AND kn.stt = 1
                        THEN 1
                        ELSE 0
                    END) AS uonvan1,
                    SUM(CASE
                        WHEN kn.khang_nguyen_id = 291
                             AND kn.stt = 2
                        THEN 1
                        ELSE 0
                    END) AS uonvan2,
                    SUM(CASE
                        WHEN kn.khang_nguyen_id = 291
                             AND kn.stt = 3
                        THEN 1
                        ELSE 0
                    END) AS uonvan3,
                    SUM(CASE
                        WHEN kn.khang_nguyen_id = 172
                             AND kn.stt = 1
                        THEN 1
                        ELSE 0
                    END) AS hib1,
                    SUM(CASE
                        WHEN kn.khang_nguyen_id = 172
                             AND kn.stt = 2
                        THEN 1
                        ELSE 0
                    END) AS hib2,
                    SUM(CASE
                        WHEN kn.khang_nguyen_id = 172
                             AND kn.stt = 3
                        THEN 1
                        ELSE 0
                    END) AS hib3,
                    SUM(CASE
                        WHEN kn.khang_nguyen_id = 8
                             AND kn.stt = 1 THEN 1
                        ELSE 0
                    END) AS soi,
                     to_char(dt.ngay_sinh,'yyyyMM') as tuoi_hien_tai
                FROM DOI_TUONG_2 dt, LICH_SU_TIEM_2 lst, LICH_SU_TIEM_KHANG_NGUYEN kn,XA l  
                WHERE dt.IS_ACTIVE=0 AND l.IS_ACTIVE=0  AND lst.IS_ACTIVE=0 
                AND lst.TRANG_THAI_MUI_TIEM = 2 AND dt.DOI_TUONG_2_ID=lst.DOI_TUONG_ID  AND kn.doi_tuong_id = lst.doi_tuong_id  AND lst.NGAY_TIEM IS NOT NULL AND lst.LICH_SU_TIEM_ID=kn.LICH_SU_TIEM_ID  
                AND (TRUNC(lst.NGAY_TIEM) = TO_DATE(:NGAY_TIEM,'DD/MM/YYYY')  )  
                AND NVL(dt.NGUNG_THEO_DOI,0) = 0  AND EXTRACT (YEAR FROM dt.NGAY_SINH) >= :P_NAM - 1  AND dt.XA_DANG_KY_ID =  l.XA_ID AND l.XA_ID=:PARENTID 
                GROUP BY  l.XA_ID,to_char(dt.ngay_sinh,'yyyyMM')  ORDER BY  l.XA_ID ASC, to_char(dt.ngay_sinh,'yyyyMM') DESC 
                ) DATA2  ON DATA2.LocationId=AllLocation.LocationId AND DATA2.tuoi_hien_tai = AllLocation.tuoi_hien_tai
             LEFT JOIN 
                (select temp.locationid,
                        count(temp.ma_doi_tuong) as SO_IPV,
                         to_char(Temp.ngay_sinh,'yyyyMM') as tuoi_hien_tai
                from
                    (SELECT l.XA_ID AS LocationId, c.ma_doi_tuong, c.ngay_sinh  
                    FROM DOI_TUONG_2 c, lich_su_tiem_2 lst ,XA l  
                    WHERE l.IS_ACTIVE=0  AND c.IS_ACTIVE=0  AND c.NGAY_DU_MUI_BAI_LIET IS NOT NULL  AND c.DU_MUI_BAI_LIET = 1  AND c.doi_tuong_2_id = lst.doi_tuong_id 
                    AND (TRUNC(c.NGAY_DU_MUI_BAI_LIET)  = TO_DATE(:NGAY_TIEM,'DD/MM/YYYY') ) and EXTRACT (YEAR FROM c.NGAY_SINH) >= :P_NAM - 1  AND TRUNC(c.NGAY_SINH) <= TO_DATE(:NGAY_TIEM,'DD/MM/YYYY') 
                    AND NVL(c.NGUNG_THEO_DOI,0) = 0  AND c.XA_DANG_KY_ID=  l.XA_ID AND l.XA_ID=:PARENTID 
                    GROUP BY  l.XA_ID, c.ma_doi_tuong, c.ngay_sinh  ORDER BY  l.XA_ID ASC, to_char(c.ngay_sinh,'yyyyMM') DESC 
                    ) Temp 
                    GROUP BY temp.locationid, to_char(Temp.ngay_sinh,'yyyyMM')
                ) DATA4 ON DATA4.LocationId=AllLocation.LocationId  AND DATA4.tuoi_hien_tai = AllLocation.tuoi_hien_tai
             LEFT JOIN 
                (SELECT l.XA_ID AS LocationId,
                       count(distinct CASE WHEN lstkn.stt = 1 AND vx.duong_dung = 2  THEN dt.doi_tuong_2_id END) AS OPV1,
                       count(distinct CASE WHEN lstkn.stt = 2 AND vx.duong_dung = 2  THEN dt.doi_tuong_2_id END) AS OPV2,
                       count(distinct CASE WHEN lstkn.stt > 2 AND vx.duong_dung = 2  THEN dt.doi_tuong_2_id END) AS OPV3_PLUS,   
                       count(distinct CASE WHEN lstkn.stt = 1 AND vx.duong_dung = 1  THEN dt.doi_tuong_2_id END) AS IPV1,
                       count(distinct CASE WHEN lstkn.stt = 2 AND vx.duong_dung = 1  THEN dt.doi_tuong_2_id END) AS IPV2,
                       count(distinct CASE WHEN lstkn.stt > 2 AND vx.duong_dung = 1  THEN dt.doi_tuong_2_id END) AS IPV3_PLUS,
                       to_char(dt.ngay_sinh,'yyyyMM') as tuoi_hien_tai
                FROM doi_tuong_2 dt
                    join lich_su_tiem_2              lst on dt.doi_tuong_2_id = lst.doi_tuong_id and dt.is_active = 0  AND lst.is_active =0 AND lst.trang_thai_mui_tiem = 2 AND nvl(dt.ngung_theo_doi, 0) = 0
                    join lich_su_tiem_khang_nguyen   lstkn on  lstkn.lich_su_tiem_id = lst.lich_su_tiem_id
                    join vacxin_khang_nguyen         vx_kn on lstkn.khang_nguyen_id = vx_kn.khang_nguyen_id  AND vx_kn.is_active = 0
                    join vacxin_2                    vx on vx.vacxin_id = lst.vacxin_id and vx.is_active = 0,XA l 
                WHERE lst.ngay_tiem IS NOT NULL
                AND EXTRACT(YEAR FROM dt.ngay_sinh) >= :p_nam - 1
                AND trunc(dt.ngay_sinh) <= TO_DATE(:NGAY_TIEM,'DD/MM/YYYY')
                AND ( trunc(lst.ngay_tiem) = TO_DATE(:NGAY_TIEM,'DD/MM/YYYY') )
                AND vx_kn.khang_nguyen_id = 2 AND dt.XA_DANG_KY_ID=  l.XA_ID AND l.XA_ID=:PARENTID 
                GROUP BY l.XA_ID, to_char(dt.ngay_sinh,'yyyyMM') ORDER BY  l.XA_ID ASC, to_char(dt.ngay_sinh,'yyyyMM') DESC 
                ) DATA5  ON DATA5.LocationId=AllLocation.LocationId  AND DATA5.tuoi_hien_tai = AllLocation.tuoi_hien_tai
            LEFT JOIN 
                (SELECT l.XA_ID AS LocationId, COUNT(c.doi_tuong_2_id) as so_tcdd,
                        COUNT(c.doi_tuong_2_id) AS so_tiem_du_8mui,
                        to_char(c.ngay_sinh,'yyyyMM') as tuoi_hien_tai
                FROM DOI_TUONG_2 c ,XA l  
                WHERE l.IS_ACTIVE=0  AND c.IS_ACTIVE=0  AND c.NGAY_TIEM_CHUNG_DAY_DU IS NOT NULL  AND (TRUNC(c.NGAY_TIEM_CHUNG_DAY_DU) = TO_DATE(:NGAY_TIEM,'DD/MM/YYYY') ) 
                and EXTRACT (YEAR FROM c.NGAY_SINH) >= :P_NAM - 1   AND TRUNC(c.NGAY_SINH) <= TO_DATE(:NGAY_TIEM,'DD/MM/YYYY') AND NVL(c.NGUNG_THEO_DOI,0) = 0 AND c.tiem_chung_day_du = 1  
                AND c.XA_DANG_KY_ID=  l.XA_ID AND l.XA_ID=:PARENTID 
                GROUP BY  l.XA_ID, to_char(c.ngay_sinh,'yyyyMM')  ORDER BY  l.XA_ID ASC, to_char(c.ngay_sinh,'yyyyMM') DESC 
                ) DATA7  ON DATA7.LocationId=AllLocation.LocationId  AND DATA7.tuoi_hien_tai = AllLocation.tuoi_hien_tai
            LEFT JOIN 
                (SELECT l.XA_ID AS LocationId, COUNT (dt.DOI_TUONG_2_ID) AS SO_TRE_DUOC_BAO_VE_UVSS, to_char(dt.ngay_sinh,'yyyyMM') as tuoi_hien_tai
                FROM DOI_TUONG_2 dt , COSOTIEMCHUNG cs ,XA l  
                WHERE dt.CO_SO_ID = cs.COSO_ID and cs.IS_ACTIVE = 0 AND dt.IS_ACTIVE=0 AND dt.TRE_DUOC_BAO_VE_UVSS=1  
                AND (trunc(dt.ngay_bvuvss) = TO_DATE(:NGAY_TIEM,'DD/MM/YYYY') )  AND NVL(dt.NGUNG_THEO_DOI,0) = 0  
                AND EXTRACT(year FROM dt.NGAY_SINH) >= :P_NAM - 1 AND TRUNC(dt.NGAY_SINH) <= TO_DATE(:NGAY_TIEM,'DD/MM/YYYY')  
                AND cs.XA_ID =  l.XA_ID AND l.XA_ID=:PARENTID 
                GROUP BY  l.XA_ID, to_char(dt.ngay_sinh,'yyyyMM')  ORDER BY  l.XA_ID ASC, to_char(dt.ngay_sinh,'yyyyMM') DESC 
                ) DATA8  ON DATA8.LocationId=AllLocation.LocationId AND DATA8.tuoi_hien_tai = AllLocation.tuoi_hien_tai ";

            // Each name is bound once but used many times in the SQL text. :NGAY_TIEM appears in
            // every subquery.
            var p = new DynamicParameters();
            // xa_id goes to :PARENTID, which fixes every subquery to a single commune.
            p.Add("PARENTID", xa_id);
            // ngay_tiem is passed as a string and parsed by TO_DATE with 'DD/MM/YYYY', for example
            // "05/03/2024". A string in another format makes Oracle raise an error when the query
            // runs.
            p.Add("NGAY_TIEM", ngay_tiem);
            // year becomes :P_NAM, the lower bound on birth year used as :P_NAM - 1.
            p.Add("P_NAM", year);
            // Runs the query as plain text and returns one DTO per AllLocation row. The list is
            // empty when the commune had no completed injection that day.
            return Query<TCTEVacXinCoBanTheoKhangNguyenNew>(query, p, null, true, null, CommandType.Text).ToList();


        }
        /// <summary>
        /// hàm báo cáo 0201
        /// </summary>
        public List<TCTEVacXinCoBanTheoKhangNguyen> LayDuLieuBaoCao0201_VacXinXinCoBanTheoKhangNguyen(BaoCaoSearchBO SearchParam)
        {
            // The fixed head of the outer SELECT. SO_TRE_DUOI_1_TUOI, SO_TCDD,
            // SO_TRE_DUOC_BAO_VE_UVSS, the IPV columns and DU_BL are constant 0 here, so this
            // report fills only the DATA2-based columns. TEN_DIA_PHUONG must be supplied by the
            // AllLocation subquery.
            var query = " SELECT AllLocation.LocationId AS DIA_PHUONG_ID,\r\n" +
                        "                                AllLocation.TEN_DIA_PHUONG                   AS TEN_DIA_PHUONG,\r\n" +
                        "                              0                                                 AS SO_TRE_DUOI_1_TUOI,\r\n" +
                        "                              0                                                 AS SO_TCDD ,\r\n" +
                        "                              0                                                 AS SO_TRE_DUOC_BAO_VE_UVSS ,\r\n" +
                        "                              NVL2(DATA2.BCG,DATA2.BCG,0)                       AS BCG,\r\n" +
                        "                              NVL2(DATA2.VGBSS_TRUOC_24,DATA2.VGBSS_TRUOC_24,0) AS VGBSS_TRUOC_24,\r\n" +
                        "                              NVL2(DATA2.VGBSS_SAU_24,DATA2.VGBSS_SAU_24,0)     AS VGBSS_SAU_24,\r\n" +
                        "                              NVL2(DATA2.VGB1,DATA2.VGB1,0)                     AS VGB1,\r\n" +
                        "                              NVL2(DATA2.VGB2,DATA2.VGB2,0)                     AS VGB2,\r\n" +
                        "                              NVL2(DATA2.VGB3,DATA2.VGB3,0)                     AS VGB3,\r\n" +
                        "                              NVL2(DATA2.VGB3,DATA2.VGB4,0)                     AS VGB4,\r\n" +
                        "\r\n" +
                        "                              NVL2(DATA2.OPV1,DATA2.OPV1,0)                     AS OPV1,\r\n" +
                        "                              NVL2(DATA2.OPV2,DATA2.OPV2,0)                     AS OPV2,\r\n" +
                        "                              NVL2(DATA2.OPV3,DATA2.OPV3,0)                     AS OPV3_PLUS,\r\n" +
                        "                              0                                                 AS IPV1,\r\n" +
                        "                              0                                                 AS IPV2,\r\n" +
                        "                              0                                                 AS IPV3_PLUS,\r\n" +
                        "                              0                                                 AS DU_BL,\r\n" +
                        "\r\n" +
                        "                              NVL2(DATA2.BACHHAU1,DATA2.BACHHAU1,0)             AS BACHHAU1,\r\n" +
                        "                              NVL2(DATA2.BACHHAU2,DATA2.BACHHAU2,0)             AS BACHHAU2,\r\n" +
                        "                              NVL2(DATA2.BACHHAU3,DATA2.BACHHAU3,0)             AS BACHHAU3,\r\n" +
                        "\r\n" +
                        "                              NVL2(DATA2.HIB1,DATA2.HIB1,0)                     AS HIB1,\r\n" +
                        "                              NVL2(DATA2.HIB2,DATA2.HIB2,0)                     AS HIB2,\r\n" +
                        "                              NVL2(DATA2.HIB3,DATA2.HIB3,0)                     AS HIB3,\r\n" +
                        "                             \r\n" +
                        "                              NVL2(DATA2.SOI,DATA2.SOI,0)                       AS SOI ";
            // AllLocation is the helper's SELECT body. The outer list reads LocationId and
            // TEN_DIA_PHUONG from it, so the helper output must expose both under those names.
            query += " FROM (SELECT " + BuildQueryAllLocations(SearchParam) + ") AllLocation ";
            // The helper's select list is followed directly by the SUM columns. It must therefore
            // end with a comma and alias the location as LocationId, which the final ON clause
            // joins on.
            query += " LEFT JOIN (SELECT " + BuildQuerySelectLocationsForLichSuTiem(SearchParam);
            // These counts match the daily query's with a few differences. vgb4 takes every dose
            // order 4 or higher. vgbss_truoc_24 and vgbss_sau_24 rely on the vgbss_24h flag alone,
            // without date checks. The OPV columns use lst.vacxin_id = 4 and lst.thu_tu_mui_tiem
            // and count distinct lich_su_tiem_id, which gives injections, not children. Doses from
            // order 3 upward fall into opv3. The bcg computed here is later overwritten per row.
            query += "                              SUM(CASE\r\n" +
                         "                                  WHEN kn.khang_nguyen_id = 3\r\n" +
                         "                                       AND kn.stt = 1\r\n" +
                         "                                       AND kn.vgbss_24h = 0\r\n" +
                         "                                  THEN 1\r\n" +
                         "                                  ELSE 0\r\n" +
                         "                              END) AS vgbss_truoc_24,\r\n" +
                         "                              SUM(CASE\r\n" +
                         "                                  WHEN kn.khang_nguyen_id = 3\r\n" +
                         "                                       AND kn.stt = 1\r\n" +
                         "                                       AND kn.vgbss_24h = 1\r\n" +
                         "                                      THEN 1\r\n" +
                         "                                  ELSE 0\r\n" +
                         "                              END) AS vgbss_sau_24,\r\n" +
                         "                              SUM(CASE\r\n" +
                         "                                  WHEN kn.khang_nguyen_id = 3\r\n" +
                         "                                       AND kn.stt = 1 \r\n" +
                         "                                       THEN 1\r\n" +
                         "                                  ELSE 0\r\n" +
                         "                              END) AS vgb1,\r\n" +
                         "                              SUM(CASE\r\n" +
                         "                                  WHEN kn.khang_nguyen_id = 3\r\n" +
                         "                                       AND kn.stt = 2\r\n" +
                         "                                    THEN 1\r\n" +
                         "                                  ELSE 0\r\n" +
                         "                              END) AS vgb2,\r\n" +
                         "                              SUM(CASE\r\n" +
                         "                                  WHEN kn.khang_nguyen_id = 3\r\n" +
                         "                                       AND kn.stt = 3\r\n" +
                         "                                      THEN 1\r\n" +
                         "                                  ELSE 0\r\n" +
                         "                              END) AS vgb3,\r\n" +
                         "                              SUM(CASE\r\n" +
                         "                                  WHEN kn.khang_nguyen_id = 3\r\n" +
                         "                                       AND kn.stt >= 4\r\n" +
                         "                                  THEN 1\r\n" +
                         "                                  ELSE 0\r\n" +
                         "                              END) AS vgb4,\r\n" +
                          "                             SUM(CASE\r\n" +
                         "                                  WHEN kn.khang_nguyen_id = 270 \r\n" +
                         "                                       AND kn.stt = 1 \r\n" +
                         "                                       THEN 1\r\n" +
                         "                                  ELSE 0\r\n" +
                         "                              END) AS bcg,-- BCG: lao\r\n" +
                         "                              SUM(CASE\r\n" +
                         "                                  WHEN kn.khang_nguyen_id = 5\r\n" +
                         "                                       AND kn.stt = 1\r\n" +
                         "                                   THEN 1\r\n" +
                         "                                  ELSE 0\r\n" +
                         "                              END) AS bachhau1, --DPT1\r\n" +
                         "                              SUM(CASE\r\n" +
                         "                                  WHEN kn.khang_nguyen_id = 5\r\n" +
                         "                                       AND kn.stt = 2\r\n" +
                         "                                  THEN 1\r\n" +
                         "                                  ELSE 0\r\n" +
                         "                              END) AS bachhau2,\r\n" +
                         "                              SUM(CASE\r\n" +
                         "                                  WHEN kn.khang_nguyen_id = 5\r\n" +
                         "                                       AND kn.stt = 3\r\n" +
                         "                                  THEN 1\r\n" +
                         "                                  ELSE 0\r\n" +
                         "                              END) AS bachhau3,\r\n" +
                          "                              SUM(CASE\r\n" +
                         "                                  WHEN kn.khang_nguyen_id = 172\r\n" +
                         "                                       AND kn.stt = 1\r\n" +
                         "                                  THEN 1\r\n" +
                         "                                  ELSE 0\r\n" +
                         "                              END) AS hib1,\r\n" +
                         "                              SUM(CASE\r\n" +
                         "                                  WHEN kn.khang_nguyen_id = 172\r\n" +
                         "                                       AND kn.stt = 2\r\n" +
                         "                                  THEN 1\r\n" +
                         "                                  ELSE 0\r\n" +
                         "                              END) AS hib2,\r\n" +
                         "                              SUM(CASE\r\n" +
                         "                                  WHEN kn.khang_nguyen_id = 172\r\n" +
                         "                                       AND kn.stt = 3\r\n" +
                         "                                  THEN 1\r\n" +
                         "                                  ELSE 0\r\n" +
                         "                              END) AS hib3,\r\n" +
                         "                              COUNT(DISTINCT CASE\r\n" +
                         "                                  WHEN lst.vacxin_id = 4\r\n" +
                         "                                       AND lst.thu_tu_mui_tiem = 1 THEN lst.lich_su_tiem_id\r\n" +
                         "                                  ELSE NULL\r\n" +
                         "                              END) AS opv1,\r\n" +
                         "                              COUNT(DISTINCT CASE\r\n" +
                         "                                  WHEN lst.vacxin_id = 4\r\n" +
                         "                                       AND lst.thu_tu_mui_tiem = 2 THEN lst.lich_su_tiem_id\r\n" +
                         "                                  ELSE NULL\r\n" +
                         "                              END) AS opv2,\r\n" +
                         "                              COUNT(DISTINCT CASE\r\n" +
                         "                                  WHEN lst.vacxin_id = 4\r\n" +
                         "                                       AND lst.thu_tu_mui_tiem >= 3 THEN lst.lich_su_tiem_id\r\n" +
                         "                                  ELSE NULL\r\n" +
                         "                              END) AS opv3,\r\n" +
                         "                              SUM(CASE\r\n" +
                         "                                  WHEN kn.khang_nguyen_id = 8\r\n" +
                         "                                       AND kn.stt = 1 THEN 1\r\n" +
                         "                                  ELSE 0\r\n" +
                         "                              END) AS soi";
            // Tables are comma-joined, and the joins live in the WHERE clause. The location table
            // added by the next helper must carry alias l, because the WHERE text tests
            // l.IS_ACTIVE.
            query += " FROM DOI_TUONG_2 dt, LICH_SU_TIEM_2 lst, LICH_SU_TIEM_KHANG_NGUYEN kn ";
            // Appends the location table or tables to the FROM list, starting with the comma
            // needed after kn.
            query += BuildQueryFromLocationsForLichSuTiem(SearchParam);

            // BETWEEN includes both ends, so a TU_NGAY to TOI_NGAY range of 01/01/2024 to
            // 31/01/2024 includes injections on the 31st. The birth-year bound here is :P_NAM - 2,
            // one year wider than the daily query. With year 2024, births from 2022 onward pass.
            // The helper's output is appended right after "dt.XA_DANG_KY_ID=" and completes that
            // comparison.
            query += " WHERE dt.IS_ACTIVE=0 AND l.IS_ACTIVE=0  AND lst.IS_ACTIVE=0  " +
                    "  AND lst.TRANG_THAI_MUI_TIEM = 2 " +
                      " AND dt.DOI_TUONG_2_ID=lst.DOI_TUONG_ID  " +
                        " AND kn.doi_tuong_id = lst.doi_tuong_id  AND lst.NGAY_TIEM IS NOT NULL AND lst.LICH_SU_TIEM_ID=kn.LICH_SU_TIEM_ID" +
                        " and lst.HINH_THUC_TIEM_CHUNG = 1" +    //Loại trừ dữ liệu tiêm vét
                        " AND  (TRUNC(lst.NGAY_TIEM) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') " +
                        "   AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY') )  " +
                        "  AND NVL(dt.NGUNG_THEO_DOI,0) = 0  " +
                        "  AND EXTRACT (YEAR FROM dt.NGAY_SINH) >= :P_NAM - 2  " +
                        "  AND dt.XA_DANG_KY_ID= " + BuildQueryWhereLocationsForLichSuTiem(SearchParam);


            // Grouping is by location only, with no birth month, so DATA2 has one row per
            // location.
            query += "GROUP BY " + BuildQueryGroupByLocationsForLichSuTiem(SearchParam);
            // The ORDER BY text from the helper is placed inside the DATA2 subquery.
            query += BuildQueryOrderByLocationsForLichSuTiem(SearchParam);
            // The join is on LocationId only, so each AllLocation row matches at most one DATA2
            // row. A location with no injections in the range keeps zeros through NVL2.
            query += ") DATA2  ON DATA2.LocationId=AllLocation.LocationId ";

            // Parameter names here must match the placeholders written into the SQL text above and
            // by the helpers.
            var p = new DynamicParameters();
            // PARENTID is bound only when CAP_ID is positive. When CAP_ID is zero or negative, no
            // such parameter is supplied.
            if (SearchParam.CAP_ID > 0)
            {
                // The parent id value comes from BuildQueryGetParentId, not directly from
                // SearchParam.
                p.Add("PARENTID", BuildQueryGetParentId(SearchParam));
            }
            // TU_NGAY and TOI_NGAY are parsed with 'DD/MM/YYYY', so they must be in that format.
            p.Add("TU_NGAY", SearchParam.TU_NGAY);
            p.Add("TOI_NGAY", SearchParam.TOI_NGAY);
            // YEAR becomes :P_NAM, which sets the birth-year bound as YEAR - 2.
            p.Add("P_NAM", SearchParam.YEAR);
            // The query returns one row per location produced by AllLocation.
            var lstData = Query<TCTEVacXinCoBanTheoKhangNguyen>(query, p, null, true, null, CommandType.Text).ToList();
            //lấy DS tiêm BCG theo đối tượng trẻ được tiêm lao
            lstData.ForEach(tt =>
            {
                // The BCG value counted in SQL is replaced for every row by a separate call for
                // that location with antigen id 270. The number of calls grows with the number of
                // rows.
                tt.BCG = LayDanhSachTiemChungLaoTheoDiaBan(SearchParam, tt.DIA_PHUONG_ID, 270);
            });
            // Returns the rows with their replaced BCG values. The list is empty when AllLocation
            // yields no locations.
            return lstData;
        }

    }
}
