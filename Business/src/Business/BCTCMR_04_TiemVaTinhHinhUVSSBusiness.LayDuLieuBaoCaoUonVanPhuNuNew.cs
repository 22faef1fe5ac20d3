/*
 * Builds one Oracle SQL statement from the search filters, runs it and returns one UonVanPhuNu row
 * per place, ordered by place name. A scope sub-query chosen from XaId or CapId becomes
 * COSO_TEMPT, which lists the facilities in scope with the ID and name each one is reported under.
 * The main query sorts Doi_Tuong_2 subjects into Loai_Dl groups, counts them per So_Mui_Uv value
 * through four UNION ALL parts keyed by facility, and sums those per place after an outer join to
 * COSO_TEMPT. A separate SO_CHET block totals two report tables per place ID, and the two halves
 * meet on that ID. Filter values go in as bind parameters; only the scope sub-query is spliced
 * into the text.
 */
using Business.CommonBusiness.BaoCao;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Data.SqlClient;
using System.Data.Common;
using System.Xml.Serialization;
using System.Dynamic;
using Dapper;
namespace Business.Business
{
    public partial class BCTCMR_04_TiemVaTinhHinhUVSSBusiness : GenericBussiness<Model.TCMR.BC_TCMR04_TIEM_UV>
    {
        /// <summary>
        /// The four counting parts are: doses of subjects registered in scope, grouped by
        /// registering facility; doses given in scope to subjects registered elsewhere, grouped by
        /// injecting facility; a head count feeding So_Phu_Nu_Co_Thai; and distinct Loai_Dl 2
        /// subjects feeding So_Phu_Nu_15_35. SO_CHET counts BC_TCMR06_UVSS detail rows by NGAY_CHET
        /// and sums BC_TCMR05_BTN case and death columns for BENH_TRUYEN_NHIEM_ID 5. It keys each
        /// report by its first non-null of XA_ID, HUYEN_ID and TINH_ID, and joins to SELECT
        /// DISTINCT ID so that facilities sharing one ID do not multiply those totals.
        /// </summary>
        public List<UonVanPhuNu> LayDuLieuBaoCao_UonVanPhuNu_New(GetTcte02InputViewBO SearchParam)
        {
            // Holds the COSO_TEMPT body, which every later CTE filters or joins on. If XaId is 0
            // or less and CapId is not 0 to 3, it stays empty and the WITH clause gets no
            // sub-query, so the statement cannot run; callers must supply one of those cases.
            string cotsoStr = "";

            // XaId is checked first, so any positive XaId selects this branch whatever CapId
            // holds. This sub-query uses only P_XA_ID, and unlike the CapId branches it does not
            // filter on PHANLOAI or HINHTHUC.
            if (SearchParam.XaId > 0)
            {
                // Each facility of the commune is its own row with ID set to XA_ID. Because the
                // final grouping is by TENCOSO and ID, facilities keep separate result rows, and
                // SO_CHET totals filed under that XA_ID are repeated on every one of them.
                // Example: facilities A and B of commune 10 both show commune 10's report totals.
                cotsoStr = @"SELECT COSO_ID,
                                TENCOSO,   
                                XA_ID ID
                              FROM COSOTIEMCHUNG
                              WHERE IS_ACTIVE =0
                              AND COSOTIEMCHUNG.XA_ID = :P_XA_ID";
            }
            else if (SearchParam.CapId == 3) //huyen
            {
                // Lists facilities of one district within one province, limited to PHANLOAI 0 and
                // HINHTHUC 4. ID is still each facility's XA_ID, so rows stay per facility, and
                // SO_CHET matches only reports whose first non-null ID equals one of those XA_ID
                // values.
                cotsoStr = @"SELECT COSO_ID,
                                TENCOSO,   
                                XA_ID ID
                              FROM COSOTIEMCHUNG
                              WHERE IS_ACTIVE =0
                              AND HUYEN_ID    = :P_HUYEN_ID
                              AND TINH_ID = :P_TINH_ID
                              AND PHANLOAI    = 0
                              AND HINHTHUC = 4
                                                ";
            }
            else if (SearchParam.CapId == 2) //tinh
            {
                // Joins facilities to HUYEN so each facility of the province carries its
                // district's name and ID. The final GROUP BY on TENCOSO and ID then merges all
                // facilities of a district into one row. Example: three facilities in district 7
                // give three COSO_TEMPT rows but one result row whose counts add all three.
                // SO_CHET matches here only reports whose first non-null of XA_ID, HUYEN_ID and
                // TINH_ID equals a listed district ID.
                cotsoStr = @"SELECT COSOTIEMCHUNG.COSO_ID,
                                HUYEN.TENHUYEN TENCOSO,   
                                HUYEN.HUYEN_ID ID
                              FROM COSOTIEMCHUNG, HUYEN
                              WHERE COSOTIEMCHUNG.HUYEN_ID    = HUYEN.HUYEN_ID
                              AND COSOTIEMCHUNG.TINH_ID    = HUYEN.TINH_ID
                              AND COSOTIEMCHUNG.IS_ACTIVE =0
                              AND HUYEN.IS_ACTIVE =0
                              AND COSOTIEMCHUNG.PHANLOAI    = 0
                              AND HUYEN.TINH_ID    = :P_TINH_ID";
            }
            else if (SearchParam.CapId == 1) //vung
            {
                // Same shape at province level: facilities of each active province whose VUNG_MIEN
                // equals P_VUNG_MIEN_ID, giving one result row per province.
                cotsoStr = @"SELECT COSOTIEMCHUNG.COSO_ID,
                            TINH.TENTINH TENCOSO, 
                            TINH.TINH_ID ID
                            FROM COSOTIEMCHUNG, TINH
                            WHERE COSOTIEMCHUNG.IS_ACTIVE =0
                                AND COSOTIEMCHUNG.TINH_ID    = TINH.TINH_ID
                                and TINH.IS_ACTIVE = 0
                              AND COSOTIEMCHUNG.PHANLOAI    = 0
                                AND TINH.VUNG_MIEN = :P_VUNG_MIEN_ID";
            }
            else if (SearchParam.CapId == 0) //quocgia
            {
                // Like the CapId 1 case without the VUNG_MIEN filter, so every active province
                // that has PHANLOAI 0 facilities appears; this part references no bind parameter.
                cotsoStr = @"SELECT COSOTIEMCHUNG.COSO_ID, 
                            TINH.TENTINH TENCOSO, 
                            TINH.TINH_ID ID
                            FROM COSOTIEMCHUNG, TINH
                            WHERE COSOTIEMCHUNG.IS_ACTIVE =0
                                AND COSOTIEMCHUNG.TINH_ID    = TINH.TINH_ID
                              AND COSOTIEMCHUNG.PHANLOAI    = 0
                                and TINH.IS_ACTIVE = 0";
            }
            // The first CASE branch wins, so a subject with a matching Lich_Su_Mang_Thai row is
            // Loai_Dl 1 even if aged 15 to 35; others are 2 by age or 0. Pn_Temp1 can give one row
            // per matching pregnancy record, which the COUNT(DISTINCT) aggregations absorb. In
            // Dtql_Temp each dose counts in the _Ql column of the registering facility, and in the
            // plain column only when given there; Dtngoai_Temp adds doses given in scope to
            // subjects registered at another facility to the injecting facility's plain columns.
            // Mt_Uv5 takes So_Mui_Uv 5 or more from Dtql_Temp but exactly 5 from Dtngoai_Temp.
            string sql = @"
            WITH COSO_TEMPT AS
              (" + cotsoStr + @"
              ),
            Pn_Temp1 AS
              (SELECT Dt.Doi_Tuong_2_Id Doi_Tuong_Id,
                Dt.Co_So_Id,
                Dt.Ngay_Sinh,
                :p_Nam - Extract(YEAR FROM Dt.Ngay_Sinh),
                Lsmt.Trang_Thai,
                Lsmt.Ngay_Mang_Thai,
                CASE
                  WHEN ((Lsmt.Ngay_Mang_Thai) >= (To_Date(:p_Tu_Ngay, 'DD/MM/YYYY') - 280)
                  AND (Lsmt.Ngay_Mang_Thai)    < (To_Date(:p_Toi_Ngay, 'DD/MM/YYYY')+ INTERVAL '1' DAY))
                  AND ((Lsmt.Ngay_Sinh_Em_Be) >= (To_Date(:p_Tu_Ngay, 'DD/MM/YYYY'))
                  OR (Lsmt.Ngay_Sinh_Em_Be)   IS NULL)
                  THEN 1
                  WHEN :p_Nam - Extract(YEAR FROM Dt.Ngay_Sinh) BETWEEN 15 AND 35
                  THEN 2
                  ELSE 0
                END Loai_Dl
              FROM Doi_Tuong_2 Dt
              LEFT JOIN Lich_Su_Mang_Thai Lsmt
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
              ),

              Dtql_Temp AS
              (SELECT T2.Doi_Tuong_Id Doi_Tuong_Id,
                T2.Co_So_Id Coso_Dk,
                T1.Co_So_Id Coso_Tiem,
                T1.Ke_Hoach_Tiem_Id,
                T1.So_Mui_Uv,
                T2.Loai_Dl Loai_Dl
              FROM Lich_Su_Tiem_2 T1
              JOIN Pn_Temp1 T2
              ON T1.Doi_Tuong_Id         = T2.Doi_Tuong_Id
              WHERE T2.Loai_Dl          IN (1, 2)
              AND T1.Is_Active           = 0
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
                T1.So_Mui_Uv,
                CASE
                  WHEN ((T3.Ngay_Mang_Thai) >= (To_Date(:p_Tu_Ngay, 'DD/MM/YYYY')  - 280)
                  AND (T3.Ngay_Mang_Thai)    < (To_Date(:p_Toi_Ngay, 'DD/MM/YYYY') + INTERVAL '1' DAY))
                  AND ((T3.Ngay_Sinh_Em_Be) >= (To_Date(:p_Tu_Ngay, 'DD/MM/YYYY'))
                  OR (T3.Ngay_Sinh_Em_Be)   IS NULL)
                  THEN 1
                  WHEN :p_Nam - Extract(YEAR FROM T2.Ngay_Sinh) BETWEEN 15 AND 35
                  THEN 2
                  ELSE 0
                END Loai_Dl
              FROM Lich_Su_Tiem_2 T1
              JOIN Doi_Tuong_2 T2
              ON T1.Doi_Tuong_Id = T2.Doi_Tuong_2_Id
              LEFT JOIN Lich_Su_Mang_Thai T3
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
              ),
            
            SO_CHET AS (
              SELECT x.DIA_PHUONG_ID,
                SUM(x.CHET_SO_SINH_TONG) as CHET_SO_SINH_TONG,
                SUM(x.CHET_SO_SINH_DIEU_TRA) as CHET_SO_SINH_DIEU_TRA,
                SUM(x.UVSS_MAC) as UVSS_MAC,
                SUM(x.UVSS_DIEU_TRA) as UVSS_DIEU_TRA,
                SUM(x.UVSS_CHET) as UVSS_CHET

                FROM ( 
                SELECT NVL(NVL(bc.XA_ID,HUYEN_ID),TINH_ID) AS DIA_PHUONG_ID,
                  COUNT(*)                                 AS CHET_SO_SINH_TONG,
                  SUM(
                  CASE
                    WHEN CT.DUOC_DIEU_TRA = 1
                    THEN 1
                    ELSE 0
                  END) AS CHET_SO_SINH_DIEU_TRA,
                  0    AS UVSS_MAC,
                  SUM(
                  CASE
                    WHEN CT.UON_VAN_SO_SINH = 1
                    AND CT.DUOC_DIEU_TRA    = 1
                    THEN 1
                    ELSE 0
                  END) AS UVSS_DIEU_TRA,
                  0    AS UVSS_CHET
                FROM BC_TCMR06_UVSS bc
                JOIN BC_TCMR06_UVSS_CHI_TIET ct
                ON bc.BAO_CAO_ID = ct.BAO_CAO_ID
                JOIN (SELECT DISTINCT ID FROM COSO_TEMPT) CS
                ON NVL(NVL(bc.XA_ID, bc.HUYEN_ID), bc.TINH_ID) = CS.id
                WHERE (CT.NGAY_CHET)                          >= To_Date(:p_Tu_Ngay, 'DD/MM/RRRR')
                AND (CT.NGAY_CHET)                             < To_Date(:p_Toi_Ngay, 'DD/MM/RRRR')+ INTERVAL '1' DAY
                AND ct.IS_ACTIVE                               = 0
                AND bc.TRANG_THAI                              = 1
                AND BC.IS_ACTIVE                               = 0
                GROUP BY NVL(NVL(bc.XA_ID, bc.HUYEN_ID), bc.TINH_ID)
                UNION ALL
                SELECT NVL(NVL(bc.XA_ID,HUYEN_ID),TINH_ID)                                                            AS DIA_PHUONG_ID,
                  0                                                                                                   AS CHET_SO_SINH_TONG,
                  0                                                                                                   AS CHET_SO_SINH_DIEU_TRA,
                  SUM(ct.DUOI_1T_TCDD_MAC + ct.DUOI_1T_KO_TCDD_MAC + ct.DUOI_1T_KO_TC_MAC + ct.DUOI_1T_KO_RO_MAC)     AS UVSS_MAC,
                  0                                                                                                   AS UVSS_DIEU_TRA,
                  SUM(ct.DUOI_1T_TCDD_CHET + ct.DUOI_1T_KO_TCDD_CHET + ct.DUOI_1T_KO_TC_CHET + ct.DUOI_1T_KO_RO_CHET) AS UVSS_CHET
                FROM BC_TCMR05_BTN bc
                JOIN BC_TCMR05_BTN_CHI_TIET ct
                ON bc.BAO_CAO_ID = ct.BAO_CAO_ID
                JOIN (SELECT DISTINCT ID FROM COSO_TEMPT) CS
                ON NVL(NVL(bc.XA_ID, bc.HUYEN_ID), bc.TINH_ID) = CS.id
                WHERE TO_DATE('15/'
                  || (
                  CASE
                    WHEN bc.thang < 10
                    THEN '0'
                      || TO_CHAR(bc.thang)
                    ELSE TO_CHAR(bc.thang)
                  END)
                  || '/'
                  || TO_CHAR(bc.nam), 'dd/MM/yyyy')
  
                  BETWEEN 
                  to_date('01' || SUBSTR(:p_Tu_Ngay, 3), 'dd/MM/yyyy' )
                  and
                  to_date('25' || SUBSTR(:p_Toi_Ngay, 3), 'dd/MM/yyyy' )
                AND ct.IS_ACTIVE            = 0
                AND bc.TRANG_THAI           = 1
                AND BC.IS_ACTIVE            = 0
                AND ct.BENH_TRUYEN_NHIEM_ID = 5
                AND bc.thang                > 0
                AND bc.thang                < 13
                GROUP BY NVL(NVL(bc.XA_ID, bc.HUYEN_ID), bc.TINH_ID)
                ) x GROUP BY x.DIA_PHUONG_ID
              )
                
          SELECT
          X.TEN_DIA_PHUONG,
          X.DIA_PHUONG_ID,
          X.SO_PHU_NU_CO_THAI,
          X.SO_PNCT_UV1_TN,
          X.SO_PNCT_UV1,
          X.SO_PNCT_UV2_TN,
          X.SO_PNCT_UV2,
          X.SO_PNCT_UV3_TN,
          X.SO_PNCT_UV3,
          X.SO_PNCT_UV4_TN,
          X.SO_PNCT_UV4,
          X.SO_PNCT_UV5_TN,
          X.SO_PNCT_UV5,
          X.SO_PNCT_UV2_TN_PLUS,
          X.SO_PNCT_UV2_PLUS,
          X.SO_PHU_NU_15_35,
          X.SO_PN1535_UV1_TN,
          X.SO_PN1535_UV1,
          X.SO_PN1535_UV2_TN,
          X.SO_PN1535_UV2,
          X.SO_PN1535_UV3_TN,
          X.SO_PN1535_UV3,
          X.SO_PN1535_UV4_TN,
          X.SO_PN1535_UV4,
          X.SO_PN1535_UV5_TN,
          X.SO_PN1535_UV5,
          NVL(SO_CHET.CHET_SO_SINH_TONG,0) CHET_SO_SINH_TONG ,
          NVL(SO_CHET.CHET_SO_SINH_DIEU_TRA,0) CHET_SO_SINH_DIEU_TRA,
          NVL(SO_CHET.UVSS_MAC,0) UVSS_MAC,
          NVL(SO_CHET.UVSS_DIEU_TRA, 0) UVSS_DIEU_TRA,
          NVL(SO_CHET.UVSS_CHET,0) UVSS_CHET
          FROM (
            SELECT Cs.Tencoso TEN_DIA_PHUONG,
              CS.ID DIA_PHUONG_ID ,
              SUM(NVL(Mt_Sodt, 0)) So_Phu_Nu_Co_Thai,
              SUM(Mt_Uv1) So_Pnct_Uv1_Tn,
              SUM(Mt_Uv1_Ql) So_Pnct_Uv1,
              SUM(Mt_Uv2) So_Pnct_Uv2_Tn,
              SUM(Mt_Uv2_Ql) So_Pnct_Uv2,
              SUM(Mt_Uv3) So_Pnct_Uv3_Tn,
              SUM(Mt_Uv3_Ql) So_Pnct_Uv3,
              SUM(Mt_Uv4) So_Pnct_Uv4_Tn,
              SUM(Mt_Uv4_Ql) So_Pnct_Uv4,
              SUM(Mt_Uv5) So_Pnct_Uv5_Tn,
              SUM(Mt_Uv5_Ql) So_Pnct_Uv5,
              SUM(Mt_Uv2_Plus) So_Pnct_Uv2_Tn_Plus,
              SUM(Mt_Uv2_Ql_Plus) So_Pnct_Uv2_Plus,
              SUM(NVL(T15_Sodt, 0)) So_Phu_Nu_15_35,
              SUM(T15_Uv1) So_Pn1535_Uv1_Tn,
              SUM(T15_Uv1_Ql) So_Pn1535_Uv1,
              SUM(T15_Uv2) So_Pn1535_Uv2_Tn,
              SUM(T15_Uv2_Ql) So_Pn1535_Uv2,
              SUM(T15_Uv3) So_Pn1535_Uv3_Tn,
              SUM(T15_Uv3_Ql) So_Pn1535_Uv3,
              SUM(T15_Uv4) So_Pn1535_Uv4_Tn,
              SUM(T15_Uv4_Ql) So_Pn1535_Uv4,
              SUM(T15_Uv5) So_Pn1535_Uv5_Tn,
              SUM(T15_Uv5_Ql) So_Pn1535_Uv5
            FROM
              (SELECT T1.Coso_Dk,
                0 Mt_Sodt,
                COUNT(DISTINCT
                CASE
                  WHEN T1.Loai_Dl  = 1
                  AND T1.So_Mui_Uv = 1
                  AND T1.Coso_Dk   = T1.Coso_Tiem
                  THEN T1.Doi_Tuong_Id
                  ELSE NULL
                END) Mt_Uv1,
                COUNT(DISTINCT
                CASE
                  WHEN T1.Loai_Dl  = 1
                  AND T1.So_Mui_Uv = 1
                  THEN T1.Doi_Tuong_Id
                  ELSE NULL
                END) Mt_Uv1_Ql,
                COUNT(DISTINCT
                CASE
                  WHEN T1.Loai_Dl  = 1
                  AND T1.So_Mui_Uv = 2
                  AND T1.Coso_Dk   = T1.Coso_Tiem
                  THEN T1.Doi_Tuong_Id
                  ELSE NULL
                END) Mt_Uv2,
                COUNT(DISTINCT
                CASE
                  WHEN T1.Loai_Dl  = 1
                  AND T1.So_Mui_Uv = 2
                  THEN T1.Doi_Tuong_Id
                  ELSE NULL
                END) Mt_Uv2_Ql,
                COUNT(DISTINCT
                CASE
                  WHEN T1.Loai_Dl  = 1
                  AND T1.So_Mui_Uv = 3
                  AND T1.Coso_Dk   = T1.Coso_Tiem
                  THEN T1.Doi_Tuong_Id
                  ELSE NULL
                END) Mt_Uv3,
                COUNT(DISTINCT
                CASE
                  WHEN T1.Loai_Dl  = 1
                  AND T1.So_Mui_Uv = 3
                  THEN T1.Doi_Tuong_Id
                  ELSE NULL
                END) Mt_Uv3_Ql,
                COUNT(DISTINCT
                CASE
                  WHEN T1.Loai_Dl  = 1
                  AND T1.So_Mui_Uv = 4
                  AND T1.Coso_Dk   = T1.Coso_Tiem
                  THEN T1.Doi_Tuong_Id
                  ELSE NULL
                END) Mt_Uv4,
                COUNT(DISTINCT
                CASE
                  WHEN T1.Loai_Dl  = 1
                  AND T1.So_Mui_Uv = 4
                  THEN T1.Doi_Tuong_Id
                  ELSE NULL
                END) Mt_Uv4_Ql,
                COUNT(DISTINCT
                CASE
                  WHEN T1.Loai_Dl  = 1
                  AND T1.So_Mui_Uv >= 5
                  AND T1.Coso_Dk   = T1.Coso_Tiem
                  THEN T1.Doi_Tuong_Id
                  ELSE NULL
                END) Mt_Uv5,
                COUNT(DISTINCT
                CASE
                  WHEN T1.Loai_Dl  = 1
                  AND T1.So_Mui_Uv >= 5
                  THEN T1.Doi_Tuong_Id
                  ELSE NULL
                END) Mt_Uv5_Ql,

                COUNT(DISTINCT
                CASE
                  WHEN T1.Loai_Dl  = 1
                  AND T1.So_Mui_Uv in (2,3,4,5)
                  AND T1.Coso_Dk   = T1.Coso_Tiem
                  THEN T1.Doi_Tuong_Id
                  ELSE NULL
                END) Mt_Uv2_Plus,
                COUNT(DISTINCT
                CASE
                  WHEN T1.Loai_Dl  = 1
                  AND T1.So_Mui_Uv in (2,3,4,5)
                  THEN T1.Doi_Tuong_Id
                  ELSE NULL
                END) Mt_Uv2_Ql_Plus,


                0 T15_Sodt,
                COUNT(DISTINCT
                CASE
                  WHEN T1.Loai_Dl  = 2
                  AND T1.So_Mui_Uv = 1
                  AND T1.Coso_Dk   = T1.Coso_Tiem
                  THEN T1.Doi_Tuong_Id
                  ELSE NULL
                END) T15_Uv1,
                COUNT(DISTINCT
                CASE
                  WHEN T1.Loai_Dl  = 2
                  AND T1.So_Mui_Uv = 1
                  THEN T1.Doi_Tuong_Id
                  ELSE NULL
                END) T15_Uv1_Ql,
                COUNT(DISTINCT
                CASE
                  WHEN T1.Loai_Dl  = 2
                  AND T1.So_Mui_Uv = 2
                  AND T1.Coso_Dk   = T1.Coso_Tiem
                  THEN T1.Doi_Tuong_Id
                  ELSE NULL
                END) T15_Uv2,
                COUNT(DISTINCT
                CASE
                  WHEN T1.Loai_Dl  = 2
                  AND T1.So_Mui_Uv = 2
                  THEN T1.Doi_Tuong_Id
                  ELSE NULL
                END) T15_Uv2_Ql,
                COUNT(DISTINCT
                CASE
                  WHEN T1.Loai_Dl  = 2
                  AND T1.So_Mui_Uv = 3
                  AND T1.Coso_Dk   = T1.Coso_Tiem
                  THEN T1.Doi_Tuong_Id
                  ELSE NULL
                END) T15_Uv3,
                COUNT(DISTINCT
                CASE
                  WHEN T1.Loai_Dl  = 2
                  AND T1.So_Mui_Uv = 3
                  THEN T1.Doi_Tuong_Id
                  ELSE NULL
                END) T15_Uv3_Ql,
                COUNT(DISTINCT
                CASE
                  WHEN T1.Loai_Dl  = 2
                  AND T1.So_Mui_Uv = 4
                  AND T1.Coso_Dk   = T1.Coso_Tiem
                  THEN T1.Doi_Tuong_Id
                  ELSE NULL
                END) T15_Uv4,
                COUNT(DISTINCT
                CASE
                  WHEN T1.Loai_Dl  = 2
                  AND T1.So_Mui_Uv = 4
                  THEN T1.Doi_Tuong_Id
                  ELSE NULL
                END) T15_Uv4_Ql,
                COUNT(DISTINCT
                CASE
                  WHEN T1.Loai_Dl  = 2
                  AND T1.So_Mui_Uv = 5
                  AND T1.Coso_Dk   = T1.Coso_Tiem
                  THEN T1.Doi_Tuong_Id
                  ELSE NULL
                END) T15_Uv5,
                COUNT(DISTINCT
                CASE
                  WHEN T1.Loai_Dl  = 2
                  AND T1.So_Mui_Uv = 5
                  THEN T1.Doi_Tuong_Id
                  ELSE NULL
                END) T15_Uv5_Ql
              FROM Dtql_Temp T1
              WHERE T1.Loai_Dl IN (1, 2)
              GROUP BY T1.Coso_Dk
              UNION ALL
              SELECT t.Coso_Tiem,
                0 Mt_Sodt,
                COUNT(DISTINCT
                CASE
                  WHEN t.Loai_Dl  = 1
                  AND t.So_Mui_Uv = 1
                  THEN t.Doi_Tuong_Id
                  ELSE NULL
                END) Mt_Uv1,
                0 Mt_Uv1_Ql,
                COUNT(DISTINCT
                CASE
                  WHEN t.Loai_Dl  = 1
                  AND t.So_Mui_Uv = 2
                  THEN t.Doi_Tuong_Id
                  ELSE NULL
                END) Mt_Uv2,
                0 Mt_Uv2_Ql,
                COUNT(DISTINCT
                CASE
                  WHEN t.Loai_Dl  = 1
                  AND t.So_Mui_Uv = 3
                  THEN t.Doi_Tuong_Id
                  ELSE NULL
                END) Mt_Uv3,
                0 Mt_Uv3_Ql,
                COUNT(DISTINCT
                CASE
                  WHEN t.Loai_Dl  = 1
                  AND t.So_Mui_Uv = 4
                  THEN t.Doi_Tuong_Id
                  ELSE NULL
                END) Mt_Uv4,
                0 Mt_Uv4_Ql,
                COUNT(DISTINCT
                CASE
                  WHEN t.Loai_Dl  = 1
                  AND t.So_Mui_Uv = 5
                  THEN t.Doi_Tuong_Id
                  ELSE NULL
                END) Mt_Uv5,
                0 Mt_Uv5_Ql,
                COUNT(DISTINCT
                CASE
                  WHEN t.Loai_Dl  = 1
                  AND t.So_Mui_Uv in (2,3,4,5)
                  THEN t.Doi_Tuong_Id
                  ELSE NULL
                END) Mt_Uv2_Plus,
                0 Mt_Uv2_Ql_Plus,


                0 T15_Sodt,
                COUNT(DISTINCT
                CASE
                  WHEN t.Loai_Dl  = 2
                  AND t.So_Mui_Uv = 1
                  THEN t.Doi_Tuong_Id
                  ELSE NULL
                END) T15_Uv1,
                0 T15_Uv1_Ql,
                COUNT(DISTINCT
                CASE
                  WHEN t.Loai_Dl  = 2
                  AND t.So_Mui_Uv = 2
                  THEN t.Doi_Tuong_Id
                  ELSE NULL
                END) T15_Uv2,
                0 T15_Uv2_Ql,
                COUNT(DISTINCT
                CASE
                  WHEN t.Loai_Dl  = 2
                  AND t.So_Mui_Uv = 3
                  THEN t.Doi_Tuong_Id
                  ELSE NULL
                END) T15_Uv3,
                0 T15_Uv3_Ql,
                COUNT(DISTINCT
                CASE
                  WHEN t.Loai_Dl  = 2
                  AND t.So_Mui_Uv = 4
                  THEN t.Doi_Tuong_Id
                  ELSE NULL
                END) T15_Uv4,
                0 T15_Uv4_Ql,
                COUNT(DISTINCT
                CASE
                  WHEN t.Loai_Dl  = 2
                  AND t.So_Mui_Uv = 5
                  THEN t.Doi_Tuong_Id
                  ELSE NULL
                END) T15_Uv5,
                0 T15_Uv5_Ql
              FROM Dtngoai_Temp t
              WHERE t.Loai_Dl IN (1, 2)
              AND t.Coso_Dk   != t.Coso_Tiem
              GROUP BY t.Coso_Tiem
              UNION ALL

              SELECT 
                dt.Co_So_Id as Coso_Dk ,
                COUNT(*) as Mt_Sodt,
                0 Mt_Uv1,
                0 Mt_Uv1_Ql,
                0 Mt_Uv2,
                0 Mt_Uv2_Ql,
                0 Mt_Uv3,
                0 Mt_Uv3_Ql,
                0 Mt_Uv4,
                0 Mt_Uv4_Ql,
                0 Mt_Uv5,
                0 Mt_Uv5_Ql,
                0 Mt_Uv2_Plus,
                0 Mt_Uv2_Ql_Plus,
                0 T15_Sodt,
                0 T15_Uv1,
                0 T15_Uv1_Ql,
                0 T15_Uv2,
                0 T15_Uv2_Ql,
                0 T15_Uv3,
                0 T15_Uv3_Ql,
                0 T15_Uv4,
                0 T15_Uv4_Ql,
                0 T15_Uv5,
                0 T15_Uv5_Ql
                FROM DOI_TUONG_2 dt
                WHERE dt.IS_ACTIVE = 0
                and NVL(dt.ngung_theo_doi,0) = 0
                AND EXISTS
                    (SELECT Coso_Id FROM Coso_Tempt cs WHERE cs.Coso_Id = Dt.Co_So_Id
                    )
                    and EXTRACT(YEAR FROM dt.NGAY_SINH) = (EXTRACT(YEAR FROM (To_Date(:p_Tu_Ngay, 'DD/MM/YYYY'))) - 1)
                    GROUP BY dt.Co_So_Id

              UNION ALL
              SELECT Co_So_Id Coso_Dk,
                0 Mt_Sodt,
                0 Mt_Uv1,
                0 Mt_Uv1_Ql,
                0 Mt_Uv2,
                0 Mt_Uv2_Ql,
                0 Mt_Uv3,
                0 Mt_Uv3_Ql,
                0 Mt_Uv4,
                0 Mt_Uv4_Ql,
                0 Mt_Uv5,
                0 Mt_Uv5_Ql,
                0 Mt_Uv2_Plus,
                0 Mt_Uv2_Ql_Plus,
                COUNT(DISTINCT
                CASE
                  WHEN Loai_Dl = 2
                  THEN doi_tuong_id
                  ELSE NULL
                END) T15_Sodt,
                0 T15_Uv1,
                0 T15_Uv1_Ql,
                0 T15_Uv2,
                0 T15_Uv2_Ql,
                0 T15_Uv3,
                0 T15_Uv3_Ql,
                0 T15_Uv4,
                0 T15_Uv4_Ql,
                0 T15_Uv5,
                0 T15_Uv5_Ql
              FROM Pn_Temp1
              GROUP BY Co_So_Id
              ) Ls,
              Coso_Tempt Cs
            WHERE Ls.Coso_Dk(+) = Cs.Coso_Id
            GROUP BY Cs.Tencoso,
              CS.ID
        ) x, SO_CHET
            where x.DIA_PHUONG_ID = SO_CHET.DIA_PHUONG_ID (+)
        ORDER BY x.TEN_DIA_PHUONG
       ";

            // Every bind value is added whatever scope branch was chosen, including ones that
            // branch never references; the names correspond to the :P_ and :p_ placeholders in the
            // text, which differ only in letter case.
            DynamicParameters parameter = new DynamicParameters();
            // TuNgay is parsed by the SQL as a DD/MM/YYYY string and used in several ways. Example
            // with '01/03/2023': doses count from 1 March 2023; pregnancy dates count from 280
            // days earlier; BTN monthly reports start at '01' plus SUBSTR from the third
            // character, giving '01/03/2023'; and So_Phu_Nu_Co_Thai counts subjects born in 2022,
            // the start year minus one.
            parameter.Add("P_TU_NGAY", SearchParam.TuNgay);
            // ToiNgay is the inclusive end day: the SQL adds one day and compares with <, so
            // '31/03/2023' admits anything before 1 April 2023. For the BTN monthly reports the
            // day is replaced by '25' and each report is dated the 15th of its month, so a report
            // for month 3 of 2023 falls between '01/03/2023' and '25/03/2023'.
            parameter.Add("P_TOI_NGAY", SearchParam.ToiNgay);
            // Year minus the birth year gives the age; 15 to 35 inclusive yields Loai_Dl 2 unless
            // a pregnancy match already yielded 1. Example: Year 2023 with a 1990 birth gives 33,
            // so 2; a 1987 birth gives 36, so 0 without a pregnancy match. It is separate from
            // TuNgay, so the age year and the report window come from different inputs.
            parameter.Add("P_NAM", SearchParam.Year);
            parameter.Add("P_TINH_ID", SearchParam.TinhId);
            parameter.Add("P_HUYEN_ID", SearchParam.HuyenId);
            // Referenced only when XaId is positive, which is also what selects that branch.
            parameter.Add("P_XA_ID", SearchParam.XaId);
            parameter.Add("P_VUNG_MIEN_ID", SearchParam.VungMienId);

            // Runs the statement through the base class's Query method with these parameters; the
            // column aliases of the final SELECT, such as TEN_DIA_PHUONG or SO_PNCT_UV1_TN, are
            // the names the rows carry. Dose columns come back NULL for a place with no counting
            // rows at all, since SUM over only outer-joined NULLs is NULL, while
            // So_Phu_Nu_Co_Thai, So_Phu_Nu_15_35 and the five SO_CHET columns are wrapped in NVL
            // and come back 0.
            var data = this.Query<UonVanPhuNu>(sql, parameter).ToList();
            // Gives the caller a list in every case; with no places in scope it is empty.
            return (data == null) ? new List<UonVanPhuNu>() : data;
        }
    }
}
