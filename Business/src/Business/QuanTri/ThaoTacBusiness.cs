/*
 * Writes the operation rows in DM_THAOTAC that belong to a function: one insert per operation,
 * deletion of a chosen set of ids, and deletion of every operation of one function.
 * ChucNangBusiness.Delete calls that last one after it removes the function. Each method returns
 * the affected row count from the inherited Execute.
 */
using Model.TCMR;
using DAL.Repository;
using Business.CommonBusiness.QuanTri;

namespace Business.Business.QuanTri
{
    public class ThaoTacBusiness : GenericBussiness<Model.TCMR.DM_THAOTAC>
    {
        /// <summary>
        /// The context goes to the base, while the repository is created without it.
        /// </summary>
        public ThaoTacBusiness(Model.TCMR.Entities context = null) : base (context)
        {
            repository = new GenericRepository<DM_THAOTAC>();
        }

        /// <summary>
        /// The Url parameter fills both THAOTAC and MENU_LINK, so the two columns always get the
        /// same value. NGUOITAO comes from userId rather than the DTO, and NGAYTAO comes from
        /// SYSDATE.
        /// </summary>
        public int Create(ThaoTacDto input, decimal userId)
        {
            string query = @"INSERT INTO DM_THAOTAC (THAOTAC,
                                                    TEN_THAOTAC,
                                                    TRANGTHAI,
                                                    NGAYTAO,
                                                    DM_CHUCNANG_ID,
                                                    NGUOITAO,
                                                    MENU_LINK,
                                                    TT_HIENTHI,
                                                    IS_MENU)
                                    VALUES ( :Url,
                                            :TenThaoTac,
                                            :TrangThai,
                                            SYSDATE,
                                            :ChucNangId,
                                            :UserId,
                                            :Url,
                                            :ThuTuHienThi,
                                            :IsMenu)";

            return Execute(query, new {
                TenThaoTac = input.TenThaoTac,
                Url = input.Url,
                TrangThai = input.TrangThai,
                ChucNangId = input.ChucNangId,
                UserId = userId,
                ThuTuHienThi = input.ThuTuHienThi,
                IsMenu = input.IsMenu
            });
        }

        /// <summary>
        /// All ids travel in one parameter that the IN clause consumes.
        /// </summary>
        public int Delete(int[] ThaoTacIds)
        {
            string query = @"DELETE FROM DM_THAOTAC WHERE DM_THAOTAC_ID IN :ThaoTacIds";

            return Execute(query, new { ThaoTacIds = ThaoTacIds });
        }

        /// <summary>
        /// Removes every operation of the function, whatever its state or menu flag, and returns 0
        /// when it had none.
        /// </summary>
        public int DeleteByChucNangId(int chucNangId)
        {
            string query = @"DELETE FROM DM_THAOTAC WHERE DM_CHUCNANG_ID = :ChucNangId";

            var affectedRows = Execute(query, new { ChucNangId = chucNangId });

            return affectedRows;
        }
    }
}
