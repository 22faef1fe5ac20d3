/*
 * Reads vaccination plan (KE_HOACH_TIEM) data for callers: plans of one facility filtered by
 * start-date range, the vaccines linked to a plan, counts of listed and vaccinated children, a
 * single plan by id, and whether any child on a plan has been invited. Three query routes are
 * mixed: LINQ over the All set and context entity sets, raw Oracle SQL through
 * context.Database.SqlQuery with OracleParameter, and QueryFirst with Dapper DynamicParameters.
 * The raw SQL compares IS_ACTIVE columns to the literal 0, while the LINQ and Dapper paths use
 * IS_ACTIVE.ACTIVE. The methods share no state beyond the context handed to the base class and can
 * be called in any order.
 */
using Dapper;
using DAL;
using DAL.Mongo;
using log4net;
using MongoDB.Bson;
using MongoDB.Driver;
using Model;
using Model.TCMR;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Z.EntityFramework.Plus;

namespace Business.Business
{
    public partial class KeHoachTiemBusiness : GenericBussiness<KE_HOACH_TIEM>
    {
        /// <summary>
        /// The context is optional and passed unchanged to the base class.
        /// </summary>
        public KeHoachTiemBusiness(Entities context = null) : base(context)
        {
        }

        /// <summary>
        /// Both dates must be in dd/MM/yyyy form. The end date is inclusive for any time of day. A
        /// non-empty date that fails to parse yields null rather than an unfiltered list.
        /// </summary>
        public List<KE_HOACH_TIEM> GetListKeHoachTiemByParam(string TuNgay, string DenNgay, int CoSoId)
        {
            // The query stays deferred, so the date filters below are added to it before ToList
            // runs it.
            var model = All.Where(r => r.CO_SO_ID == CoSoId && r.IS_ACTIVE == IS_ACTIVE.ACTIVE);

            // With no dates, every active plan of the facility is returned, ordered by start.
            if (String.IsNullOrEmpty(TuNgay) && String.IsNullOrEmpty(DenNgay))
            {
                return model.OrderBy(c => c.NGAY_BAT_DAU).ToList();
            }
            else if (String.IsNullOrEmpty(TuNgay) && !String.IsNullOrEmpty(DenNgay))
            {
                if (DateTime.TryParseExact(DenNgay, "dd/MM/yyyy", null, System.Globalization.DateTimeStyles.None, out DateTime dn2))
                {
                    // Moving to midnight of the next day and using a strict less-than keeps a plan
                    // starting late on the end day. An end day D keeps starts up to just before
                    // midnight opening D+1.
                    DateTime dnn = dn2.AddDays(1);
                    model = model.Where(r => r.NGAY_BAT_DAU < dnn);
                    return model.OrderBy(c => c.NGAY_BAT_DAU).ToList();
                }
            }
            else if (!String.IsNullOrEmpty(TuNgay) && String.IsNullOrEmpty(DenNgay))
            {
                if (DateTime.TryParseExact(TuNgay, "dd/MM/yyyy", null, System.Globalization.DateTimeStyles.None, out DateTime tn))
                {
                    model = model.Where(r => r.NGAY_BAT_DAU >= tn);
                    return model.OrderBy(c => c.NGAY_BAT_DAU).ToList();
                }
            }
            else
            {
                // Both strings must parse. Because of the short-circuit, a bad DenNgay means
                // TuNgay is never parsed.
                if (DateTime.TryParseExact(DenNgay, "dd/MM/yyyy", null, System.Globalization.DateTimeStyles.None, out DateTime dn2) && DateTime.TryParseExact(TuNgay, "dd/MM/yyyy", null, System.Globalization.DateTimeStyles.None, out DateTime tn))
                {
                    DateTime dnn = dn2.AddDays(1);
                    model = model.Where(r => r.NGAY_BAT_DAU >= tn && r.NGAY_BAT_DAU < dnn);
                    return model.OrderBy(c => c.NGAY_BAT_DAU).ToList();
                }
            }

            // Reached only when a supplied date could not be parsed.
            return null;
        }

