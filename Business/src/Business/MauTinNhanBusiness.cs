/*
 * Keeps five text rows per dai_ly_id in tcmr_mau_tin_nhan, one for each LOAI_TIN_NHAN value from 1
 * to 5, and reads, inserts, edits and soft-deletes them through Dapper on Oracle. Each method
 * opens its own connection from GetDbConnection and closes it before returning, so no connection
 * state is shared between calls. IS_ACTIVE = 0 marks a live row and 1 a deleted one, and every
 * read except CapNhat's updates filters on 0. The read methods join each agent's five texts into
 * one noi_dung string with ';;', ordered by type, while ThemMoi and CapNhat take the five texts as
 * separate fields and HTML-decode them before saving.
 */
using Business.CommonBusiness.DichVuVAS;
using Model.TCMR;
using System.Collections.Concurrent;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Dapper;
using System;
using static Dapper.SqlMapper;
using System.Threading.Tasks;
using Business.DTO;
using System.Web;

namespace Business.Business
{
    /// <summary>
    /// Every method here goes through GetDbConnection and SQL text, not through the entities
    /// context.
    /// </summary>
    public class MauTinNhanBusiness : GenericBussiness<object>
    {
        /// <summary>
        /// Passes a null entities context to the base, since these methods never use one.
        /// </summary>
        public MauTinNhanBusiness() : base((Model.TCMR.Entities)null)
        {
        }

