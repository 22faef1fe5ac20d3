/*
 * Builds a per-item vaccine and supply usage report by combining one Oracle query with two calls
 * to LayDuLieuBaoCaoSuDungVacXinVatTuElastic. The SQL picks a set of facilities and all their
 * descendants, then works out lower-level opening stock, lower-level remaining stock, dose counts
 * and the nearest expiry for each item. The first Elastic call supplies the unit's own movements
 * within the period. The second, cut off at the day before the period starts, supplies the unit's
 * opening balance. The C# loops match every Elastic line to a SQL row by VAT_TU_ID and then derive
 * the unit's current stock from those figures.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Business.Business;
using Business.CommonBusiness.Elasticsearch;
using Dapper;
using Microsoft.SqlServer.Server;
using Nest;

namespace Business.CommonBusiness
{
    public partial class BaoCaoBusiness : GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>
    {
        /// <summary>
        /// Returns one row per item, ordered by Stt_Tcmr. The SQL fills the lower-level columns and
        /// the expiry columns, and the Elastic lists fill SoMoiNhap, SoCapPhat, SoSuDung,
        /// SoHuyTaiKhoDonVi, SoTonCuTaiKhoDonVi and SoHienConTaiKhoDonVi. SearchParam.TU_NGAY must
        /// be a string that both DateTime.Parse and Oracle's 'dd/mm/rrrr' read as the same day.
        /// </summary>
        public List<TinhHinhSuDungVacxinDungCuTiemChung> LayDuLieuBaoCao_SDVXSuDungElasticSearch(BaoCaoSearchBO SearchParam)
        {
            try
            {
                // A single parameter set serves every SQL fragment that is appended below. Each
                // bind name is added once, even where the SQL refers to it twice, for example the
                // facility filters that appear twice in CS_TEMP_ALL.
                DynamicParameters param = new DynamicParameters();
                // The expiry comparisons measure distance from this date. In .NET the '/' in this
                // format is the current culture's date separator.
                param.Add("today", DateTime.Now.ToString("dd/MM/yyyy"));
                string sql = "";
                // Holds the FROM/WHERE fragment that selects the top-level facilities. It is
                // pasted into CS_TEMP_ALL twice, once to list those facilities and once as the
                // START WITH set of the hierarchy walk.
                string CoSoSql = "";
                // A specific facility takes precedence over CAP_ID. In that case only COSO_ID,
                // PHANLOAI and the active flag restrict the match, and HINHTHUC is not checked.
                if (SearchParam.CO_SO_ID > 0)
                {
                    CoSoSql = $@"FROM COSOTIEMCHUNG
                              WHERE
                                COSO_ID     = :P_COSO_ID
                              AND PHANLOAI  = :P_PHANLOAI
                              AND IS_ACTIVE = 0";
                  
                    param.Add("P_PHANLOAI", SearchParam.LOAI_CO_SO);
                    param.Add("P_COSO_ID", SearchParam.CO_SO_ID);
                }
                else if (SearchParam.CAP_ID == 3)
                {
                    // At this level a facility is selected only when its district and province
                    // both match and its HINHTHUC equals the level, here 3.
                    CoSoSql = $@"FROM COSOTIEMCHUNG
                              WHERE  HUYEN_ID = :P_HUYEN_ID
                              AND TINH_ID  = :P_TINH_ID
                              AND HINHTHUC  = :p_cap
                              AND PHANLOAI  = :P_PHANLOAI
                              AND IS_ACTIVE = 0";
                    param.Add("P_HUYEN_ID", SearchParam.HUYEN_ID);
                    param.Add("P_TINH_ID", SearchParam.TINH_ID);
                    param.Add("p_cap", SearchParam.CAP_ID);
                    param.Add("P_PHANLOAI", SearchParam.LOAI_CO_SO);
                }
                else if (SearchParam.CAP_ID == 2)
                {
                    // Same as the district level, without the district filter. Every active
                    // facility in the province whose HINHTHUC is 2 and whose PHANLOAI matches is
                    // selected.
                    CoSoSql = $@"FROM COSOTIEMCHUNG
                              WHERE   TINH_ID  = :P_TINH_ID
                              AND HINHTHUC  = :p_cap
                              AND PHANLOAI  = :P_PHANLOAI
                              AND IS_ACTIVE = 0";
                    param.Add("P_TINH_ID", SearchParam.TINH_ID);
                    param.Add("p_cap", SearchParam.CAP_ID);
                    param.Add("P_PHANLOAI", SearchParam.LOAI_CO_SO);
                }
                else if (SearchParam.CAP_ID == 1)
                {
                    // Selects facilities by VUNG_MIEN_ID instead of by province or district, still
                    // with HINHTHUC equal to the level, here 1.
                    CoSoSql = $@"FROM COSOTIEMCHUNG
                            WHERE COSOTIEMCHUNG.IS_ACTIVE =0
                              AND COSOTIEMCHUNG.PHANLOAI    = :P_PHANLOAI
                              AND COSOTIEMCHUNG.HINHTHUC    = :p_cap                
                                AND COSOTIEMCHUNG.VUNG_MIEN_ID = :P_VUNG_MIEN_ID";
                    param.Add("P_PHANLOAI", SearchParam.LOAI_CO_SO);
                    param.Add("p_cap", SearchParam.CAP_ID);
                    param.Add("P_VUNG_MIEN_ID", SearchParam.VUNG_MIEN_ID);
                }
                else if (SearchParam.CAP_ID == 0)
                {
                    // The join to TINH keeps only facilities that belong to an active province.
                    // There is no area filter, so every matching facility of HINHTHUC 0 is
                    // selected.
                    CoSoSql = $@"FROM COSOTIEMCHUNG, TINH
                            WHERE COSOTIEMCHUNG.IS_ACTIVE =0
                                AND COSOTIEMCHUNG.TINH_ID    = TINH.TINH_ID
                                AND COSOTIEMCHUNG.PHANLOAI   = :P_PHANLOAI
                                AND COSOTIEMCHUNG.HINHTHUC    = :p_cap
                                and TINH.IS_ACTIVE = 0";
                    param.Add("P_PHANLOAI", SearchParam.LOAI_CO_SO);
                    param.Add("p_cap", SearchParam.CAP_ID);
                }
                 
                // CS_TEMP_ALL marks the selected facilities with TUYEN 1. It then walks
                // COSO_ID_CHA downward from them and marks every descendant, at any depth, with
                // TUYEN 0. Oracle applies the WHERE after CONNECT BY builds the tree, so an
                // inactive facility is dropped while its active children still appear. Kho_Temp
                // gives each active warehouse the TUYEN of the facility that manages it. Ton_Nhap
                // starts with receipts, transaction types 1 to 3 into those warehouses before the
                // start date, split into own-level and lower-level columns.
                sql = @"-- ds cac co so thuoc huyen, tinh + tuyen duoi
                    WITH CS_TEMP_ALL AS (SELECT COSO_ID,
                                        1 TUYEN
                                    " + CoSoSql + @" 
						                  UNION ALL
					                SELECT coso_id, 0 TUYEN
					                FROM COSOTIEMCHUNG
					                WHERE IS_ACTIVE = 0
							                CONNECT BY PRIOR COSO_ID = COSO_ID_CHA
							                START WITH COSO_ID_CHA  IN (SELECT coso_id   " + CoSoSql + @" )),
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
                // The comparison is strictly earlier than the start date, so a transaction on the
                // first day of the period counts toward the period and not toward the opening
                // stock.
                param.Add("p_Tungay4", SearchParam.TU_NGAY);

                // Issues, types 4 to 8, out of the same warehouses before the start date are
                // negated. UNION ALL takes its column names from the first branch, so these
                // negative values add into Sl_Nhapdv and Sl_Nhaptd. For example, if a lot received
                // 100 at the unit's own level and 30 were issued, the grouped row holds Sl_Nhapdv
                // = 70. The closing Group By keeps one net row per expiry, item, lot, manufacturer
                // and price.
                sql += @" Union All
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
                // This bind is separate from p_Tungay4 but carries the same start date, so the
                // receipt and issue cutoffs stay identical.
                param.Add("p_Tungay5", SearchParam.TU_NGAY);

                // The outer query sums each item over its lots. For each level it takes the latest
                // date among lots with remaining stock that expired before today, or the earliest
                // date among those expiring after today, whichever lies closer to today. If one of
                // the two is missing, the other is used. Example: today is the 10th, the latest
                // expired lot is from the 1st (9 days ago) and the earliest future lot is on the
                // 30th (20 days ahead). Since 9 < 20, the expired date is shown. A lot expiring
                // exactly today falls in neither group.
                sql += @"     Select Vat_Tu_Id,
                        Loaivacxinvattu,
                        Stt_Tcmr,
                        Sum(Sodoituongduoctiem) Sodoituongduoctiem,
                        
                        Sum(Sotoncutaituyenduoi) Sotoncutaituyenduoi,
                       
                        Sum(Sohuytaituyenduoi) Sohuytaituyenduoi,
                        (Case
                        When min(Hd_Dv2) is null Then max(Hd_Dv1)                    
                        When max(Hd_Dv1) is null Then min(Hd_Dv2)
                   
                        When   (to_date(:today, 'dd/mm/rrrr ') 
             - to_date(max(Hd_Dv1), 'dd/mm/rrrr ')) < (to_date(min(Hd_Dv2), 'dd/mm/rrrr ') 
             - to_date(:today, 'dd/mm/rrrr ')) /*and max(Hd_Dv1) != null and min(Hd_Dv2) != null*/
                    Then max(Hd_Dv1)
                    
                  Else min(Hd_Dv2)
                End) HanDungGanNhatTaiKhoDonVi,
                        --max(Hd_Dv) HanDungGanNhatTaiKhoDonVi,
               
                        --to_char(Max(Hd_Dv),'dd/mm/rrrr') HanDungGanNhatTaiKhoDonVi_STR,
                        Sum(Sohiencontaituyenduoi) Sohiencontaituyenduoi,

                        (Case
                        When min(Hd_Td2) is null Then max(Hd_Td1)                    
                        When max(Hd_Td1) is null Then min(Hd_Td2)
                    When   (to_date(:today, 'dd/mm/rrrr ') 
             - to_date(max(Hd_Td1), 'dd/mm/rrrr ')) < (to_date(min(Hd_Td2), 'dd/mm/rrrr ') 
             - to_date(:today, 'dd/mm/rrrr '))
                    Then max(Hd_Td1)
                  Else min(Hd_Td2)
                End) HanDungGanNhatTaiTuyenDuoi
                        --max(Hd_Dv) HanDungGanNhatTaiKhoDonVi,
                        --Max(Hd_Td) HanDungGanNhatTaiTuyenDuoi,
                        --to_char(Max(Hd_Td),'dd/mm/rrrr')  HanDungGanNhatTaiTuyenDuoi_STR
    From (Select Vat_Tu_Id,
                Ten_Vat_Tu Loaivacxinvattu,
                Nvl(Stt_Tcmr, 999999) Stt_Tcmr,
                So_Lo,
                Nha_San_Xuat_Id,
                Don_Gia,
                            
                Sum(So_Dt) Sodoituongduoctiem,
                Sum(Slton_Dv) Sotoncutaikhodonvi,
                Sum(Slton_Td) Sotoncutaituyenduoi,
                
                Sum(Sl_Huytd) Sohuytaituyenduoi,
                Sum(Slton_Dv) + Sum(Sl_Condv) Sohiencontaikhodonvi,
                (Case
                    When Sum(Slton_Dv) + Sum(Sl_Condv) > 0 and   (to_date(Hd_Dv, 'dd/mm/rrrr ') 
             - to_date(:today, 'dd/mm/rrrr ')) < 0
                    Then Hd_Dv
                    Else Null
                End) Hd_Dv1,
                (Case
                    When Sum(Slton_Dv) + Sum(Sl_Condv) > 0 and   (to_date(Hd_Dv, 'dd/mm/rrrr ') 
             - to_date(:today, 'dd/mm/rrrr ')) > 0
                    Then Hd_Dv
                    Else Null
                End) Hd_Dv2,
                
                Sum(Slton_Td) + Sum(Sl_Contd) Sohiencontaituyenduoi,
                (Case
                    When Sum(Slton_Td) + Sum(Sl_Contd) > 0 and   (to_date(Hd_Td, 'dd/mm/rrrr ') 
             - to_date(:today, 'dd/mm/rrrr ')) < 0
                    Then Hd_Td
                    Else Null
                End) Hd_Td1,
                (Case
                    When Sum(Slton_Td) + Sum(Sl_Contd) > 0 and   (to_date(Hd_Td, 'dd/mm/rrrr ') 
             - to_date(:today, 'dd/mm/rrrr ')) > 0
                    Then Hd_Td
                    Else Null
                End) Hd_Td2
                
            From (
                --ton don vi, ton tuyen duoi
                (Select Vt.Vat_Tu_Id,
                        Vt.Ten_Vat_Tu,
                        Vt.Stt_Tcmr,
                        n.So_Lo,
                        n.Nha_San_Xuat_Id,
                        n.Don_Gia,
                        0 So_Dt,
                        Sum(Nvl(n.Sl_Nhapdv, 0)) Slton_Dv,
                        Sum(Nvl(n.Sl_Nhaptd, 0)) Slton_Td,
                        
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
                        v.Ten_Vat_Tu,
                        v.Stt_Tcmr,
                        Gdvt.So_Lo,
                        Gdvt.Nha_San_Xuat_Id,
                        Gdvt.Don_Gia,
                        0 So_Dt,
                        0 Slton_Dv,
                        0 Slton_Td,
                        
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
                            v.Ten_Vat_Tu,
                            v.Stt_Tcmr,
                            Gdvt.So_Lo,
                            Gdvt.Nha_San_Xuat_Id,
                            Gdvt.Don_Gia,
                            Gdvt.Han_Dung,
                            k.Tuyen)";
                // The opening-stock branch above joins Vat_Tu outer to Ton_Nhap, so every active
                // item with Tcmr = 1 yields at least one SQL row even without history, which the
                // FindIndex lookups below need. The inbound branch adds receipts within the period
                // as Sl_Condv or Sl_Contd, depending on each warehouse's TUYEN.
                param.Add("p_Tungay1", SearchParam.TU_NGAY);
                // The end date is made inclusive by the "+ Interval '1' Day" upper bound, so the
                // range runs from the start of TU_NGAY to the end of TOI_NGAY.
                param.Add("p_Toingay1", SearchParam.TOI_NGAY);

                // Issues within the period subtract from Sl_Condv and Sl_Contd, so inbound plus
                // outbound gives the net movement per lot. Sl_Huytd separately sums, as a positive
                // amount, only type 6 transactions out of lower-level warehouses.
                sql += @" Union All
                -- XUAT TRONG THANG
					((Select v.Vat_Tu_Id,
                        v.Ten_Vat_Tu,
                        v.Stt_Tcmr,
                        Gdvt.So_Lo,
                        Gdvt.Nha_San_Xuat_Id,
                        Gdvt.Don_Gia,
                        0 So_Dt,
                        0 Slton_Dv,
                        0 Slton_Td,
                        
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
                        v.Ten_Vat_Tu,
                        v.Stt_Tcmr,
                        Gdvt.So_Lo,
                        Gdvt.Nha_San_Xuat_Id,
                        Gdvt.Don_Gia,
                        Gdvt.Han_Dung,
                        k.Tuyen) ";
                // Uses the same half-open range as the inbound branch, so no transaction is
                // counted in both the opening stock and the period.
                param.Add("p_Tungay2", SearchParam.TU_NGAY);
                param.Add("p_Toingay2", SearchParam.TOI_NGAY);
                // For items with loai_vat_tu_id 1, the inner query groups doses with status 2 by
                // vaccine and subject, and the outer COUNT(*) then counts distinct subjects per
                // vaccine. For example, if subject A got two doses of one vaccine and subject B
                // got one, there are two inner rows and so_dt is 2. If several vaccines map to one
                // item, their counts add up in the later sums.
                sql += @"  Union All
                -- loai_vat_tu_id = 1
					(SELECT
                     vat_tu_id,
                     ten_vat_tu,
                     stt_tcmr,
                     NULL so_lo,
                     NULL nha_san_xuat_id,
                     0 don_gia,
                     COUNT(*) so_dt,
                     0 slton_dv,
                     0 slton_td,
                     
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
                // With a single facility selected, doses are limited to that facility's
                // injections. Otherwise they are limited to the facilities in CS_TEMP_ALL.
                if (SearchParam.CO_SO_ID > 0)
                {
                    // The bind name matches the facility filter in CoSoSql, so the value added for
                    // that branch is reused here.
                    sql += @"
                             and l.CO_SO_ID = :P_COSO_ID
                         ";
                }
                else
                {
                    // The subquery makes the dose count follow the same facility tree as the stock
                    // figures, including lower-level facilities.
                    sql += @"
                             and l.CO_SO_ID IN (SELECT COSO_ID FROM CS_TEMP_ALL)
                         ";
                }

                // The branch for loai_vat_tu_id 2, 3 and 4 contributes only zeros and nulls. It
                // filters by date but not by facility. The middle Group By folds all branches into
                // one row per lot, where the expiry flags are decided. The outer one folds those
                // into one row per item. Nvl(Stt_Tcmr, 999999) sorts items without a number after
                // all numbered ones.
                sql += @"
                         GROUP BY
                             l.vacxin_id,
                             v.vat_tu_id,
                             v.ten_vat_tu,
                             v.stt_tcmr,
                             d.doi_tuong_2_id
                         ORDER BY
                             v.vat_tu_id,
                             d.doi_tuong_2_id
                     )
                 GROUP BY
                     vacxin_id,
                     vat_tu_id,
                     ten_vat_tu,
                     stt_tcmr)
                    
                    Union All
                    
                    -- loai_vat_tu_id = 2,3,4 de -1
                    (Select v.Vat_Tu_Id,
                           v.Ten_Vat_Tu,
                           v.Stt_Tcmr,
                           Null         So_Lo,
                           Null         Nha_San_Xuat_Id,
                           0            Don_Gia,
                           0            So_Dt,
                           0            Slton_Dv,
                           0            Slton_Td,
                           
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
                    Group By l.Vacxin_Id, v.Vat_Tu_Id, v.Ten_Vat_Tu, v.Stt_Tcmr)))
            Group By Vat_Tu_Id,
                  Ten_Vat_Tu,
                  Nvl(Stt_Tcmr, 999999),
                  So_Lo,
                  Nha_San_Xuat_Id,
                  Don_Gia,
                  Hd_Dv,
                  Hd_Td)
                  
    Group By Vat_Tu_Id, Loaivacxinvattu, Stt_Tcmr
    Order By Stt_Tcmr ";
                // Both dose branches refer to p_Tungay3 and p_Toingay3, and one Add of each covers
                // both references.
                param.Add("p_Tungay3", SearchParam.TU_NGAY);
                param.Add("p_Toingay3", SearchParam.TOI_NGAY);

                param.Add("p_Tungay6", SearchParam.TU_NGAY);
                param.Add("p_Toingay4", SearchParam.TOI_NGAY);

                // Runs the assembled text with every bind collected above, giving one result
                // object per item.
                var lstResult = Query<TinhHinhSuDungVacxinDungCuTiemChung>(sql, param, commandType: CommandType.Text).ToList();
               
                List<List<ResultLine>> TempResultElastic = new List<List<ResultLine>>();
                // The position of each inner list decides its meaning in the loops below. Lists 0
                // to 3 are copied into SoMoiNhap, SoCapPhat, SoSuDung and SoHuyTaiKhoDonVi. Lists
                // 4 and 5 are subtracted from the current stock. At least six lists must come
                // back, or the indexing of lists 4 and 5 further down throws.
                TempResultElastic = LayDuLieuBaoCaoSuDungVacXinVatTuElastic(SearchParam);

                // The second request carries only KHO_ID and TOI_NGAY. Every other search field
                // keeps its default value.
                var paramToiNgay = new BaoCaoSearchBO();

                paramToiNgay.KHO_ID = SearchParam.KHO_ID;
                // The end date is the day before TU_NGAY, so this call covers all history before
                // the period, for example the last day of the previous month when TU_NGAY is the
                // 1st. Both the parse and ToShortDateString follow the current culture.
                paramToiNgay.TOI_NGAY = DateTime.Parse(SearchParam.TU_NGAY).AddDays(-1).ToShortDateString();

                List<List<ResultLine>> tungayConlai = new List<List<ResultLine>>();
                tungayConlai = LayDuLieuBaoCaoSuDungVacXinVatTuElastic(paramToiNgay);

               // x counts the lists in the order they came back, so each inner list goes to the
               // field that matches its position.
               int x = 0;
                foreach (var item in TempResultElastic)
                {
                    if (x == 0)
                    {
                        foreach (var f in item)
                        {
                            //lấy số từ nhập về
                            int ss = lstResult.FindIndex(s => s.VAT_TU_ID == f.VatTuID);
                            // FindIndex returns -1 for an item absent from the SQL rows. Indexing
                            // with -1 throws, and the catch below passes that on to the caller.
                            lstResult[ss].SoMoiNhap = f.Value;
                        }
                       
                    }
                    // Second list: each value replaces SoCapPhat for the matching item, so a later
                    // line for the same item overwrites an earlier one.
                    if (x == 1)
                    {
                        foreach (var f in item)
                        {
                            //lay so xuat
                            int ss = lstResult.FindIndex(s => s.VAT_TU_ID == f.VatTuID);
                            lstResult[ss].SoCapPhat = f.Value;
                        }
                    }
                    // Third list: fills SoSuDung in the same way.
                    if (x == 2)
                    {
                        foreach (var f in item)
                        {
                            int ss = lstResult.FindIndex(s => s.VAT_TU_ID == f.VatTuID);
                            lstResult[ss].SoSuDung = f.Value;
                        }
                    }
                    // Fourth list: fills SoHuyTaiKhoDonVi. Any list past index 3 is skipped here
                    // and handled by the loop after the stock formula.
                    if(x== 3)
                    {
                        foreach (var f in item)
                        {
                            int ss = lstResult.FindIndex(s => s.VAT_TU_ID == f.VatTuID);
                            lstResult[ss].SoHuyTaiKhoDonVi = f.Value;
                        }
                    }
                    
                    x++;
                }
                
                // The opening balance is built up from the pre-period lists: list 0 adds and lists
                // 1 to 5 each subtract. For example, 100 in list 0 and 30 spread over lists 1 to 5
                // gives an opening stock of 70. Unlike the copies above, += and -= sum repeated
                // lines for one item.
                int y = 0;
                foreach (var item in tungayConlai)
                {
                    if (y == 0)
                    {
                        foreach (var f in item)
                        {
                            //lấy số từ nhập về
                            int ss = lstResult.FindIndex(s => s.VAT_TU_ID == f.VatTuID);
                            // Adds to whatever value the query left in SoTonCuTaiKhoDonVi instead
                            // of overwriting it.
                            lstResult[ss].SoTonCuTaiKhoDonVi += f.Value;
                        }

                    }
                    if (y == 1)
                    {
                        foreach (var f in item)
                        {
                            int ss = lstResult.FindIndex(s => s.VAT_TU_ID == f.VatTuID);
                            // The same FindIndex rule applies: an item missing from the SQL rows
                            // makes the index -1 and the assignment throws.
                            lstResult[ss].SoTonCuTaiKhoDonVi -= f.Value;
                        }
                    }
                    if (y == 2)
                    {
                        foreach (var f in item)
                        {
                            //lay so xuat
                            int ss = lstResult.FindIndex(s => s.VAT_TU_ID == f.VatTuID);
                            lstResult[ss].SoTonCuTaiKhoDonVi -= f.Value;
                        }
                    }
                    if (y == 3)
                    {
                        foreach (var f in item)
                        {
                            int ss = lstResult.FindIndex(s => s.VAT_TU_ID == f.VatTuID);
                            lstResult[ss].SoTonCuTaiKhoDonVi -= f.Value;
                        }
                    }
                    if (y == 4)
                    {
                        foreach (var f in item)
                        {
                            int ss = lstResult.FindIndex(s => s.VAT_TU_ID == f.VatTuID);
                            lstResult[ss].SoTonCuTaiKhoDonVi -= f.Value;
                        }
                    }
                    if (y == 5)
                    {
                        foreach (var f in item)
                        {
                            int ss = lstResult.FindIndex(s => s.VAT_TU_ID == f.VatTuID);
                            lstResult[ss].SoTonCuTaiKhoDonVi -= f.Value;
                        }
                    }
                    y++;
                }

                // Must run after both loops, because it reads the opening balance and the four
                // period figures they fill.
                foreach(var item in lstResult)
                {
                    // Example: opening 50, received 20, allocated 10, used 15 and SoHuyTaiKhoDonVi
                    // 5 gives 50 + 20 - 10 - 15 - 5 = 40, before lists 4 and 5 are taken off
                    // below.
                    item.SoHienConTaiKhoDonVi = item.SoTonCuTaiKhoDonVi + item.SoMoiNhap - item.SoCapPhat -item.SoSuDung - item.SoHuyTaiKhoDonVi;
                }

                // Lists 4 and 5 of the period call reduce current stock only. They are not copied
                // to any field of their own, so they show up in no other column.
                for (int i = 4; i <= 5; i++)
                {
                    foreach (var f in TempResultElastic[i])
                    {
                        //lay so xuat
                        int ss = lstResult.FindIndex(s => s.VAT_TU_ID == f.VatTuID);
                        lstResult[ss].SoHienConTaiKhoDonVi -= f.Value;
                    }
                }

                if (lstResult != null)
                {
                    return lstResult;
                }

                return new List<TinhHinhSuDungVacxinDungCuTiemChung> { };
            }
            catch (Exception)
            {
                // Rethrows the caught exception unchanged, so callers see the original exception
                // and stack trace.
                throw;
            }
        }
    }
}
