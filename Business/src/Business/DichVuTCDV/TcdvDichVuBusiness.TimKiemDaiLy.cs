/*
 * Reads agency, balance and software-package data with Dapper over Oracle-style SQL that uses
 * :name parameters, and each method opens its own connection from GetDbConnection. TimKiem builds
 * a filtered, paged agency query and a separate count query side by side, adding each optional
 * filter to both. LaySoDuTaiKhoan and LayDichVuDangKyId each return one scalar value for an
 * agency. GetDichVu_CauHinh_PM and GetDichVuPMNotInCauHinh list software packages: the first by
 * the locality configuration that applies to a facility, the second by the scale of the facility's
 * agency plus optional id and code filters.
 */
using Business.CommonBusiness.DichVuTCDV;
using Business.DTO;
using Dapper;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Business.Business.DichVuTCDV
{
    public partial class TcdvDichVuBusiness : GenericBussiness<object>
    {
        /// <summary>
        /// Returns one page of matching agencies plus the unpaged total: the row query is wrapped
        /// in a RowNo range filter, while the count query runs without paging.
        /// </summary>
        public async Task<PagedList<GetTcdvDaiLyOutput>> TimKiem(GetTcdvDaiLyInput input)
        {
            // AppSettings gives null for a missing TCDV_SERVER key, so ToString then throws before
            // any query runs.
            var tcdvServerAddress = ConfigurationManager.AppSettings["TCDV_SERVER"].ToString();
            var queryBuilder = new StringBuilder();
            queryBuilder.Append(@"SELECT c.tencoso AS ten_co_so,
                                        c.tinh_id,
                                        c.huyen_id,
                                        c.xa_id,
                                        t.tentinh  AS ten_tinh,
                                        h.tenhuyen AS ten_huyen,
                                        x.tenxa    AS ten_xa,
                                        c.phanloai AS loai_co_so,
                                        dl.dai_ly_id,
                                        dl.ma_dai_ly,
                                        dl.so_dien_thoai,
                                        dl.trang_thai,
                                        dl.ma_cong_tac_vien,
                                        dl.so_du_tai_khoan, dl.so_du_tai_khoan_vtpay,
                                        ('https://'
                                        || dl.LINK_TRUY_CAP
                                        || '.'
                                        || :tcdvServerAddress) AS LINK_TRUY_CAP,
                                        nd.TENDANGNHAP,
                                        dl.TK_QUAN_TRI,
                                        ROW_NUMBER() OVER(ORDER BY c.tinh_id, c.huyen_id, c.xa_id, c.tencoso) AS RowNo,
                                        dvpm.TEN_DICH_VU,
                                        dvpm.TCDV_DICH_VU_PHAN_MEM_ID,
                                        tbpm.HAN_SU_DUNG, 
                                        dl.DONG_BO_BCCS, 
                                        dvpm.LOAI_DICH_VU
                                    FROM cosotiemchung c
                                    JOIN TCDV_DAI_LY dl
                                    ON c.coso_id = dl.co_so_id
                                    JOIN DM_NGUOIDUNG nd
                                    ON c.COSO_ID = nd.COSO_ID
                                    LEFT JOIN tinh t
                                    ON c.tinh_id = t.tinh_id
                                    LEFT JOIN huyen h
                                    ON c.huyen_id = h.huyen_id
                                    LEFT JOIN xa x
                                    ON c.xa_id = x.xa_id
                                    LEFT JOIN TCDV_THUE_BAO_PHAN_MEM tbpm
                                    ON (dl.dai_ly_id   = tbpm.dai_ly_id
                                    AND tbpm.is_active = 0)
                                    LEFT JOIN TCDV_DICH_VU_PHAN_MEM dvpm
                                    ON tbpm.tcdv_dich_vu_phan_mem_id = dvpm.tcdv_dich_vu_phan_mem_id
                                    WHERE c.is_active                = 0
                                    AND dl.is_active                 = 0
                                    AND nd.is_active                 = 0");
            // The count query has its own joins and its own parameter set, so it never takes
            // tcdvServerAddress, FromRn or ToRn.
            var countQueryBuilder = new StringBuilder();
            countQueryBuilder.Append(@"SELECT COUNT(*)
                                    FROM cosotiemchung c
                                    JOIN tcdv_dai_ly dl
                                    ON c.coso_id      = dl.co_so_id
                                    JOIN DM_NGUOIDUNG nd
                                    ON c.COSO_ID = nd.COSO_ID
                                    WHERE c.is_active = 0
                                    AND nd.is_active  = 0
                                    AND dl.is_active  = 0 ");
            // Two parameter bags are kept because the row query also needs the server address and
            // the RowNo bounds.
            var parameters = new DynamicParameters();
            var countParameters = new DynamicParameters();
            parameters.Add("tcdvServerAddress", tcdvServerAddress);
            // Each optional filter is added only when its input value is non-null, and it is
            // always added to both queries so that the WHERE clauses stay matched.
            if (input.LoaiCoSo != null)
            {
                queryBuilder.AppendLine("AND c.phanloai    = :LoaiCoSo");
                countQueryBuilder.AppendLine("AND c.phanloai    = :LoaiCoSo");
                parameters.Add("LoaiCoSo", input.LoaiCoSo);
                countParameters.Add("LoaiCoSo", input.LoaiCoSo);
            }

            if (input.TinhId != null)
            {
                queryBuilder.AppendLine(" AND c.tinh_id     = :TinhId");
                countQueryBuilder.AppendLine(" AND c.tinh_id     = :TinhId");
                parameters.Add("TinhId", input.TinhId);
                countParameters.Add("TinhId", input.TinhId);
            }

            if (input.HuyenId != null)
            {
                queryBuilder.AppendLine(" AND c.huyen_id    = :HuyenId");
                countQueryBuilder.AppendLine(" AND c.huyen_id    = :HuyenId");
                parameters.Add("HuyenId", input.HuyenId);
                countParameters.Add("HuyenId", input.HuyenId);
            }

            if (input.XaId != null)
            {
                queryBuilder.AppendLine(" AND c.xa_id       = :XaId");
                countQueryBuilder.AppendLine(" AND c.xa_id       = :XaId");
                parameters.Add("XaId", input.XaId);
                countParameters.Add("XaId", input.XaId);
            }

            // One search text is checked against login name, collaborator code and facility name
            // with OR. Blank or whitespace-only text adds no filter.
            if (!string.IsNullOrWhiteSpace(input.TaiKhoan_MaCongTacVien_TenKhachHang))
            {
                queryBuilder.AppendLine(" AND ( UPPER(nd.TENDANGNHAP) LIKE :TaiKhoan_DNTCQG OR UPPER(dl.ma_cong_tac_vien) LIKE :MaCTV OR UPPER(c.tencoso) LIKE :TenCS ) ");
                countQueryBuilder.AppendLine(" AND ( UPPER(nd.TENDANGNHAP) LIKE :TaiKhoan_DNTCQG OR UPPER(dl.ma_cong_tac_vien) LIKE :MaCTV OR UPPER(c.tencoso) LIKE :TenCS ) ");
                // The text is upper-cased, trimmed and wrapped in %, so " abc " becomes "%ABC%".
                // Any % or _ typed by the user also act as LIKE wildcards.
                parameters.Add("TaiKhoan_DNTCQG", String.Format("%{0}%", input.TaiKhoan_MaCongTacVien_TenKhachHang.ToUpper().Trim()));
                countParameters.Add("TaiKhoan_DNTCQG", String.Format("%{0}%", input.TaiKhoan_MaCongTacVien_TenKhachHang.ToUpper().Trim()));
                parameters.Add("MaCTV", String.Format("%{0}%", input.TaiKhoan_MaCongTacVien_TenKhachHang.ToUpper().Trim()));
                countParameters.Add("MaCTV", String.Format("%{0}%", input.TaiKhoan_MaCongTacVien_TenKhachHang.ToUpper().Trim()));
                parameters.Add("TenCS", String.Format("%{0}%", input.TaiKhoan_MaCongTacVien_TenKhachHang.ToUpper().Trim()));
                countParameters.Add("TenCS", String.Format("%{0}%", input.TaiKhoan_MaCongTacVien_TenKhachHang.ToUpper().Trim()));
            }

            if (input.TrangThai != null)
            {
                queryBuilder.AppendLine(" AND dl.trang_thai = :TrangThai");
                countQueryBuilder.AppendLine(" AND dl.trang_thai = :TrangThai");
                parameters.Add("TrangThai", input.TrangThai);
                countParameters.Add("TrangThai", input.TrangThai);
            }

            // The filters are appended inside the subquery, so they apply before the outer RowNo
            // range is taken.
            var sqlQuery = "SELECT * FROM (" + queryBuilder.ToString()
                + ") WHERE RowNo >= :FromRn AND RowNo <= :ToRn ORDER BY RowNo";
            // For PageNumber 3 and PageSize 20, FromRn is 41 and ToRn is 60. PageNumber 0 or below
            // gives a range at or below zero, which matches no rows.
            parameters.Add("FromRn", (input.PageNumber - 1) * input.PageSize + 1);
            parameters.Add("ToRn", input.PageNumber * input.PageSize);
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();
                var dataList = await connection.QueryAsync<GetTcdvDaiLyOutput>(sqlQuery, parameters);
                // Both queries run one after the other on the same open connection. COUNT(*)
                // always returns a row, so TotalItem is 0 when nothing matches.
                var totalItem = await connection.QueryFirstOrDefaultAsync<int>(countQueryBuilder.ToString(), countParameters);
                connection.Close();
                return new PagedList<GetTcdvDaiLyOutput>()
                {
                    PageNumber = input.PageNumber,
                    PageSize = input.PageSize,
                    DataList = dataList.ToList(),
                    TotalItem = totalItem
                };
            }
        }

        /// <summary>
        /// Returns one balance column of a single agency row. The LoaiVi argument chooses the
        /// column.
        /// </summary>
        public decimal LaySoDuTaiKhoan(decimal? daiLyId, int? LoaiVi = 1)
        {
            using (IDbConnection connection = GetDbConnection())
            {
                var query = "";
                // Only 2 selects the VTPAY balance. The default 1, null and any other value select
                // SO_DU_TAI_KHOAN.
                if (LoaiVi == 2)
                {
                    query = " select SO_DU_TAI_KHOAN_VTPAY from TCDV_DAI_LY where DAI_LY_ID = :daiLyId";
                }
                else
                {
                    query = " select SO_DU_TAI_KHOAN from TCDV_DAI_LY where DAI_LY_ID = :daiLyId";
                }
                var parameters = new DynamicParameters();
                parameters.Add("daiLyId", daiLyId);
                // QueryFirst throws when no row matches, for example for an unknown id or a null
                // daiLyId, because = NULL matches nothing in SQL.
                return connection.QueryFirst<decimal>(query, parameters);
            }
        }

        /// <summary>
        /// Looks up the id of an active service registration by subject code, notification phone
        /// number, service id and agency id. All four must match.
        /// </summary>
        public decimal LayDichVuDangKyId(decimal userId, string maDoiTuong, string soDienThoai, decimal DichVuId, decimal? DaiLyId)
        {
            using (IDbConnection connection = GetDbConnection())
            {
                var query = @"SELECT DICH_VU_DANG_KY_ID FROM TCDV_DICH_VU_DANG_KY
                                                    WHERE IS_ACTIVE         = 0
                                                    AND MA_DOI_TUONG        = :MaDoiTuong
                                                    AND DIEN_THOAI_NHAN_TIN = :SoDienThoai
                                                    AND DICH_VU_ID          = :DichVuId
                                                    AND DAI_LY_ID           = :DaiLyId";
                var parameters = new DynamicParameters();
                parameters.Add("NguoiSua", userId);
                parameters.Add("MaDoiTuong", maDoiTuong);
                parameters.Add("SoDienThoai", soDienThoai);
                parameters.Add("DichVuId", DichVuId);
                parameters.Add("DaiLyId", DaiLyId);
                // QueryFirst throws when no registration matches, and it returns the first row
                // when several match. A null DaiLyId never matches.
                return connection.QueryFirst<decimal>(query, parameters);
            }
        }

        /// <summary>
        /// Lấy danh sách gói phần mềm cơ sở được phép sử dụng
        /// </summary>
        public List<TcdvDichVu_PM_BO> GetDichVu_CauHinh_PM(decimal co_so_id)
        {
            // The IN subquery picks one locality key for the facility. NVL2 gives COSO_ID when
            // XA_ID is set and HUYEN_ID otherwise, and NVL falls back to TINH_ID when that result
            // is null. So a facility with no commune but with a district is matched by district
            // id, and one with neither is matched by province id. An inactive or unknown facility
            // yields no key and no packages.
            var query = @"SELECT dv.TCDV_DICH_VU_PHAN_MEM_ID AS DICH_VU_ID,
                                  dv.MA_DICH_VU,
                                  dv.TEN_DICH_VU,
                                  dv.THOI_GIAN_SU_DUNG,
                                  dv.DON_VI_THOI_GIAN AS DON_VI_THOI_GIAN_SU_DUNG,
                                  dv.PHI_DICH_VU,
                                  dv.LOAI_DICH_VU,
                                  qm.TCDV_QUY_MO_PHAN_MEM_ID,
                                  qm.SO_MUI_TIEM_TOI_DA
                                FROM TCDV_CH_DV_PHAN_MEM ch
                                JOIN TCDV_DICH_VU_PHAN_MEM dv
                                ON ch.DICH_VU_PHAN_MEM_ID = dv.TCDV_DICH_VU_PHAN_MEM_ID
                                JOIN TCDV_QUY_MO_PHAN_MEM qm
                                ON dv.TCDV_QUY_MO_PHAN_MEM_ID = qm.TCDV_QUY_MO_PHAN_MEM_ID
                                WHERE dv.IS_ACTIVE            = 0
                                AND ch.DIA_PHUONG_ID         IN
                                  (SELECT NVL(NVL2(cs.XA_ID,cs.COSO_ID,cs.HUYEN_ID),cs.TINH_ID)
                                  FROM COSOTIEMCHUNG cs
                                  WHERE cs.COSO_ID = :P_CO_SO_ID
                                  AND cs.IS_ACTIVE = 0
                                  )";
            var parameters = new DynamicParameters();
            parameters.Add("P_CO_SO_ID", co_so_id);

            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();
                // buffered: true reads the whole result before the connection is closed. An empty
                // list is returned when nothing matches.
                var data = connection.Query<TcdvDichVu_PM_BO>(query, parameters, buffered: true).ToList();
                connection.Close();
                return data;
            }
        }

        /// <summary>
        /// Lấy danh sách gói phần mềm được phép sử dụng
        /// </summary>
        public List<TcdvDichVu_PM_BO> GetDichVuPMNotInCauHinh(decimal coSoId, string maDichvu, decimal[] dsGoiCuocCauHinhIds)
        {
            // Lists active packages of LOAI_DICH_VU 1, except the two listed codes, whose
            // SO_MUI_TIEM_TOI_DA is at least that of the facility's active agency scale. The
            // scalar subquery expects at most one active agency for the facility. When there is
            // none, the >= comparison is against null and no rows are returned.
            var query = @"SELECT dv.TCDV_DICH_VU_PHAN_MEM_ID AS DICH_VU_ID,
                                  dv.MA_DICH_VU,
                                  dv.TEN_DICH_VU,
                                  dv.THOI_GIAN_SU_DUNG,
                                  dv.DON_VI_THOI_GIAN AS DON_VI_THOI_GIAN_SU_DUNG,
                                  dv.PHI_DICH_VU,
                                  dv.LOAI_DICH_VU AS LOAI_DICH_VU,
                                  dv.MO_TA,
                                  qm.TCDV_QUY_MO_PHAN_MEM_ID,
                                  qm.SO_MUI_TIEM_TOI_DA
                                FROM TCDV_DICH_VU_PHAN_MEM dv
                                JOIN TCDV_QUY_MO_PHAN_MEM qm
                                ON dv.TCDV_QUY_MO_PHAN_MEM_ID = qm.TCDV_QUY_MO_PHAN_MEM_ID
                                WHERE dv.IS_ACTIVE            = 0
                                AND dv.LOAI_DICH_VU           = 1
                                AND dv.MA_DICH_VU not in ('GC_DNI_6000M_6', 'GC_DNI_6000M_12')
                                AND qm.SO_MUI_TIEM_TOI_DA    >=
                                  (SELECT qm1.SO_MUI_TIEM_TOI_DA
                                  FROM TCDV_DAI_LY dl
                                  JOIN TCDV_QUY_MO_PHAN_MEM qm1
                                  ON dl.TCDV_QUY_MO_PHAN_MEM_ID = qm1.TCDV_QUY_MO_PHAN_MEM_ID
                                  WHERE dl.CO_SO_ID             = :CoSoId
                                  AND dl.IS_ACTIVE              = 0
                                  )";
            var parameters = new DynamicParameters();
            parameters.Add("CoSoId", coSoId);

            // Only null skips the id filter. An empty array still adds the IN clause, and Dapper
            // expands the array into the list.
            if (dsGoiCuocCauHinhIds != null)
            {
                query = query + " and dv.TCDV_DICH_VU_PHAN_MEM_ID IN :DsGoiCuocCauHinhIds";
                parameters.Add("DsGoiCuocCauHinhIds", dsGoiCuocCauHinhIds);
            }

            // The code filter is an exact match, unlike the LIKE search in TimKiem, and it is
            // skipped for null or blank input.
            if (!string.IsNullOrWhiteSpace(maDichvu))
            {
                query = query + " and dv.MA_DICH_VU = :MaDichVu";
                parameters.Add("MaDichVu", maDichvu);
            }
            // ORDER BY is appended last, after all optional filters, so that the SQL stays valid.
            // Packages come back cheapest first.
            query = query + " ORDER by dv.PHI_DICH_VU ";
           

            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();
                var data = connection.Query<TcdvDichVu_PM_BO>(query, parameters, buffered: true).ToList();
                connection.Close();
                return data;
            }
        }
    }
}
