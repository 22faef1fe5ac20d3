/*
 * Pages through the notifications addressed to one receiving facility and changes their status.
 * The search runs a paged SQL query through Dapper, then a separate count query with the same
 * filter to fill the paging totals. The status updates do no work here and pass their arguments to
 * ThongBaoBusiness, obtained through GetBusiness.
 */
using Business.CommonBusiness.NiisBO;
using Business.DTO;
using Dapper;
using DAL.Repository;
using Model.TCMR;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace Business.Business.NiisBusiness
{
    public class NiisThongBaoBusiness : GenericBussiness<THONG_BAO>
    {
        public NiisThongBaoBusiness(Model.TCMR.Entities context = null) : base(context)
        {
            if (context == null)
            {
                context = new Entities();
            }
            repository = new GenericRepository<THONG_BAO>();
        }

        public async Task<PagedList<ThongBaoDto>> TimKiemThongBao(
            TimKiemThongBaoInput input,
            int coSoId)
        {
            var parameters = new DynamicParameters();
            // Inner joins drop any notification whose sender or receiver has no matching
            // cosotiemchung row. Only rows with is_active = 0 on the notification and on both
            // facilities are kept. A null trang_thai is read as 0. Sorting by send time, newest
            // first, with the id as tie-break keeps the order of pages stable when send times are
            // equal.
            var selectSql = $@"SELECT
                            tb.thong_bao_id,
                            tb.loai_thong_bao,
                            tb.tieu_de,
                            tb.noi_dung,
                            tb.nguoi_tao,
                            tb.thoi_gian_gui,
                            nvl(tb.trang_thai, 0) trang_thai,
                            tb.action_url,
                            tb.co_so_nhan as co_so_nhan_id, 
                            tb.co_so_gui as co_so_gui_id, 
                            csn.tencoso as ten_co_so_nhan,
                            csg.tencoso as ten_co_so_gui
                        FROM
                            thong_bao       tb
                            JOIN cosotiemchung   csn ON tb.co_so_nhan = csn.coso_id
                            JOIN cosotiemchung   csg ON tb.co_so_gui = csg.coso_id
                        WHERE
                            tb.is_active = 0
                            AND csn.is_active = 0
                            AND csg.is_active = 0
                            AND tb.co_so_nhan = :cosoid
                        ORDER BY
                            tb.thoi_gian_gui DESC, tb.thong_bao_id
                        OFFSET :skipcount ROWS FETCH NEXT :maxresultcount ROWS ONLY";
            parameters.Add("cosoid", coSoId);
            // PageNumber is treated as 1-based. For example, page 3 with size 20 skips 40 rows and
            // fetches rows 41 to 60.
            parameters.Add("skipcount", (input.PageNumber - 1) * input.PageSize);
            parameters.Add("maxresultcount", input.PageSize);
            var selectResult = await QueryAsync<ThongBaoDto>(selectSql, parameters,
                commandType: CommandType.Text);
            var items = selectResult.ToList();
            // This repeats the joins and WHERE of the select without ordering or paging, so
            // TotalItem counts the same filtered set. Any change to one filter must be made in
            // both queries.
            var countSql = $@"SELECT
                            COUNT(1)
                        FROM
                            thong_bao       tb
                            JOIN cosotiemchung   csn ON tb.co_so_nhan = csn.coso_id
                            JOIN cosotiemchung   csg ON tb.co_so_gui = csg.coso_id
                        WHERE
                            tb.is_active = 0
                            AND csn.is_active = 0
                            AND csg.is_active = 0
                            AND tb.co_so_nhan = :cosoid";
            var totalParameter = new DynamicParameters();
            totalParameter.Add("cosoid", coSoId);
            var totals = await QueryAsync<int>(countSql, totalParameter,
                commandType: CommandType.Text);
            // COUNT without GROUP BY returns one row, so First gets a value even when nothing
            // matches, giving a total of 0.
            var total = totals.First();
            var pagedData = new PagedList<ThongBaoDto>()
            {
                TotalItem = total,
                PageSize = input.PageSize,
                PageNumber = input.PageNumber,
                DataList = items
            };
            return pagedData;
        }

        /// <summary>
        /// Copies the single id and the new status from the input into ThongBaoBusiness, which does
        /// the update.
        /// </summary>
        public async Task CapNhatTrangThai(CapNhatThongBaoInput input)
        {
            await GetBusiness<ThongBaoBusiness>().CapNhatTrangThaiThongBao(input.ThongBaoId, input.TrangThai);
        }

        public async Task CapNhatTrangThaiToanBo(long coSoId, short trangThai)
        {
            await GetBusiness<ThongBaoBusiness>().CapNhatTrangThaiToanBo(coSoId, trangThai);
        }

        public async Task CapNhatTrangThaiNhieuThongBao(CapNhatNhieuThongBaoInput input)
        {
            // Passes the whole id collection in one call, using the overload that takes many ids.
            await GetBusiness<ThongBaoBusiness>().CapNhatTrangThaiThongBao(input.ThongBaoIds, input.TrangThai);
        }
    }
}
