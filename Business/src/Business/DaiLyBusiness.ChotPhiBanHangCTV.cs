/*
 * Runs Oracle queries through Dapper for two yes/no checks on a DOI_TUONG_2 subject and for a CTV
 * fee-closing report. The report covers four sources: DICH_VU_DANG_KY, TCDV_DICH_VU_DANG_KY,
 * TCDV_LICH_SU_GUI_TIN and TCDV_DANG_KY_PHAN_MEM. Each source has a list query, a single-row
 * lookup and a flag update. Each list returns its row key under the alias DICH_VU_DANG_KY_ID, and
 * that key is the id the matching LayDoiTuongGuiBCCS* and UpdateDichVuDangKy* variant takes. The
 * updates set GUI_BCCS to 1, and the lists read that column when TRANG_THAI is 1 or 2. All
 * statements use colon-prefixed bind parameters passed to the inherited Query and QueryFirst
 * helpers.
 */
using System;
using Dapper;
using Model.TCMR;
using Business.CommonBusiness;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Business.Business
{
    public partial class DaiLyBusiness : GenericBussiness<DAI_LY>
    {/// <summary>
     /// Kiểm tra điều kiện đại lý gửi tin nhắn nhắc lịch cho đối tượng
     /// </summary>
     /// <param name="doituongId"> tham số truyền vào là ID đối tượng</param>
        public bool KiemTraDieuKienDaiLyGuiTinNhanNhacLich(decimal doituongId)
        {
            DynamicParameters dynamicParameters = new DynamicParameters();
            StringBuilder sb = new StringBuilder();
            // AppendFormat replaces every {0} with the short value 0, so all four IS_ACTIVE checks
            // compare against the literal 0. The :doituong_id bind has no braces, so it is left
            // for Dapper to bind. The join chain goes from registration to subject, then to the
            // user who created the registration, then to that user's facility, and finally to the
            // agent attached to the facility.
            sb.AppendFormat(
                @"SELECT COUNT(*)
                                    FROM dich_vu_dang_ky dvdk
                                    JOIN doi_tuong_2 dt
                                    ON dt.DOI_TUONG_2_ID = dvdk.DOI_TUONG_ID
                                    JOIN dm_nguoidung dmnd
                                    ON dmnd.DM_NGUOIDUNG_ID = dvdk.NGUOI_TAO
                                    JOIN COSOTIEMCHUNG cs
                                    ON cs.COSO_ID = dmnd.COSO_ID
                                    JOIN dai_ly dl
                                    ON cs.COSO_ID                 = dl.CO_SO_ID
                                    WHERE dl.IS_ACTIVE            = {0}
                                    AND dvdk.IS_ACTIVE            = {0}
                                    AND dmnd.IS_ACTIVE            = {0}
                                    AND cs.IS_ACTIVE              = {0}
                                    AND dt.DOI_TUONG_2_ID         = :doituong_id
                                    AND dl.GUI_TIN_NHAN_NHAC_LICH = 1", (short)0);
            dynamicParameters.Add("doituong_id", doituongId);
            var count = QueryFirst<int>(sb.ToString(), dynamicParameters);
            // The result is true as soon as one matching chain exists. Several registrations or
            // agents for the same subject still give true, and no match gives false.
            return count > 0;
        }

        public bool KiemTraDaKichHoatDichVuTinNhanNhacLich(decimal doituongId)
        {
            DynamicParameters dynamicParameters = new DynamicParameters();
            StringBuilder sb = new StringBuilder();
            // Counts DOI_TUONG_NHAC_LICH rows for the subject with IS_ACTIVE = 0 and
            // PAYMENT_STATUS = 1. Any count above zero means true, so duplicate rows do not change
            // the result.
            sb.Append(" SELECT COUNT(*) FROM DOI_TUONG_NHAC_LICH where IS_ACTIVE = 0 and PAYMENT_STATUS = 1 and DOI_TUONG_2_ID =:DOI_TUONG_2_ID ");
            dynamicParameters.Add("DOI_TUONG_2_ID", doituongId);
            var count = QueryFirst<int>(sb.ToString(), dynamicParameters);
            return count > 0;
        }
        public List<CHI_PHI_CTV> GetDSChotPhiBanHangCTV(BaoCaoSearchBO SearchParam)
        {
            DynamicParameters p = new DynamicParameters();
            // Returns one row per registration in DICH_VU_DANG_KY whose IS_ACTIVE is 0 and whose
            // start date falls in the requested range. Dates are formatted as dd/MM/yyyy strings
            // in the database, so the CHI_PHI_CTV properties receive text rather than dates.
            string sql = @" SELECT 
                d.MA_DOI_TUONG, 
                d.HO_TEN, 
                TO_CHAR(d.NGAY_SINH, 'dd/MM/yyyy') as NGAY_SINH,
                dk.DIEN_THOAI_NHAN_TIN,
                dv.TEN_DICH_VU,
                dv.PHI_DICH_VU,
                TO_CHAR(dk.NGAY_BAT_DAU, 'dd/MM/yyyy') as NGAY_DANG_KY,
                dk.MA_CONG_TAC_VIEN, 
                dk.DICH_VU_DANG_KY_ID,
                dk.GUI_BCCS
                FROM DOI_TUONG_2 d 
                JOIN DICH_VU_DANG_KY dk on d.DOI_TUONG_2_ID = dk.DOI_TUONG_ID
                JOIN DICH_VU dv on dk.DICH_VU_ID = dv.DICH_VU_ID
                JOIN COSOTIEMCHUNG cs on d.CO_SO_ID = cs.COSO_ID
                WHERE dk.IS_ACTIVE = 0 
                AND dk.NGAY_BAT_DAU >= TO_DATE(:TU_NGAY,'DD/MM/YYYY')
                AND dk.NGAY_BAT_DAU < TO_DATE(:TOI_NGAY,'DD/MM/YYYY') + 1
            ";

            // TU_NGAY and TOI_NGAY are bound as strings and parsed by TO_DATE with DD/MM/YYYY, so
            // they must arrive in that day-first format. Adding 1 to TOI_NGAY moves the upper
            // bound to midnight of the following day, which makes the end date inclusive. For
            // example, a registration at 18:30 on the TOI_NGAY day is before that midnight and is
            // returned.
            p.Add("TU_NGAY", SearchParam.TU_NGAY);
            p.Add("TOI_NGAY", SearchParam.TOI_NGAY);

            // NVL turns a null GUI_BCCS into 0, so rows never updated count as not sent under
            // TRANG_THAI 2. Any TRANG_THAI other than 1 or 2 adds no condition, and both sent and
            // unsent rows are returned.
            if (SearchParam.TRANG_THAI == 1)//Đã gửi
            {
                sql += " AND NVL(dk.GUI_BCCS,0) = 1 ";
            }
            else if (SearchParam.TRANG_THAI == 2)//Chưa gửi
            {
                sql += " AND NVL(dk.GUI_BCCS,0) != 1 ";
            }
            if (!string.IsNullOrEmpty(SearchParam.MA_CONG_TAC_VIEN))
            {
                sql += " AND UPPER(dk.MA_CONG_TAC_VIEN) like :P_MA_CONG_TAC_VIEN ";
                // The code matches on a case-insensitive prefix. Input "ab" is bound as "AB%",
                // which matches the stored codes "AB12" and "ab7" after UPPER, but not "XAB".
                p.Add("P_MA_CONG_TAC_VIEN", string.Format("{0}%", SearchParam.MA_CONG_TAC_VIEN.ToUpper()));
            }
            // Only -1 skips the province filter. Any other value, including 0, is compared against
            // cs.TINH_ID.
            if (SearchParam.TINH_ID != -1)
            {
                sql += " AND cs.TINH_ID   = :P_TINH_ID ";
                p.Add("P_TINH_ID", SearchParam.TINH_ID);
            }

            // The district filter is skipped for both 0 and -1, unlike the province filter, which
            // treats 0 as a real id.
            if (SearchParam.HUYEN_ID != 0 && SearchParam.HUYEN_ID != -1)
            {
                sql += " AND cs.HUYEN_ID   = :P_HUYEN_ID ";
                p.Add("P_HUYEN_ID", SearchParam.HUYEN_ID);
            }
            return Query<CHI_PHI_CTV>(sql, p).ToList();
        }
        public List<CHI_PHI_CTV> GetDSChotPhiBanHangCTV_TCDV(BaoCaoSearchBO SearchParam)
        {
            DynamicParameters p = new DynamicParameters();
            // This is the same report and the same filter rules as GetDSChotPhiBanHangCTV, but
            // registrations are read from TCDV_DICH_VU_DANG_KY. The DICH_VU_DANG_KY_ID it returns
            // therefore belongs to that table and must go to the _TCDV lookup and update.
            string sql = @" SELECT 
                d.MA_DOI_TUONG, 
                d.HO_TEN, 
                TO_CHAR(d.NGAY_SINH, 'dd/MM/yyyy') as NGAY_SINH,
                dk.DIEN_THOAI_NHAN_TIN,
                dv.TEN_DICH_VU,
                dv.PHI_DICH_VU,
                TO_CHAR(dk.NGAY_BAT_DAU, 'dd/MM/yyyy') as NGAY_DANG_KY,
                dk.MA_CONG_TAC_VIEN, 
                dk.DICH_VU_DANG_KY_ID,
                dk.GUI_BCCS
                FROM DOI_TUONG_2 d 
                JOIN TCDV_DICH_VU_DANG_KY dk on d.DOI_TUONG_2_ID = dk.DOI_TUONG_ID
                JOIN DICH_VU dv on dk.DICH_VU_ID = dv.DICH_VU_ID
                JOIN COSOTIEMCHUNG cs on d.CO_SO_ID = cs.COSO_ID
                WHERE dk.IS_ACTIVE = 0 
                AND dk.NGAY_BAT_DAU >= TO_DATE(:TU_NGAY,'DD/MM/YYYY')
                AND dk.NGAY_BAT_DAU < TO_DATE(:TOI_NGAY,'DD/MM/YYYY') + 1
            ";

            p.Add("TU_NGAY", SearchParam.TU_NGAY);
            p.Add("TOI_NGAY", SearchParam.TOI_NGAY);

            if (SearchParam.TRANG_THAI == 1)//Đã gửi
            {
                sql += " AND NVL(dk.GUI_BCCS,0) = 1 ";
            }
            else if (SearchParam.TRANG_THAI == 2)//Chưa gửi
            {
                sql += " AND NVL(dk.GUI_BCCS,0) != 1 ";
            }
            if (!string.IsNullOrEmpty(SearchParam.MA_CONG_TAC_VIEN))
            {
                sql += " AND UPPER(dk.MA_CONG_TAC_VIEN) like :P_MA_CONG_TAC_VIEN ";
                p.Add("P_MA_CONG_TAC_VIEN", string.Format("{0}%", SearchParam.MA_CONG_TAC_VIEN.ToUpper()));
            }
            if (SearchParam.TINH_ID != -1)
            {
                sql += " AND cs.TINH_ID   = :P_TINH_ID ";
                p.Add("P_TINH_ID", SearchParam.TINH_ID);
            }

            if (SearchParam.HUYEN_ID != 0 && SearchParam.HUYEN_ID != -1)
            {
                sql += " AND cs.HUYEN_ID   = :P_HUYEN_ID ";
                p.Add("P_HUYEN_ID", SearchParam.HUYEN_ID);
            }
            return Query<CHI_PHI_CTV>(sql, p).ToList();
        }
        public List<CHI_PHI_CTV> GetDSChotPhiBanHangCTV_TCDV_TNCD(BaoCaoSearchBO SearchParam)
        {
            DynamicParameters p = new DynamicParameters();
            // Rows come from the TCDV_LICH_SU_GUI_TIN send history rather than from registrations.
            // The subject columns are filled with empty literals and the service name is a fixed
            // text, so the shape still fits CHI_PHI_CTV. SO_TIEN > 0 drops sends with no charge,
            // and the date range is applied to NGAY_GUI. There is no IS_ACTIVE condition here.
            string sql = @" SELECT  
                                ''                  AS MA_DOI_TUONG,
                                ''                  AS HO_TEN,
                                ''                  AS NGAY_SINH,
                                dk.so_dien_thoai    AS DIEN_THOAI_NHAN_TIN,
                                'Tin nhắn chủ động' AS TEN_DICH_VU,
                                dk.SO_TIEN          AS PHI_DICH_VU,
                                TO_CHAR(dk.NGAY_GUI, 'dd/MM/yyyy') as NGAY_DANG_KY,
                                dk.MA_CONG_TAC_VIEN, 
                                dk.LICH_SU_GUI_TIN_ID as DICH_VU_DANG_KY_ID,
                                dk.GUI_BCCS
                            FROM TCDV_LICH_SU_GUI_TIN dk
                            JOIN TCDV_DAI_LY dl
                            ON dk.dai_ly_id    = dl.dai_ly_id
                            WHERE  dk.NGAY_GUI >= TO_DATE(:TU_NGAY,'DD/MM/YYYY')
                            AND dk.NGAY_GUI < TO_DATE(:TOI_NGAY,'DD/MM/YYYY') + 1
                            AND dk.SO_TIEN > 0
            ";

            p.Add("TU_NGAY", SearchParam.TU_NGAY);
            p.Add("TOI_NGAY", SearchParam.TOI_NGAY);

            if (SearchParam.TRANG_THAI == 1)//Đã gửi
            {
                sql += " AND NVL(dk.GUI_BCCS,0) = 1 ";
            }
            else if (SearchParam.TRANG_THAI == 2)//Chưa gửi
            {
                sql += " AND NVL(dk.GUI_BCCS,0) != 1 ";
            }
            // This variant has no province or district filters, because the query never joins
            // COSOTIEMCHUNG. TINH_ID and HUYEN_ID in SearchParam are therefore ignored.
            if (!string.IsNullOrEmpty(SearchParam.MA_CONG_TAC_VIEN))
            {
                sql += " AND UPPER(dk.MA_CONG_TAC_VIEN) like :P_MA_CONG_TAC_VIEN ";
                p.Add("P_MA_CONG_TAC_VIEN", string.Format("{0}%", SearchParam.MA_CONG_TAC_VIEN.ToUpper()));
            }
            return Query<CHI_PHI_CTV>(sql, p).ToList();
        }

        public List<CHI_PHI_CTV> GetDSChotPhiBanHangCTV_TCDV_PM(BaoCaoSearchBO SearchParam)
        {
            DynamicParameters p = new DynamicParameters();
            // Each software registration becomes one row. HO_TEN carries the facility name, and
            // the fee is quantity times unit price, so SO_LUONG 3 at PHI_DICH_VU 50000 reports
            // 150000. The query applies no IS_ACTIVE condition to pm, and the date range is
            // applied to NGAY_TAO.
            string sql = @" SELECT 
                          cs.TENCOSO as HO_TEN,
                          TO_CHAR(pm.NGAY_TAO, 'dd/MM/yyyy') AS NGAY_DANG_KY,
                          pm.MA_CONG_TAC_VIEN,
                          dv.TEN_DICH_VU                     AS TEN_DICH_VU,
                          (pm.SO_LUONG * dv.PHI_DICH_VU)     AS PHI_DICH_VU,
                          pm.TCDV_DANG_KY_PHAN_MEM_ID AS DICH_VU_DANG_KY_ID,
                          pm.GUI_BCCS
                        FROM TCDV_DANG_KY_PHAN_MEM pm
                        JOIN TCDV_DICH_VU_PHAN_MEM dv
                        ON pm.TCDV_PHAN_MEM_DICH_VU_ID = dv.TCDV_DICH_VU_PHAN_MEM_ID
                        JOIN COSOTIEMCHUNG cs
                        ON pm.CO_SO_ID      = cs.COSO_ID
                        WHERE pm.NGAY_TAO >= TO_DATE(:TU_NGAY,'DD/MM/YYYY')
                        AND pm.NGAY_TAO    < TO_DATE(:TOI_NGAY,'DD/MM/YYYY') + 1
            ";

            p.Add("TU_NGAY", SearchParam.TU_NGAY);
            p.Add("TOI_NGAY", SearchParam.TOI_NGAY);

            if (SearchParam.TRANG_THAI == 1)//Đã gửi
            {
                sql += " AND NVL(pm.GUI_BCCS,0) = 1 ";
            }
            else if (SearchParam.TRANG_THAI == 2)//Chưa gửi
            {
                sql += " AND NVL(pm.GUI_BCCS,0) != 1 ";
            }
            if (!string.IsNullOrEmpty(SearchParam.MA_CONG_TAC_VIEN))
            {
                sql += " AND UPPER(pm.MA_CONG_TAC_VIEN) like :P_MA_CONG_TAC_VIEN ";
                p.Add("P_MA_CONG_TAC_VIEN", string.Format("{0}%", SearchParam.MA_CONG_TAC_VIEN.ToUpper()));
            }
            if (SearchParam.TINH_ID != -1)
            {
                sql += " AND cs.TINH_ID   = :P_TINH_ID ";
                p.Add("P_TINH_ID", SearchParam.TINH_ID);
            }

            if (SearchParam.HUYEN_ID != 0 && SearchParam.HUYEN_ID != -1)
            {
                sql += " AND cs.HUYEN_ID   = :P_HUYEN_ID ";
                p.Add("P_HUYEN_ID", SearchParam.HUYEN_ID);
            }
            return Query<CHI_PHI_CTV>(sql, p).ToList();
        }
        public DICH_VU_DANG_KY_BO LayDoiTuongGuiBCCS(decimal Dich_Vu_Dang_Ky_ID)
        {

            // The lookup loads the fields for one DICH_VU_DANG_KY registration, and only when its
            // IS_ACTIVE is 0. NGAY_DANG_KY is rendered as a 14-digit yyyyMMddHHmmss string: hh24
            // gives a 24-hour clock and "mi" gives minutes, since Oracle reads MM as month.
            string sql = " SELECT \r\n                dv.MA_DICH_VU, \r\n                dv.PHI_DICH_VU,\r\n                dk.MA_CONG_TAC_VIEN,\r\n                dk.TEN_NGUOI_DANG_KY,\r\n                dk.DICH_VU_DANG_KY_ID,\r\n                TO_CHAR(dk.NGAY_BAT_DAU, 'yyyyMMddhh24miss') as NGAY_DANG_KY\r\n                FROM DOI_TUONG_2 d \r\n                JOIN DICH_VU_DANG_KY dk on d.DOI_TUONG_2_ID = dk.DOI_TUONG_ID\r\n                JOIN DICH_VU dv on dk.DICH_VU_ID = dv.DICH_VU_ID\r\n                WHERE dk.IS_ACTIVE = 0 and dk.DICH_VU_DANG_KY_ID = :Dich_Vu_Dang_Ky_ID ";
            DynamicParameters p = new DynamicParameters();
            p.Add("Dich_Vu_Dang_Ky_ID", Dich_Vu_Dang_Ky_ID);

            // FirstOrDefault returns null when the id matches nothing or the row's IS_ACTIVE is
            // not 0, so callers must handle a null result.
            return Query<DICH_VU_DANG_KY_BO>(sql, p).ToList().FirstOrDefault();
        }
        public DICH_VU_DANG_KY_BO LayDoiTuongGuiBCCS_TCDV(decimal Dich_Vu_Dang_Ky_ID)
        {

            // This is the same lookup and timestamp format as LayDoiTuongGuiBCCS, but against
            // TCDV_DICH_VU_DANG_KY. It takes ids produced by GetDSChotPhiBanHangCTV_TCDV.
            string sql = " SELECT \r\n                dv.MA_DICH_VU, \r\n                dv.PHI_DICH_VU,\r\n                dk.MA_CONG_TAC_VIEN,\r\n                dk.TEN_NGUOI_DANG_KY,\r\n                dk.DICH_VU_DANG_KY_ID,\r\n                TO_CHAR(dk.NGAY_BAT_DAU, 'yyyyMMddhh24miss') as NGAY_DANG_KY\r\n                FROM DOI_TUONG_2 d \r\n                JOIN TCDV_DICH_VU_DANG_KY dk on d.DOI_TUONG_2_ID = dk.DOI_TUONG_ID\r\n                JOIN DICH_VU dv on dk.DICH_VU_ID = dv.DICH_VU_ID\r\n                WHERE dk.IS_ACTIVE = 0 and dk.DICH_VU_DANG_KY_ID = :Dich_Vu_Dang_Ky_ID ";
            DynamicParameters p = new DynamicParameters();
            p.Add("Dich_Vu_Dang_Ky_ID", Dich_Vu_Dang_Ky_ID);

            return Query<DICH_VU_DANG_KY_BO>(sql, p).ToList().FirstOrDefault();
        }

        public DICH_VU_DANG_KY_BO LayDoiTuongGuiBCCS_TCDV_TNCD(decimal TCDV_LICH_SU_GUI_TIN_ID)
        {
            // The query selects no MA_DICH_VU, so that property keeps its default in the returned
            // object. There is no IS_ACTIVE condition, so any existing history row is found by its
            // id. The fee is the SO_TIEN of that single send.
            string sql = @" SELECT 
                dk.SO_TIEN as PHI_DICH_VU,
                dk.MA_CONG_TAC_VIEN,
                '' as TEN_NGUOI_DANG_KY,
                dk.LICH_SU_GUI_TIN_ID as DICH_VU_DANG_KY_ID,
                TO_CHAR(dk.NGAY_GUI, 'yyyyMMddhh24miss') as NGAY_DANG_KY
                FROM TCDV_LICH_SU_GUI_TIN dk 
                WHERE dk.LICH_SU_GUI_TIN_ID = :TCDV_LICH_SU_GUI_TIN_ID ";

            DynamicParameters p = new DynamicParameters();
            p.Add("TCDV_LICH_SU_GUI_TIN_ID", TCDV_LICH_SU_GUI_TIN_ID);
            return Query<DICH_VU_DANG_KY_BO>(sql, p).ToList().FirstOrDefault();
        }

        public DICH_VU_DANG_KY_BO LayDoiTuongGuiBCCS_TCDV_PM(decimal TCDV_DANG_KY_PHAN_MEM_ID)
        {
            // The fee and facility name are computed the same way as in
            // GetDSChotPhiBanHangCTV_TCDV_PM. Unlike that list, this lookup also requires
            // pm.IS_ACTIVE = 0, so a listed row with another IS_ACTIVE value gives null here.
            string sql = @" SELECT 
                (pm.SO_LUONG * dv.PHI_DICH_VU)     AS PHI_DICH_VU,
                pm.MA_CONG_TAC_VIEN,
                cs.TENCOSO as TEN_NGUOI_DANG_KY,
                pm.TCDV_DANG_KY_PHAN_MEM_ID as DICH_VU_DANG_KY_ID,
                TO_CHAR(pm.NGAY_TAO, 'yyyyMMddhh24miss') as NGAY_DANG_KY
                FROM TCDV_DANG_KY_PHAN_MEM pm
                        JOIN TCDV_DICH_VU_PHAN_MEM dv
                        ON pm.TCDV_PHAN_MEM_DICH_VU_ID = dv.TCDV_DICH_VU_PHAN_MEM_ID
                        JOIN COSOTIEMCHUNG cs
                        ON pm.CO_SO_ID      = cs.COSO_ID
                WHERE pm.IS_ACTIVE = 0 and pm.TCDV_DANG_KY_PHAN_MEM_ID = :TCDV_DANG_KY_PHAN_MEM_ID ";

            DynamicParameters p = new DynamicParameters();
            p.Add("TCDV_DANG_KY_PHAN_MEM_ID", TCDV_DANG_KY_PHAN_MEM_ID);
            return Query<DICH_VU_DANG_KY_BO>(sql, p).ToList().FirstOrDefault();
        }

        public void UpdateDichVuDangKy(decimal Dich_Vu_Dang_Ky_ID)
        {

            // The update marks the registration as sent by setting GUI_BCCS to 1 and stamping
            // NGAY_GUI_BCCS with the database server's SYSDATE. After this, the row appears under
            // TRANG_THAI 1 and drops out of TRANG_THAI 2 in GetDSChotPhiBanHangCTV. Calling it
            // again for the same id only overwrites the timestamp, and an unknown id changes no
            // rows.
            string sql = "  UPDATE DICH_VU_DANG_KY SET GUI_BCCS = 1, NGAY_GUI_BCCS = SYSDATE WHERE DICH_VU_DANG_KY_ID = :Dich_Vu_Dang_Ky_ID ";
            DynamicParameters p = new DynamicParameters();
            p.Add("Dich_Vu_Dang_Ky_ID", Dich_Vu_Dang_Ky_ID);
            Query(sql, p);
        }
        public void UpdateDichVuDangKy_TCDV(decimal Dich_Vu_Dang_Ky_ID)
        {

            // This update sets the same flag and timestamp on TCDV_DICH_VU_DANG_KY. The id must
            // come from the _TCDV list or lookup, because it is matched against that table's
            // DICH_VU_DANG_KY_ID.
            string sql = "  UPDATE TCDV_DICH_VU_DANG_KY SET GUI_BCCS = 1, NGAY_GUI_BCCS = SYSDATE WHERE DICH_VU_DANG_KY_ID = :Dich_Vu_Dang_Ky_ID ";
            DynamicParameters p = new DynamicParameters();
            p.Add("Dich_Vu_Dang_Ky_ID", Dich_Vu_Dang_Ky_ID);
            Query(sql, p);
        }
        public void UpdateDichVuDangKy_TCDV_TNCD(decimal LICH_SU_GUI_TIN_ID)
        {

            // The row is keyed by LICH_SU_GUI_TIN_ID, which the _TCDV_TNCD list exposes under the
            // DICH_VU_DANG_KY_ID alias. Setting GUI_BCCS here changes which sent-status filter in
            // that list returns the row.
            string sql = "  UPDATE TCDV_LICH_SU_GUI_TIN SET GUI_BCCS = 1, NGAY_GUI_BCCS = SYSDATE WHERE LICH_SU_GUI_TIN_ID = :LICH_SU_GUI_TIN_ID ";
            DynamicParameters p = new DynamicParameters();
            p.Add("LICH_SU_GUI_TIN_ID", LICH_SU_GUI_TIN_ID);
            Query(sql, p);
        }
        public void UpdateDichVuDangKy_TCDV_PM(decimal TCDV_DANG_KY_PHAN_MEM_ID)
        {
            // The row is keyed by TCDV_DANG_KY_PHAN_MEM_ID, which the _TCDV_PM list returns as
            // DICH_VU_DANG_KY_ID. Unlike the matching lookup, this statement does not check
            // IS_ACTIVE.
            string sql = "  UPDATE TCDV_DANG_KY_PHAN_MEM SET GUI_BCCS = 1, NGAY_GUI_BCCS = SYSDATE WHERE TCDV_DANG_KY_PHAN_MEM_ID = :TCDV_DANG_KY_PHAN_MEM_ID ";
            DynamicParameters p = new DynamicParameters();
            p.Add("TCDV_DANG_KY_PHAN_MEM_ID", TCDV_DANG_KY_PHAN_MEM_ID);
            Query(sql, p);
        }
    }
}
