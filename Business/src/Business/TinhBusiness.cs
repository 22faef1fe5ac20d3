/*
 * Business logic for provinces (TINH): lookups by id, name, region, geo code and GSO id, plus
 * saving and renaming, built on the generic business base with a province repository. Entity
 * Framework queries go through the shared context or the base All set. The region lists and the
 * system notice use raw SQL run with Dapper on a connection from GetDbConnection. Most lookups
 * keep only rows whose IS_ACTIVE equals TON_TAI; the geo-code lookup, the region lookup and the
 * rename do not filter on it.
 */
using System.Collections.Generic;
using System.Linq;
using Model.TCMR;
using System;
using System.Data;
using Dapper;
using Business.CommonBusiness;
using System.Threading.Tasks;

namespace Business.Business
{
    public class TinhBusiness : GenericBussiness<Model.TCMR.TINH>
    {
        public TinhBusiness(Entities context = null) : base(context)
        {
            this.repository = new DAL.Repository.TinhRepository(context);
        }

        /// <summary>
        /// context here is the base class member, set by base(connectionString) before this body
        /// runs, since there is no parameter of that name.
        /// </summary>
        public TinhBusiness(string connectionString) : base(connectionString)
        {
            this.repository = new DAL.Repository.TinhRepository(context);
        }

        public List<Model.TCMR.TINH> GetDsTatCaTinh()
        {
            return this.All.Where(t => t.IS_ACTIVE == (short)CommonConstants.TON_TAI).ToList();
        }
        /// <summary>
        /// Returns null when the province is missing or not active.
        /// </summary>
        public Model.TCMR.TINH GetTinhById(int? TINH_ID)
        {
            return this.All.Where(t => t.TINH_ID == TINH_ID && t.IS_ACTIVE == (short)CommonConstants.TON_TAI).FirstOrDefault();
        }
        /// <summary>
        /// The province's VUNG_MIEN column is joined to VUNG_MIEN_ID with no IS_ACTIVE filter;
        /// returns null when no province or region matches.
        /// </summary>
        public Model.TCMR.VUNG_MIEN GetVungMienByTinhId(int tinhId)
        {
            return this.context.TINH.Join(this.context.VUNG_MIEN, t => t.VUNG_MIEN, v => v.VUNG_MIEN_ID, (t, v) => new { t, v }).Where(h => h.t.TINH_ID == tinhId).Select(h => h.v).FirstOrDefault();
        }

