/*
 * Builds the vaccine and supply usage report for a date range with a single Oracle query. It first
 * picks the reporting units from COSOTIEMCHUNG, either one chosen facility or every facility at
 * the level given by CAP_ID, and then adds every active descendant reached through COSO_ID_CHA.
 * The active warehouses of those facilities are found next. Transactions dated before TU_NGAY give
 * the opening stock, and transactions dated from TU_NGAY through TOI_NGAY give receipts, issues,
 * usage and disposals. Each figure is split between the units themselves (TUYEN 1) and their lower
 * levels (TUYEN 0). The SQL text and its named date parameters are built fragment by fragment, run
 * once through the inherited Query helper, and returned as one row per item.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Dapper;
using System.Linq;
using Business.Business;
using Oracle.ManagedDataAccess.Client;
using Business.CommonBusiness.Elasticsearch;
using Model;

namespace Business.CommonBusiness
{
    public partial class BaoCaoBusiness : Business.GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>
    {

        /// <summary>
        /// Lấy dữ liệu hiển thị báo cáo sử dụng vaccine
        /// </summary>
        public List<TinhHinhSuDungVacxinDungCuTiemChung> LayDuLieuBaoCao_SDVX(BaoCaoSearchBO SearchParam)
        {
            // Both building the SQL and running it happen inside this try. The catch only uses a
            // bare throw, so exceptions reach the caller with their original stack trace.
            try
            {
                // Collects the named bind values for every fragment. Each :name placeholder in the
                // final text needs a value added here under the same name. One value is added per
                // name, even though SELECT_C, and with it its placeholders, appears twice in the
                // final text.
                var parameters = new DynamicParameters();
                // Fragments are appended in a fixed order and the parentheses span fragments. For
                // example, the "From (" opened in Ton_Nhap is only closed by the "))" at the end
                // of the next fragment, and the final fragment closes the outer UNION ALL
                // subqueries. A single fragment therefore cannot be moved or dropped without
                // breaking the statement.
                string sSQL = "";
                // Holds a FROM ... WHERE fragment that selects the reporting units. It starts
                // empty and is filled by at most one of the branches below.
                string SELECT_C = "";
                // Every branch must produce a fragment that starts with FROM. It has to work both
                // after "SELECT COSO_ID, 1 TUYEN" and after "SELECT coso_id". If CAP_ID is outside
                // 0..3 and no facility is chosen, SELECT_C stays empty, the SQL fails, and the
                // catch passes the error on.
                if (SearchParam.CO_SO_ID > 0)
                {
                    // A chosen facility takes precedence over CAP_ID. Only COSO_ID and PHANLOAI
                    // limit it, with no HINHTHUC check.
                    SELECT_C = @"FROM COSOTIEMCHUNG
                              WHERE
                                COSO_ID     = :P_COSO_ID
                              AND PHANLOAI  = :P_PHANLOAI
                              AND IS_ACTIVE = 0";
                    // LOAI_CO_SO is bound as P_PHANLOAI in every branch, so the facility-type
                    // filter applies at every level, including a single chosen facility.
                    parameters.Add("P_PHANLOAI", SearchParam.LOAI_CO_SO);
                    // The same P_COSO_ID value is reused by the "l.CO_SO_ID = :P_COSO_ID"
                    // condition appended further down. That condition is added under the same
                    // CO_SO_ID > 0 test, so the parameter exists whenever its placeholder is in
                    // the text.
                    parameters.Add("P_COSO_ID", SearchParam.CO_SO_ID);
                }
                else if (SearchParam.CAP_ID == 3)
                {
                    // District level. A facility must match both HUYEN_ID and TINH_ID, so a
                    // district ID paired with the wrong province returns no units, and the report
                    // then contains only zero-stock rows.
                    SELECT_C = @"FROM COSOTIEMCHUNG
                              WHERE  HUYEN_ID = :P_HUYEN_ID
                              AND TINH_ID  = :P_TINH_ID
                              AND HINHTHUC  = :p_cap
                              AND PHANLOAI  = :P_PHANLOAI
                              AND IS_ACTIVE = 0";
                    parameters.Add("P_HUYEN_ID", SearchParam.HUYEN_ID);
                    parameters.Add("P_TINH_ID", SearchParam.TINH_ID);
                    // p_cap is CAP_ID itself, so the level number doubles as the HINHTHUC value a
                    // facility must have. With CAP_ID 3, only facilities whose HINHTHUC is 3
                    // qualify as units.
                    parameters.Add("p_cap", SearchParam.CAP_ID);
                    parameters.Add("P_PHANLOAI", SearchParam.LOAI_CO_SO);
                }
                else if (SearchParam.CAP_ID == 2)
                {
                    // Province level. HUYEN_ID is neither referenced nor bound here, so any
                    // district in the search is ignored.
                    SELECT_C = @"FROM COSOTIEMCHUNG
                              WHERE   TINH_ID  = :P_TINH_ID
                              AND HINHTHUC  = :p_cap
                              AND PHANLOAI  = :P_PHANLOAI
                              AND IS_ACTIVE = 0";
                    parameters.Add("P_TINH_ID", SearchParam.TINH_ID);
                    // As at the district level, the level number is the required HINHTHUC, which
                    // is 2 here. District facilities below the province are not picked as units,
                    // but they are picked up later as TUYEN 0 descendants if COSO_ID_CHA links
                    // them.
                    parameters.Add("p_cap", SearchParam.CAP_ID);
                    parameters.Add("P_PHANLOAI", SearchParam.LOAI_CO_SO);
                }
                else if (SearchParam.CAP_ID == 1)
                {
                    // At the regional level (CAP_ID 1), facilities are picked by VUNG_MIEN_ID
                    // rather than by province or district.
                    SELECT_C = @"FROM COSOTIEMCHUNG
                            WHERE COSOTIEMCHUNG.IS_ACTIVE =0
                              AND COSOTIEMCHUNG.PHANLOAI    = :P_PHANLOAI
                              AND COSOTIEMCHUNG.HINHTHUC    = :p_cap                
                                AND COSOTIEMCHUNG.VUNG_MIEN_ID = :P_VUNG_MIEN_ID";
                    // VUNG_MIEN_ID is bound only in this branch. TINH_ID and HUYEN_ID play no part
                    // at the regional level.
                    parameters.Add("P_PHANLOAI", SearchParam.LOAI_CO_SO);
                    parameters.Add("p_cap", SearchParam.CAP_ID);
                    parameters.Add("P_VUNG_MIEN_ID", SearchParam.VUNG_MIEN_ID);
                }
                else if (SearchParam.CAP_ID == 0)
                {
                    // At the national level (CAP_ID 0), facilities are also joined to TINH so that
                    // those in inactive provinces drop out.
                    SELECT_C = @"FROM COSOTIEMCHUNG, TINH
                            WHERE COSOTIEMCHUNG.IS_ACTIVE =0
                                AND COSOTIEMCHUNG.TINH_ID    = TINH.TINH_ID
                                AND COSOTIEMCHUNG.PHANLOAI   = :P_PHANLOAI
                                AND COSOTIEMCHUNG.HINHTHUC    = :p_cap
                                and TINH.IS_ACTIVE = 0";
                    // The national branch binds no area ID. Only the facility type and HINHTHUC 0
                    // limit the units, besides the active flags on the facility and its province.
                    parameters.Add("P_PHANLOAI", SearchParam.LOAI_CO_SO);
                    parameters.Add("p_cap", SearchParam.CAP_ID);
                }

                #region Phan tinh ton

                // The CTE marks the chosen units with TUYEN 1 and every active descendant reached
                // through COSO_ID_CHA with TUYEN 0. SELECT_C is spliced in twice, once for the
                // units themselves and once in the START WITH subquery, so any condition added to
                // it limits both the unit and its lower levels.
                sSQL =
                    $@"-- ds cac co so thuoc huyen, tinh + tuyen duoi
                    WITH CS_TEMP_ALL AS (SELECT COSO_ID,
                                        1 TUYEN
                                    {SELECT_C} 
						                  UNION ALL
					                SELECT coso_id, 0 TUYEN
					                FROM COSOTIEMCHUNG
					                WHERE IS_ACTIVE = 0
							                CONNECT BY PRIOR COSO_ID = COSO_ID_CHA
							                START WITH COSO_ID_CHA  IN (SELECT coso_id   {SELECT_C} )),
	                Kho_Temp As (Select k.Kho_Id,
						                k.Co_So_Quan_Ly,
						                c.Tuyen
				                From Kho k, CS_TEMP_ALL c
				                Where k.Co_So_Quan_Ly = c.Coso_Id
					                And k.Is_Active = 0),
	                Ton_Nhap As (Select Sum(Sl_Nhapdv) Sl_Nhapdv,
					                 Sum(Sl_Nhaptd) Sl_Nhaptd,
					                 Hd_Dv,
					                 Hd_Td,
					                 Vat_Tu_Id,
					                 So_Lo,
					                 Nha_San_Xuat_Id,
					                 Don_Gia
				                From (
					                --nhập
					                (Select
						                (Case
						                   When k.Tuyen = 1
						                   Then Gdvt.So_Luong
						                   Else 0
						                 End) Sl_Nhapdv,
						                (Case
						                   When k.Tuyen = 0
						                   Then Gdvt.So_Luong
						                   Else 0
						                End) Sl_Nhaptd,
						                (Case
						                   When k.Tuyen = 1
						                   Then Gdvt.Han_Dung
						                   Else Null
						                End) Hd_Dv,
						                (Case
						                   When k.Tuyen = 0
						                   Then Gdvt.Han_Dung
						                   Else Null
						                End) Hd_Td,
						                Gdvt.Vat_Tu_Id,
						                Gdvt.So_Lo,
						                Gdvt.Nha_San_Xuat_Id,
						                Gdvt.Don_Gia
					                From Giao_Dich Gd, Giao_Dich_Vat_Tu Gdvt, Kho_Temp k
					                Where Gd.Giao_Dich_Id = Gdvt.Giao_Dich_Id
						                And Gd.Is_Active = 0
						                And Gdvt.Is_Active = 0
						                And Gd.Loai_Giao_Dich In (1, 2, 3)
						                And Gd.Kho_Nhap = k.Kho_Id
						                And Gd.Ngay_Giao_Dich < To_Date(:p_Tungay4, 'dd/mm/rrrr'))
                    ";
                // Each use of a date gets its own parameter name (p_Tungay1..5, p_Toingay1..3), so
                // every placeholder in the text has a matching parameter.
                parameters.Add("p_Tungay4", SearchParam.TU_NGAY);

                // Issues (types 4 to 8) out of a warehouse are negated. Summing them with receipts
                // gives the stock on hand at the start of TU_NGAY, kept per lot, maker, price and
                // expiry. For example, 100 received and 30 issued before the start date gives an
                // opening stock of 70.
                sSQL +=
                    $@" Union All
                    --xuất
                    (Select (Case
								When k.Tuyen = 1
								Then -gdvt.So_Luong
								Else 0
							End) Sl_Xuatdv,
							(Case
								When k.Tuyen = 0
								Then -gdvt.So_Luong
								Else 0
							End) Sl_Xuattd,
							(Case
								When k.Tuyen = 1
								Then Gdvt.Han_Dung
								Else Null
							End) Hd_Dv,
							(Case
								When k.Tuyen = 0
								Then Gdvt.Han_Dung
								Else Null
							End) Hd_Td,
							Gdvt.Vat_Tu_Id,
							Gdvt.So_Lo,
							Gdvt.Nha_San_Xuat_Id,
							Gdvt.Don_Gia
					From Giao_Dich Gd, Giao_Dich_Vat_Tu Gdvt, Kho_Temp k
					Where Gd.Giao_Dich_Id = Gdvt.Giao_Dich_Id
						And Gd.Is_Active = 0
						And Gdvt.Is_Active = 0
						And Gd.Loai_Giao_Dich In (4,5,6,7,8)
						And Gd.Kho_Xuat = k.Kho_Id
						And Gd.Ngay_Giao_Dich < To_Date(:p_Tungay5, 'dd/mm/rrrr')))
				Group By Hd_Dv, Hd_Td, Vat_Tu_Id, So_Lo, Nha_San_Xuat_Id, Don_Gia)";
                // Both opening-stock cutoffs use a strict "< TU_NGAY" at midnight, while the
                // in-range branches use ">= TU_NGAY". For example, a receipt at 08:00 on TU_NGAY
                // counts as a new receipt and is not part of the opening stock, so no transaction
                // falls into both or neither.
                parameters.Add("p_Tungay5", SearchParam.TU_NGAY);
                #endregion


                #region Tinh toan thong bao cao
                // The opening stock (Ton_Nhap) is combined with the in-range receipts, issues and
                // vaccinated counts in one UNION ALL. The inner level groups by lot and expiry.
                // The outer level folds the lots into one row per item, in the order of
                // loai_vat_tu_id and then Stt_Tcmr.
                sSQL +=
                    $@"     Select 
                        loai_vat_tu_id,
                        Vat_Tu_Id,
                        Loaivacxinvattu,
                        Stt_Tcmr,
                        Sum(Sodoituongduoctiem) Sodoituongduoctiem,
                        Sum(Sotoncutaikhodonvi) Sotoncutaikhodonvi,
                        Sum(Sotoncutaituyenduoi) Sotoncutaituyenduoi,
                        Sum(Somoinhap) Somoinhap,
                        Sum(Socapphat) Socapphat,
                        Sum(Sosudung) Sosudung,
                        Sum(Sohuytaikhodonvi) Sohuytaikhodonvi,
                        Sum(Sohuytaituyenduoi) Sohuytaituyenduoi,
                        Sum(Sohiencontaikhodonvi) Sohiencontaikhodonvi,
                        Min(Hd_Dv) HanDungGanNhatTaiKhoDonVi,
                        to_char(Min(Hd_Dv),'dd/mm/rrrr') HanDungGanNhatTaiKhoDonVi_STR,
                        Sum(Sohiencontaituyenduoi) Sohiencontaituyenduoi,
                        Min(Hd_Td) HanDungGanNhatTaiTuyenDuoi,
                        to_char(Min(Hd_Td),'dd/mm/rrrr')  HanDungGanNhatTaiTuyenDuoi_STR
    From (Select loai_vat_tu_id, Vat_Tu_Id,
                Ten_Vat_Tu Loaivacxinvattu,
                Nvl(Stt_Tcmr, 999999) Stt_Tcmr,
                So_Lo,
                Nha_San_Xuat_Id,
                Don_Gia,
                            
                Sum(So_Dt) Sodoituongduoctiem,
                Sum(Slton_Dv) Sotoncutaikhodonvi,
                Sum(Slton_Td) Sotoncutaituyenduoi,
                Sum(Sl_Moi) Somoinhap,
                Sum(Sl_Capphat) Socapphat, --so xuat moi
                Sum(Sl_Sd) Sosudung,
                Sum(Sl_Huydv) Sohuytaikhodonvi,
                Sum(Sl_Huytd) Sohuytaituyenduoi,
                Sum(Slton_Dv) + Sum(Sl_Condv) Sohiencontaikhodonvi,
                (Case
                    When Sum(Slton_Dv) + Sum(Sl_Condv) > 0
                    Then Hd_Dv
                    Else Null
                End) Hd_Dv,
                Sum(Slton_Td) + Sum(Sl_Contd) Sohiencontaituyenduoi,
                (Case
                    When Sum(Slton_Td) + Sum(Sl_Contd) > 0
                    Then Hd_Td
                    Else Null
                End) Hd_Td
            From (
                --ton don vi, ton tuyen duoi
                (Select Vt.Vat_Tu_Id,
                        Vt.loai_vat_tu_id,
                        Vt.Ten_Vat_Tu,
                        Vt.Stt_Tcmr,
                        n.So_Lo,
                        n.Nha_San_Xuat_Id,
                        n.Don_Gia,
                        0 So_Dt,
                        Sum(Nvl(n.Sl_Nhapdv, 0)) Slton_Dv,
                        Sum(Nvl(n.Sl_Nhaptd, 0)) Slton_Td,
                        0 Sl_Moi,
                        0 Sl_Capphat,
                        0 Sl_Sd,
                        0 Sl_Huydv,
                        0 Sl_Huytd,
                        0 Sl_Condv,
                        Hd_Dv,
                        0 sl_Contd,
                        Hd_Td
                    From Vat_Tu Vt, Ton_Nhap n
                    Where Vt.Vat_Tu_Id = n.Vat_Tu_Id(+)
                        And Vt.Is_Active = 0
                        And Vt.Tcmr = 1
                    Group By Vt.Vat_Tu_Id,
                            Vt.loai_vat_tu_id,
                            Vt.Ten_Vat_Tu,
                            Vt.Stt_Tcmr,
                            n.So_Lo,
                            n.Nha_San_Xuat_Id,
                            n.Don_Gia,
                            n.Hd_Td,
                            Hd_Dv)
                            
                        Union All
                        
                    --nhap trong thang
                    (Select v.Vat_Tu_Id,
                        v.loai_vat_tu_id,
                        v.Ten_Vat_Tu,
                        v.Stt_Tcmr,
                        Gdvt.So_Lo,
                        Gdvt.Nha_San_Xuat_Id,
                        Gdvt.Don_Gia,
                        0 So_Dt,
                        0 Slton_Dv,
                        0 Slton_Td,
                        Sum(Case
                                When k.tuyen = 1
                                Then Gdvt.So_Luong
                                Else 0
                            End) Sl_Moi,
                        0 Sl_Capphat,
                        0 Sl_Sd,
                        0 Sl_Huydv,
                        0 sl_Huytd,
                        Sum(Case
                                When k.Tuyen = 1
                                Then (Gdvt.So_Luong)
                                Else 0
                            End) Sl_Condv,
                        Case
                            When k.Tuyen = 1
                            Then (Gdvt.Han_Dung)
                            Else Null
                        End Hd_Dv,
                        Sum(Case
                                When k.Tuyen = 0
                                Then (Gdvt.So_Luong)
                                Else 0
                            End) Sl_Contd,
                        Case
                            When k.Tuyen = 0
                            Then (Gdvt.Han_Dung)
                            Else Null
                        End Hd_Td
                    From Giao_Dich        Gd,
                            Giao_Dich_Vat_Tu Gdvt,
                            Kho_Temp         k,
                            Vat_Tu           v
                    Where Gd.Giao_Dich_Id = Gdvt.Giao_Dich_Id
                           And Gdvt.Vat_Tu_Id = v.Vat_Tu_Id
                           And Gd.Is_Active = 0
                           And Gdvt.Is_Active = 0
                           And v.Is_Active = 0
                           And v.Tcmr = 1
                           And Gd.Loai_Giao_Dich In (1, 2, 3)
                           And Gd.Kho_Nhap = k.Kho_Id
                           And Gd.Ngay_Giao_Dich >= To_Date(:p_Tungay1, 'dd/mm/rrrr')
                           And Gd.Ngay_Giao_Dich < To_Date(:p_Toingay1, 'dd/mm/rrrr') + Interval '1' Day
                    Group By v.Vat_Tu_Id,
                            v.loai_vat_tu_id,
                            v.Ten_Vat_Tu,
                            v.Stt_Tcmr,
                            Gdvt.So_Lo,
                            Gdvt.Nha_San_Xuat_Id,
                            Gdvt.Don_Gia,
                            Gdvt.Han_Dung,
                            k.Tuyen)";
                // The in-range window runs from TU_NGAY at midnight up to, but not including,
                // TOI_NGAY plus one day. A transaction at 23:00 on TOI_NGAY is therefore still
                // counted.
                parameters.Add("p_Tungay1", SearchParam.TU_NGAY);
                // Receipts into lower-level warehouses (TUYEN 0) have no "new receipt" column of
                // their own. They only raise Sl_Contd, and with it Sohiencontaituyenduoi, while
                // Somoinhap counts just the units' own receipts. For example, 50 received by the
                // unit and 20 by a lower level give Somoinhap 50, and the lower level's remaining
                // stock goes up by 20.
                parameters.Add("p_Toingay1", SearchParam.TOI_NGAY);

                // Issues by the unit are split by type: 4 is counted as Socapphat, 5 as Sosudung
                // and 6 as Sohuy. Types 7 and 8 have no column of their own, so they only reduce
                // the remaining stock. Disposals (type 6) are counted separately for the unit and
                // for the lower levels.
                sSQL +=
                    $@" Union All
                -- XUAT TRONG THANG
					((Select v.Vat_Tu_Id,
                        v.loai_vat_tu_id,
                        v.Ten_Vat_Tu,
                        v.Stt_Tcmr,
                        Gdvt.So_Lo,
                        Gdvt.Nha_San_Xuat_Id,
                        Gdvt.Don_Gia,
                        0 So_Dt,
                        0 Slton_Dv,
                        0 Slton_Td,
                        0 Sl_Moi,
                        Sum(Case
                                When k.tuyen = 1 And Gd.Loai_Giao_Dich = 4
                                Then Gdvt.So_Luong
                                Else 0
                            End) Sl_Capphat,
                        Sum(Case
                                When k.tuyen = 1 And Gd.Loai_Giao_Dich = 5
                                Then Gdvt.So_Luong
                                Else 0
                            End) Sl_Sd,
                        Sum(Case
                                When k.Tuyen = 1 And Gd.Loai_Giao_Dich = 6
                                Then Gdvt.So_Luong
                                Else 0
                            End) Sl_Huydv,
                        Sum(Case
                                When k.Tuyen = 0 And Gd.Loai_Giao_Dich = 6
                                Then Gdvt.So_Luong
                                Else 0
                            End) Sl_Huytd,
                        Sum(Case
                                When k.Tuyen = 1
                                Then - (Gdvt.So_Luong)
                                Else 0
                            End) Sl_Condv,
                        (Case
                            When k.Tuyen = 1
                            Then (Gdvt.Han_Dung)
                            Else Null
                        End) Hd_Dv,
                        Sum(Case
                                When k.Tuyen = 0
                                Then - (Gdvt.So_Luong)
                                Else 0
                            End) Sl_Contd,
                        (Case
                            When k.Tuyen = 0
                            Then (Gdvt.Han_Dung)
                            Else Null
                        End) Hd_Td
                    From Giao_Dich        Gd,
                        Giao_Dich_Vat_Tu Gdvt,
                        Kho_Temp         k,
                        Vat_Tu           v
                    Where Gd.Giao_Dich_Id = Gdvt.Giao_Dich_Id
                        And Gdvt.Vat_Tu_Id = v.Vat_Tu_Id
                        And Gd.Is_Active = 0
                        And Gdvt.Is_Active = 0
                        And v.Is_Active = 0
                        And v.Tcmr = 1
                        And Gd.Loai_Giao_Dich In (4,5,6,7,8)
                        And Gd.Kho_Xuat = k.Kho_Id
                        And Gd.Ngay_Giao_Dich >= To_Date(:p_Tungay2, 'dd/mm/rrrr')
                        And Gd.Ngay_Giao_Dich < To_Date(:p_Toingay2, 'dd/mm/rrrr') + Interval '1' Day
                    Group By v.Vat_Tu_Id,
                        v.loai_vat_tu_id,
                        v.Ten_Vat_Tu,
                        v.Stt_Tcmr,
                        Gdvt.So_Lo,
                        Gdvt.Nha_San_Xuat_Id,
                        Gdvt.Don_Gia,
                        Gdvt.Han_Dung,
                        k.Tuyen) ";
                // The window matches the receipt branch, so receipts and issues on the same days
                // are compared over identical ranges.
                parameters.Add("p_Tungay2", SearchParam.TU_NGAY);
                // Lower-level issues of types 4 and 5 do not appear in Socapphat or Sosudung,
                // because those sums require TUYEN 1. They only lower Sl_Contd. For example, a
                // lower level that issues 30 and disposes of 5 shows Sohuytaituyenduoi 5, and its
                // remaining stock falls by 35.
                parameters.Add("p_Toingay2", SearchParam.TOI_NGAY);

                // For loai_vat_tu_id 1, the inner grouping leaves one row per vaccine and person.
                // The outer COUNT(*) then gives the number of distinct people who received a
                // completed dose (trang_thai_mui_tiem 2) of that vaccine in the range. A person
                // given two doses counts once.
                sSQL +=
                    $@"  Union All
                -- loai_vat_tu_id = 1
					(SELECT
                     vat_tu_id,
                     loai_vat_tu_id,
                     ten_vat_tu,
                     stt_tcmr,
                     NULL so_lo,
                     NULL nha_san_xuat_id,
                     0 don_gia,
                     COUNT(*) so_dt,
                     0 slton_dv,
                     0 slton_td,
                     0 sl_moi,
                     0 sl_capphat,
                     0 sl_sd,
                     0 sl_huydv,
                     0 sl_huytd,
                     0 sl_condv,
                     NULL hd_dv,
                     0 sl_contd,
                     NULL hd_td
                 FROM
                     (
                         SELECT
                             l.vacxin_id,
                             v.vat_tu_id,
                             v.loai_vat_tu_id,
                             v.ten_vat_tu,
                             v.stt_tcmr,
                             d.doi_tuong_2_id
                         FROM
                             lich_su_tiem_2 l,
                             doi_tuong_2 d,
                             vat_tu v,
                             vacxin_2 vx
                         WHERE
                             l.doi_tuong_id = d.doi_tuong_2_id
                             AND l.is_active = 0
                             AND l.trang_thai_mui_tiem = 2
                             AND d.is_active = 0
                             AND vx.vacxin_id = l.vacxin_id
                             AND v.is_active = 0
                             AND v.tcmr = 1
                             AND v.vat_tu_id = vx.vat_tu_id
                             AND vx.is_active = 0
                             AND vx.tcmr = 1
                             AND l.ngay_tiem >= TO_DATE(:p_tungay3,'dd/mm/rrrr')
                             AND l.ngay_tiem < TO_DATE(:p_toingay3,'dd/mm/rrrr') + INTERVAL '1' DAY
                             AND v.loai_vat_tu_id = 1
                ";
                // The vaccinated count is limited to a single facility only when CO_SO_ID is set.
                // The other levels limit this branch to the facilities in CS_TEMP_ALL.
                if (SearchParam.CO_SO_ID > 0)
                {
                    // The chosen facility's own vaccinations are the only ones counted, so people
                    // vaccinated at its lower-level facilities are left out of Sodoituongduoctiem,
                    // even though their stock still appears as TUYEN 0.
                    sSQL +=
                $@"
                             and l.CO_SO_ID = :P_COSO_ID
                         ";
                }
                else
                {
                    // CS_TEMP_ALL holds both the units and their descendants, so vaccinations at
                    // lower-level facilities are counted too. A facility listed more than once by
                    // the UNION ALL does not double the count, because IN only tests membership.
                    sSQL +=
                $@"
                             and l.CO_SO_ID IN (SELECT COSO_ID FROM CS_TEMP_ALL)
                         ";
                }
                // The branch for types 2, 3 and 4 adds only zero-valued rows. Sodoituongduoctiem
                // therefore stays 0 for supplies that are not of type 1.
                sSQL +=
                    $@"
                         GROUP BY
                             l.vacxin_id,
                             v.vat_tu_id,
                             v.loai_vat_tu_id,
                             v.ten_vat_tu,
                             v.stt_tcmr,
                             d.doi_tuong_2_id
                     )
                 GROUP BY
                     vacxin_id,
                     vat_tu_id,
                     loai_vat_tu_id,
                     ten_vat_tu,
                     stt_tcmr)
                    
                    Union All
                    
                    -- loai_vat_tu_id = 2,3,4 de -1
                    (Select v.Vat_Tu_Id,
                           v.loai_vat_tu_id,
                           v.Ten_Vat_Tu,
                           v.Stt_Tcmr,
                           Null         So_Lo,
                           Null         Nha_San_Xuat_Id,
                           0            Don_Gia,
                           0            So_Dt,
                           0            Slton_Dv,
                           0            Slton_Td,
                           0            Sl_Moi,
                           0            Sl_Capphat,
                           0            Sl_Sd,
                           0            Sl_Huydv,
                           0            Sl_Huytd,
                           0            Sl_Condv,
                           Null         Hd_Dv,
                           0            Sl_Contd,
                           Null         Hd_Td
                    From Lich_Su_Tiem_2 l,
                           Doi_Tuong_2    d,
                           Vat_Tu         v,
                           Vacxin_2       Vx
                    Where  l.Doi_Tuong_Id = d.Doi_Tuong_2_Id
                           And l.Is_Active = 0
                           And l.Trang_Thai_Mui_Tiem = 2
                           And d.Is_Active = 0
                           And Vx.Vacxin_Id = l.Vacxin_Id
                           And v.Is_Active = 0
                           And v.Tcmr = 1
                           And v.Vat_Tu_Id = Vx.Vat_Tu_Id
                           And Vx.Is_Active = 0
                           And Vx.Tcmr = 1 
                           And l.Ngay_Tiem >= To_Date(:p_Tungay3, 'dd/mm/rrrr')
                           And l.Ngay_Tiem < To_Date(:p_Toingay3, 'dd/mm/rrrr') + Interval '1' Day
                           And v.loai_vat_tu_id in (2,3,4)
                    Group By l.Vacxin_Id,  v.Vat_Tu_Id, v.loai_vat_tu_id, v.Ten_Vat_Tu, v.Stt_Tcmr)))
            Group By Vat_Tu_Id,
                  loai_vat_tu_id,
                  Ten_Vat_Tu,
                  Nvl(Stt_Tcmr, 999999),
                  So_Lo,
                  Nha_San_Xuat_Id,
                  Don_Gia,
                  Hd_Dv,
                  Hd_Td)
                  
    Group By Vat_Tu_Id, loai_vat_tu_id, Loaivacxinvattu, Stt_Tcmr
    Order By loai_vat_tu_id, Stt_Tcmr ";
                // This pair serves both the type-1 counting branch and the branch for types 2, 3
                // and 4. Both therefore use the same window, inclusive of the whole of TOI_NGAY.
                parameters.Add("p_Tungay3", SearchParam.TU_NGAY);
                parameters.Add("p_Toingay3", SearchParam.TOI_NGAY);

                parameters.Add("p_Tungay6", SearchParam.TU_NGAY);
                parameters.Add("p_Toingay4", SearchParam.TOI_NGAY);
                #endregion


                #region Execute
                // The query is sent as plain text with all dates bound as 'dd/mm/rrrr' strings, so
                // TU_NGAY and TOI_NGAY must already be in that format.
                List<TinhHinhSuDungVacxinDungCuTiemChung> kq = this.Query<TinhHinhSuDungVacxinDungCuTiemChung>(sSQL, parameters, null, true, null, CommandType.Text).ToList();
                #endregion

                if (kq != null)
                {
                    return kq;
                }
                return new List<TinhHinhSuDungVacxinDungCuTiemChung>();
            }
            catch (Exception ex)
            {
                // Any failure, such as a bad date string or invalid SQL, is passed on to the
                // caller, so it is not mistaken for a period with no data.
                throw;
            }
        }
    }
}
