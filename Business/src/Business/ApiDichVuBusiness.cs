/*
 * Reads and changes service registrations and message logs for tracked subjects through SQL with
 * named parameters. DanhSachDichVuThanhVienTheoDoi lists the registrations reachable from one
 * subscriber, optionally for a single subject. It then fills each result with the clinic tied to
 * that registration's agent, using a second query per row. The two update methods work on every
 * registration row matching a subject id and phone number, and report whether at least one row
 * changed. DanhSachTinNhanDaNhan reads the message log for one subject and phone.
 */
using Business.CommonBusiness;
using Business.CommonBusiness.API;
using DAL.Repository;
using Dapper;
using Model.TCMR;
using Payment.Utility;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.Script.Serialization;
using System.Web.Configuration;
namespace Business.Business
{
    /// <summary>
    /// Every method builds its SQL text and parameters and passes them to the inherited Query,
    /// QueryFirst or Execute, so the class has no state of its own.
    /// </summary>
    public class ApiDichVuBusiness : GenericBussiness<object>
    {
        public ApiDichVuBusiness() : base(null) { }
        /// <summary>
        /// Walks THUE_BAO to DOI_TUONG_THEO_DOI to DOI_TUONG_2 to DICH_VU_DANG_KY, then to DICH_VU
        /// and DAI_LY, keyed by userId as THUE_BAO_ID. A doi_tuong_id of 0 or below means no
        /// subject filter.
        /// </summary>
        public List<DichVu_ThanhVien_TheoDoiBO> DanhSachDichVuThanhVienTheoDoi(string userId, decimal doi_tuong_id = 0)
        {
            // Rows come back only when is_active is 0 in all five joined tables, so a registration
            // drops out if its service or agent row has any other value. Both dates are returned
            // as text in day/month/year form with 24-hour time.
            string sql = @"SELECT dt.DOI_TUONG_2_ID                        AS doi_tuong_id,
                                TO_CHAR(dvdk.NGAY_BAT_DAU,'dd/MM/yyyy hh24:mi') AS NGAY_DANG_KY,
                                dvdk.DIEN_THOAI_NHAN_TIN                      AS so_dien_thoai,
                                dvdk.TEN_NGUOI_DANG_KY,
                                dv.TEN_DICH_VU,
                                TO_CHAR(dvdk.NGAY_HET_HAN,'dd/MM/yyyy hh24:mi') AS han_su_dung,
                                dl.dai_ly_id,
                                dvdk.Khoa  AS khoa
                            FROM THUE_BAO tb 
                            JOIN DOI_TUONG_THEO_DOI dttd
                                ON tb.THUE_BAO_ID = dttd.THUE_BAO_ID
                            JOIN DOI_TUONG_2 dt
                                ON dt.DOI_TUONG_2_ID = dttd.DOI_TUONG_ID
                            JOIN DICH_VU_DANG_KY dvdk
                                ON dt.DOI_TUONG_2_ID = dvdk.DOI_TUONG_ID
                            JOIN DICH_VU dv
                                ON dvdk.DICH_VU_ID = dv.DICH_VU_ID
                            JOIN DAI_LY dl
                                ON dvdk.DAI_LY_ID = dl.DAI_LY_ID
                            WHERE tb.THUE_BAO_ID = :P_THUE_BAO_ID
                            AND dttd.is_active   = 0
                            AND dt.is_active     = 0
                            AND dvdk.is_active   = 0
                            AND dv.is_active     = 0
                            AND dl.is_active     = 0";
            var parameters = new DynamicParameters();
            parameters.Add("P_THUE_BAO_ID", userId);
            // With doi_tuong_id = 0 every followed subject is listed. With doi_tuong_id = 15 the
            // extra condition limits the rows to subject 15.
            if (doi_tuong_id > 0)
            {
                // The leading space is required because the base text ends in "= 0" with no
                // trailing space, and the appended AND would otherwise run into it.
                sql += " AND dt.DOI_TUONG_2_ID = :P_DOI_TUONG_ID ";
                parameters.Add("P_DOI_TUONG_ID", doi_tuong_id);
            }
            List<DichVu_ThanhVien_TheoDoiBO> result = Query<DichVu_ThanhVien_TheoDoiBO>(sql, parameters, commandType: CommandType.Text).ToList();
            if (result != null)
            {
                // Each row costs one more round trip, so 10 registrations mean 11 queries in
                // total. The clinic lookup uses the row's own dai_ly_id, so rows sharing an agent
                // repeat the same lookup.
                foreach (var dichvu in result)
                {
                    var sql1 = @"SELECT c.coso_id AS co_so_id,
                                                c.tencoso      AS ten_co_so,
                                                c.tinh_id,
                                                t.tentinh AS ten_tinh,
                                                c.huyen_id,
                                                h.tenhuyen AS ten_huyen,
                                                c.xa_id,
                                                x.tenxa    AS ten_xa,
                                                c.diachi   AS dia_chi,
                                                c.phanloai AS loai_co_so,
                                                c.hinhthuc AS cap_co_so,
                                                c.email,
                                                c.dienthoai AS so_dien_thoai,
                                                c.latitude,
                                                c.longitude,
                                                c.logo_url
                                            FROM dai_ly dl
                                            JOIN cosotiemchung c
                                            ON dl.co_so_id = c.coso_id
                                            JOIN tinh t
                                            ON c.tinh_id = t.tinh_id
                                            LEFT JOIN huyen h
                                            ON c.huyen_id = h.huyen_Id
                                            LEFT JOIN xa x
                                            ON c.xa_id        = x.xa_id
                                            WHERE c.is_active = 0
                                            AND dl.is_active  = 0
                                            AND dl.dai_ly_id  = :DaiLyId";
                    // QueryFirst gives null when no row matches: an inactive agent or clinic, or a
                    // clinic with no province row (an inner join), leaves co_so_dang_ky null. A
                    // missing district or commune only leaves its name null, because those are
                    // left joins.
                    dichvu.co_so_dang_ky = QueryFirst<CO_SO_DAT_TIEM>(sql1,
                        param: new
                        {
                            DaiLyId = dichvu.dai_ly_id
                        },
                        commandType: CommandType.Text);
                }
            }
            return result;
        }
        /// <summary>
        /// Changes DIEN_THOAI_NHAN_TIN on every registration of the subject that still holds the
        /// old number. Two registrations with the same old phone are both changed. A wrong old
        /// number matches nothing and gives false with no change. A null doi_tuong_id compares as
        /// SQL NULL and matches no row.
        /// </summary>
        public bool UpdateSoDienThoaiNhanTin(decimal? doi_tuong_id, string so_dien_thoai_cu, string so_dien_thoai_moi)
        {
            string sql = @" UPDATE DICH_VU_DANG_KY set DIEN_THOAI_NHAN_TIN = :P_DIEN_THOAI_MOI
                        WHERE DOI_TUONG_ID = :P_DOI_TUONG_ID AND DIEN_THOAI_NHAN_TIN = :P_DIEN_THOAI_CU  ";
            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("P_DIEN_THOAI_MOI", so_dien_thoai_moi);
            parameters.Add("P_DOI_TUONG_ID", doi_tuong_id);
            parameters.Add("P_DIEN_THOAI_CU", so_dien_thoai_cu);
            // Only the sign of the returned count is used, so any positive count means success
            // whether one row or several changed.
            var result = Execute(sql, parameters, commandType: CommandType.Text);
            if (result > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sets the remaining message count to 0 and KHOA to 1 on every matching registration
        /// instead of deleting it. The listing query filters on is_active and not on khoa, so these
        /// rows still appear there with khoa = 1.
        /// </summary>
        public bool HuyDichVuDangKy(decimal? doi_tuong_id, string so_dien_thoai)
        {
            string sql = @" UPDATE DICH_VU_DANG_KY set SO_TIN_NHAN_CON_LAI = 0, KHOA = 1 WHERE 
                            DOI_TUONG_ID = :P_DOI_TUONG_ID AND DIEN_THOAI_NHAN_TIN = :P_DIEN_THOAI";
            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("P_DOI_TUONG_ID", doi_tuong_id);
            parameters.Add("P_DIEN_THOAI", so_dien_thoai);
            var result = Execute(sql, parameters, commandType: CommandType.Text);
            if (result > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Danh sách tin nhắn đã nhận
        /// </summary>
        public List<TIN_NHAN_DA_NHAN_BO> DanhSachTinNhanDaNhan(decimal doi_tuong_id, string so_dien_thoai)
        {
            // No paging is applied: every log row for the subject and phone is returned, newest
            // first. The send time is formatted as time first, then day/month/year.
            string sql = @" SELECT 
                                TN.LOG_TIN_NHAN_ID as tin_nhan_id,
                                TN.NOI_DUNG,
                                TO_CHAR(TN.THOI_GIAN_GUI, 'hh24:mi dd/MM/yyyy') AS ngay_gui,
                                TN.SO_DIEN_THOAI,
                                TN.LOAI_TIN_NHAN
                                FROM 
                                LOG_TIN_NHAN TN
                                WHERE TN.DOI_TUONG_ID = :P_DOI_TUONG_ID
                                AND TN.SO_DIEN_THOAI = :P_SO_DIEN_THOAI
                                ORDER BY TN.THOI_GIAN_GUI DESC ";
            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("P_DOI_TUONG_ID", doi_tuong_id);
            parameters.Add("P_SO_DIEN_THOAI", so_dien_thoai);
            var result = Query<TIN_NHAN_DA_NHAN_BO>(sql, parameters, commandType: CommandType.Text).ToList();
            return result;
        }

    }
}
