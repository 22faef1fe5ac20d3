/*
 * Counts vaccination records for one administrative area and builds a per-material balance report,
 * by composing Oracle SQL text and running it through the inherited Query method with Dapper
 * DynamicParameters. The two counting methods share the same first step. They move searchBO.CAP_ID
 * down one level, then append a TINH_DANG_KY_ID, HUYEN_DANG_KY_ID or XA_DANG_KY_ID filter bound to
 * DonViId, and count the distinct doi_tuong_2_id values returned. The report method stacks four
 * UNION ALL branches that share one column layout, and an outer query sums them per vat_tu.
 * CheckNgay is a standalone inclusive date-range test.
 */
using AutoMapper;
using Business.Business;
using Business.DTO.WebForm;
using Business.CommonBusiness;
using Dapper;
using DAL;
using Model;
using Nest;
using NPOI.HSSF.UserModel;
using NPOI.XSSF.UserModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;

namespace Business.CommonBusiness
{
    public partial class BaoCaoBusiness : GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>
    {
        /// <summary>
        /// Returns how many distinct doi_tuong_2_id values in the area have an administered
        /// lich_su_tiem_2 row (trang_thai_mui_tiem 2, hinh_thuc_tiem_chung 1) linked to a
        /// lich_su_ipv row with thu_tu_mui_tiem of 3 or more. The injection date must fall in the
        /// TU_NGAY to TOI_NGAY range, and the birth year must be at least YEAR minus 2.
        /// </summary>
        public int LaySoMuiIPVTheoDiaBan(BaoCaoSearchBO searchBO, int? DonViId)
        {
            // Level 4 is kept. Any other level moves one step down so the filter below targets the
            // child units: 0 or 1 becomes 2, 2 becomes 3, and 3 becomes 4. The new value is
            // written into searchBO itself, so the caller's object keeps it, and a second call
            // with the same object shifts it again (2 to 3, then 3 to 4).
            if (searchBO.CAP_ID != 4)
            {
                if (searchBO.CAP_ID == 0 || searchBO.CAP_ID == 1)
                {
                    searchBO.CAP_ID = 2;
                }
                else
                {
                    searchBO.CAP_ID = searchBO.CAP_ID + 1;
                }
            }


            // The date bounds are parsed with TO_DATE as DD/MM/YYYY text, and trunc drops the time
            // of ngay_tiem, so a dose given late on the last day still counts. Every is_active
            // flag must be 0, and ngung_theo_doi must be 0 or null.
            var query = @"SELECT
                                    dt.doi_tuong_2_id   AS doi_tuong_id
                                              --ipv.thu_tu_mui_tiem
                                FROM
                                    doi_tuong_2 dt,
                                    lich_su_tiem_2 lst,
                                    lich_su_ipv ipv,
                                    xa l
                                WHERE
                                    dt.is_active = 0
                                    AND l.is_active = 0
                                    AND lst.is_active = 0
                                    AND lst.trang_thai_mui_tiem = 2
                                    AND dt.doi_tuong_2_id = lst.doi_tuong_id
                                    AND lst.ngay_tiem IS NOT NULL
                                    AND lst.lich_su_tiem_id = ipv.lich_su_tiem_id
                                    AND lst.hinh_thuc_tiem_chung = 1
                                    AND EXTRACT(YEAR FROM dt.ngay_sinh) >=:p_nam - 2
                                    AND ( trunc(lst.ngay_tiem) BETWEEN TO_DATE(:tu_ngay,'DD/MM/YYYY') AND TO_DATE(:toi_ngay,'DD/MM/YYYY') )
                                    AND nvl(dt.ngung_theo_doi,0) = 0
                                    AND ipv.thu_tu_mui_tiem >= 3 --add 
                    ";
            DynamicParameters parameters = new DynamicParameters();
            // Only levels 2, 3 and 4 add an area filter. An input of 5 becomes 6 after the shift,
            // so no filter is added, DonViId is ignored and the count spans every area.
            if (searchBO.CAP_ID == 4)
            {
                query += " AND dt.XA_DANG_KY_ID = :P_XA_ID ";
                // If DonViId is null, the SQL comparison with NULL is never true, so the count is
                // 0.
                parameters.Add("P_XA_ID", DonViId);
            }
            else if (searchBO.CAP_ID == 3)
            {
                query += " AND dt.HUYEN_DANG_KY_ID = :P_HUYEN_ID ";
                parameters.Add("P_HUYEN_ID", DonViId);
            }
            else if (searchBO.CAP_ID == 2)
            {
                query += " AND dt.TINH_DANG_KY_ID = :P_TINH_ID ";
                parameters.Add("P_TINH_ID", DonViId);
            }
            // GROUP BY is appended after any area filter so that it stays at the end of the WHERE
            // clause. It collapses several qualifying doses to one row per doi_tuong_2_id, so an
            // id with doses 3 and 4 in range counts once.
            query += " GROUP BY dt.doi_tuong_2_id";
            parameters.Add("tu_ngay", searchBO.TU_NGAY);
            parameters.Add("toi_ngay", searchBO.TOI_NGAY);
            parameters.Add("p_nam", searchBO.YEAR);
            // The grouped rows are fetched and counted in memory, so the result is the number of
            // distinct ids and 0 when nothing matches.
            return this.Query<DoiTuongTiem>(query, parameters, null, true, null, CommandType.Text).Count();
        }

