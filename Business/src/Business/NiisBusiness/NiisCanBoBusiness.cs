/*
 * Lists the staff of one facility by querying can_bo asynchronously through the inherited
 * QueryAsync, with position and qualification names looked up by left joins.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Business.CommonBusiness.NiisBO;
using Model.TCMR;

namespace Business.Business.NiisBusiness
{
    public class NiisCanBoBusiness : GenericBussiness<object>
    {
        /// <summary>
        /// Danh sách cán bộ
        /// </summary>
        /// <param name="CO_SO_ID"></param>
        /// <returns></returns>
        public async Task<IEnumerable<CanBoBO>> DanhSachCanBo(decimal CO_SO_ID)
        {
            // The is_active = 0 tests on chuc_vu and trinh_do_chuyen_mon sit in the ON clauses
            // rather than the WHERE clause. A staff row whose lookup has no match therefore still
            // appears, with a null ten_chuc_vu or ten_trinh_do. Only the can_bo rows themselves
            // are filtered, by facility id and is_active = 0.
            string query = $@"
                    SELECT
                        cb.can_bo_id,
                        cb.ten_can_bo               AS ho_ten,
                        cb.trinh_do_chuyen_mon_id   AS trinh_do,
                        ttcm.ten_trinh_do,
                        cb.chuc_vu,
                        cv.ten_chuc_vu,
                        cb.ghi_chu
                    FROM
                        can_bo                cb
                        LEFT JOIN chuc_vu               cv ON cb.chuc_vu = cv.chuc_vu_id
                                                AND cv.is_active = 0
                        LEFT JOIN trinh_do_chuyen_mon   ttcm ON cb.trinh_do_chuyen_mon_id = ttcm.trinh_do_chuyen_mon_id
                                                              AND ttcm.is_active = 0
                    WHERE
                        co_so_id = :co_so_id AND cb.is_active = 0";

            // The anonymous object's co_so_id property binds to the :co_so_id placeholder.
            // ConfigureAwait(false) lets the continuation run without the caller's synchronization
            // context.
            return await QueryAsync<CanBoBO>(query,
                new
                {
                    co_so_id = CO_SO_ID
                }).ConfigureAwait(false);
        }
    }
}
