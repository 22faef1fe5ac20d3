/*
 * Adds data-access helpers for DOI_TUONG_2_COVID subjects: flagging their schedule rows, auditing
 * and announcing a deletion, checking duplicates by phone or insurance card, setting hssk_id,
 * reading the active occupation catalog, and pulling batches of subjects whose hssk_id is still
 * null. Each helper builds Oracle SQL with ":name" binds in a Dapper DynamicParameters object and
 * runs it through the base class's Execute, Query or QueryFirst. The deletion path writes one
 * audit document to MongoDB, then compares three facility ids (the deleting user's, the subject's,
 * and the creator's) to decide which facilities receive a deletion notice.
 */
using Business.CommonBusiness;
using DAL.Mongo;
using DATA_AUDIT = DAL.Mongo.DATA_AUDIT;
using Dapper;
using Model.TCMR;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Business.Business
{
    public partial class DoiTuong2CovidBusiness : GenericBussiness<Model.TCMR.DOI_TUONG_2_COVID>
    {
        /// <summary>
        /// Sets TRANG_THAI to 1 on every DOI_TUONG_NGAY_TIEM row of the given subject; if the
        /// subject has no rows, nothing changes and no error is raised.
        /// </summary>
        public void UpdateDoiTuongNgayTiem(decimal doiTuongId)
        {
            string sql = @"UPDATE DOI_TUONG_NGAY_TIEM
                            SET TRANG_THAI = 1
                            WHERE DOI_TUONG_2_ID = :doituongid";
            DynamicParameters dynamicParameters = new DynamicParameters();
            dynamicParameters.Add("doituongid", doiTuongId);
            Execute(sql, dynamicParameters);
        }

        /// <summary>
        /// Expects the subject row as it was before deletion, because its creator, facility, name
        /// and code feed both the audit record and the notices.
        /// </summary>
        public void GhiLogVaThongBaoKhiXoaDoiTuong(DOI_TUONG_2_COVID doiTuongXoa, UserInfoBO userInfo)
        {
            CosotiemchungBusiness cosotiemchungBusiness = new CosotiemchungBusiness(context);
            ThongBaoBusiness thongBaoBusiness = new ThongBaoBusiness(context);
            DmNguoidungBusiness dmNguoidungBusiness = new DmNguoidungBusiness(context);
            LichSuTiem2Business lichSuTiem2Business = new LichSuTiem2Business(context);
            // The audit record covers the whole row: the column is "Toàn bộ", the old value is
            // empty and the new value is the deletion text, stamped with the local time and the
            // deleting user's name and facility.
            DATA_AUDIT data = new DATA_AUDIT()
            {
                ROW_ID = doiTuongXoa.DOI_TUONG_2_ID,
                CHANGED_BY_USER = userInfo.Username,
                CHANGED_BY_ORG = userInfo.TenCoSo,
                CHANGED_COLUMN = "Toàn bộ",
                CHANGED_COLUMN_DISPLAY_NAME = "Toàn bộ",
                CHANGED_DATE = DateTime.Now,
                CHANGED_TABLE = "DOI_TUONG_2_COVID",
                OLD_VALUE = "",
                NEW_VALUE = "Xóa đối tượng"
            };
            MongoDbRepository<DATA_AUDIT> repoData = new MongoDbRepository<DATA_AUDIT>();
            // The returned task is not awaited, so notification work starts without waiting for
            // the insert to finish.
            repoData.Collection.InsertOneAsync(data);

            // Thông báo xóa đối tượng cho các cơ sở liên quan.
            if (doiTuongXoa.NGUOI_TAO != null)
            {
                DmNguoidungBusiness business = dmNguoidungBusiness;
                decimal userId = doiTuongXoa.NGUOI_TAO.Value;
                // Looks up the creator so their facility can be compared; if no user is found,
                // every notice below is skipped.
                DM_NGUOIDUNG user = business.GetByUserId(userId);
                if (user != null)
                {
                    // Case 1: the deleter works at the subject's facility and the creator is
                    // elsewhere, so the creator's facility is told. Example: creator at 5, subject
                    // at 7, deleter at 7 sends a notice to 5.
                    if (user.COSO_ID != doiTuongXoa.CO_SO_ID && userInfo.CoSoTiemID == doiTuongXoa.CO_SO_ID)
                    {
                        thongBaoBusiness.TaoThongBaoXoaDoiTuong(userInfo.UserID, (int)userInfo.CoSoTiemID, (int)user.COSO_ID, userInfo.TenCoSo, doiTuongXoa.HO_TEN, doiTuongXoa.MA_DOI_TUONG);
                    }
                    // Case 2 mirrors case 1: the deleter works at the creator's facility and the
                    // subject belongs elsewhere, so the subject's facility is told. Example:
                    // creator at 5, subject at 7, deleter at 5 sends a notice to 7.
                    if (user.COSO_ID == userInfo.CoSoTiemID && doiTuongXoa.CO_SO_ID != user.COSO_ID)
                    {
                        thongBaoBusiness.TaoThongBaoXoaDoiTuong(userInfo.UserID, (int)userInfo.CoSoTiemID, (int)doiTuongXoa.CO_SO_ID, userInfo.TenCoSo, doiTuongXoa.HO_TEN, doiTuongXoa.MA_DOI_TUONG);
                    }
                }

                // Collects the facilities that appear in this subject's vaccination history, so
                // that other sites that gave doses are also notified.
                List<decimal?> coSoIdsChoDoiTuong = lichSuTiem2Business.LayCoSoIdChoDoiTuongThucHienTiem4Buoc(doiTuongXoa.DOI_TUONG_2_ID);

                if (user != null && coSoIdsChoDoiTuong != null && coSoIdsChoDoiTuong.Count() > 0)
                {
                    foreach (decimal? item in coSoIdsChoDoiTuong)
                    {
                        decimal coSoId = item.Value;
                        // Seen from the creator's facility, skip the creator's own facility and
                        // the subject's facility, which case 2 already covered, so no facility
                        // gets a duplicate notice.
                        if (userInfo.CoSoTiemID == user.COSO_ID)
                        {
                            if (coSoId != user.COSO_ID && coSoId != doiTuongXoa.CO_SO_ID)
                            {
                                thongBaoBusiness.TaoThongBaoXoaDoiTuong(userInfo.UserID, (int)userInfo.CoSoTiemID, (int)coSoId, userInfo.TenCoSo, doiTuongXoa.HO_TEN, doiTuongXoa.MA_DOI_TUONG);
                            }
                        }
                        // Seen from the person's facility, skip the sender and the creator's
                        // facility, which case 1 already covered. Only one of the two rules is
                        // applied for each facility.
                        else if (userInfo.CoSoTiemID == doiTuongXoa.CO_SO_ID)
                        {
                            if (coSoId != userInfo.CoSoTiemID && coSoId != user.COSO_ID)
                            {
                                thongBaoBusiness.TaoThongBaoXoaDoiTuong(userInfo.UserID, (int)userInfo.CoSoTiemID, (int)coSoId, userInfo.TenCoSo, doiTuongXoa.HO_TEN, doiTuongXoa.MA_DOI_TUONG);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when any subject, active or not, has the given phone number, or has the
        /// given insurance card number if one is supplied; an empty card leaves only the phone
        /// test.
        /// </summary>
        public bool GetDoiTuongBySDTAndBHYT(string soDienThoai, string theBHYT)
        {
            string sql = @"
                            select count(*) from doi_tuong_2_covid where so_dien_thoai = :soDienThoai
                         ";
            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("soDienThoai", soDienThoai);
            if (!string.IsNullOrEmpty(theBHYT))
            {
                // The OR is appended without parentheses, which is safe only because the WHERE
                // clause has no other condition.
                sql += " or the_bhyt = :theBHYT";
                parameters.Add("theBHYT", theBHYT);
            }

            // The result is true when at least one row matches.
            int rs = this.QueryFirst<int>(sql, parameters);
            return rs > 0;
        }

        /// <summary>
        /// Writes hsskId onto the one subject with the given id; an unknown id updates nothing.
        /// </summary>
        public void Update_HsskId(int doiTuongId, int hsskId)
        {
            string sql = @"
                            update doi_tuong_2_covid set hssk_id = :hsskId where doi_tuong_2_id = :doiTuongId
                         ";

            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("doiTuongId", doiTuongId);
            parameters.Add("hsskId", hsskId);

            this.Execute(sql, parameters);
        }

        public List<DmNgheNghiepBO> GetAllDmNgheNghiep()
        {
            // The noidung column is aliased to noi_dung so Dapper can map it onto the business
            // object; only rows with is_active = 0 are returned.
            string sql = @"
                            select dm_nghenghiep_id, nhom, noidung as noi_dung from dm_nghenghiep where is_active = 0
                         ";
            DynamicParameters parameters = new DynamicParameters();
            return this.Query<DmNgheNghiepBO>(sql, param: parameters).ToList();
        }

        public DmNgheNghiepBO GetDmNGheNGhiepByNhom(int nhom)
        {
            string sql = @"
                            select dm_nghenghiep_id, nhom, noidung as noi_dung from dm_nghenghiep where is_active = 0 and nhom = :nhom
                         ";
            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("nhom", nhom);
            // Returns the first active entry for the group, or null when none exists.
            return this.Query<DmNgheNghiepBO>(sql, param: parameters).FirstOrDefault();
        }

        /// <summary>
        /// Batch of up to soLuong subjects lacking hssk_id, oldest first, leaving out 701 and 101
        /// by TINH_ID. In Oracle, rownum is applied before order by, so the sort orders only the
        /// rows already picked.
        /// </summary>
        public List<DOI_TUONG_2_COVID> GetDoiTuongHasHsskIdIsNull(int soLuong)
        {
            string sql = @"
                            select * from doi_tuong_2_covid where is_active = 0 and hssk_id is null and TINH_ID not in (701, 101) and rownum <= :soLuong order by ngay_tao asc
                         ";
            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("soLuong", soLuong);
            return this.Query<DOI_TUONG_2_COVID>(sql, param: parameters).ToList();
        }

        /// <summary>
        /// Like the previous batch, but it filters on TINH_DANG_KY_ID, also leaves out 405, and
        /// sorts newest first. Because NOT IN never matches a null, rows with a null
        /// TINH_DANG_KY_ID are not returned.
        /// </summary>
        public List<DOI_TUONG_2_COVID> GetDoiTuongHasHsskIdIsNullDesc(int soLuong)
        {
            string sql = @"
                            select * from doi_tuong_2_covid where is_active = 0 and hssk_id is null and TINH_DANG_KY_ID not in (701, 101, 405) and rownum <= :soLuong order by ngay_tao desc
                         ";
            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("soLuong", soLuong);
            return this.Query<DOI_TUONG_2_COVID>(sql, param: parameters).ToList();
        }

        /// <summary>
        /// Counterpart of the previous batch for TINH_DANG_KY_ID 701 alone, oldest first; 101 and
        /// 405 have their own methods below.
        /// </summary>
        public List<DOI_TUONG_2_COVID> GetDoiTuongHasHsskIdIsNullHcm(int soLuong)
        {
            string sql = @"
                             select * from doi_tuong_2_covid where is_active = 0 and hssk_id is null and TINH_DANG_KY_ID in (701) and rownum <= :soLuong order by ngay_tao asc
                         ";
            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("soLuong", soLuong);
            return this.Query<DOI_TUONG_2_COVID>(sql, param: parameters).ToList();
        }

        public List<DOI_TUONG_2_COVID> GetDoiTuongHasHsskIdIsNullHN(int soLuong)
        {
            string sql = @"
                             select * from doi_tuong_2_covid where is_active = 0 and hssk_id is null and TINH_DANG_KY_ID in (101) and rownum <= :soLuong order by ngay_tao desc
                         ";
            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("soLuong", soLuong);
            return this.Query<DOI_TUONG_2_COVID>(sql, param: parameters).ToList();
        }

        public List<DOI_TUONG_2_COVID> GetDoiTuongHasHsskIdIsNullHT(int soLuong)
        {
            string sql = @"
                              select * from doi_tuong_2_covid where is_active = 0 and hssk_id is null and TINH_DANG_KY_ID in (405) and rownum <= :soLuong order by ngay_tao desc
                         ";
            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("soLuong", soLuong);
            return this.Query<DOI_TUONG_2_COVID>(sql, param: parameters).ToList();
        }

        /// <summary>
        /// Restricts the 701 batch to one district; the single huyen_id value is bound inside IN,
        /// so it acts as an equality test.
        /// </summary>
        public List<DOI_TUONG_2_COVID> GetDoiTuongHasHsskIdIsNullByHuyen(int huyen_id, int soLuong)
        {
            string sql = @"
                              select * from doi_tuong_2_covid where is_active = 0 and hssk_id is null and TINH_DANG_KY_ID in (701) and huyen_id in (:huyen_id) and rownum <= :soLuong order by ngay_tao desc
                         ";
            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("huyen_id", huyen_id);
            parameters.Add("soLuong", soLuong);
            return this.Query<DOI_TUONG_2_COVID>(sql, param: parameters).ToList();
        }
    }
}