        /// <summary>
        /// Same level shift, area filter and distinct-id count as LaySoMuiIPVTheoDiaBan. Here doses
        /// are matched through lich_su_tiem_khang_nguyen, and that table's ngay_tiem is the date
        /// tested against the range.
        /// </summary>
        public int LayDanhSachTiemChungLaoTheoDiaBan(BaoCaoSearchBO searchBO, int? DonViId, int KhangNguyen)
        {
            if (searchBO.CAP_ID != 4)
            {
                if (searchBO.CAP_ID == 0 || searchBO.CAP_ID == 1)
                {
                    searchBO.CAP_ID = 2;
                }
                else
                {
                    searchBO.CAP_ID = searchBO.CAP_ID + 1;
                }
            }

            // The inner joins to tinh, huyen and xa drop doi_tuong_2 rows whose registration ids
            // have no matching row. The left join keeps rows without a thon_ap match.
            var query = @"SELECT
                                    dt.doi_tuong_2_id   AS doi_tuong_id
                                FROM
                                    doi_tuong_2 dt
                                    JOIN lich_su_tiem_2 lst ON dt.doi_tuong_2_id = lst.doi_tuong_id
                                    JOIN lich_su_tiem_khang_nguyen kn ON lst.lich_su_tiem_id = kn.lich_su_tiem_id
                                    JOIN tinh t_dk ON dt.tinh_dang_ky_id = t_dk.tinh_id
                                    JOIN huyen h2 ON dt.huyen_dang_ky_id = h2.huyen_id
                                    JOIN xa x2 ON dt.xa_dang_ky_id = x2.xa_id
                                    LEFT JOIN thon_ap ta2 ON dt.thon_ap_dang_ky_id = ta2.thon_ap_id
                                WHERE
                                    lst.hinh_thuc_tiem_chung = 1
                                    AND lst.ngay_tiem IS NOT NULL
                                        AND dt.is_active = 0
                                        AND lst.is_active = 0
                                                AND nvl(dt.ngung_theo_doi,0) = 0
                                                    AND lst.trang_thai_mui_tiem = 2
                                                        AND trunc(kn.ngay_tiem) BETWEEN TO_DATE(:tu_ngay,'DD/MM/YYYY') AND TO_DATE(:toi_ngay,'DD/MM/YYYY')
                                                            AND EXTRACT (YEAR FROM dt.NGAY_SINH) >= :P_NAM - 2 
                    ";
            // KhangNguyen picks one extra condition. With 3, only khang_nguyen_id 3 rows with stt
            // 4 or more count. With 4, the test is on lst.vacxin_id 4 with stt 3 or more. Any
            // value other than 270, 3 or 4 adds nothing, so every joined row in range counts.
            if (KhangNguyen == 270)
            {
                query += " AND kn.khang_nguyen_id = 270 ";
            }
            else if (KhangNguyen == 3)
            {
                query += " AND kn.khang_nguyen_id = 3 and kn.stt >= 4 ";
            }
            else if (KhangNguyen == 4)
            {
                query += " AND lst.vacxin_id = 4 and kn.stt >= 3 ";
            }


            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("TU_NGAY", searchBO.TU_NGAY);
            parameters.Add("TOI_NGAY", searchBO.TOI_NGAY);
            parameters.Add("P_NAM", searchBO.YEAR);
            // CAP_ID here is already the shifted value from the top of the method, so an input of
            // 2 filters on HUYEN_DANG_KY_ID.
            if (searchBO.CAP_ID == 4)
            {
                query += " AND dt.XA_DANG_KY_ID = :P_XA_ID ";
                parameters.Add("P_XA_ID", DonViId);
            }
            else if (searchBO.CAP_ID == 3)
            {
                query += " AND dt.HUYEN_DANG_KY_ID = :P_HUYEN_ID ";
                parameters.Add("P_HUYEN_ID", DonViId);
            }
            else if (searchBO.CAP_ID == 2)
            {
                query += " AND dt.TINH_DANG_KY_ID = :P_TINH_ID ";
                parameters.Add("P_TINH_ID", DonViId);
            }
            query += " GROUP BY dt.doi_tuong_2_id";
            return this.Query<DoiTuongTiem>(query, parameters, null, true, null, CommandType.Text).Count();
        }