        /// <summary>
        /// Joins plan-vaccine link rows to vaccines on VACXIN_ID and keeps only pairs where both
        /// are active. It returns only the vaccine names.
        /// </summary>
        public List<string> GetDanhSachTenVacXinTheoKeHoachTiem(decimal KeHoachTiemId)
        {
            var listTenVacXin = context.KE_HOACH_TIEM_VACXIN.Join(context.VACXIN_2,
                khtvx => khtvx.VACXIN_ID,
                vx => vx.VACXIN_ID, (khtvx, vx) => new { khtvx, vx })
                .Where(joined => (joined.khtvx.KE_HOACH_TIEM_ID == KeHoachTiemId) && (joined.khtvx.IS_ACTIVE == IS_ACTIVE.ACTIVE) && (joined.vx.IS_ACTIVE == IS_ACTIVE.ACTIVE))
                .Select(joined => joined.vx)
                .Select(x => x.TEN_VACXIN);

            if (listTenVacXin != null)
            {
                return listTenVacXin.ToList().ConvertAll(new Converter<string, string>(x => x.ToString()));
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Same join and filter as the name lookup, but returns the vaccine entities themselves.
        /// </summary>
        public List<VACXIN_2> GetDanhSachVacXinTheoKeHoachTiem(decimal KeHoachTiemId)
        {
            var listTenVacXin = context.KE_HOACH_TIEM_VACXIN.Join(context.VACXIN_2,
                khtvx => khtvx.VACXIN_ID,
                vx => vx.VACXIN_ID, (khtvx, vx) => new { khtvx, vx })
                .Where(joined => (joined.khtvx.KE_HOACH_TIEM_ID == KeHoachTiemId) && (joined.khtvx.IS_ACTIVE == IS_ACTIVE.ACTIVE) && (joined.vx.IS_ACTIVE == IS_ACTIVE.ACTIVE))
                .Select(joined => joined.vx);

            if (listTenVacXin != null)
            {
                return listTenVacXin.ToList();
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Counts active list rows across all active detail rows of the plan, limited to active
        /// children. COUNT is not DISTINCT, so a child listed under two detail rows counts twice.
        /// With no match, the GROUP BY returns no row and FirstOrDefault gives 0.
        /// </summary>
        public int GetTongSoTreTheoKeHoachTiem(decimal KeHoachTiemId)
        {
            List<OracleParameter> list = new List<OracleParameter>();
            var sql = @"SELECT COUNT(dstt.doi_tuong_id) 
                            FROM KE_HOACH_TIEM_CHI_TIET khtct 
                            JOIN DANH_SACH_TRE_TIEM dstt on dstt.KE_HOACH_TIEM_CHI_TIET_ID = khtct.KE_HOACH_TIEM_CHI_TIET_ID and dstt.IS_ACTIVE = 0 
                            JOIN DOI_TUONG_2 dt on dstt.DOI_TUONG_ID = dt.DOI_TUONG_2_ID 
                            WHERE khtct.IS_ACTIVE = 0 and dt.IS_ACTIVE = 0 AND khtct.KE_HOACH_TIEM_ID = :pKE_HOACH_TIEM_ID
                            GROUP BY khtct.KE_HOACH_TIEM_ID ";
            list.Add(new OracleParameter("pKE_HOACH_TIEM_ID", KeHoachTiemId));
            return context.Database.SqlQuery<int>(sql, list.ToArray()).FirstOrDefault();
        }

        /// <summary>
        /// Counts active vaccination rows of the plan with at least one dose given, for active
        /// children. As with the total, no matching row gives 0.
        /// </summary>
        public int GetSoTreDaTiemTheoKeHoachTiem(decimal KeHoachTiemId)
        {
            List<OracleParameter> list = new List<OracleParameter>();
            var sql = @"SELECT COUNT(tht.doi_tuong_id) 
                            FROM THUC_HIEN_TIEM tht 
                            JOIN DOI_TUONG_2 dt on tht.DOI_TUONG_ID = dt.DOI_TUONG_2_ID 
                            WHERE tht.is_active = 0 AND tht.SO_MUI_DA_TIEM > 0 and dt.IS_ACTIVE = 0  and tht.KE_HOACH_TIEM_ID = :pKE_HOACH_TIEM_ID
                            GROUP BY tht.ke_hoach_tiem_id  ";
            list.Add(new OracleParameter("pKE_HOACH_TIEM_ID", KeHoachTiemId));
            return context.Database.SqlQuery<int>(sql, list.ToArray()).FirstOrDefault();
        }

        public KE_HOACH_TIEM GetKeHoachTiemByIdForRead(decimal KeHoachTiemId)
        {
            // The active flag is written into the SQL text as a number, while the id is bound as a
            // parameter.
            var sql = string.Format("SELECT * FROM KE_HOACH_TIEM WHERE KE_HOACH_TIEM_ID = :keHoachTiemId AND IS_ACTIVE = {0}", (short)IS_ACTIVE.ACTIVE);
            var param = new DynamicParameters();
            param.Add("keHoachTiemId", KeHoachTiemId);
            // Null when no active plan has this id.
            return this.QueryFirst<KE_HOACH_TIEM>(sql, param, commandType: CommandType.Text);
        }

        /// <summary>
        /// Checks the plan's active detail and list rows for any child with DA_MOI_TIEM = 1. It
        /// returns 1 if such a row exists and 0 otherwise, which also covers a missing or inactive
        /// plan.
        /// </summary>
        public int KiemTraHoachTiemDaMoiTiemChua(decimal KeHoachTiemId)
        {
            string sql = @"  SELECT COUNT(*)
                                FROM KE_HOACH_TIEM kh
                                JOIN KE_HOACH_TIEM_CHI_TIET khct on kh.KE_HOACH_TIEM_ID = khct.KE_HOACH_TIEM_ID and khct.IS_ACTIVE = 0
                                JOIN DANH_SACH_TRE_TIEM dstt on khct.KE_HOACH_TIEM_CHI_TIET_ID = dstt.KE_HOACH_TIEM_CHI_TIET_ID and dstt.IS_ACTIVE = 0
                                WHERE kh.KE_HOACH_TIEM_ID = :keHoachTiemId
                                AND kh.IS_ACTIVE          = 0
                                AND dstt.DA_MOI_TIEM = 1 ";

            var param = new DynamicParameters();
            param.Add("keHoachTiemId", KeHoachTiemId);
            var soLuong = this.QueryFirst<int>(sql, param, commandType: CommandType.Text);
            if (soLuong > 0) return 1;
            return 0;
        }
    }
}
