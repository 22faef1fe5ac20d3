/*
 * Builds one Oracle SQL statement and runs it to report, per locality, how many women received
 * each dose number (So_Mui_Uv) between TuNgay and ToiNgay, split into the pregnancy group (Loai_Dl
 * 1) and the age group (Loai_Dl 2). It also adds head counts and totals merged from two report
 * tables. The C# code only joins text. A facility subquery picked by XaId and CapId becomes the
 * COSO_TEMPT CTE, LoaiSoLieu picks whether doses are counted at the registration facility or the
 * injecting facility, and fixed pieces add the head counts, SO_CHET and the final SELECT. Each
 * later piece reads CTEs defined by earlier ones, so the order of concatenation must stay as
 * written. Search values travel only as bind parameters; only XaId, CapId and LoaiSoLieu change
 * the SQL text.
 */
using Business.CommonBusiness;
using Business.CommonBusiness.BaoCao;
using Dapper;
using DAL;
using Model;
using Model.TCMR;
using Payment.Utility;
using System.Collections.Generic;
using System.Linq;

namespace Business.Business
{
    public partial class BCTCMR_04_TiemVaTinhHinhUVSSBusiness : GenericBussiness<BC_TCMR04_TIEM_UV>
    {
        /// <summary>
        /// Returns one UonVanPhuNu per row of the final SELECT. SearchParam both chooses the SQL
        /// branches and supplies every bind value, and cnn supplies the NIIS_VALUE passed to Query.
        /// The result is one row per TENCOSO and ID pair of COSO_TEMPT that has at least one union
        /// row, ordered by TEN_DIA_PHUONG.
        /// </summary>
        public List<UonVanPhuNu> LayDuLieuBaoCao_UonVanPhuNu_New_2(TCMR_TYPE cnn, GetTcte02InputViewBO SearchParam)
        {

            // Every variant must return COSO_ID, TENCOSO and ID. COSO_ID is matched against the
            // facility IDs of people and injections, while TENCOSO and ID together form the group
            // key and label of the output rows, and ID alone is the key SO_CHET joins on.
            string softQuery = "";
            // A commune filter takes precedence: when XaId is positive, CapId is not consulted and
            // only facilities whose XA_ID equals P_XA_ID are used.
            if (SearchParam.XaId > 0)
            {
                // Here TENCOSO is each facility's own name while ID is the commune, so the report
                // keeps one row per facility name, all carrying the same commune ID as their join
                // key to SO_CHET.
                softQuery = @"SELECT COSO_ID,
                                TENCOSO,   
                                XA_ID ID
                              FROM COSOTIEMCHUNG
                              WHERE IS_ACTIVE =0
                              AND COSOTIEMCHUNG.XA_ID = :P_XA_ID";
            }
            else
            {
                // CapId 3 takes facilities of one district within one province, limited to
                // PHANLOAI 0 and HINHTHUC 4. ID is again the facility's XA_ID and TENCOSO its own
                // name, so rows are per facility name and keyed by commune.
                if (SearchParam.CapId == 3)
                {
                    softQuery = @"SELECT COSO_ID,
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
                else if (SearchParam.CapId == 2)
                {
                    // CapId 2 labels each facility with its district name and keys it by HUYEN_ID.
                    // The TINH_ID equality keeps district and facility in the same province.
                    // Because TENCOSO and ID both come from the district, facilities of one
                    // district merge: three facilities in district 7 give one row for district 7
                    // with their counts summed.
                    softQuery = @"SELECT a.COSO_ID,
                                  b.TENHUYEN TENCOSO,
                                  b.HUYEN_ID ID
                                FROM COSOTIEMCHUNG a
                                JOIN  HUYEN b on a.HUYEN_ID = b.HUYEN_ID
                                WHERE 
                                a.TINH_ID    = b.TINH_ID
                                AND a.IS_ACTIVE  =0
                                AND b.IS_ACTIVE          =0
                                AND a.PHANLOAI   = 0
                                AND b.TINH_ID            = :P_TINH_ID ";

                }
                else if (SearchParam.CapId == 1)
                {
                    // CapId 1 keys facilities by province and keeps only provinces whose VUNG_MIEN
                    // equals P_VUNG_MIEN_ID; each province becomes one output row.
                    softQuery = @" SELECT a.COSO_ID,
                                  b.TENTINH TENCOSO,
                                  b.TINH_ID ID
                                FROM COSOTIEMCHUNG a
                                  JOIN TINH b on a.TINH_ID     = b.TINH_ID
                                WHERE a.IS_ACTIVE =0
                                AND b.IS_ACTIVE            = 0
                                AND a.PHANLOAI    = 0
                                AND b.VUNG_MIEN            = :P_VUNG_MIEN_ID ";

                }
                else if (SearchParam.CapId == 0)
                {
                    // CapId 0 keys facilities by province with no region or province condition, so
                    // every province with IS_ACTIVE 0 that has a matching facility can appear.
                    softQuery = @" SELECT a.COSO_ID,
                                  b.TENTINH TENCOSO,
                                  b.TINH_ID ID
                                FROM COSOTIEMCHUNG a
                                JOIN TINH b on a.TINH_ID     = b.TINH_ID
                                WHERE a.IS_ACTIVE =0
                                AND a.PHANLOAI    = 0
                                AND b.IS_ACTIVE            = 0 ";


                }
            }

            // Pn_Temp1 holds the women in scope; Loai_Dl is 1 when a pregnancy overlaps the period,
            // else 2 when aged 15 to 35. The pregnancy must start no more than 280 days before
            // TuNgay and no later than the end of ToiNgay, and the baby must not have been born
            // before TuNgay, or the birth date must still be empty. For example, TuNgay 01/01/2020
            // accepts pregnancy start dates from 27/03/2019 onward.
            string cols = @"
            WITH COSO_TEMPT AS
              ("+ softQuery + @"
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
                      WHERE Dt.Gioi_Tinh           = 1" + (SearchParam.XaId > 0 || SearchParam.CapId >= 2 ? "   AND Dt.TINH_ID            = :P_TINH_ID" : "") + @"
                      AND EXISTS
                        (SELECT Coso_Id FROM Coso_Tempt cs WHERE cs.Coso_Id = Dt.Co_So_Id
                        )
                      AND Dt.Is_Active = 0
              ),
            ";
            // LoaiSoLieu 1 counts doses for women registered at in-scope facilities, wherever they
            // were injected. Any other value counts doses given at in-scope facilities, wherever
            // the woman is registered. Each branch defines a different CTE name, and the branch at
            // the main SELECT below must read the one defined here.
            if (SearchParam.LoaiSoLieu == 1)
            {
                // Dtql_Temp keeps injections with TRANG_THAI_MUI_TIEM 2 and a dose number, given
                // from TuNgay up to the end of ToiNgay, to women of Pn_Temp1 classified 1 or 2. It
                // carries both the registration facility (Coso_Dk) and the injecting facility
                // (Coso_Tiem), so later counts can separate doses given at home from doses given
                // elsewhere. A woman with two matching pregnancy rows yields two rows per
                // injection, which COUNT(DISTINCT) later absorbs.
                cols += @"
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
                    ";
            }
            else
            {
                // Dtngoai_Temp starts from injections given at an in-scope facility and joins the
                // woman whatever her registration facility. It repeats the Loai_Dl rule inline
                // because Pn_Temp1 only holds women registered in scope. Only women with
                // ngung_theo_doi 0 are kept, and no province condition applies. The pregnancy LEFT
                // JOIN can multiply rows per injection, so only distinct woman IDs are counted
                // later. The "+ INTERVAL '1' DAY" bound makes an injection at any time on ToiNgay
                // count.
                cols += @"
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
                      AND T2.ngung_theo_doi      = 0
                      AND EXISTS
                        (SELECT Coso_Id FROM Coso_Tempt WHERE Coso_Tempt.Coso_Id = T1.Co_So_Id
                        )
                      AND (T1.Ngay_Tiem) >= To_Date(:p_Tu_Ngay, 'DD/MM/RRRR')
                      AND (T1.Ngay_Tiem)  < To_Date(:p_Toi_Ngay, 'DD/MM/RRRR')+ INTERVAL '1' DAY
                      ),
                         ";
            }

            // SO_CHET sums, per key (XA_ID, else HUYEN_ID, else TINH_ID, matched against
            // COSO_TEMPT IDs), rows with TRANG_THAI 1 and IS_ACTIVE 0 from two report tables. The
            // detail half counts rows whose NGAY_CHET lies in the period. The monthly half dates
            // each report on the 15th of its month and keeps months from the 1st of TuNgay's month
            // to the 25th of ToiNgay's month. For example, 10/03/2024 to 05/06/2024 takes March
            // through June. The thang 1–12 check keeps TO_DATE valid, and the outer GROUP BY
            // merges both halves.
            cols += @"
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
              (
          ";
            // Every branch of the Ls union must return the same 25 columns in the same order. The
            // branch below supplies dose counts with Mt_Sodt and T15_Sodt fixed at 0, because the
            // later branches supply those. Ls rows are joined to COSO_TEMPT on Coso_Dk, summed per
            // TENCOSO and ID, then outer-joined to SO_CHET through Oracle's (+) syntax, so missing
            // SO_CHET figures become 0 through NVL.
            if (SearchParam.LoaiSoLieu == 1)
            {
                // Each woman counts at most once per column, through COUNT(DISTINCT) on her ID,
                // but one woman given doses 1 and 2 in the period counts in both columns. Plain
                // columns also require Coso_Dk = Coso_Tiem, while _Ql columns ignore where the
                // dose was given. For example, a woman registered at A who gets dose 2 at B adds 1
                // to Mt_Uv2_Ql for A and nothing to Mt_Uv2. Mt_Uv5 takes dose numbers 5 and above,
                // and each _Plus column counts a woman once for any of doses 2–5.
                cols += @"
            SELECT T1.Coso_Dk,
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
            ";
            }
            else
            {
                // Rows are grouped by the injecting facility, renamed Coso_Dk so the union columns
                // and the COSO_TEMPT join line up. Every woman injected at that facility counts in
                // the plain columns, and all _Ql columns are fixed at 0 in this mode. Mt_Uv5 and
                // T15_Uv5 take dose number 5 only, and Mt_Uv2_Plus counts a woman once for any of
                // doses 2–5.
                cols += @"

              SELECT t.Coso_Tiem Coso_Dk,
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
              GROUP BY t.Coso_Tiem
                ";
            }
            // The first head-count branch, reported as So_Phu_Nu_Co_Thai, is COUNT(*) of
            // DOI_TUONG_2 rows with IS_ACTIVE 0 and ngung_theo_doi 0 or null at in-scope
            // facilities. No gender condition applies, and the birth year it takes depends on
            // sysdate. For example, TuNgay 01/03/2024 run during 2024 counts births of 2023, run
            // in 2025 counts births of 2024, and a TuNgay in a later year than today matches none.
            // The second branch counts distinct Pn_Temp1 women of group 2 per registration
            // facility.
            cols += @"

              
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
                    and 
                        (
                            (EXTRACT(YEAR FROM dt.NGAY_SINH) = (EXTRACT(YEAR FROM (To_Date(:p_Tu_Ngay, 'DD/MM/YYYY'))) - 1)
                            AND 
                            EXTRACT(YEAR FROM (sysdate)) = EXTRACT(YEAR FROM (To_Date(:p_Tu_Ngay, 'DD/MM/YYYY'))))
                        OR
                            (EXTRACT(YEAR FROM dt.NGAY_SINH) = (EXTRACT(YEAR FROM (To_Date(:p_Tu_Ngay, 'DD/MM/YYYY'))))
                            AND 
                            EXTRACT(YEAR FROM (sysdate)) > EXTRACT(YEAR FROM (To_Date(:p_Tu_Ngay, 'DD/MM/YYYY'))))
                        )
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
            WHERE Ls.Coso_Dk = Cs.Coso_Id
            GROUP BY Cs.Tencoso,
              CS.ID
        ) x, SO_CHET
            where x.DIA_PHUONG_ID = SO_CHET.DIA_PHUONG_ID (+)
        ORDER BY x.TEN_DIA_PHUONG
       ";

            // All seven values are bound on every call, but which location binds the SQL reads
            // depends on the branches above. For example, CapId 1 reads only P_VUNG_MIEN_ID of
            // them, while CapId 3 reads P_HUYEN_ID and P_TINH_ID.
            var dyParam = new DynamicParameters();
            // The SQL parses both dates with To_Date as DD/MM/YYYY text, and SO_CHET keeps
            // SUBSTR(..., 3) of them as the '/MM/YYYY' part. That only lines up when the day is
            // written with two digits.
            dyParam.Add("P_TU_NGAY", SearchParam.TuNgay);
            dyParam.Add("P_TOI_NGAY", SearchParam.ToiNgay);
            // Ages are P_NAM minus the birth year, ignoring the birthday. With Year 2024, a woman
            // born in 1989 is 35 and can fall in group 2, while one born in 1988 is 36 and falls
            // in group 0 unless a pregnancy matches.
            dyParam.Add("P_NAM", SearchParam.Year);
            // P_TINH_ID is read by the CapId 2 and 3 facility queries, and by the extra province
            // condition on Pn_Temp1 that is added when XaId is positive or CapId is 2 or more.
            dyParam.Add("P_TINH_ID", SearchParam.TinhId);
            dyParam.Add("P_HUYEN_ID", SearchParam.HuyenId);
            dyParam.Add("P_XA_ID", SearchParam.XaId);
            dyParam.Add("P_VUNG_MIEN_ID", SearchParam.VungMienId);
            // Runs the assembled text as a plain-text command with the binds and turns each
            // returned row into a UonVanPhuNu, keeping the ORDER BY sequence in the list.
            var data = this.Query<UonVanPhuNu>(cols, cnn.NIIS_VALUE, dyParam, null, true, null, System.Data.CommandType.Text).ToList();
            if (data != null)
            {
                return data;
            }
            return new List<UonVanPhuNu>();
        }
    }
}