        public List<Model.TCMR.TINH> GetListTinhByVungMienId(short VUNG_MIEN_ID)
        {
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();
                // A region id of -1 makes the first test true, so every active province comes
                // back; any other value, say 3, keeps only rows with vung_mien 3. The same value
                // is added twice, once for each placeholder name.
                var sql = string.Format(@"select * from tinh where (:vungMienId1 = -1 OR vung_mien = :vungMienId2) and is_active = {0}", (short)CommonConstants.TON_TAI);
                var parameters = new DynamicParameters();
                parameters.Add("vungMienId1", VUNG_MIEN_ID);
                parameters.Add("vungMienId2", VUNG_MIEN_ID);
		List<TINH> tinh = connection.Query<TINH>(sql, parameters).ToList();
                connection.Close();
                return tinh;
            }
        }
		
		
		public List<TinhBO> GetSimpleTinhByVungMien(short VungMienId)
        {
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();
                // The alias ten_tinh sets the column name the rows are mapped by; the -1 rule is
                // the same as in GetListTinhByVungMienId.
                var sql = string.Format(@"select tinh_id, tentinh as ten_tinh, vung_mien from tinh where (:vungMienId1 = -1 OR vung_mien = :vungMienId2) and is_active = {0}", (short)CommonConstants.TON_TAI);
                var parameters = new DynamicParameters();
                parameters.Add("vungMienId1", VungMienId);
                parameters.Add("vungMienId2", VungMienId);

                var tinhList = connection.Query<TinhBO>(sql, parameters);

                connection.Close();
                return tinhList.ToList();
            }
        }

        public Model.TCMR.TINH GetTinhByTen(string tentinh)
        {

            // The stored name is lowercased, has "tỉnh" and "thành phố" removed and is trimmed,
            // but the argument is only lowercased. So "Tỉnh Nam Định" becomes "nam định" and
            // matches "Nam Định", while " Nam Định" with a leading space does not.
            return this.context.TINH.Where(t => t.TENTINH.ToLower().Replace("tỉnh", "").Replace("thành phố", "").Trim().Equals(tentinh.ToLower()) && t.IS_ACTIVE == (short)CommonConstants.TON_TAI).FirstOrDefault();
        }

        public void Update(int tinhId, string tenTinh)
        {
            // Found regardless of IS_ACTIVE; only the name changes, and it is saved at once.
            var tinh = context.TINH.Where(h => h.TINH_ID == tinhId).FirstOrDefault();
            if (tinh != null)
            {
                tinh.TENTINH = tenTinh;
                this.Update(tinh);
                this.Save();
            }
            else
            {
                throw new Exception("Tỉnh không tồn tại");
            }
        }

        public Model.TCMR.TINH GetTinhByGeoCode(string geoCode)
        {
            return this.context.TINH.Where(h => h.GEO_CODE == geoCode).FirstOrDefault();

        }

        /// <summary>
        /// TIMESTAMP is refreshed on every save. An id of 0 marks a new row to insert, and any
        /// other id is updated; repository.Save then writes the change. A failure is rethrown as a
        /// plain Exception carrying only the message.
        /// </summary>
        public void Save(Model.TCMR.TINH Tinh)
        {
            try
            {
                Tinh.TIMESTAMP = CommonHelper.CommonConvert.GetTimestampSecond();
                if (Tinh.TINH_ID == 0)
                {
                    repository.Insert(Tinh);
                }
                else
                {
                    repository.Update(Tinh);
                }
                repository.Save();

            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        public string GetTenTinhByTinhID(int TINH_ID)
        {
            string ten_tinh = string.Empty;
            // Gives an empty string, not null, when the province is missing or not active.
            var tinh = this.context.TINH.Where(t => t.TINH_ID == TINH_ID && t.IS_ACTIVE == (short)CommonConstants.TON_TAI).FirstOrDefault();
            if (tinh != null)
            {
                ten_tinh = tinh.TENTINH;

            }
            return ten_tinh;
        }

        public string LayThongBaoHeThong()
        {
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();
                // The first branch takes the lowest id for each distinct NOI_DUNG among rows with
                // IS_ACTIVE = 0, and the second adds every such row created today. UNION removes
                // duplicate rows, and ordering by id descending puts the newest id first.
                var sql = @"select NOI_DUNG from (
                                        select
                                        min(THONG_BAO_TAC_DONG_ID) THONG_BAO_TAC_DONG_ID, NOI_DUNG
                                        from THONG_BAO_TAC_DONG where IS_ACTIVE = 0
                                        group by NOI_DUNG
                                        union
                                        select
                                        THONG_BAO_TAC_DONG_ID THONG_BAO_TAC_DONG_ID, NOI_DUNG
                                        from THONG_BAO_TAC_DONG where IS_ACTIVE = 0
                                        and trunc(NGAY_TAO) = trunc(sysdate)
                                        ) order by THONG_BAO_TAC_DONG_ID desc
                                ";
                var parameters = new DynamicParameters();
                var thongbao = connection.Query<THONGBAOHETHONG>(sql, parameters).ToList();
                connection.Close();
                // Only the first row is used. Returns null when no notice row exists or its
                // NOI_DUNG is null.
                return thongbao.FirstOrDefault()?.NOI_DUNG?.ToString();
            }
        }
        public Model.TCMR.TINH GetTinhByGSOId(string gsoId)
        {
            // Unlike the geo-code lookup, this one skips inactive provinces.
            return this.context.TINH.Where(h => h.GSO_ID == gsoId && h.IS_ACTIVE == (short)CommonConstants.TON_TAI).FirstOrDefault();
        }
    }
}
