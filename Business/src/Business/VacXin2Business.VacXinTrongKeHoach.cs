/*
 * Reads vaccine records for listing and planning, through Entity Framework LINQ over the entity
 * set and through raw Oracle SQL mapped onto result classes. Every query keeps only rows whose
 * IS_ACTIVE is 0, on each table it touches. The methods share nothing beyond the database context,
 * so they can be called in any order.
 */
using log4net;
using Model.TCMR;
using Oracle.ManagedDataAccess.Client;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.Entity.Infrastructure;
using System.Data.Common;
using Business.CommonBusiness;
using log4net.Core;
using System.DirectoryServices.AccountManagement;
using AutoMapper;

namespace Business.Business
{
    public partial class VacXin2Business : GenericBussiness<VACXIN_2>
    {
        #region Get

        /// <summary>
        /// Lấy danh sách loại mũi tiêm sử dụng vắc xin.
        /// </summary>
        /// <returns></returns>
        public List<VACXIN_2> GetAllVacXinLoaiVatTu12()
        {
            // Keeps rows with IS_ACTIVE 0 whose LOAI_VAT_TU is one of three DMLoaiVatTu values,
            // then materializes the list.
            var result = All.Where(vx => vx.IS_ACTIVE == 0 && (vx.LOAI_VAT_TU == (int)DMLoaiVatTu.VAC_XIN
                                        || vx.LOAI_VAT_TU == (int)DMLoaiVatTu.SAT_TO
                                        || vx.LOAI_VAT_TU == (int)DMLoaiVatTu.DUNG_MOI_PHA_VAC_XIN)).ToList();
            return result;
        }


        /// <summary>
        /// Returns each vaccine linked to the given plan, ordered by VACXIN_ID, where both the
        /// vaccine and its link row have IS_ACTIVE 0.
        /// </summary>
        public List<VacXinBS> GetDsVacXinTrongKeHoach(decimal KeHoachTiemId)
        {
            List<OracleParameter> parameters = new List<OracleParameter>();
            StringBuilder sql = new StringBuilder(@"SELECT vx.VACXIN_ID as VacXinID,  vx.TEN_VACXIN as TenVacXin
                            FROM VACXIN_2 vx 
                            JOIN KE_HOACH_TIEM_VACXIN khtvx ON khtvx.VACXIN_ID = vx.VACXIN_ID 
                            WHERE vx.IS_ACTIVE = 0 and khtvx.IS_ACTIVE = 0 and khtvx.KE_HOACH_TIEM_ID = :keHoachTiemId ORDER BY vx.VACXIN_ID");

            // The name matches the :keHoachTiemId placeholder in the SQL.
            parameters.Add(new OracleParameter("keHoachTiemId", KeHoachTiemId));

            // Columns map onto VacXinBS by their aliases, so TongSoMuiTiem and ThuTuMuiDaTiem are
            // never selected and stay 0.
            var result = context.Database.SqlQuery<VacXinBS>(sql.ToString(), parameters.ToArray()).ToList();
            return result;
        }

        public List<VACXIN_2> GetListVacXinTCMRChoGoiTiemKhongDptVgbHis()
        {
            // A vaccine with several matching MUI_TIEM_2 rows appears only once because of
            // Distinct.
            var temp = context.VACXIN_2.Join(context.MUI_TIEM_2, vx => vx.VACXIN_ID, mt => mt.VACXIN_ID,
                (vx, mt) => new { vx, mt }).Where(item =>
                    item.vx.IS_ACTIVE == ((short)0) &&
                    item.mt.IS_ACTIVE == ((short)0) &&
                    item.vx.TCMR == 1 &&
                    (int)item.mt.GOI_TIEM == 1 &&
                    item.vx.DPT_VGB_HIB != 1)
                .Select(item => item.vx).Distinct().ToList();
            return temp;
        }

        public List<VACXIN_2> GetDanhSachVacxinByKeHoachTiem(decimal KeHoachTiemId)
        {
            List<OracleParameter> parameters = new List<OracleParameter>();
            // Since the WHERE clause requires is_active = 0 on all three tables, a plan with no
            // active linked vaccine returns no rows despite the left joins.
            StringBuilder sql = new StringBuilder(@"select vx.* 
                        from ke_hoach_tiem kht
                        left join ke_hoach_tiem_vacxin  khtvx on kht.ke_hoach_tiem_id = khtvx.ke_hoach_tiem_id
                        left join vacxin_2 vx on khtvx.vacxin_id = vx.vacxin_id
                        where kht.is_active = 0 and khtvx.is_active = 0 and vx.is_active = 0
                        and kht.ke_hoach_tiem_id = :KeHoachTiemId");

            parameters.Add(new OracleParameter(":KeHoachTiemId", KeHoachTiemId));

            var result = context.Database.SqlQuery<VACXIN_2>(sql.ToString(), parameters.ToArray()).ToList();
            return result;
        }

        public List<VacxinAndListKhangNguyen> GetAllVacxinAndListKhangNguyen()
        {
            // LISTAGG joins each vaccine's active antigen ids into one comma-separated string in
            // ascending order, e.g. ids 3 and 1 give "1,3". Vaccines with no active rows do not
            // appear.
            string queryString = @"SELECT
                            vacxin_id,
                            LISTAGG(khang_nguyen_id,',') WITHIN GROUP(
                                ORDER BY
                                    khang_nguyen_id
                            ) AS LIST_KHANG_NGUYEN_ID
                        FROM
                            vacxin_khang_nguyen
                        WHERE
                            is_active = 0
                        GROUP BY
                            vacxin_id
                        ";

            var result = context.Database.SqlQuery<VacxinAndListKhangNguyen>(queryString).ToList();
            return result;
        }
        #endregion Get
    }
    /// <summary>
    /// Result row for GetDsVacXinTrongKeHoach. The first two property names match that query's
    /// column aliases.
    /// </summary>
    public class VacXinBS
    {
        public int VacXinID { get; set; }
        public string TenVacXin { get; set; }
        public int TongSoMuiTiem { get; set; }
        public int ThuTuMuiDaTiem { get; set; }
    }

}
