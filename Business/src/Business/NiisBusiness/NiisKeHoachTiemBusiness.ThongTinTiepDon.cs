/*
 * Reads, creates, edits and soft-deletes TIEP_DON rows for one DANH_SACH_TRE_TIEM entry within one
 * KE_HOACH_TIEM, and keeps that entry's TRANG_THAI in step: 1 once a TIEP_DON row is inserted or
 * edited, 0 when it is removed. A live row in every table has IS_ACTIVE = 0, and removal sets
 * IS_ACTIVE to 1 rather than deleting. TIEP_DON rows are matched by plan id plus the entry's
 * DOI_TUONG_ID, not by the entry id. Dates go out through to_char as day/month/year 24-hour text
 * and come back through DateTime.ParseExact in the same shape.
 */
using System;
using System.Data;
using Dapper;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using Business.CommonBusiness.KeHoachTiem;
using Business.Exceptions;

namespace Business.Business.NiisBusiness
{
    public partial class NiisKeHoachTiemBusiness : GenericBussiness<Model.TCMR.KE_HOACH_TIEM>
    {
        /// <summary>
        /// Returns null when no live chain of plan, plan detail, entry and subject matches both
        /// ids. If no live TIEP_DON row exists yet, it still returns a row, with the TIEP_DON and
        /// CAN_BO columns left null.
        /// </summary>
        public TiepDonDto GetThongTinTiepDon(long keHoachTiemId, long danhSachTreTiemId)
        {
            // The is_active tests for tiep_don and can_bo sit in the LEFT JOIN conditions rather
            // than in WHERE. That way an inactive or missing TIEP_DON row only blanks those
            // columns and does not remove the result row.
            var sqlQuery = @"SELECT
                                td.tiep_don_id AS tiepdonid,
                                td.ngay_tiep_don AS DtNgayTiepDon,
                                to_char(td.ngay_tiep_don,'dd/mm/yyyy HH24:mi') as NgayTiepDon,
                                td.can_bo_tiep_don AS canbotiepdonid,
                                cb.ten_can_bo AS tencanbotiepdon,
                                dstt.doi_tuong_id AS doituongid,
                                d.ma_doi_tuong AS madoituong,
                                k.ke_hoach_tiem_id as KeHoachTiemId,
                                dstt.danh_sach_tre_tiem_id as DanhSachTreTiemId
                            FROM
                                ke_hoach_tiem k
                                JOIN ke_hoach_tiem_chi_tiet   kct ON kct.ke_hoach_tiem_id = k.ke_hoach_tiem_id
                                JOIN danh_sach_tre_tiem       dstt ON dstt.ke_hoach_tiem_chi_tiet_id = kct.ke_hoach_tiem_chi_tiet_id                                                                
                                JOIN doi_tuong_2              d ON dstt.doi_tuong_id = d.doi_tuong_2_id
                                LEFT JOIN tiep_don            td ON td.ke_hoach_tiem_id = k.ke_hoach_tiem_id AND td.doi_tuong_id = dstt.doi_tuong_id AND td.is_active = 0
                                LEFT JOIN can_bo              cb ON td.can_bo_tiep_don = cb.can_bo_id AND cb.is_active = 0
                            WHERE
                                k.is_active = 0
                                AND kct.is_active = 0
                                AND dstt.is_active = 0
                                AND d.is_active = 0                                
                                AND k.ke_hoach_tiem_id = :keHoachTiemId
                                AND dstt.danh_sach_tre_tiem_id = :danhSachTreTiemId";
            var parameters = new DynamicParameters();
            parameters.Add("keHoachTiemId", keHoachTiemId);
            parameters.Add("danhSachTreTiemId", danhSachTreTiemId);
            var data = Query<TiepDonDto>(sqlQuery, parameters, commandType: CommandType.Text);
            return data.FirstOrDefault();
        }

