/*
 * Builds a per-woman register of tetanus-containing vaccine doses for one reporting scope and date
 * range, and returns one record per group of rows. The method first picks one of several SQL
 * fragments that list the in-scope vaccination facilities, based on the search parameters. It then
 * embeds that fragment in a larger Oracle query, which finds women with a qualifying dose and
 * returns every counted dose of theirs. The rows are run through Dapper and grouped in memory.
 * Each group's doses are spread into numbered slots, with a month offset from the pregnancy date
 * where one is known.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Business.CommonBusiness;
using Business.CommonBusiness.BaoCao;
using Model;
using System.Data;
using System.Data.SqlClient;
using Oracle.ManagedDataAccess.Client;
using Dapper;
namespace Business.Business
{
    public partial class BCTCMR_04_TiemVaTinhHinhUVSSBusiness : GenericBussiness<Model.TCMR.BC_TCMR04_TIEM_UV>
    {
        /// <summary>
        /// Returns one SoTiemUonVanA23PhuNuBO per distinct combination of QUAN_LY and personal
        /// details. The dose dates, dose statuses and month offsets are filled from that person's
        /// joined dose rows. It depends on LaySoThangNgayTiemNgayMangThai2 for the month figures.
        /// </summary>
        public List<SoTiemUonVanA23PhuNuBO> GetAllDoiTuongA23PhuNuTiemVacXinUonVan(GetTcte02InputViewBO SearchParam)  
        {
            // Holds the inner query for the COSO_TEMPT CTE. Every branch selects COSO_ID, TENCOSO
            // and ID, but the main query only reads COSO_ID, in its EXISTS checks.
            string listCoSo = "";
            var SearchData = "";
            //lấy danh sách cơ sở
            if (SearchParam.XaId > 0)//Lấy số liệu thuộc xã
            {
                // XaId above zero is tested first, so a commune filter takes precedence over
                // whatever CapId says.
                listCoSo = @"SELECT COSO_ID,
                                TENCOSO,   
                                XA_ID ID
                              FROM COSOTIEMCHUNG
                              WHERE IS_ACTIVE =0
                              AND COSOTIEMCHUNG.XA_ID = :P_XA_ID"
                                ;
            }
            else if (SearchParam.CapId == (Int32)CommonConstants.CapSistem.Tuyenhuyen)
            {
                // District scope needs both P_HUYEN_ID and P_TINH_ID, because a district id is
                // matched together with its province. It also filters on PHANLOAI and HINHTHUC.
                listCoSo = @"SELECT COSO_ID,
                                TENCOSO,   
                                XA_ID ID
                              FROM COSOTIEMCHUNG
                              WHERE IS_ACTIVE =0
                              AND HUYEN_ID    = :P_HUYEN_ID
                              AND TINH_ID = :P_TINH_ID
                              AND PHANLOAI    = 0
                              AND HINHTHUC = 4
                                                "
                                ;
            }
            else if (SearchParam.CapId == (Int32)CommonConstants.CapSistem.Tuyentinh)
            {
                // Province scope joins HUYEN, so TENCOSO and ID carry the district name and id
                // rather than facility values. Only facilities whose district row is active
                // (IS_ACTIVE = 0) are kept.
                listCoSo = @"SELECT COSOTIEMCHUNG.COSO_ID,
                                HUYEN.TENHUYEN TENCOSO,   
                                HUYEN.HUYEN_ID ID
                              FROM COSOTIEMCHUNG, HUYEN
                              WHERE COSOTIEMCHUNG.HUYEN_ID    = HUYEN.HUYEN_ID
                              AND COSOTIEMCHUNG.TINH_ID    = HUYEN.TINH_ID
                              AND COSOTIEMCHUNG.IS_ACTIVE =0
                              AND HUYEN.IS_ACTIVE =0
                              AND COSOTIEMCHUNG.PHANLOAI    = 0
                              AND HUYEN.TINH_ID    = :P_TINH_ID"
                                ;
            }

            else if (SearchParam.CapId == (Int32)CommonConstants.CapSistem.Tuyenkhuvuc)
            {
                // Regional scope keeps facilities in active provinces whose VUNG_MIEN equals
                // P_VUNG_MIEN_ID.
                listCoSo = @"SELECT COSOTIEMCHUNG.COSO_ID,
                            TINH.TENTINH TENCOSO, 
                            TINH.TINH_ID ID
                            FROM COSOTIEMCHUNG, TINH
                            WHERE COSOTIEMCHUNG.IS_ACTIVE =0
                                AND COSOTIEMCHUNG.TINH_ID    = TINH.TINH_ID
                                and TINH.IS_ACTIVE = 0
                              AND COSOTIEMCHUNG.PHANLOAI    = 0
                                AND TINH.VUNG_MIEN = :P_VUNG_MIEN_ID"
                                ;
            }
            else if (SearchParam.CapId == (Int32)CommonConstants.CapSistem.TuyenTW)
            {
                // The national branch uses no location parameter, so every active facility with
                // PHANLOAI = 0 in an active province is in scope.
                listCoSo = @" SELECT COSOTIEMCHUNG.COSO_ID, 
                            TINH.TENTINH TENCOSO, 
                            TINH.TINH_ID ID
                            FROM COSOTIEMCHUNG, TINH
                            WHERE COSOTIEMCHUNG.IS_ACTIVE =0
                                AND COSOTIEMCHUNG.TINH_ID    = TINH.TINH_ID
                              AND COSOTIEMCHUNG.PHANLOAI    = 0
                                and TINH.IS_ACTIVE = 0"
                                ;
            }
            // Pn_Temp1 classifies active women (Gioi_Tinh = 1) registered at an in-scope facility.
            // Loai_Dl is 1 when a pregnancy began no earlier than 280 days before the from-date
            // and before the day after the to-date, and the baby was born on or after the
            // from-date or has no birth date. Otherwise Loai_Dl is 2 when p_Nam minus the birth
            // year is 15 to 35; for example, 2020 and 1990 give 30. Anything else is 0. Dtql_Temp
            // keeps those women's doses that have a dose number, status 2 and an injection date
            // inside the range. Dtngoai_Temp applies the same dose filters, but selects by the
            // injecting facility being in scope instead of the registration facility.
            SearchData = @"
            WITH COSO_TEMPT AS
              ("+listCoSo+@"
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
                  WHERE T1.Loai_Dl IN (1, 2)
                  UNION ALL
                  SELECT t.Doi_Tuong_Id,
                    0 AS QUAN_LY
                  FROM Dtngoai_Temp t
                  WHERE t.Loai_Dl IN (1, 2)
                  AND t.Coso_Dk   != t.Coso_Tiem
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
            // Accumulates one output record per group, in the order GroupBy yields groups.
            var searchData = new List<SoTiemUonVanA23PhuNuBO>();
                // Every parameter is added whichever scope branch ran, even though each branch's
                // SQL names only some of them. The date strings are read in SQL through TO_DATE
                // with a day/month/year mask.
                var param = new DynamicParameters();
                param.Add("P_TU_NGAY", SearchParam.TuNgay);
                param.Add("P_TOI_NGAY", SearchParam.ToiNgay);
                param.Add("P_NAM", SearchParam.Year);
                param.Add("P_TINH_ID", SearchParam.TinhId);
                param.Add("P_HUYEN_ID", SearchParam.HuyenId);
                param.Add("P_XA_ID", SearchParam.XaId);
                param.Add("P_VUNG_MIEN_ID", SearchParam.VungMienId);
                // buffered: true loads all rows before grouping. The UNION ALL yields one Ls row
                // per qualifying dose, and each of those is joined again to every status 2 or 3
                // dose of the person, without the date limit. So a person's doses repeat across
                // rows until grouping collapses them. Someone counted both as managed (1) and as
                // injected elsewhere (0) forms two separate groups.
                var searchDatas = Query<SoTiemUonVanA23PhuNuBO>(SearchData, param, commandType: System.Data.CommandType.Text, buffered: true);
                // Rows are grouped by person and flag. TINH_TRANG_MANG_THAI varies with each
                // dose's pregnancy, so it is taken as set when any dose in the group sets it.
                foreach (var searchDataz in searchDatas.ToList().GroupBy(z => new { z.QUAN_LY, z.DOI_TUONG_ID, z.HO_TEN, z.MA_DOI_TUONG, z.NGAY_SINH, z.SO_DIEN_THOAI, z.DIA_CHI, z.TEN_TINH, z.TEN_HUYEN, z.TEN_XA, z.TEN_THON_AP, z.DAN_TOC  }))
                {
                // The header fields come straight from the group key. Dose slots stay unset until
                // a row with the matching dose number fills them.
                var item = new SoTiemUonVanA23PhuNuBO()
                {
                    QUAN_LY = searchDataz.Key.QUAN_LY,
                    DOI_TUONG_ID = searchDataz.Key.DOI_TUONG_ID,
                    HO_TEN = searchDataz.Key.HO_TEN,
                    MA_DOI_TUONG = searchDataz.Key.MA_DOI_TUONG,
                    NGAY_SINH = searchDataz.Key.NGAY_SINH,
                    SO_DIEN_THOAI = searchDataz.Key.SO_DIEN_THOAI,
                    DIA_CHI = searchDataz.Key.DIA_CHI,
                    TEN_TINH = searchDataz.Key.TEN_TINH,
                    TEN_HUYEN = searchDataz.Key.TEN_HUYEN,
                    TEN_XA = searchDataz.Key.TEN_XA,
                    TEN_THON_AP = searchDataz.Key.TEN_THON_AP,
                    DAN_TOC = searchDataz.Key.DAN_TOC,
                    TINH_TRANG_MANG_THAI = searchDataz.Max(z => z.TINH_TRANG_MANG_THAI)
                };
               
                // Rows are taken in group order, and later rows for the same dose number overwrite
                // earlier ones. This is harmless for the join duplicates, which carry identical
                // values.
                foreach (var item_k in searchDataz)
                {
                    // Each dose slot sets its date and status. It also overwrites LAN_MANG_THAI,
                    // so the record keeps the pregnancy number from the last dose row processed,
                    // whatever its dose number.
                    if (item_k.SO_MUI_UV == 1)
                    {
                        item.Ngay_tiem_UV_1 = item_k.NGAY_TIEM;
                        item.LAN_MANG_THAI = item_k.LAN_MANG_THAI;
                        item.TrangThai_1 = item_k.TRANG_THAI_MUI_TIEM;
                        // A month offset is only computed when both dates exist and the injection
                        // is strictly after the pregnancy date. Otherwise ThangThai_1 keeps its
                        // default.
                        if (item_k.NGAY_MANG_THAI != null && item_k.NGAY_TIEM != null && item.Ngay_tiem_UV_1 > item_k.NGAY_MANG_THAI)
                        {
                            // With an injection on 5 March 2021 and a pregnancy date of 20
                            // November 2020, the result is 12 + (3 − 11) = 4.
                            item.ThangThai_1 = LaySoThangNgayTiemNgayMangThai2((DateTime)item.Ngay_tiem_UV_1, (DateTime)item_k.NGAY_MANG_THAI);
                        }
                    }
                    //mũi2
                    else if (item_k.SO_MUI_UV == 2)
                    {
                        // Dose 2 follows the same rules as dose 1, writing into the second slot
                        // and ThangThai_2.
                        item.Ngay_tiem_UV_2 = item_k.NGAY_TIEM;
                        item.LAN_MANG_THAI = item_k.LAN_MANG_THAI;
                        item.TrangThai_2 = item_k.TRANG_THAI_MUI_TIEM;
                        if (item_k.NGAY_MANG_THAI != null && item_k.NGAY_TIEM != null && item.Ngay_tiem_UV_2 > item_k.NGAY_MANG_THAI)
                        {
                            item.ThangThai_2 = LaySoThangNgayTiemNgayMangThai2((DateTime)item.Ngay_tiem_UV_2, (DateTime)item_k.NGAY_MANG_THAI);
                        }
                    }
                    else if (item_k.SO_MUI_UV == 3)
                    {
                        // Dose 3 fills the third slot, with its month offset taken against that
                        // row's own pregnancy date.
                        item.Ngay_tiem_UV_3 = item_k.NGAY_TIEM;
                        item.LAN_MANG_THAI = item_k.LAN_MANG_THAI;
                        item.TrangThai_3 = item_k.TRANG_THAI_MUI_TIEM;
                        if (item_k.NGAY_MANG_THAI != null && item_k.NGAY_TIEM != null && item.Ngay_tiem_UV_3 > item_k.NGAY_MANG_THAI)
                        {
                            item.ThangThai_3 = LaySoThangNgayTiemNgayMangThai2((DateTime)item.Ngay_tiem_UV_3, (DateTime)item_k.NGAY_MANG_THAI);
                        }
                    }
                    else if (item_k.SO_MUI_UV == 4)
                    {
                        // Dose 4 fills the fourth slot in the same way.
                        item.Ngay_tiem_UV_4 = item_k.NGAY_TIEM;
                        item.LAN_MANG_THAI = item_k.LAN_MANG_THAI;
                        item.TrangThai_4 = item_k.TRANG_THAI_MUI_TIEM;
                        if (item_k.NGAY_MANG_THAI != null && item_k.NGAY_TIEM != null && item.Ngay_tiem_UV_4 > item_k.NGAY_MANG_THAI)
                        {
                            item.ThangThai_4 = LaySoThangNgayTiemNgayMangThai2((DateTime)item.Ngay_tiem_UV_4, (DateTime)item_k.NGAY_MANG_THAI);
                        }
                    }
                    else if (item_k.SO_MUI_UV >= 5)
                    {
                        // Dose numbers of 5 or more all share the fifth slot, so only the last
                        // such row processed is kept.
                        item.Ngay_tiem_UV_5 = item_k.NGAY_TIEM;
                        item.LAN_MANG_THAI = item_k.LAN_MANG_THAI;
                        item.TrangThai_5 = item_k.TRANG_THAI_MUI_TIEM;
                        if (item_k.NGAY_MANG_THAI != null && item_k.NGAY_TIEM != null && item.Ngay_tiem_UV_5 > item_k.NGAY_MANG_THAI)
                        {
                            item.ThangThai_5 = LaySoThangNgayTiemNgayMangThai2((DateTime)item.Ngay_tiem_UV_5, (DateTime)item_k.NGAY_MANG_THAI);
                        }
                    }

                }
                // Added once per group, after all that group's rows have been applied.
                searchData.Add(item);
                }


            // Empty when the query returns no rows.
            return searchData;
        }


        /// <summary>
        /// Tính số tháng giữa ngày tiêm và ngày mang thai
        /// </summary>
        public int LaySoThangNgayTiemNgayMangThai2(DateTime NgayTiem, DateTime NgayMangThai)
        {
            // Counts whole calendar months by year and month only, ignoring days. For example, 1
            // March 2021 against 30 November 2020 gives 12 + (3 − 11) = 4, although the real gap
            // is just over three months. The result is negative when NgayTiem falls in an earlier
            // month than NgayMangThai.
            int thangTiem = (NgayTiem.Year - NgayMangThai.Year) * 12;
            int df = NgayTiem.Month - NgayMangThai.Month;
            return thangTiem + df;
        }
    }



}
