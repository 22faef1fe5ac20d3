/*
 * Counts rows in TCDV_DICH_VU_DANG_KY with IS_ACTIVE = 0 that match an object code, a notification
 * phone number, a service and an agent. The agent is looked up from the facility id and the
 * service from its code, and their ids go into the query.
 */
using Business.CommonBusiness;
using Business.CommonBusiness.DichVuTCDV;
using Dapper;
using System;

namespace Business.Business.DichVuTCDV
{
    public partial class TcdvDichVuBusiness : GenericBussiness<Object>
    {
        public int KiemTraSoBanGhiTrongTCDV_DangKy(decimal coSoId, string maDichVu, string maDoiTuong, string soDienThoai)
        {
            // Lấy_daiLyId
            TcdvDaiLyBO daiLy = this.GetDaiLyByCoSoId(coSoId);
            // With no agent for the facility, an ArgumentException is thrown before any connection
            // is opened.
            if (daiLy == null)
            {
                throw new ArgumentException("Cơ sở tiêm chủng chưa được kích hoạt tính năng đại lý");
            }

            // Lấy_dichVuId
            TcdvDichVuBO dichVu = this.GetDichVu(maDichVu);

            // String_sql
            String sql = @" SELECT COUNT(*) FROM TCDV_DICH_VU_DANG_KY where IS_ACTIVE = 0 
                                                    AND MA_DOI_TUONG        = :MaDoiTuong
                                                    AND DIEN_THOAI_NHAN_TIN = :SoDienThoai
                                                    AND DICH_VU_ID          = :DichVuId
                                                    AND DAI_LY_ID           = :DaiLyId";

            // DynamicParameters_param
            DynamicParameters parameter = new DynamicParameters();
            // Parameter names must match the colon-prefixed placeholders in the SQL.
            parameter.Add("MaDoiTuong", maDoiTuong);
            parameter.Add("SoDienThoai", soDienThoai);
            parameter.Add("DichVuId", dichVu.DichVuId);
            parameter.Add("DaiLyId", daiLy.DaiLyId);

            using (var cnn = this.GetDbConnection())
            {
                cnn.Open();
                // COUNT(*) returns a single row, so the scalar read yields 0 when nothing matches.
                int dbCount = cnn.QueryFirstOrDefault<int>(sql, parameter);
                cnn.Close();
                return dbCount;
            }
        }
    }
}
