/*
 * Builds one Oracle-style SQL query, runs it through the Query helper with Dapper parameters, and
 * turns the result into one report row per child. The query returns each completed dose (status 2)
 * for children in the chosen region, together with the child's registration, contact and
 * completion data. Rows are grouped per child, and each dose is written into the record field that
 * matches its antigen id and dose order. The from/to dates are used twice: the SQL filters by
 * them, and C# uses them to choose among several repeat doses for the same field.
 */
using Business.CommonBusiness;
using Dapper;
using Model.TCMR;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Globalization;
using System.Linq;
namespace Business.Business
{
    public partial class DoiTuong2Business : GenericBussiness<DOI_TUONG_2>
    {
        /// <summary>
        /// Gives back one record per distinct child in the result. When loaiBC is 2, the date
        /// window applies only if LOAI_SO_LIEU is 1, and a birth-date range is added if
        /// LOAI_BAO_CAO is 1. Any other loaiBC always applies the date window. Whatever loaiBC is,
        /// TU_NGAY and TOI_NGAY must parse as dd/MM/yyyy, because the C# code below parses them
        /// without a guard.
        /// </summary>
        public List<SoTiemChungA2KhangNguyenBO> LayDanhSachTiemChungTreTrenDiaBan_1_XuatDS_New(BaoCaoSearchBO searchBO, int loaiBC = 1)
        {
            // Each result row is one antigen of one completed dose, so a single injection can give
            // several rows. For antigen 2, the dose order comes from lich_su_tiem_2 when the
            // vaccine id is 4, and from the left-joined lich_su_ipv otherwise, which can be null.
            // Every other antigen uses kn.stt. VGBSS_24H = 0 gives vgbss_truoc_24 = 1, and 1 gives
            // vgbss_sau_24 = 1; a null sets neither. The year filter keeps children born in :p_nam
            // − 1 or later, so p_nam 2023 keeps birth years 2022 and up.
            var _sqlString = $@"
                SELECT
                    d.ma_doi_tuong,
                    initcap(d.ho_ten) AS ho_ten,
                    d.ngay_sinh,
                    d.gioi_tinh,
                    initcap(d.ten_me) AS ho_ten_me,
                    initcap(d.ten_bo) AS ho_ten_bo,
                    initcap(d.ten_nguoi_bao_ho) AS ho_ten_nguoi_bao_ho,
                    d.dien_thoai_me,
                    d.dien_thoai_bo,
                    d.dien_thoai_nguoi_bao_ho,
                    d.nguoi_cham_soc,
                    d.dia_chi,
                    t.tentinh    AS TEN_TINH_DANG_KY,
                    h.tenhuyen   AS TEN_HUYEN_DANG_KY,
                    x.tenxa      AS TEN_XA_DANG_KY,
                    ta.ten_thon_ap as TEN_THON_AP_DANG_KY,
                    d.tiem_chung_day_du as TCDD,
                    d.ngay_tiem_chung_day_du as NGAY_TCDD,
                    d.du_mui_bai_liet as DU_MUI_BAI_LIET,
                    d.ngay_du_mui_bai_liet as NGAY_DMBL,
                    d.tre_duoc_bao_ve_uvss as BAO_VE_UVSS,
                    d.ngay_bvuvss as NGAY_BVUVSS,
                    lst.ngay_tiem,
                    kn.khang_nguyen_id,
                    lst.vacxin_id,
                    vx.duong_dung,
                    (
                        CASE
                            when kn.khang_nguyen_id = 2 and lst.vacxin_id = 4 
                            then lst.thu_tu_mui_tiem
                            when kn.khang_nguyen_id = 2 and lst.vacxin_id != 4 
                            then ipv.thu_tu_mui_tiem
                            else kn.stt
                        END
                    ) AS stt,
                    kn.VGBSS_24H,
                    (
                        CASE
                            when kn.VGBSS_24H = 0 
                            then 1
                            else 0
                        END
                    ) AS vgbss_truoc_24,
                    (
                        CASE
                            when kn.VGBSS_24H = 1 
                            then 1
                            else 0
                        END
                    ) AS vgbss_sau_24,
                    d.is_active,
                    NVL(d.ngung_theo_doi,0)  as ngung_theo_doi,
                    dtoc.TEN_DAN_TOC
                FROM
                    doi_tuong_2                      d                                        
                    JOIN tinh                             t ON t.tinh_id = d.tinh_dang_ky_id                    
                    JOIN huyen                            h ON h.huyen_id = d.huyen_dang_ky_id
                    JOIN xa                               x ON d.xa_dang_ky_id = x.xa_id                    
                    JOIN VUNG_MIEN                   m ON m.VUNG_MIEN_ID = t.VUNG_MIEN
                    JOIN lich_su_tiem_2 lst on d.doi_tuong_2_id = lst.doi_tuong_id                    
                    JOIN lich_su_tiem_khang_nguyen   kn ON lst.lich_su_tiem_id = kn.lich_su_tiem_id
                    JOIN vacxin_2  vx ON vx.vacxin_id = lst.vacxin_id AND vx.is_active = 0
                    LEFT JOIN thon_ap                     ta ON d.thon_ap_dang_ky_id = ta.thon_ap_id                    
                    LEFT JOIN DAN_TOC                     dtoc ON d.DAN_TOC_ID = dtoc.DAN_TOC_ID
                    LEFT JOIN lich_su_ipv ipv on lst.lich_su_tiem_id = ipv.lich_su_tiem_id
                WHERE
                    NVL(d.ngung_theo_doi,0) = 0
                    AND lst.trang_thai_mui_tiem = 2
                    AND trunc(d.ngay_sinh) <= trunc(lst.ngay_tiem)
                    AND EXTRACT(YEAR FROM d.ngay_sinh) >= :p_nam - 1
                     ";
            // The extra filters appended in this block must match the parameters bound in the same
            // branch further down. A bind name that appears in the SQL with no value bound would
            // fail when the query runs.
            if (loaiBC == 2)
            {
                if (searchBO.LOAI_SO_LIEU == 1)
                {
                    // A dose row matches if its injection date is in the window, or if any of the
                    // child's three completion dates is in the window while d.is_active is 0. The
                    // upper bound is to_date(toi) + 1 with a strict <, so the whole last day is
                    // included: toi 31/12/2023 becomes < 01/01/2024. Because of the
                    // completion-date branches, a child can bring in doses given outside the
                    // window, and the C# repeat-dose logic below has to handle those.
                    _sqlString = _sqlString + @" AND ( ( lst.ngay_tiem >= to_date(:tu_ngay, 'DD/MM/YYYY')
                            AND lst.ngay_tiem < to_date(:toi_ngay, 'DD/MM/YYYY') + 1 
                        )
                          OR ( d.ngay_du_mui_bai_liet >= to_date(:tu_ngay, 'DD/MM/YYYY')
                               AND d.ngay_du_mui_bai_liet < to_date(:toi_ngay, 'DD/MM/YYYY') + 1  And d.is_active =  0 and NVL(d.ngung_theo_doi,0) = 0)
                          OR ( d.ngay_tiem_chung_day_du >= to_date(:tu_ngay, 'DD/MM/YYYY')
                               AND d.ngay_tiem_chung_day_du < to_date(:toi_ngay, 'DD/MM/YYYY') + 1 And d.is_active =  0 and NVL(d.ngung_theo_doi,0) = 0 ) 
                          OR ( d.ngay_bvuvss >= to_date(:tu_ngay, 'DD/MM/YYYY')
                               AND d.ngay_bvuvss < to_date(:toi_ngay, 'DD/MM/YYYY') + 1 And d.is_active =  0 and NVL(d.ngung_theo_doi,0) = 0 ))
             
                         ";
                }
                if (searchBO.LOAI_BAO_CAO == 1)
                {
                    // The same +1 pattern makes the birth range include every time on the last
                    // birth day.
                    _sqlString += @" AND d.ngay_sinh >= to_date(:TU_NGAY_SINH, 'DD/MM/YYYY')
                                 AND d.ngay_sinh < to_date(:TOI_NGAY_SINH, 'DD/MM/YYYY') + 1";
                }
            }
            else
            {
                // This is the same window clause as the loaiBC 2 branch, applied here with no
                // condition.
                _sqlString = _sqlString + @" AND ( ( lst.ngay_tiem >= to_date(:tu_ngay, 'DD/MM/YYYY')
                            AND lst.ngay_tiem < to_date(:toi_ngay, 'DD/MM/YYYY') + 1
                             )
                          OR ( d.ngay_du_mui_bai_liet >= to_date(:tu_ngay, 'DD/MM/YYYY')
                               AND d.ngay_du_mui_bai_liet < to_date(:toi_ngay, 'DD/MM/YYYY') + 1 And d.is_active =  0 and NVL(d.ngung_theo_doi,0) = 0 )
                          OR ( d.ngay_tiem_chung_day_du >= to_date(:tu_ngay, 'DD/MM/YYYY')
                               AND d.ngay_tiem_chung_day_du < to_date(:toi_ngay, 'DD/MM/YYYY') + 1 And d.is_active =  0 and NVL(d.ngung_theo_doi,0) = 0 ) 
                          OR ( d.ngay_bvuvss >= to_date(:tu_ngay, 'DD/MM/YYYY')
                               AND d.ngay_bvuvss < to_date(:toi_ngay, 'DD/MM/YYYY') + 1 And d.is_active =  0 and NVL(d.ngung_theo_doi,0) = 0 ))
                
                         ";
            }


            // Bound by name. The names added below line up with the placeholders appended to the
            // SQL.
            DynamicParameters param = new DynamicParameters();

            // CAP_ID picks the region level: 1 region, 2 province, 3 district, 4 commune. Any
            // other value adds no region filter, so every registration area is included.
            if (searchBO.CAP_ID == 1)
            {
                // This filters through the VUNG_MIEN join reached from the province, not through a
                // column on the child.
                _sqlString += " AND m.VUNG_MIEN_ID = :PARENTID ";
                param.Add("PARENTID", searchBO.VUNG_MIEN_ID);

            }
            else if (searchBO.CAP_ID == 2)
            {
                _sqlString += " AND d.tinh_dang_ky_id = :TINH_ID ";
                param.Add("PARENTID", searchBO.TINH_ID);
                param.Add("TINH_ID", searchBO.TINH_ID);
            }
            else if (searchBO.CAP_ID == 3)
            {
                // The district filter also requires the province id to match, so both HUYEN_ID and
                // TINH_ID must be set.
                _sqlString += " AND d.huyen_dang_ky_id = :PARENTID AND d.tinh_dang_ky_id = :TINH_ID  ";
                param.Add("PARENTID", searchBO.HUYEN_ID);
                param.Add("TINH_ID", searchBO.TINH_ID);
            }
            else if (searchBO.CAP_ID == 4)
            {
                // A commune is filtered together with its district and province, so all three ids
                // must be consistent or nothing matches.
                _sqlString += " AND d.xa_dang_ky_id = :PARENTID AND d.huyen_dang_ky_id = :HUYEN_ID  AND d.tinh_dang_ky_id = :TINH_ID  ";
                param.Add("PARENTID", searchBO.XA_ID);
                param.Add("HUYEN_ID", searchBO.HUYEN_ID);
                param.Add("TINH_ID", searchBO.TINH_ID);
            }
            // These conditions mirror the SQL branches above, so a date pair is bound only when
            // its clause was appended.
            if (loaiBC == 2)
            {
                if (searchBO.LOAI_SO_LIEU == 1)
                {
                    param.Add("TU_NGAY", searchBO.TU_NGAY);
                    param.Add("TOI_NGAY", searchBO.TOI_NGAY);
                }
                if (searchBO.LOAI_BAO_CAO == 1)
                {
                    param.Add("TU_NGAY_SINH", searchBO.NGAYSINH_TU_NGAY);
                    param.Add("TOI_NGAY_SINH", searchBO.NGAYSINH_TOI_NGAY);
                }
            }
            else
            {
                param.Add("TU_NGAY", searchBO.TU_NGAY);
                param.Add("TOI_NGAY", searchBO.TOI_NGAY);
            }
            // Always bound, because the base query refers to :p_nam on every path.
            param.Add("P_NAM", searchBO.YEAR);
            // Parsed here even when loaiBC 2 skipped the SQL date window. A value not in
            // dd/MM/yyyy throws FormatException, and a null throws ArgumentNullException. Both
            // dates have time 00:00, which the window checks below depend on.
            DateTime tungay = DateTime.ParseExact(searchBO.TU_NGAY, "dd/MM/yyyy", CultureInfo.CurrentCulture);
            DateTime denngay = DateTime.ParseExact(searchBO.TOI_NGAY, "dd/MM/yyyy", CultureInfo.CurrentCulture);
            List<SoTiemChungA2KhangNguyenBO> DT = new List<SoTiemChungA2KhangNguyenBO>();
            // Groups in memory on every child-level column, and anonymous-type keys compare by
            // value. Nulls from the left joins (hamlet, ethnicity) count as equal, so each child
            // forms exactly one group as long as these columns agree across that child's rows.
            var DoiTuong = Query<SoTiemChungA2KhangNguyenBO>(_sqlString, param).ToList().GroupBy(z => new { z.HO_TEN, z.MA_DOI_TUONG, z.NGAY_SINH, z.GIOI_TINH, z.HO_TEN_ME, z.HO_TEN_BO, z.HO_TEN_NGUOI_BAO_HO, z.DIEN_THOAI_ME, z.DIEN_THOAI_BO, z.DIEN_THOAI_NGUOI_BAO_HO, z.NGUOI_CHAM_SOC, z.DIA_CHI, z.TEN_TINH_DANG_KY, z.TEN_HUYEN_DANG_KY, z.TEN_XA_DANG_KY, z.TEN_THON_AP_DANG_KY, z.TCDD, z.NGAY_TCDD, z.DU_MUI_BAI_LIET, z.NGAY_DMBL, z.BAO_VE_UVSS, z.NGAY_BVUVSS, z.IS_ACTIVE, z.NGUNG_THEO_DOI, z.TEN_DAN_TOC });
            foreach (var bn in DoiTuong)
            {
                // Copies the child's fixed fields from the group key. All dose fields start null,
                // and the loop fills them.
                SoTiemChungA2KhangNguyenBO data = new SoTiemChungA2KhangNguyenBO
                {
                    HO_TEN = bn.Key.HO_TEN,
                    MA_DOI_TUONG = bn.Key.MA_DOI_TUONG,
                    NGAY_SINH = bn.Key.NGAY_SINH,
                    GIOI_TINH = bn.Key.GIOI_TINH,
                    HO_TEN_ME = bn.Key.HO_TEN_ME,
                    HO_TEN_BO = bn.Key.HO_TEN_BO,
                    HO_TEN_NGUOI_BAO_HO = bn.Key.HO_TEN_NGUOI_BAO_HO,
                    DIEN_THOAI_NGUOI_BAO_HO = bn.Key.DIEN_THOAI_NGUOI_BAO_HO,
                    DIEN_THOAI_ME = bn.Key.DIEN_THOAI_ME,
                    DIEN_THOAI_BO = bn.Key.DIEN_THOAI_BO,
                    NGUOI_CHAM_SOC = bn.Key.NGUOI_CHAM_SOC,
                    DIA_CHI = bn.Key.DIA_CHI,
                    TEN_TINH_DANG_KY = bn.Key.TEN_TINH_DANG_KY,
                    TEN_HUYEN_DANG_KY = bn.Key.TEN_HUYEN_DANG_KY,
                    TEN_XA_DANG_KY = bn.Key.TEN_XA_DANG_KY,
                    TEN_THON_AP_DANG_KY = bn.Key.TEN_THON_AP_DANG_KY,
                    TCDD = bn.Key.TCDD,
                    NGAY_TCDD = bn.Key.NGAY_TCDD,
                    DU_MUI_BAI_LIET = bn.Key.DU_MUI_BAI_LIET,
                    NGAY_DMBL = bn.Key.NGAY_DMBL,
                    BAO_VE_UVSS = bn.Key.BAO_VE_UVSS,
                    NGAY_BVUVSS = bn.Key.NGAY_BVUVSS,
                    IS_ACTIVE = bn.Key.IS_ACTIVE,
                    NGUNG_THEO_DOI = bn.Key.NGUNG_THEO_DOI,
                    TEN_DAN_TOC = bn.Key.TEN_DAN_TOC
                };
                // The SQL has no ORDER BY, so rows arrive in no set order. Where a field is simply
                // overwritten, the last row read wins.
                foreach (var vacxin in bn)
                {
                    // .Value throws InvalidOperationException if a row has a null antigen id. Ids
                    // that match no case are skipped, and the record keeps null for them.
                    switch (vacxin.KHANG_NGUYEN_ID.Value)
                    {
                        // A dose-1 row also fills one of the two birth-dose timing fields, chosen
                        // by the flags the SQL computed. A row with neither flag set fills only
                        // VGB_1.
                        case 3:
                            {
                                if (vacxin.VGBSS_TRUOC_24 == 1 && vacxin.STT == 1)
                                {
                                    data.VGBSS_TRUOC_24H = vacxin.NGAY_TIEM;
                                }
                                else if (vacxin.VGBSS_SAU_24 == 1 && vacxin.STT == 1)
                                {
                                    data.VGBSS_SAU_24H = vacxin.NGAY_TIEM;
                                }
                                // Doses 1–3 overwrite their slot each time, so a duplicate dose
                                // number keeps the last row read.
                                if (vacxin.STT == 1)
                                {
                                    data.VGB_1 = vacxin.NGAY_TIEM;
                                }
                                else if (vacxin.STT == 2)
                                {
                                    data.VGB_2 = vacxin.NGAY_TIEM;
                                }
                                else if (vacxin.STT == 3)
                                {
                                    data.VGB_3 = vacxin.NGAY_TIEM;
                                }
                                else if (vacxin.STT >= 4)
                                {
                                    // Dose 4 and later share one slot. The first value seen is
                                    // kept, and it is replaced only if it lies outside [tungay,
                                    // denngay], so an in-window date stays once found. Example:
                                    // the slot holds 10/05/2022 and the window is
                                    // 01/01/2023–31/12/2023. That is out of window, so the next
                                    // row replaces it even if the new date is also out of window.
                                    if (data.VGB_4_PLUS == null)
                                    {
                                        data.VGB_4_PLUS = vacxin.NGAY_TIEM;
                                    }
                                    else
                                    {
                                        // The check compares by date only, and denngay is midnight
                                        // of the last day. A dose on 31/12/2023 at 15:00 therefore
                                        // has Date equal to denngay, not greater, and counts as in
                                        // window.
                                        if (data.VGB_4_PLUS.Value.Date < tungay || data.VGB_4_PLUS.Value.Date > denngay)
                                        {
                                            data.VGB_4_PLUS = vacxin.NGAY_TIEM;
                                        }
                                    }

                                }
                                break;
                            }
                        // Dose order is ignored here: every row for this antigen overwrites LAO,
                        // so the last row read wins.
                        case 270:
                            {
                                data.LAO = vacxin.NGAY_TIEM;
                                break;
                            }
                        // Works like the id 3 block: doses 1–3 overwrite their slot, and later
                        // doses share one slot that prefers an in-window date.
                        case 5:
                            {
                                if (vacxin.STT == 1)
                                {
                                    data.BACH_HAU_1 = vacxin.NGAY_TIEM;
                                }
                                else if (vacxin.STT == 2)
                                {
                                    data.BACH_HAU_2 = vacxin.NGAY_TIEM;
                                }
                                else if (vacxin.STT == 3)
                                {
                                    data.BACH_HAU_3 = vacxin.NGAY_TIEM;
                                }
                                else if (vacxin.STT > 3)
                                {
                                    // The fourth-slot rule is the same as VGB_4_PLUS: keep the
                                    // first date, and replace it only while it lies outside the
                                    // window.
                                    if (data.BACH_HAU_4 == null)
                                    {
                                        data.BACH_HAU_4 = vacxin.NGAY_TIEM;
                                    }
                                    else
                                    {
                                        if (data.BACH_HAU_4.Value.Date < tungay || data.BACH_HAU_4.Value.Date > denngay)
                                        {
                                            data.BACH_HAU_4 = vacxin.NGAY_TIEM;
                                        }
                                    }
                                }
                                break;
                            }
                        // Same fill pattern as the id 5 block, writing to the HO_GA fields.
                        case 290:
                            {
                                if (vacxin.STT == 1)
                                {
                                    data.HO_GA_1 = vacxin.NGAY_TIEM;
                                }
                                else if (vacxin.STT == 2)
                                {
                                    data.HO_GA_2 = vacxin.NGAY_TIEM;
                                }
                                else if (vacxin.STT == 3)
                                {
                                    data.HO_GA_3 = vacxin.NGAY_TIEM;
                                }
                                else if (vacxin.STT > 3)
                                {
                                    if (data.HO_GA_4 == null)
                                    {
                                        data.HO_GA_4 = vacxin.NGAY_TIEM;
                                    }
                                    else
                                    {
                                        if (data.HO_GA_4.Value.Date < tungay || data.HO_GA_4.Value.Date > denngay)
                                        {
                                            data.HO_GA_4 = vacxin.NGAY_TIEM;
                                        }
                                    }
                                }
                                break;
                            }
                        // Same fill pattern again, writing to the UON_VAN fields. The threshold is
                        // written as >= 4 where the two blocks above use > 3.
                        case 291:
                            {
                                if (vacxin.STT == 1)
                                {
                                    data.UON_VAN_1 = vacxin.NGAY_TIEM;
                                }
                                else if (vacxin.STT == 2)
                                {
                                    data.UON_VAN_2 = vacxin.NGAY_TIEM;
                                }
                                else if (vacxin.STT == 3)
                                {
                                    data.UON_VAN_3 = vacxin.NGAY_TIEM;
                                }
                                else if (vacxin.STT >= 4)
                                {
                                    if (data.UON_VAN_4 == null)
                                    {
                                        data.UON_VAN_4 = vacxin.NGAY_TIEM;
                                    }
                                    else
                                    {
                                        if (data.UON_VAN_4.Value.Date < tungay || data.UON_VAN_4.Value.Date > denngay)
                                        {
                                            data.UON_VAN_4 = vacxin.NGAY_TIEM;
                                        }
                                    }
                                }
                                break;
                            }
                        // Only doses 1–3 are kept. Rows with a higher dose order for this antigen
                        // are dropped.
                        case 172:
                            {
                                if (vacxin.STT == 1)
                                {
                                    data.HIB_1 = vacxin.NGAY_TIEM;
                                }
                                else if (vacxin.STT == 2)
                                {
                                    data.HIB_2 = vacxin.NGAY_TIEM;
                                }
                                else if (vacxin.STT == 3)
                                {
                                    data.HIB_3 = vacxin.NGAY_TIEM;
                                }
                                break;
                            }
                        // Only dose 1 is recorded. Any other dose order of this antigen leaves no
                        // trace in the record.
                        case 8:
                            {
                                if (vacxin.STT == 1)
                                {
                                    data.SOI_1 = vacxin.NGAY_TIEM;
                                }
                                break;
                            }
                        // The dose order here is the one the SQL CASE chose from lich_su_tiem_2 or
                        // lich_su_ipv. A row with DUONG_DUNG 1 goes to the IPV fields and any
                        // other value goes to OPV. Unlike the other antigens, these fields hold
                        // dd/MM/yyyy strings.
                        case 2:
                            {
                                if (vacxin.STT == 1)
                                {
                                    if (vacxin.DUONG_DUNG == 1)
                                    {
                                        // A null injection date is stored as an empty string, not
                                        // null.
                                        data.IPV_1 = vacxin.NGAY_TIEM != null ? vacxin.NGAY_TIEM.Value.ToString("dd/MM/yyyy") : "";
                                    }
                                    else
                                    {
                                        data.OPV_1 = vacxin.NGAY_TIEM != null ? vacxin.NGAY_TIEM.Value.ToString("dd/MM/yyyy") : "";
                                    }
                                }
                                else if (vacxin.STT == 2)
                                {
                                    if (vacxin.DUONG_DUNG == 1)
                                    {
                                        data.IPV_2 = vacxin.NGAY_TIEM != null ? vacxin.NGAY_TIEM.Value.ToString("dd/MM/yyyy") : "";
                                    }
                                    else
                                    {
                                        data.OPV_2 = vacxin.NGAY_TIEM != null ? vacxin.NGAY_TIEM.Value.ToString("dd/MM/yyyy") : "";
                                    }
                                }
                                else if (vacxin.STT >= 3)
                                {
                                    // The same in-window preference as the other fourth slots,
                                    // except that the stored string has to be parsed back to a
                                    // DateTime before it can be compared with the window.
                                    if (vacxin.DUONG_DUNG == 1)
                                    {

                                        if (!string.IsNullOrEmpty(data.IPV_3))
                                        {
                                            // The format is fixed, so parsing with a null provider
                                            // (current culture) reads the day/month/year digits
                                            // exactly as they were written by ToString just above.
                                            if (DateTime.ParseExact(data.IPV_3, "dd/MM/yyyy", null) < tungay || DateTime.ParseExact(data.IPV_3, "dd/MM/yyyy", null) > denngay)
                                            {
                                                // Unlike doses 1–2, this takes .Value with no null
                                                // check, so a dose-3+ row with no injection date
                                                // throws InvalidOperationException.
                                                data.IPV_3 = vacxin.NGAY_TIEM.Value.ToString("dd/MM/yyyy");
                                            }
                                        }
                                        else
                                        {
                                            // An empty slot is filled directly with the first
                                            // dose-3+ date seen.
                                            data.IPV_3 = vacxin.NGAY_TIEM.Value.ToString("dd/MM/yyyy");
                                        }

                                    }
                                    else
                                    {
                                        // The OPV third slot uses the same keep-if-in-window rule
                                        // as IPV_3.
                                        if (!string.IsNullOrEmpty(data.OPV_3))
                                        {
                                            if (DateTime.ParseExact(data.OPV_3, "dd/MM/yyyy", null) < tungay || DateTime.ParseExact(data.OPV_3, "dd/MM/yyyy", null) > denngay)
                                            {
                                                data.OPV_3 = vacxin.NGAY_TIEM.Value.ToString("dd/MM/yyyy");
                                            }
                                        }
                                        else
                                        {
                                            data.OPV_3 = vacxin.NGAY_TIEM.Value.ToString("dd/MM/yyyy");
                                        }
                                    }
                                }
                                break;
                            }
                    }
                }
                // Exactly one record is added per child group, even if none of its rows filled a
                // dose field.
                DT.Add(data);
            }
            // If the query returns no rows, this is an empty list, never null.
            return DT;
        }
    }
}
