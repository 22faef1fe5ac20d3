/*
 * Builds one Oracle query, runs it, and returns per-unit counts of active Doi_Tuong_2 records with
 * Gioi_Tinh 1 who got each So_Mui_Uv dose from 1 to 5 within a date range. The counts are split
 * into Loai_Dl 1 (a Lich_Su_Mang_Thai row overlapping the range) and Loai_Dl 2 (age 15 to 35 by
 * year), with their totals and reaction counts. The search object picks a facility SELECT that
 * becomes the COSO_TEMPT CTE. Every later CTE filters against it, and its TENCOSO and ID set the
 * grouping unit of the final rows. Values are bound as named parameters, and the rows are mapped
 * to report objects sorted by unit name.
 */
using System;
using System.Collections.Generic;
using System.Web.Script.Serialization;
using System.Web.Script.Services;
using System.Linq;
using Model;
using DAL;
using NPOI.XSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using System.Data;
using Oracle.ManagedDataAccess.Client;
using Oracle.ManagedDataAccess;
using Business.CommonBusiness;
using Dapper;
using System.Collections.Concurrent;

namespace Business.Business
{
    public partial class BCTCMR_04_TiemVaTinhHinhUVSSBusiness : GenericBussiness<Model.TCMR.BC_TCMR04_TIEM_UV>
    {
        /// <summary>
        /// Dtql_Temp keeps dose records (TRANG_THAI_MUI_TIEM 2, So_Mui_Uv set, injected in the
        /// range) of classified people and groups them by registering facility. Dtngoai_Temp starts
        /// from doses injected at a listed facility and, for people registered elsewhere, groups
        /// them by injecting facility. So a Loai_Dl 1 person registered at A who gets dose 2 at B
        /// adds 1 to A's So_Pnct_Uv2 and 1 to B's So_Pnct_Uv2_Tn, while A's _Tn stays 0. A third
        /// UNION branch counts the So_Phu_Nu totals per registering facility, vaccinated or not.
        /// </summary>
        public List<TiemVXUVvaTinhHinhBenhUVSSNew_BO> LayDuLieuBaoCao_VXUV(BaoCaoSearchBO SearchParam,
            string TU_NGAY, string TOI_NGAY, int Type)
        {
            try
            {
                string sql = string.Empty;

                var dynamicParams = new DynamicParameters();

                // Each branch must yield COSO_ID, TENCOSO and ID, because the main query reads
                // those three columns. ID is later aliased from CAP_ID: XA_ID for 4 and 3,
                // HUYEN_ID for 2, TINH_ID otherwise.
                string wCOSO_ID = "";
                // A specific facility takes precedence over the level. With CO_SO_ID above zero,
                // only that facility is reported, under its own name with its XA_ID as ID,
                // whatever CAP_ID is.
                if (SearchParam.CO_SO_ID > 0)
                {
                    wCOSO_ID = @"SELECT COSO_ID,
                                TENCOSO,   
                                XA_ID ID
                              FROM COSOTIEMCHUNG
                              WHERE IS_ACTIVE =0
                              AND COSOTIEMCHUNG.COSO_ID = :P_COSO_ID";
                }
                else if (SearchParam.CAP_ID == 3)
                {
                    // CAP_ID 3 lists the active facilities of the given HUYEN_ID and TINH_ID with
                    // PHANLOAI 0 and HINHTHUC 4. Each is labelled with its own name, so the final
                    // rows are per facility.
                    wCOSO_ID = @"SELECT COSO_ID,
                                TENCOSO,   
                                XA_ID ID
                              FROM COSOTIEMCHUNG
                              WHERE IS_ACTIVE =0
                              AND HUYEN_ID    = :P_HUYEN_ID
                              AND TINH_ID = :P_TINH_ID
                              AND PHANLOAI    = 0
                              AND HINHTHUC = 4
                              --AND COSOTIEMCHUNG.COSO_ID = :P_COSO_ID";
                }

                else if (SearchParam.CAP_ID == 2)
                {
                    // CAP_ID 2 takes the PHANLOAI 0 facilities of every active HUYEN in TINH_ID
                    // but labels them with the HUYEN name and id. The final GROUP BY Tencoso, ID
                    // therefore sums all facilities of one HUYEN into a single row. No HINHTHUC
                    // filter applies here.
                    wCOSO_ID = @"SELECT COSOTIEMCHUNG.COSO_ID,
                                HUYEN.TENHUYEN TENCOSO,   
                                HUYEN.HUYEN_ID ID
                              FROM COSOTIEMCHUNG, HUYEN
                              WHERE COSOTIEMCHUNG.HUYEN_ID    = HUYEN.HUYEN_ID
                              AND COSOTIEMCHUNG.TINH_ID    = HUYEN.TINH_ID
                              AND COSOTIEMCHUNG.IS_ACTIVE =0
                              AND HUYEN.IS_ACTIVE =0
                              AND COSOTIEMCHUNG.PHANLOAI    = 0
                              --AND COSOTIEMCHUNG.HINHTHUC = 3
                              AND HUYEN.TINH_ID    = :P_TINH_ID";
                }

                else if (SearchParam.CAP_ID == 1)
                {
                    // CAP_ID 1 rolls facilities up to TINH, limited to TINH rows whose VUNG_MIEN
                    // equals P_VUNG_MIEN_ID. For example, three facilities in one TINH give three
                    // COSO_TEMPT rows sharing TENCOSO and ID, and these end as one summed row.
                    wCOSO_ID = @"SELECT COSOTIEMCHUNG.COSO_ID, TINH.TENTINH TENCOSO, TINH.TINH_ID ID
                            FROM COSOTIEMCHUNG, TINH
                            WHERE COSOTIEMCHUNG.IS_ACTIVE =0
                                AND COSOTIEMCHUNG.TINH_ID    = TINH.TINH_ID
                                and TINH.IS_ACTIVE = 0
                              AND COSOTIEMCHUNG.PHANLOAI    = 0
                                AND TINH.VUNG_MIEN = :P_VUNG_MIEN_ID";
                }
                else if (SearchParam.CAP_ID == 0)
                {
                    // CAP_ID 0 is the same TINH roll-up with no VUNG_MIEN filter, so it covers
                    // every active TINH.
                    wCOSO_ID = @"SELECT COSOTIEMCHUNG.COSO_ID, TINH.TENTINH TENCOSO, TINH.TINH_ID ID
                            FROM COSOTIEMCHUNG, TINH
                            WHERE COSOTIEMCHUNG.IS_ACTIVE =0
                                AND COSOTIEMCHUNG.TINH_ID    = TINH.TINH_ID
                              AND COSOTIEMCHUNG.PHANLOAI    = 0
                                and TINH.IS_ACTIVE = 0";
                }

                // Pn_Temp1 classifies each active Gioi_Tinh 1 person registered at a listed
                // facility. Loai_Dl is 1 when a Lich_Su_Mang_Thai row has Ngay_Mang_Thai from 280
                // days before TU_NGAY through the end of TOI_NGAY, and Ngay_Sinh_Em_Be on or after
                // TU_NGAY or empty. Otherwise it is 2 when P_NAM minus birth year is 15 to 35,
                // else 0. For TU_NGAY 01/01/2020 the lower bound is 27/03/2019. With P_NAM 2020, a
                // 1985 birth gives 35 and counts, while 1984 gives 36 and does not. Several
                // matching rows per person can appear, which is why every count uses DISTINCT.
                sql = @"
WITH COSO_TEMPT AS
  (" + wCOSO_ID + @"
  ),
Pn_Temp1 AS
  (SELECT Dt.Doi_Tuong_2_Id Doi_Tuong_Id,
    Dt.Co_So_Id,
    Dt.Ngay_Sinh,
    :p_Nam - Extract(YEAR FROM Dt.Ngay_Sinh),
    Lsmt.Trang_Thai,
    Lsmt.Ngay_Mang_Thai,
    CASE
      WHEN ((Lsmt.Ngay_Mang_Thai) >= (To_Date(:p_Tu_Ngay, 'DD/MM/YYYY') - 280) AND (Lsmt.Ngay_Mang_Thai) < (To_Date(:p_Toi_Ngay, 'DD/MM/YYYY')+ INTERVAL '1' DAY))
      AND ((Lsmt.Ngay_Sinh_Em_Be) >= (To_Date(:p_Tu_Ngay, 'DD/MM/YYYY'))
      OR (Lsmt.Ngay_Sinh_Em_Be)   IS NULL)
      THEN 1
      WHEN :p_Nam - Extract(YEAR FROM Dt.Ngay_Sinh) BETWEEN 15 AND 35
      THEN 2
      ELSE 0
    END Loai_Dl
  FROM Doi_Tuong_2 Dt
  LEFT JOIN Lich_Su_Mang_Thai Lsmt
  ON Dt.Doi_Tuong_2_Id = Lsmt.Doi_Tuong_Id
  AND Lsmt.Is_Active   = 0
    --And Lsmt.Trang_Thai = 1
  AND ((Lsmt.Ngay_Mang_Thai) >= (To_Date(:p_Tu_Ngay, 'DD/MM/YYYY') - 280) AND (Lsmt.Ngay_Mang_Thai) < (To_Date(:p_Toi_Ngay, 'DD/MM/YYYY') + INTERVAL '1' DAY))
  AND ((Lsmt.Ngay_Sinh_Em_Be) >= (To_Date(:p_Tu_Ngay, 'DD/MM/YYYY'))
  OR (Lsmt.Ngay_Sinh_Em_Be)   IS NULL)
  WHERE Dt.Gioi_Tinh           = 1
  AND EXISTS
    (SELECT Coso_Id FROM Coso_Tempt WHERE Coso_Tempt.Coso_Id = Dt.Co_So_Id
    )
  AND Dt.Is_Active = 0
  ),
  Dtql_Temp AS
  (SELECT T2.Doi_Tuong_Id Doi_Tuong_Id,
    T2.Co_So_Id Coso_Dk,
    T1.Co_So_Id Coso_Tiem,
    T1.Ke_Hoach_Tiem_Id,
    T1.So_Mui_Uv,
    T2.Loai_Dl Loai_Dl,
    --Pu.Phan_Ung_Cha_Id
    CASE
      WHEN t1.Co_so_Id = T2.Co_So_Id
      THEN Pu.Phan_Ung_Cha_Id
      ELSE NULL
    END Phan_Ung_Cha_Id
  FROM Lich_Su_Tiem_2 T1
  JOIN Pn_Temp1 T2
  ON T1.Doi_Tuong_Id = T2.Doi_Tuong_Id
  LEFT JOIN Theo_Doi_Sau_Tiem St
  ON T1.Ke_Hoach_Tiem_Id = St.Ke_Hoach_Tiem_Id
  AND T1.Doi_Tuong_Id    = St.Doi_Tuong_Id
  AND 0                  = St.Is_Active
  LEFT JOIN Lich_Su_Phan_Ung_Sau_Tiem Lsst
  ON St.Theo_Doi_Sau_Tiem_Id = Lsst.Theo_Doi_Sau_Tiem_Id
  AND 0                      = Lsst.Is_Active
  AND TRUNC(Lsst.Ngay_Phan_Ung) BETWEEN To_Date(:p_Tu_Ngay, 'DD/MM/RRRR') AND To_Date(:p_Toi_Ngay, 'DD/MM/RRRR')
  LEFT JOIN Phan_Ung_Sau_Tiem Pu
  ON Lsst.Phan_Ung_Id        = Pu.Phan_Ung_Sau_Tiem_Id
  AND 0                      = Pu.Is_Active
  WHERE T2.Loai_Dl          IN (1, 2)
  AND T1.Is_Active           = 0
  AND T1.So_Mui_Uv          IS NOT NULL
  AND T1.TRANG_THAI_MUI_TIEM = 2
  AND EXISTS
    (SELECT Coso_Id FROM Coso_Tempt WHERE Coso_Tempt.Coso_Id = T2.Co_So_Id
    )
  AND T1.Ngay_Tiem >= To_Date(:p_Tu_Ngay, 'DD/MM/RRRR') AND T1.Ngay_Tiem < To_Date(:p_Toi_Ngay, 'DD/MM/RRRR') + INTERVAL '1' DAY
  ),
  Dtngoai_Temp AS
  (SELECT T2.Doi_Tuong_2_Id Doi_Tuong_Id,
    T2.Co_So_Id Coso_Dk,
    T1.Co_So_Id Coso_Tiem,
    T1.Ke_Hoach_Tiem_Id,
    T1.So_Mui_Uv,
    CASE
      WHEN ((T3.Ngay_Mang_Thai) >= (To_Date(:p_Tu_Ngay, 'DD/MM/YYYY') - 280) AND (T3.Ngay_Mang_Thai) < (To_Date(:p_Toi_Ngay, 'DD/MM/YYYY') + INTERVAL '1' DAY))
      AND ((T3.Ngay_Sinh_Em_Be) >= (To_Date(:p_Tu_Ngay, 'DD/MM/YYYY'))
      OR (T3.Ngay_Sinh_Em_Be)   IS NULL)
      THEN 1
      WHEN :p_Nam - Extract(YEAR FROM T2.Ngay_Sinh) BETWEEN 15 AND 35
      THEN 2
      ELSE 0
    END Loai_Dl,
    pu.Phan_Ung_Cha_Id Phan_Ung_Cha_Id
  FROM Lich_Su_Tiem_2 T1
  JOIN Doi_Tuong_2 T2
  ON T1.Doi_Tuong_Id = T2.Doi_Tuong_2_Id
  LEFT JOIN Lich_Su_Mang_Thai T3
  ON T2.Doi_Tuong_2_Id = T3.Doi_Tuong_Id
  AND T3.Is_Active     = 0
    --And T3.Trang_Thai = 1
  AND T2.Gioi_Tinh = 1
  AND ((T3.Ngay_Mang_Thai) >= (To_Date(:p_Tu_Ngay, 'DD/MM/YYYY') - 280) AND (T3.Ngay_Mang_Thai) < (To_Date(:p_Toi_Ngay, 'DD/MM/YYYY') + INTERVAL '1' DAY))
  AND ((T3.Ngay_Sinh_Em_Be) >= (To_Date(:p_Tu_Ngay, 'DD/MM/YYYY'))
  OR (T3.Ngay_Sinh_Em_Be)   IS NULL)
  LEFT JOIN Theo_Doi_Sau_Tiem St
  ON T1.Ke_Hoach_Tiem_Id = St.Ke_Hoach_Tiem_Id
  AND T1.Doi_Tuong_Id    = St.Doi_Tuong_Id
  AND 0                  = St.Is_Active
  LEFT JOIN Lich_Su_Phan_Ung_Sau_Tiem Lsst
  ON St.Theo_Doi_Sau_Tiem_Id = Lsst.Theo_Doi_Sau_Tiem_Id
  AND 0                      = Lsst.Is_Active
  AND TRUNC(Lsst.Ngay_Phan_Ung) BETWEEN To_Date(:p_Tu_Ngay, 'DD/MM/RRRR') AND To_Date(:p_Toi_Ngay, 'DD/MM/RRRR')
  LEFT JOIN Phan_Ung_Sau_Tiem Pu
  ON Lsst.Phan_Ung_Id        = Pu.Phan_Ung_Sau_Tiem_Id
  AND 0                      = Pu.Is_Active
  WHERE T2.Is_Active         = 0
  AND T2.Gioi_Tinh           = 1
  AND T1.Is_Active           = 0
  AND T1.So_Mui_Uv          IS NOT NULL
  AND T1.TRANG_THAI_MUI_TIEM = 2
  AND EXISTS
    (SELECT Coso_Id FROM Coso_Tempt WHERE Coso_Tempt.Coso_Id = T1.Co_So_Id
    )
    --AND T1.IS_ACTIVE               = 0
  AND (T1.Ngay_Tiem) >= To_Date(:p_Tu_Ngay, 'DD/MM/RRRR') AND (T1.Ngay_Tiem) < To_Date(:p_Toi_Ngay, 'DD/MM/RRRR')+ INTERVAL '1' DAY
  )
SELECT --CS.COSO_ID,
  Cs.Tencoso Ten_Dia_Phuong,
  CS.ID " + ((SearchParam.CAP_ID == 4) || (SearchParam.CAP_ID == 3) ? " XA_ID " : (SearchParam.CAP_ID == 2) ? " HUYEN_ID " : " TINH_ID ") + @",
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
  SUM(NVL(T15_Sodt, 0)) So_Phu_Nu_15_35,
  SUM(T15_Uv1) So_Pn1535_Uv1_Tn,
  SUM(T15_Uv1_Ql) So_Pn1535_Uv1,
  SUM(T15_Uv2) So_Pn1535_Uv2_Tn,
  SUM(T15_Uv2_Ql) So_Pn1535_Uv2,
  SUM(T15_Uv3) So_Pn1535_Uv3_Tn,
  SUM(T15_Uv3_Ql) So_Pn1535_Uv3,
  SUM(T15_Uv4) T15_Uv4_Tn,
  SUM(T15_Uv4_Ql) So_Pn1535_Uv4,
  SUM(T15_Uv5) T15_Uv5_Tn,
  SUM(T15_Uv5_Ql) So_Pn1535_Uv5,
  SUM(Pu_Nhe) Pu_Nhe,
  SUM(Pu_Nang) Pu_Nang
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
      AND T1.So_Mui_Uv = 5
      AND T1.Coso_Dk   = T1.Coso_Tiem
      THEN T1.Doi_Tuong_Id
      ELSE NULL
    END) Mt_Uv5,
    COUNT(DISTINCT
    CASE
      WHEN T1.Loai_Dl  = 1
      AND T1.So_Mui_Uv = 5
      THEN T1.Doi_Tuong_Id
      ELSE NULL
    END) Mt_Uv5_Ql,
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
    END) T15_Uv5_Ql,
    COUNT(DISTINCT
    CASE
      WHEN Phan_Ung_Cha_Id = 2
      THEN T1.Ke_Hoach_Tiem_Id
      ELSE NULL
    END) Pu_Nhe,
    COUNT(DISTINCT
    CASE
      WHEN Phan_Ung_Cha_Id = 3
      THEN T1.Ke_Hoach_Tiem_Id
      ELSE NULL
    END) Pu_Nang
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
    0 T15_Uv5_Ql,
    COUNT(DISTINCT
    CASE
      WHEN Phan_Ung_Cha_Id = 2
      THEN T.Ke_Hoach_Tiem_Id
      ELSE NULL
    END) Pu_Nhe,
    COUNT(DISTINCT
    CASE
      WHEN Phan_Ung_Cha_Id = 3
      THEN T.Ke_Hoach_Tiem_Id
      ELSE NULL
    END) Pu_Nang
  FROM Dtngoai_Temp t
  WHERE t.Loai_Dl IN (1, 2)
  AND t.Coso_Dk   != t.Coso_Tiem
  GROUP BY t.Coso_Tiem
  UNION ALL
  SELECT Co_So_Id Coso_Dk,
    count(distinct
    CASE
      WHEN Loai_Dl = 1
      THEN doi_tuong_id
      ELSE null
    END) Mt_Sodt,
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
    count(distinct
    CASE
      WHEN Loai_Dl = 2
      THEN doi_tuong_id
      ELSE null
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
    0 T15_Uv5_Ql,
    0 Pu_Nhe,
    0 Pu_Nang
  FROM Pn_Temp1
  GROUP BY Co_So_Id
  ) Ls,
  Coso_Tempt Cs
WHERE Ls.Coso_Dk(+) = Cs.Coso_Id
GROUP BY --CS.COSO_ID,
  Cs.Tencoso, CS.ID
ORDER BY Cs.Tencoso
";