        /// <summary>
        /// Returns true when ngay lies between tungay and denngay, with both ends included. ngay
        /// must have a value, because reading Value on an empty nullable throws
        /// InvalidOperationException. Times are compared too. If denngay is midnight of a day, ngay
        /// at midnight that day gives true, but ngay at 10:00 the same day compares greater and
        /// gives false.
        /// </summary>
        private bool CheckNgay(DateTime tungay, DateTime denngay, DateTime? ngay)
        {
            int tu = ngay.Value.CompareTo(tungay);
            int den = ngay.Value.CompareTo(denngay);
            if (tu >= 0 && den <= 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Báo cáo sử dụng vacxin-vật tư
        /// - Số liệu lấy từ các bảng: Lịch sử tiêm/Giao dịch vật tư
        ///     + Lịch sử tiêm: lấy loại vacxin và ngày tiêm
        /// </summary>
        public List<BaoCaoSuDungVacXinVatTu> LayDuLieuBaoCaoSuDungVacXinVatTu(BaoCaoSearchBO SearchParam)
        {
            // The statement is four UNION ALL branches with one shared column list. The branches
            // hold the in-period dose count; the opening balance with in-period movements;
            // in-period loai_giao_dich 6 rows; and end-of-month balances with the earliest
            // han_dung. Each branch puts 0 or null in the columns it does not compute, so the
            // outer sum can merge the branches into one row per ten_vat_tu, stt_tcmr and
            // loai_vat_tu_id.
            string query = string.Empty;


            // doi_tuong_tiem counts administered lich_su_tiem_2 rows with loai_dich_vu 1 only for
            // vat_tu with loai_vat_tu_id 1. Other types still produce a row with 0. The start
            // bound compares raw ngay_tiem while the end bound uses trunc, so all of den_ngay is
            // included. In the next branch, ton_thang_truoc adds so_luong of loai_giao_dich 1–3
            // and subtracts types 4–8 dated before the first day of thang_nam. For example, 100
            // and 50 added and 30 subtracted earlier give 120.
            query = @"select ten_vat_tu,sum( case when loai_vat_tu_id =1 and lich_su_tiem_id > 0 then 1 else 0 end ) doi_tuong_tiem,0 ton_thang_truoc,0 so_moi_nhan,0 so_moi_xuat,0 so_su_dung,0 huy_kho_don_vi,
                      0 huy_kho_tuyen_duoi,0 ton_khu_vuc ,null HSD_khu_vuc,0 ton_tuyen_tinh,null HSD_tuyen_tinh,0 ton_tuyen_huyen,null HSD_tuyen_huyen,loai_vat_tu_id,stt_tcmr  
                      from  (SELECT vat_tu.ten_vat_tu,lich_su_tiem_2.lich_su_tiem_id,vat_tu.stt_tcmr,vat_tu.loai_vat_tu_id FROM vat_tu
                      join vacxin_2 on vacxin_2.vat_tu_id=vat_tu.vat_tu_id
                      join LICH_SU_TIEM_2 on lich_su_tiem_2.vacxin_id=vacxin_2.vacxin_id
                      where vat_tu.is_active = 0 and vat_tu.tcmr = 1 
                      and LICH_SU_TIEM_2.loai_dich_vu = 1 and LICH_SU_TIEM_2.is_active = 0
                      and vacxin_2.is_active=0 and LICH_SU_TIEM_2.trang_thai_mui_tiem = 2
                      and lich_su_tiem_2.co_so_id in 
                      (SELECT COSO_ID FROM COSOTIEMCHUNG WHERE IS_ACTIVE =0 AND vung_mien_id = :vung_mien_id)
                      and lich_su_tiem_2.ngay_tiem >= TO_DATE(:tu_ngay,'dd/mm/yyyy') 
                      and trunc(lich_su_tiem_2.ngay_tiem) <= TO_DATE(:den_ngay,'dd/mm/yyyy') 
                      )group by ten_vat_tu,stt_tcmr,loai_vat_tu_id  ";


            //Tồn đầu tháng:Bao gồm số nhập, số xuất, số thanh lý tính trước thời điểm báo cáo
            query += @" UNION ALL
                            select ten_vat_tu,0 doi_tuong_tiem,
                            sum(CASE WHEN TO_DATE(ngay_giao_dich,'dd/mm/yyyy') < TO_DATE('01/' || :thang_nam,'dd/mm/yyyy') and Loai_giao_dich in(1,2,3) then so_luong else 0 end -
                            CASE WHEN     TO_DATE(ngay_giao_dich,'dd/mm/yyyy') < TO_DATE('01/' || :thang_nam,'dd/mm/yyyy') and Loai_giao_dich in(4,5,6,7,8) then so_luong else 0 end) ton_thang_truoc,
                            sum(CASE WHEN TO_DATE(ngay_giao_dich,'dd/mm/yyyy') BETWEEN TO_DATE(:tu_ngay,'dd/mm/yyyy') and TO_DATE(:den_ngay,'dd/mm/yyyy') and  Loai_giao_dich in(1,2,3) then so_luong else 0 end) so_moi_nhan,
                            sum(CASE WHEN TO_DATE(ngay_giao_dich,'dd/mm/yyyy') BETWEEN TO_DATE(:tu_ngay,'dd/mm/yyyy') and TO_DATE(:den_ngay,'dd/mm/yyyy') and Loai_giao_dich in(4,5,6,7,8) then so_luong else 0 end) so_moi_xuat,
                            sum(CASE WHEN TO_DATE(ngay_giao_dich,'dd/mm/yyyy') BETWEEN TO_DATE(:tu_ngay,'dd/mm/yyyy') and TO_DATE(:den_ngay,'dd/mm/yyyy') and Loai_giao_dich =5 then so_luong else 0 end)so_su_dung,
                            0 huy_kho_don_vi,0 huy_kho_tuyen_duoi,0 ton_khu_vuc ,null HSD_khu_vuc,0 ton_tuyen_tinh,null HSD_tuyen_tinh,
                            0 ton_tuyen_huyen,null HSD_tuyen_huyen,loai_vat_tu_id,stt_tcmr
                            from (
                            select vat_tu.ten_vat_tu,giao_dich.giao_dich_id,giao_dich.loai_giao_dich,giao_dich_vat_tu.giao_dich_vat_tu_id,giao_dich_vat_tu.so_luong,vat_tu.stt_tcmr,vat_tu.loai_vat_tu_id,giao_dich.ngay_giao_dich
                            from VAT_TU join giao_dich_vat_tu on giao_dich_vat_tu.vat_tu_id=vat_tu.vat_tu_id
                            join GIAO_DICH on giao_dich.giao_dich_id=giao_dich_vat_tu.giao_dich_id
                            join kho on (kho.kho_id=giao_dich.kho_nhap or kho.kho_id=giao_dich.kho_xuat)
                            WHERE
                            giao_dich.is_active=0 and  VAT_TU.is_active = 0 and VAT_TU.tcmr = 1 
                            and kho.co_so_quan_ly in 
                            (SELECT DISTINCT COSOTIEMCHUNG.COSO_ID FROM COSOTIEMCHUNG
                            WHERE IS_ACTIVE =0 and cosotiemchung.hinhthuc = 1 
                            AND vung_mien_id = :vung_mien_id)) group by ten_vat_tu,stt_tcmr,loai_vat_tu_id ";
            //Huỷ của Kho đơn vị và kho tuyến dưới trong kỳ
            query += @" UNION ALL
                            select ten_vat_tu,0 doi_tuong_tiem,
                            0 ton_thang_truoc,0 so_moi_nhan,0 so_moi_xuat,0 so_su_dung,
                            sum(CASE WHEN co_so_quan_ly in (SELECT DISTINCT COSOTIEMCHUNG.COSO_ID FROM COSOTIEMCHUNG
                            WHERE IS_ACTIVE =0 and cosotiemchung.hinhthuc = 1 
                            AND vung_mien_id = :vung_mien_id) then  so_luong else 0 end ) huy_kho_don_vi,
                            sum(CASE WHEN co_so_quan_ly in (select COSOTIEMCHUNG.COSO_ID from COSOTIEMCHUNG where is_active=0 and  
                            coso_id_cha in( SELECT DISTINCT COSOTIEMCHUNG.COSO_ID FROM COSOTIEMCHUNG
                            WHERE IS_ACTIVE =0 and cosotiemchung.hinhthuc = 1 
                            AND vung_mien_id = :vung_mien_id)) then  so_luong else 0 end ) huy_kho_tuyen_duoi,
                            0 ton_khu_vuc ,null HSD_khu_vuc,0 ton_tuyen_tinh,null HSD_tuyen_tinh,
                            0 ton_tuyen_huyen,null HSD_tuyen_huyen,loai_vat_tu_id,stt_tcmr
                            from (select vat_tu.ten_vat_tu,giao_dich.giao_dich_id,giao_dich.loai_giao_dich,
                            giao_dich_vat_tu.giao_dich_vat_tu_id,giao_dich_vat_tu.so_luong,kho.co_so_quan_ly,vat_tu.stt_tcmr,vat_tu.loai_vat_tu_id
                            from VAT_TU join giao_dich_vat_tu on giao_dich_vat_tu.vat_tu_id=vat_tu.vat_tu_id
                            join GIAO_DICH on giao_dich.giao_dich_id=giao_dich_vat_tu.giao_dich_id
                            join kho on (kho.kho_id=giao_dich.kho_nhap or kho.kho_id=giao_dich.kho_xuat)
                            WHERE giao_dich.is_active=0 and  VAT_TU.is_active = 0 and VAT_TU.tcmr = 1
                            and GIAO_DICH.ngay_giao_dich BETWEEN TO_DATE(:tu_ngay,'dd/mm/yyyy') and TO_DATE(:den_ngay,'dd/mm/yyyy')  
                            and giao_dich.loai_giao_dich =6  )  group by ten_vat_tu,stt_tcmr,loai_vat_tu_id ";

            //Tồn kho
            query += @" UNION ALL
                                select  ten_vat_tu,0 doi_tuong_tiem,
                                0 ton_thang_truoc,0 so_moi_nhan,0 so_moi_xuat,0 so_su_dung,
                                0 huy_kho_don_vi,0 huy_kho_tuyen_duoi,
                                (sum(CASE WHEN co_so_quan_ly in (SELECT DISTINCT COSOTIEMCHUNG.COSO_ID FROM COSOTIEMCHUNG
                                WHERE IS_ACTIVE =0 and cosotiemchung.hinhthuc = 1 
                                AND vung_mien_id = :vung_mien_id) and  Loai_giao_dich in(1,2,3) then so_luong else 0 end) -
                                sum(CASE WHEN co_so_quan_ly in (SELECT DISTINCT COSOTIEMCHUNG.COSO_ID FROM COSOTIEMCHUNG
                                WHERE IS_ACTIVE =0 and cosotiemchung.hinhthuc = 1 
                                AND vung_mien_id = :vung_mien_id) and Loai_giao_dich in(4,5,6,7,8) then so_luong else 0 end)) ton_khu_vuc, --
                                min(CASE WHEN co_so_quan_ly in (SELECT DISTINCT COSOTIEMCHUNG.COSO_ID FROM COSOTIEMCHUNG
                                WHERE IS_ACTIVE =0 and cosotiemchung.hinhthuc = 1 
                                AND vung_mien_id = :vung_mien_id) then han_dung else null end) HSD_khu_vuc, -- 
                                (sum(CASE WHEN co_so_quan_ly in (select COSOTIEMCHUNG.COSO_ID from COSOTIEMCHUNG where is_active=0 and  
                                coso_id_cha in(SELECT DISTINCT COSOTIEMCHUNG.COSO_ID FROM COSOTIEMCHUNG
                                WHERE IS_ACTIVE =0 and cosotiemchung.hinhthuc = 1 
                                AND vung_mien_id = :vung_mien_id)) and  Loai_giao_dich in(1,2,3) then so_luong else 0 end) -
                                sum(CASE WHEN co_so_quan_ly in (select COSOTIEMCHUNG.COSO_ID from COSOTIEMCHUNG where is_active=0 and  
                                coso_id_cha in(SELECT DISTINCT COSOTIEMCHUNG.COSO_ID FROM COSOTIEMCHUNG
                                WHERE IS_ACTIVE =0 and cosotiemchung.hinhthuc = 1 
                                AND vung_mien_id = :vung_mien_id)) and Loai_giao_dich in(4,5,6,7,8) then so_luong else 0 end)) ton_tuyen_tinh, --
                                min(CASE WHEN co_so_quan_ly in (select COSOTIEMCHUNG.COSO_ID from COSOTIEMCHUNG where is_active=0 and  
                                coso_id_cha in( SELECT DISTINCT COSOTIEMCHUNG.COSO_ID FROM COSOTIEMCHUNG
                                WHERE IS_ACTIVE =0 and cosotiemchung.hinhthuc = 1 
                                AND vung_mien_id = :vung_mien_id)) then han_dung else null end) HSD_tuyen_tinh, --
                                (sum(CASE WHEN co_so_quan_ly in (select COSOTIEMCHUNG.COSO_ID from COSOTIEMCHUNG where is_active=0 and coso_id_cha in 
                                (select COSOTIEMCHUNG.COSO_ID from COSOTIEMCHUNG where is_active=0 and  
                                coso_id_cha in( SELECT DISTINCT COSOTIEMCHUNG.COSO_ID FROM COSOTIEMCHUNG
                                WHERE IS_ACTIVE =0 and cosotiemchung.hinhthuc = 1 
                                AND vung_mien_id = :vung_mien_id))) and  Loai_giao_dich in(1,2,3) then so_luong else 0 end) -
                                sum(CASE WHEN co_so_quan_ly in (select COSOTIEMCHUNG.COSO_ID from COSOTIEMCHUNG where is_active=0 and coso_id_cha in 
                                (select COSOTIEMCHUNG.COSO_ID from COSOTIEMCHUNG where is_active=0 and  
                                coso_id_cha in( SELECT DISTINCT COSOTIEMCHUNG.COSO_ID FROM COSOTIEMCHUNG
                                WHERE IS_ACTIVE =0 and cosotiemchung.hinhthuc = 1 
                                AND vung_mien_id = :vung_mien_id))) and Loai_giao_dich in(4,5,6,7,8) then so_luong else 0 end)) ton_tuyen_huyen, --
                                min(CASE WHEN co_so_quan_ly in (select COSOTIEMCHUNG.COSO_ID from COSOTIEMCHUNG where is_active=0 and coso_id_cha in 
                                (select COSOTIEMCHUNG.COSO_ID from COSOTIEMCHUNG where is_active=0 and  
                                coso_id_cha in( SELECT DISTINCT COSOTIEMCHUNG.COSO_ID FROM COSOTIEMCHUNG
                                WHERE IS_ACTIVE =0 and cosotiemchung.hinhthuc = 1 
                                AND vung_mien_id = :vung_mien_id))) then han_dung else null end) HSD_tuyen_huyen,loai_vat_tu_id,stt_tcmr  
                                from (select vat_tu.ten_vat_tu,giao_dich.giao_dich_id,giao_dich.loai_giao_dich,giao_dich_vat_tu.giao_dich_vat_tu_id,
                                giao_dich_vat_tu.so_luong,giao_dich_vat_tu.han_dung,kho.co_so_quan_ly,vat_tu.stt_tcmr,vat_tu.loai_vat_tu_id
                                from VAT_TU join giao_dich_vat_tu on giao_dich_vat_tu.vat_tu_id=vat_tu.vat_tu_id
                                join GIAO_DICH on giao_dich.giao_dich_id=giao_dich_vat_tu.giao_dich_id
                                join kho on (kho.kho_id=giao_dich.kho_nhap or kho.kho_id=giao_dich.kho_xuat)
                                WHERE giao_dich.is_active=0 and  VAT_TU.is_active = 0 and VAT_TU.tcmr = 1
                                and GIAO_DICH.ngay_giao_dich < (ADD_MONTHS(TO_DATE('01/'|| :thang_nam,'dd/mm/yyyy'),1))
                                )group by ten_vat_tu,stt_tcmr,loai_vat_tu_id   ";

            // Wraps the branches and sums every numeric column per group. MIN over each HSD column
            // skips the nulls the other branches supply, and TO_CHAR renders the earliest han_dung
            // as dd/MM/yyyy text, or null when no kho at that level has one. A vat_tu with 12
            // doses from the first branch and 120 opening balance from the second ends up as a
            // single row holding both. Rows are ordered by stt_tcmr.
            query = @"select ten_vat_tu,sum(doi_tuong_tiem) doi_tuong_tiem,sum(ton_thang_truoc) ton_thang_truoc,sum(so_moi_nhan) so_moi_nhan,sum(so_moi_xuat) so_moi_xuat ,sum(so_su_dung) so_su_dung ,sum( huy_kho_don_vi)  huy_kho_don_vi,
                      sum(huy_kho_tuyen_duoi) huy_kho_tuyen_duoi,sum(ton_khu_vuc) ton_khu_vuc ,TO_CHAR(MIN(hsd_khu_vuc),'dd/MM/yyyy') HSD_khu_vuc,sum(ton_tuyen_tinh) ton_tuyen_tinh,TO_CHAR(MIN(hsd_tuyen_tinh),'dd/MM/yyyy') HSD_tuyen_tinh, sum(ton_tuyen_huyen) ton_tuyen_huyen,TO_CHAR(MIN(hsd_tuyen_huyen),'dd/MM/yyyy') HSD_tuyen_huyen,loai_vat_tu_id,stt_tcmr  
                      from (" + query + ") group by ten_vat_tu,stt_tcmr,loai_vat_tu_id order by stt_tcmr ";

            // Each named parameter is bound once and reused by every branch that references it.
            // tu_ngay and den_ngay are parsed by TO_DATE as dd/mm/yyyy. thang_nam gets '01/'
            // prefixed in SQL, so it must complete a dd/mm/yyyy date. The last branch takes
            // transactions before that day plus one month, which is up to the end of that month.
            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("tu_ngay", SearchParam.TU_NGAY);
            parameters.Add("den_ngay", SearchParam.TOI_NGAY);
            // vung_mien_id selects the top-level COSOTIEMCHUNG rows; the stock branches also
            // require hinhthuc 1. The disposal and balance branches also look at direct children
            // through coso_id_cha (huy_kho_tuyen_duoi, ton_tuyen_tinh) and at grandchildren
            // (ton_tuyen_huyen). A kho whose co_so_quan_ly sits two levels down is therefore
            // counted only in the third set of columns.
            parameters.Add("vung_mien_id", SearchParam.VUNG_MIEN_ID);
            parameters.Add("thang_nam", SearchParam.THANG_NAM);
            List<BaoCaoSuDungVacXinVatTu> list = new List<BaoCaoSuDungVacXinVatTu>();


            // Any failure, timeout or otherwise, is written to the console and rethrown.
            try
            {
                // Each row of the outer grouped query becomes one list element, already sorted by
                // stt_tcmr. With no matching data the list is empty.
                list = this.Query<BaoCaoSuDungVacXinVatTu>(query, parameters, null, true, null, CommandType.Text).ToList();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Got expected SqlException due to command timeout ");
                Console.WriteLine(ex);
                // A bare throw rethrows the same exception with its stack trace intact, so on
                // failure the caller gets the error and never the empty list created above.
                throw;
            }
            return list;
        }

    }
}