        /// <summary>
        /// Works as an upsert. First throws if the entry id has no live row. The existing TIEP_DON
        /// row is found by subject and plan, so two entries for the same subject in one plan share
        /// one TIEP_DON row.
        /// </summary>
        public bool ThemThongTinTiepDon(TiepDonDto tiepDonDto, long userId)
        {
            //lay tre
            var danhSachTreTiemEntity = context.DANH_SACH_TRE_TIEM.First(x => x.DANH_SACH_TRE_TIEM_ID == tiepDonDto.DanhSachTreTiemId && x.IS_ACTIVE == 0);
            var tiepDonBusiness = this.GetBusiness<TiepDonBusiness>();

            var tiepDonEntity = context.TIEP_DON.FirstOrDefault(x => x.DOI_TUONG_ID == danhSachTreTiemEntity.DOI_TUONG_ID && x.KE_HOACH_TIEM_ID == tiepDonDto.KeHoachTiemId && x.IS_ACTIVE == 0);

            if(tiepDonEntity != null)
            {
                tiepDonEntity.CAN_BO_TIEP_DON = tiepDonDto.CanBoTiepDonId;
                // ParseExact with a null provider uses the current culture and throws if
                // NgayTiepDon does not match "dd/MM/yyyy HH:mm". This is the same shape
                // GetThongTinTiepDon produces, so a value read there can be sent back unchanged.
                tiepDonEntity.NGAY_TIEP_DON = DateTime.ParseExact(tiepDonDto.NgayTiepDon, "dd/MM/yyyy HH:mm", null);

                tiepDonBusiness.Save(tiepDonEntity);

                // The update path returns true without changing the entry's TRANG_THAI.
                return true;
            }
            else
            {
                //insert

                Model.TCMR.TIEP_DON entity = new Model.TCMR.TIEP_DON()
                {
                    DOI_TUONG_ID = danhSachTreTiemEntity.DOI_TUONG_ID,
                    CAN_BO_TIEP_DON = tiepDonDto.CanBoTiepDonId,
                    NGAY_TIEP_DON = DateTime.ParseExact(tiepDonDto.NgayTiepDon, "dd/MM/yyyy HH:mm", null),
                    KE_HOACH_TIEM_ID = tiepDonDto.KeHoachTiemId,
                    IS_ACTIVE = 0
                };

                // The status update runs only after this Save. The return value reflects only the
                // rows that update touched, so it is false when the entry is no longer live.
                tiepDonBusiness.Save(entity);

                // cap nhat
                var capNhatQuery = @"update danh_sach_tre_tiem
                                            set trang_thai = :TrangThai,
                                                ngay_sua = sysdate, 
                                                nguoi_sua = :NguoiSua
                                            where 
                                                danh_sach_tre_tiem_id = :DanhSachTreTiemId 
                                                and is_active = 0";
                var parameters = new DynamicParameters();
                parameters.Add("TrangThai", 1);
                parameters.Add("NguoiSua", userId);
                parameters.Add("DanhSachTreTiemId", tiepDonDto.DanhSachTreTiemId);

                var execute = this.Execute(capNhatQuery, parameters, commandType: CommandType.Text);

                return (execute > 0);
            }            
        }

        /// <summary>
        /// The lookup is by TiepDonId with no IS_ACTIVE filter, so a soft-deleted row is found here
        /// and revived by the IS_ACTIVE = 0 below. The method returns the number of entry rows
        /// updated, or throws if the id is unknown.
        /// </summary>
        public int CapNhatThongTinTiepDon(TiepDonDto tiepDonDto, long userId)
        {
            var tiepDonBusiness = this.GetBusiness<TiepDonBusiness>();

            var tiepDonEntity = context.TIEP_DON.FirstOrDefault(x => x.TIEP_DON_ID == tiepDonDto.TiepDonId);

            if(tiepDonEntity != null)
            {
                tiepDonEntity.CAN_BO_TIEP_DON = tiepDonDto.CanBoTiepDonId;
                tiepDonEntity.NGAY_TIEP_DON = DateTime.ParseExact(tiepDonDto.NgayTiepDon, "dd/MM/yyyy HH:mm", null);
                tiepDonEntity.IS_ACTIVE = 0;

                tiepDonBusiness.Save(tiepDonEntity);

                // cap nhat
                var capNhatQuery = @"update danh_sach_tre_tiem
                                            set trang_thai = :TrangThai,
                                                ngay_sua = sysdate, 
                                                nguoi_sua = :NguoiSua
                                            where 
                                                danh_sach_tre_tiem_id = :DanhSachTreTiemId 
                                                and is_active = 0";
                var parameters = new DynamicParameters();
                parameters.Add("TrangThai", 1);
                parameters.Add("NguoiSua", userId);
                parameters.Add("DanhSachTreTiemId", tiepDonDto.DanhSachTreTiemId);

                return this.Execute(capNhatQuery, parameters, commandType: CommandType.Text);
            }
            else
                throw new UserFriendlyException("Thông tin tiếp đón không tồn tại hoặc đã bị xóa");
        }

        /// <summary>
        /// Both changes are made on tracked entities and written together by the single SaveChanges
        /// call. Its result is the number of entries written, which is 2 when both objects changed.
        /// </summary>
        public int XoaThongTinTiepDon(long keHoachTiemId, long danhSachTreTiemId, long userId)
        {
            // 1 is the removed state, in contrast to the live value 0 used in every lookup.
            int deleteFlag = 1;
            var danhSachTreTiem = context.DANH_SACH_TRE_TIEM.FirstOrDefault(x => x.DANH_SACH_TRE_TIEM_ID == danhSachTreTiemId && x.IS_ACTIVE == 0);

            if(danhSachTreTiem != null)
            {
                var tiepDon = context.TIEP_DON.FirstOrDefault(x => x.KE_HOACH_TIEM_ID == keHoachTiemId && x.DOI_TUONG_ID == danhSachTreTiem.DOI_TUONG_ID && x.IS_ACTIVE == 0);

                if(tiepDon != null)
                {
                    tiepDon.IS_ACTIVE = deleteFlag;

                    danhSachTreTiem.TRANG_THAI = 0;
                    danhSachTreTiem.NGAY_SUA = DateTime.Now;
                    danhSachTreTiem.NGUOI_SUA = userId;

                    return context.SaveChanges();
                }                    
            }

            // Reached when either the live entry or its live TIEP_DON row is missing, so deleting
            // twice throws the second time.
            throw new UserFriendlyException("Thông tin tiếp đón không tồn tại hoặc đã bị xóa");
        }
    }
}