        /// <summary>
        /// Returns one page of agents that have active texts, each with its facility and area names
        /// and its texts joined in noi_dung. It runs a count query and then a page query, and both
        /// wrap the same SELECT, FROM, filters and GROUP BY.
        /// </summary>
        public async Task<PagedList<GetMauTinNhanOutput>> TimKiem(GetMauTinNhanInput input)
        {
            StringBuilder mainQueryBuilder = new StringBuilder();
            // Inner joins keep only texts whose agent and facility rows exist and are active
            // (is_active = 0), and dai_ly_id > 0 leaves out non-positive ids. LEFT JOINs keep
            // facilities with no province, district or commune name.
            mainQueryBuilder.Append(@"
                                FROM
                                    tcmr_mau_tin_nhan tn
                                    JOIN dai_ly dl ON tn.dai_ly_id = dl.dai_ly_id
                                    JOIN cosotiemchung c ON c.coso_id = dl.co_so_id
                                    LEFT JOIN tinh t ON c.tinh_id = t.tinh_id
                                    LEFT JOIN huyen h ON c.huyen_id = h.huyen_id
                                    LEFT JOIN xa x ON c.xa_id = x.xa_id
                                WHERE
                                    c.is_active = 0
                                    AND   dl.is_active = 0
                                    AND   tn.is_active = 0 AND tn.dai_ly_id > 0
                                    ");
            DynamicParameters parameters = new DynamicParameters();
            // Each filter is added only when its input is set, so a null or blank field leaves
            // that column unfiltered, and each SQL line is added together with its matching
            // parameter.
            if (input.LoaiCoSo != null)
            {
                mainQueryBuilder.AppendLine($"AND c.phanloai    = :LoaiCoSo");
                parameters.Add($"LoaiCoSo", input.LoaiCoSo);
            }
            if (input.TinhId != null)
            {
                mainQueryBuilder.AppendLine($" AND c.tinh_id     = :TinhId");
                parameters.Add($"TinhId", input.TinhId);
            }
            if (input.HuyenId != null)
            {
                mainQueryBuilder.AppendLine($" AND c.huyen_id    = :HuyenId");
                parameters.Add($"HuyenId", input.HuyenId);
            }
            if (input.XaId != null)
            {
                mainQueryBuilder.AppendLine($" AND c.xa_id       = :XaId");
                parameters.Add($"XaId", input.XaId);
            }
            // TenCoSo matches anywhere in ten_co_so_en because it is wrapped in %, so "abc"
            // becomes '%abc%'.
            if (!string.IsNullOrWhiteSpace(input.TenCoSo))
            {
                mainQueryBuilder.AppendLine($" AND c.ten_co_so_en LIKE :TenCoSo");
                parameters.Add($"TenCoSo", $"%{input.TenCoSo}%");
            }
            // Grouping by dai_ly_id together with the facility columns gives one output row per
            // group, and LISTAGG then gathers that group's texts.
            mainQueryBuilder.Append(@" GROUP BY
                                    c.tencoso, c.tinh_id, c.huyen_id, c.xa_id,
                                    t.tentinh, h.tenhuyen, x.tenxa, c.phanloai,
                                    tn.dai_ly_id");

            // LISTAGG orders by dai_ly_id and then loai_tin_nhan, so within one agent noi_dung
            // holds the texts in type order 1 to 5, separated by ';;'. ROW_NUMBER is evaluated
            // after GROUP BY, so RowNo numbers the grouped rows by province, district, commune and
            // facility name.
            var query = @"SELECT
                                    c.tencoso AS ten_co_so,
                                    c.tinh_id,
                                    c.huyen_id,
                                    c.xa_id,
                                    t.tentinh AS ten_tinh,
                                    h.tenhuyen AS ten_huyen,
                                    x.tenxa AS ten_xa,
                                    c.phanloai AS loai_co_so,
                                    LISTAGG(tn.noi_dung,
                                    ';;') WITHIN GROUP(
                                    ORDER BY
                                        tn.dai_ly_id,
                                        tn.loai_tin_nhan
                                    ) AS noi_dung,
                                    tn.dai_ly_id,
                                    ROW_NUMBER() OVER(ORDER BY c.tinh_id, c.huyen_id, c.xa_id, c.tencoso) as RowNo ";
            using (var connection = GetDbConnection())
            {
                connection.Open();

                // The count wraps the grouped query, so TotalItem counts groups, not text rows. It
                // runs before FromRn and ToRn are added, and it does not reference them.
                int countTotal = await connection.QueryFirstOrDefaultAsync<int>("SELECT count(*) from ( " + query + " " + mainQueryBuilder.ToString() + ")", parameters);

                // Paging filters on RowNo in an outer query because the numbering has to exist
                // before it can be compared.
                string queryPaging = "SELECT * FROM (" +
                                        query +
                                        mainQueryBuilder.ToString() +
                                    ") WHERE RowNo >= :FromRn AND RowNo <= :ToRn ORDER BY RowNo";

                // The page bounds are inclusive. For example, PageNumber 3 and PageSize 20 give
                // FromRn 41 and ToRn 60. Page 0 or a zero size gives a range that no RowNo falls
                // in.
                parameters.Add("FromRn", (input.PageNumber - 1) * input.PageSize + 1);
                parameters.Add("ToRn", input.PageNumber * input.PageSize);

                // The page query reuses the same parameter object, so it binds the filter values
                // plus FromRn and ToRn.
                var data = await connection.QueryAsync<GetMauTinNhanOutput>(queryPaging, parameters);
                connection.Close();

                return new PagedList<GetMauTinNhanOutput>()
                {
                    PageNumber = input.PageNumber,
                    PageSize = input.PageSize,
                    DataList = data.ToList(),
                    TotalItem = countTotal,
                };
            }
        }
        /// <summary>
        /// lưu ý -- vì htmlediter gửi ở dạng html encode nên cần html.decode
        /// </summary>
        public async Task<int> ThemMoi(GetMauTinNhanOutput mauTinNhanBO)
        {
            // A single INSERT ALL statement adds all five rows for the agent, with type numbers 1
            // to 5, SYSDATE as the creation time and IS_ACTIVE 0. Oracle needs the trailing SELECT
            // FROM dual for this form. No check is made for rows that already exist for the same
            // agent.
            var query = @"insert all
                        into TCMR_MAU_TIN_NHAN(NOI_DUNG,LOAI_TIN_NHAN,NGAY_TAO,NGUOI_TAO,IS_ACTIVE,DAI_LY_ID) values(:noiDungKichHoat, 1, SYSDATE, :nguoiTao1, 0, :daiLyId1)
                        into TCMR_MAU_TIN_NHAN(NOI_DUNG,LOAI_TIN_NHAN,NGAY_TAO,NGUOI_TAO,IS_ACTIVE,DAI_LY_ID) values(:noiDungMoiTiem, 2, SYSDATE, :nguoiTao2, 0, :daiLyId2)
                        into TCMR_MAU_TIN_NHAN(NOI_DUNG,LOAI_TIN_NHAN,NGAY_TAO,NGUOI_TAO,IS_ACTIVE,DAI_LY_ID) values(:noiDungNhacLich, 3, SYSDATE, :nguoiTao3, 0, :daiLyId3)
                        into TCMR_MAU_TIN_NHAN(NOI_DUNG,LOAI_TIN_NHAN,NGAY_TAO,NGUOI_TAO,IS_ACTIVE,DAI_LY_ID) values(:noiDungChuyenLich, 4, SYSDATE, :nguoiTao4, 0, :daiLyId4)
                        into TCMR_MAU_TIN_NHAN(NOI_DUNG,LOAI_TIN_NHAN,NGAY_TAO,NGUOI_TAO,IS_ACTIVE,DAI_LY_ID) values(:noiDungHuyLich, 5, SYSDATE, :nguoiTao5, 0, :daiLyId5)
                        select * from dual";
            
            // Each INTO clause binds its own set of names, so all fifteen parameters must be added
            // even though creator and agent repeat five times. The creator and agent values are
            // the same for all five rows.
            DynamicParameters param = new DynamicParameters();
            param.Add("noiDungKichHoat", HttpUtility.HtmlDecode(mauTinNhanBO.NOI_DUNG_KICH_HOAT)); // lưu ý -- vì htmlediter gửi ở dạng html encode nên cần html.decode
            param.Add("nguoiTao1", mauTinNhanBO.NGUOI_TAO);
            param.Add("daiLyId1", mauTinNhanBO.DAI_LY_ID);
            param.Add("noiDungMoiTiem", HttpUtility.HtmlDecode(mauTinNhanBO.NOI_DUNG_MOI_TIEM));
            param.Add("nguoiTao2", mauTinNhanBO.NGUOI_TAO);
            param.Add("daiLyId2", mauTinNhanBO.DAI_LY_ID);
            param.Add("noiDungNhacLich", HttpUtility.HtmlDecode(mauTinNhanBO.NOI_DUNG_NHAC_LICH));
            param.Add("nguoiTao3", mauTinNhanBO.NGUOI_TAO);
            param.Add("daiLyId3", mauTinNhanBO.DAI_LY_ID);
            param.Add("noiDungChuyenLich", HttpUtility.HtmlDecode(mauTinNhanBO.NOI_DUNG_CHUYEN_LICH));
            param.Add("nguoiTao4", mauTinNhanBO.NGUOI_TAO);
            param.Add("daiLyId4", mauTinNhanBO.DAI_LY_ID);
            param.Add("noiDungHuyLich", HttpUtility.HtmlDecode(mauTinNhanBO.NOI_DUNG_HUY_LICH));
            param.Add("nguoiTao5", mauTinNhanBO.NGUOI_TAO);
            param.Add("daiLyId5", mauTinNhanBO.DAI_LY_ID);

            using (var connection = GetDbConnection())
            {
                connection.Open();
                // On success ExecuteAsync reports the rows inserted, which is 5 for this
                // statement.
                int rowEffect = await connection.ExecuteAsync(query, param);
                connection.Close();
                return rowEffect;
            }
        }
        /// <summary>
        /// Soft-deletes every row of the agent by setting IS_ACTIVE to 1 and recording the editor
        /// and time. The WHERE clause does not check IS_ACTIVE, so rows that are already deleted
        /// get their NGAY_SUA and NGUOI_SUA overwritten and are counted in the result.
        /// </summary>
        public async Task<int> DeleteByDaiLyId(decimal daiLyId, decimal userID)
        {
            var query = @"update TCMR_MAU_TIN_NHAN SET NGAY_SUA = SYSDATE,  NGUOI_SUA = :nguoiSua, IS_ACTIVE = 1
                           where DAI_LY_ID = :daiLyId";
            using (var connection = GetDbConnection())
            {
                connection.Open();
                DynamicParameters param = new DynamicParameters();
                param.Add("nguoiSua", userID);
                param.Add("daiLyId", daiLyId);

                int rowEffect = await connection.ExecuteAsync(query, param);
                connection.Close();
                return rowEffect;
            }
        }
        /// <summary>
        /// hiện giao diện edit
        /// </summary>
        public async Task<GetMauTinNhanOutput> GetByDaiLyId(decimal daiLyId)
        {
            // Reads only the texts table, with no agent or facility joins, so it returns an
            // agent's active texts even when the agent or facility row is inactive.
            var query = new StringBuilder();
            query.Append(@"SELECT
                                    LISTAGG(tn.noi_dung,
                                    ';;') WITHIN GROUP(
                                    ORDER BY
                                        tn.dai_ly_id,
                                        tn.loai_tin_nhan
                                    ) AS noi_dung,
                                    tn.dai_ly_id
                                FROM
                                    tcmr_mau_tin_nhan tn
                                WHERE tn.is_active = 0
                                    ");
            DynamicParameters parameters = new DynamicParameters();
            // The agent filter applies only when daiLyId is -1 or greater. For smaller values
            // every active agent is grouped, and QueryFirstOrDefaultAsync returns whichever group
            // the database yields first.
            if (daiLyId >= -1)
            {
                query.AppendLine("AND tn.dai_ly_id    = :daiLyId");
                parameters.Add("daiLyId", daiLyId);
            }
            query.Append(" GROUP BY tn.dai_ly_id");

            using (var connection = GetDbConnection())
            {
                connection.Open();
                // Returns the type's default when no active row matches.
                var resultItem = await connection.QueryFirstOrDefaultAsync<GetMauTinNhanOutput>(query.ToString(), parameters);
                connection.Close();
                return resultItem;
            }
        }
        /// <summary>
        /// dùng để chỉnh sửa, trong đó mở luôn cả cột thông tin cơ sở dữ liệu để biên tập
        /// </summary>
        public async Task<GetMauTinNhanOutput> GetForEdit(decimal daiLyId)
        {
            // Like the search query, but for a single agent, and it also selects coso_id so the
            // facility can be edited. The inner joins make it return the type's default when the
            // agent or facility is inactive, even if active texts exist.
            var query = new StringBuilder();
            query.Append(@"SELECT c.coso_id as co_so_id,
                                    c.tencoso AS ten_co_so,
                                    c.tinh_id,
                                    c.huyen_id,
                                    c.xa_id,
                                    t.tentinh AS ten_tinh,
                                    h.tenhuyen AS ten_huyen,
                                    x.tenxa AS ten_xa,
                                    c.phanloai AS loai_co_so,
                                    LISTAGG(tn.noi_dung,
                                    ';;') WITHIN GROUP(
                                    ORDER BY
                                        tn.dai_ly_id,
                                        tn.loai_tin_nhan
                                    ) AS noi_dung,
                                    tn.dai_ly_id
                                FROM
                                    tcmr_mau_tin_nhan tn
                                    JOIN dai_ly dl ON tn.dai_ly_id = dl.dai_ly_id
                                    JOIN cosotiemchung c ON c.coso_id = dl.co_so_id
                                    LEFT JOIN tinh t ON c.tinh_id = t.tinh_id
                                    LEFT JOIN huyen h ON c.huyen_id = h.huyen_id
                                    LEFT JOIN xa x ON c.xa_id = x.xa_id
                                WHERE
                                    c.is_active = 0
                                    AND   dl.is_active = 0
                                    AND   tn.is_active = 0
                                    ");
            DynamicParameters parameters = new DynamicParameters();
            // The filter applies only for positive ids. With 0 or a negative id, the first group
            // over all agents is returned.
            if (daiLyId > 0)
            {
                query.AppendLine("AND tn.dai_ly_id    = :daiLyId");
                parameters.Add("daiLyId", daiLyId);
            }
            query.Append(@" GROUP BY c.coso_id,
                                    c.tencoso, c.tinh_id, c.huyen_id, c.xa_id,
                                    t.tentinh, h.tenhuyen, x.tenxa, c.phanloai,
                                    tn.dai_ly_id");

            using (var connection = GetDbConnection())
            {
                connection.Open();
                var item = await connection.QueryFirstOrDefaultAsync<GetMauTinNhanOutput>(query.ToString(), parameters);
                connection.Close();
                return item;
            }
        }
        /// <summary>
        /// Lưu ý -- vì htmlediter gửi ở dạng html encode nên cần html.decode
        /// </summary>
        public async Task<int> CapNhat(GetMauTinNhanOutput mauTinNhanBO)
        {
            // Updates one type at a time. Because IS_ACTIVE is neither checked nor changed, texts
            // that were soft-deleted are updated but stay deleted, and a type with no row gets
            // nothing inserted.
            var sql = @"update TCMR_MAU_TIN_NHAN SET NGAY_SUA = SYSDATE,  NGUOI_SUA = :nguoiSua, NOI_DUNG = :noiDung
                           where LOAI_TIN_NHAN = :loaiTinNhan and DAI_LY_ID = :daiLyId";
            using (var connection = GetDbConnection())
            {
                connection.Open();

                int rowEffect = 0;
                // The loop index is the LOAI_TIN_NHAN value, and each branch picks the field that
                // ThemMoi inserted under that same number. A fresh parameter set is built on each
                // pass so no values carry over between types.
                for (int i = 1; i <= 5; i++)
                {
                    DynamicParameters param = new DynamicParameters();
                    param.Add("nguoiSua", mauTinNhanBO.NGUOI_SUA);
                    if (i == 1)
                    {
                        param.Add("noiDung", HttpUtility.HtmlDecode(mauTinNhanBO.NOI_DUNG_KICH_HOAT)); // lưu ý -- vì htmlediter gửi ở dạng html encode nên cần html.decode
                    }
                    else if (i == 2)
                    {
                        param.Add("noiDung", HttpUtility.HtmlDecode(mauTinNhanBO.NOI_DUNG_MOI_TIEM)); // lưu ý -- vì htmlediter gửi ở dạng html encode nên cần html.decode
                    }
                    else if (i == 3)
                    {
                        param.Add("noiDung", HttpUtility.HtmlDecode(mauTinNhanBO.NOI_DUNG_NHAC_LICH)); // lưu ý -- vì htmlediter gửi ở dạng html encode nên cần html.decode
                    }
                    else if (i == 4)
                    {
                        param.Add("noiDung", HttpUtility.HtmlDecode(mauTinNhanBO.NOI_DUNG_CHUYEN_LICH)); // lưu ý -- vì htmlediter gửi ở dạng html encode nên cần html.decode
                    }
                    else if (i == 5)
                    {
                        param.Add("noiDung", HttpUtility.HtmlDecode(mauTinNhanBO.NOI_DUNG_HUY_LICH)); // lưu ý -- vì htmlediter gửi ở dạng html encode nên cần html.decode
                    }
                    param.Add("loaiTinNhan", i);
                    param.Add("daiLyId", mauTinNhanBO.DAI_LY_ID);
                    // The five counts are added up, so the result is 5 when each type has exactly
                    // one row and 0 when the agent has no rows.
                    rowEffect += await connection.ExecuteAsync(sql, param);
                }
                connection.Close();
                return rowEffect;
            }
        }
        /// <summary>
        /// Returns one active text for a given agent and type, or null when no row matches. A null
        /// daiLyId binds as SQL NULL, and equality with NULL is never true, so that case also
        /// returns null.
        /// </summary>
        public async Task<string> GetNoiDungTheoLoaiTinNhan(decimal? daiLyId, short loaiTinNhan)
        {
            // If more than one active row exists for the same agent and type,
            // QueryFirstOrDefaultAsync returns only the first one.
            var sql = @"SELECT tn.noi_dung FROM tcmr_mau_tin_nhan tn WHERE tn.is_active = 0 AND tn.dai_ly_id = :daiLyId and tn.LOAI_TIN_NHAN = :loaiTinNhan";
            DynamicParameters param = new DynamicParameters();
            param.Add("daiLyId", daiLyId);
            param.Add("loaiTinNhan", loaiTinNhan);

            using (var connection = GetDbConnection())
            {
                connection.Open();
                string item = await connection.QueryFirstOrDefaultAsync<string>(sql, param);
                connection.Close();
                return item;
            }
        }            
    }
}