                // All eight values are added whatever branch built the text. The dates are
                // DD/MM/YYYY strings that To_Date parses, for example 05/03/2021. TOI_NGAY is
                // widened by one day so that times on the last day still fall inside the range.
                // P_NAM is the year the ages are measured against.
                dynamicParams.Add("P_COSO_ID", SearchParam.CO_SO_ID);
                dynamicParams.Add("P_TU_NGAY", SearchParam.TU_NGAY);
                dynamicParams.Add("P_TOI_NGAY", SearchParam.TOI_NGAY);
                dynamicParams.Add("P_NAM", SearchParam.YEAR);
                dynamicParams.Add("P_TINH_ID", SearchParam.TINH_ID);
                dynamicParams.Add("P_HUYEN_ID", SearchParam.HUYEN_ID);
                dynamicParams.Add("P_XA_ID", SearchParam.XA_ID);
                dynamicParams.Add("P_VUNG_MIEN_ID", SearchParam.VUNG_MIEN_ID);

                // Pu_Nhe and Pu_Nang count distinct Ke_Hoach_Tiem_Id with Phan_Ung_Cha_Id 2 and 3
                // among reactions dated within the range. Dtql_Temp keeps a reaction only when the
                // injecting and registering facilities match, and Dtngoai_Temp covers the other
                // case by grouping on the injecting facility. As a result, each reaction is
                // counted at the facility that injected. A listed facility with no Gioi_Tinh 1
                // person gets only the outer-joined null row: its So_Phu_Nu totals become 0
                // through NVL, but the other sums are null.
                List<TiemVXUVvaTinhHinhBenhUVSSNew_BO> lstReturn = this.Query<TiemVXUVvaTinhHinhBenhUVSSNew_BO>(sql,
                     dynamicParams, null, true, null, CommandType.Text
                      ).ToList();


                // The count equals the number of distinct Tencoso and ID pairs in COSO_TEMPT,
                // ordered by Tencoso, because the outer join keeps every listed facility.
                if (lstReturn != null)
                {
                    return lstReturn;
                }
                return new List<TiemVXUVvaTinhHinhBenhUVSSNew_BO>();
            }
            catch (Exception)
            {
                // A bare throw rethrows with the original stack trace, so callers see the database
                // or mapping error unchanged.
                throw;
            }
        }
    }
}
