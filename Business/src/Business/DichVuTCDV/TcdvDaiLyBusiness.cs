using System.Linq;
using System.Threading.Tasks;
using Business.CommonBusiness.DichVuTCDV;
using Model.TCMR;

namespace Business.Business.DichVuTCDV
{
    /// <summary>
    /// Agents (TCDV_DAI_LY) of the facilities and the documents attached to them.
    /// </summary>
    public class TcdvDaiLyBusiness : GenericBussiness<TCDV_DAI_LY>
    {
        public TcdvDaiLyBusiness(Entities context = null) : base(context)
        {
        }

        /// <summary>
        /// The active agent of a facility, or null; with several, the first row returned wins.
        /// </summary>
        public TcdvDaiLyBO GetDaiLyByCoSoId(decimal coSoId)
        {
            string sql = @"SELECT DAI_LY_ID   AS DaiLyId,
                                    CO_SO_ID         AS CoSoId,
                                    MA_DAI_LY        AS MaDaiLy,
                                    SO_DIEN_THOAI    AS SoDienThoai,
                                    TRANG_THAI       AS TrangThai,
                                    MA_CONG_TAC_VIEN AS MaCongTacVien,
                                    SO_DU_TAI_KHOAN  AS SoDuTaiKhoan
                                FROM TCDV_DAI_LY
                                WHERE CO_SO_ID = :CoSoId
                                AND IS_ACTIVE  = 0 ";
            return Query<TcdvDaiLyBO>(sql, new { CoSoId = coSoId }).FirstOrDefault();
        }

        /// <summary>
        /// Where an active attached document is stored and its original name; null when the id is
        /// unknown.
        /// </summary>
        public async Task<GET_TAI_LIEU> GetDuongDanTaiLieuDinhKemById(decimal id)
        {
            string sql = @"SELECT tl.DUONG_DAN, tl.TEN_TAI_LIEU_GOC, dk.LOAI_TAI_LIEU
                                FROM TAI_LIEU_DINH_KEM tl
                                LEFT JOIN TCDV_DL_TL_DINH_KEM dk ON dk.TAI_LIEU_DINH_KEM_ID = tl.ID AND dk.IS_ACTIVE = 0
                                WHERE tl.ID = :Id
                                AND tl.IS_ACTIVE = 0";
            return (await QueryAsync<GET_TAI_LIEU>(sql, new { Id = id })).FirstOrDefault();
        }
    }
}
