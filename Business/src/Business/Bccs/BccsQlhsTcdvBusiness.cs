/*
 * Builds a customer profile for a login name. One joined query returns the agent's basic data,
 * representative, papers and subscription as flat columns. GetHoSoKhachHang copies those columns
 * into nested objects: basic info, a document list, the representative and the subscription. It
 * then calls GetDsHoSoDinhKem with the agent id, which runs on its own connection, and labels each
 * attached file by its type code. Rows are read only where their is_active column is 0.
 */
using Business.CommonBusiness.Bccs;
using Business.DTO;
using Dapper;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Business.Business.Bccs
{
    public class BccsQlhsTcdvBusiness : GenericBussiness<object>
    {
        /// <summary>
        /// Returns null when no row matches tk_tcqg, and then skips all nesting and the attachment
        /// lookup. The query has no ORDER BY, so when several rows match, QueryFirstOrDefaultAsync
        /// keeps whichever comes back first. Several rows can match, for instance, when one agent
        /// has several subscription rows.
        /// </summary>
        public async Task<QlhsTcdvKhachHangBO> GetHoSoKhachHang(string tk_tcqg)
        {
            #region sql lay ho so khach hang

            // Date columns are turned into dd/mm/yyyy strings in SQL, so the result object
            // receives text, not dates. The subscription, service and registration tables are
            // left-joined with their is_active tests inside the ON clauses. An agent without them
            // therefore still yields a row, with those columns null, instead of being dropped.
            string sql = @"SELECT c.tencoso          AS TenKhachHang,
                                dl.dai_ly_id            AS MaKhachHang,
                                c.diachi                AS DiaChi,
                                c.dienthoai             AS DienThoaiLienHe,
                                c.email                 AS Email,
                                t.tinh_id               AS MaTinh,
                                t.tentinh               AS TenTinh,
                                h.huyen_id              AS MaHuyen,
                                h.tenhuyen              AS TenHuyen,
                                x.xa_id                 AS MaXa,
                                x.tenxa                 AS TenXa,
                                dl.ndd_ho_ten           AS NddHoTen,
                                dl.ndd_chuc_vu          AS NddChucVu,
                                dl.ndd_so_cmnd          AS NddCMT,
                                dm.tendangnhap          AS TaiKhoanTcqg,
                                dl.giay_phep_kinh_doanh AS GPKD,
                                dl.ma_so_thue           AS MST,
                                to_char(dkpm.ngay_tao, 'dd/mm/yyyy')           AS NgayBatDau,
                                to_char(tbpm.han_su_dung, 'dd/mm/yyyy')        AS NgayKetThuc,
                                dvpm.ma_dich_vu         AS MaGoiCuoc,
                                dvpm.ten_dich_vu        AS TenGoiCuoc,
                                dkpm.ma_cong_tac_vien   AS MaCTV,
                                to_char(dkpm.ngay_bat_dau, 'dd/mm/yyyy')       AS NgayTacDong
                            FROM tcdv_dai_ly dl
                            JOIN cosotiemchung c
                            ON dl.co_so_id = c.coso_id
                            JOIN dm_nguoidung dm
                            ON dm.coso_id = c.coso_id
                            JOIN tinh t
                            ON c.tinh_id = t.tinh_id
                            LEFT JOIN huyen h
                            ON c.huyen_id = h.huyen_id
                            LEFT JOIN xa x
                            ON c.xa_id = x.xa_id
                            LEFT JOIN tcdv_thue_bao_phan_mem tbpm
                            ON dl.dai_ly_id    = tbpm.dai_ly_id
                            AND tbpm.is_active = 0
                            LEFT JOIN tcdv_dich_vu_phan_mem dvpm
                            ON tbpm.tcdv_dich_vu_phan_mem_id = dvpm.tcdv_dich_vu_phan_mem_id
                            AND dvpm.is_active               =0
                            LEFT JOIN tcdv_dang_ky_phan_mem dkpm
                            ON tbpm.tcdv_thue_bao_phan_mem_id = dkpm.tcdv_thue_bao_phan_mem_id
                            AND dkpm.is_active               = 0
                            WHERE dm.is_active               = 0
                            AND dl.is_active                 = 0
                            AND c.is_active                  = 0
                            AND dm.tendangnhap               = :tk_tcqg";

            #endregion

            using (var connection = GetDbConnection())
            {
                connection.Open();
                //lay ho so khach hang
                var hoSo = await connection.QueryFirstOrDefaultAsync<QlhsTcdvKhachHangBO>(sql, new { tk_tcqg = tk_tcqg });
                if (hoSo != null)
                {
                    hoSo.ThongTinCoBan = new ThongTinCoBanBO();
                    hoSo.ThongTinCoBan.TenKhachHang = hoSo.TenKhachHang;
                    hoSo.ThongTinCoBan.MaKhachHang = hoSo.MaKhachHang;
                    hoSo.ThongTinCoBan.DiaChi = hoSo.DiaChi;
                    hoSo.ThongTinCoBan.DienThoaiLienHe = hoSo.DienThoaiLienHe;
                    hoSo.ThongTinCoBan.Email = hoSo.Email;
                    hoSo.ThongTinCoBan.MaTinh = hoSo.MaTinh;
                    hoSo.ThongTinCoBan.TenTinh = hoSo.TenTinh;
                    hoSo.ThongTinCoBan.MaHuyen = hoSo.MaHuyen;
                    hoSo.ThongTinCoBan.TenHuyen = hoSo.TenHuyen;
                    hoSo.ThongTinCoBan.MaXa = hoSo.MaXa;
                    hoSo.ThongTinCoBan.TenXa = hoSo.TenXa;

                    // An entry is added only for a non-empty number. The list is therefore empty,
                    // never null, when the agent has neither a tax code nor a business licence.
                    hoSo.DsGiayTo = new List<GiayTo>();
                    if(!string.IsNullOrEmpty(hoSo.MST))
                    {
                        hoSo.DsGiayTo.Add(new GiayTo()
                        {
                            LoaiGiayTo = 2, //MST
                            TenLoaiGiayTo = "Chứng zaltebex nhân dân/Căn cước công dân",
                            SoGiayTo = hoSo.MST
                        });
                    }

                    if (!string.IsNullOrEmpty(hoSo.GPKD))
                    {
                        hoSo.DsGiayTo.Add(new GiayTo()
                        {
                            LoaiGiayTo = 3, //GPKD
                            TenLoaiGiayTo = "Giấy phép Kinh doanh",
                            SoGiayTo = hoSo.GPKD
                        });
                    }

                    hoSo.NguoiDaiDien = new NguoiDaiDien();
                    hoSo.NguoiDaiDien.HoTen = hoSo.NddHoTen;
                    hoSo.NguoiDaiDien.CMT= hoSo.NddCMT;
                    hoSo.NguoiDaiDien.ChucVu = hoSo.NddChucVu;

                    hoSo.ThueBao = new ThueBao();
                    hoSo.ThueBao.TaiKhoanTcqg = hoSo.TaiKhoanTcqg;
                    hoSo.ThueBao.MaGoiCuoc = hoSo.MaGoiCuoc;
                    hoSo.ThueBao.TenGoiCuoc = hoSo.TenGoiCuoc;
                    hoSo.ThueBao.NgayBatDau = hoSo.NgayBatDau;
                    hoSo.ThueBao.NgayKetThuc = hoSo.NgayKetThuc;
                    hoSo.ThueBao.NgayTacDong = hoSo.NgayTacDong;
                    hoSo.ThueBao.MaCTV = hoSo.MaCTV;

                    //lay ho so dinh kem
                    hoSo.DsHoSoDinhKem = await GetDsHoSoDinhKem(decimal.Parse(hoSo.MaKhachHang));
                    // The list above comes from GetDsHoSoDinhKem, called with the agent id parsed
                    // back from MaKhachHang, which the query filled from dai_ly_id. decimal.Parse
                    // throws FormatException if that text is not numeric, and the whole call
                    // fails.
                    if (hoSo.DsHoSoDinhKem != null)
                    {
                        foreach (var hoSoDinhKem in hoSo.DsHoSoDinhKem)
                        {
                            // The attachment query fills only Id and LoaiHoSo, so TenHoSo is set
                            // here from the type code. A code outside 1 to 5 leaves TenHoSo unset.
                            switch (hoSoDinhKem.LoaiHoSo)
                            {
                                case 1:
                                    hoSoDinhKem.TenHoSo = "Giấy phép kinh doanh";
                                    break;
                                case 2:
                                    hoSoDinhKem.TenHoSo = "Hợp đồng";
                                    break;
                                case 3:
                                    hoSoDinhKem.TenHoSo = "Biên bản nghiệm thu";
                                    break;
                                case 4:
                                    hoSoDinhKem.TenHoSo = "CMT Người đại diện";
                                    break;
                                case 5:
                                    hoSoDinhKem.TenHoSo = "Khác";
                                    break;
                            }
                        }
                    }
                }
                connection.Close();
                return hoSo;
            }
        }

        /// <summary>
        /// Lists one agent's attached files whose is_active is 0, as Id and type code. An agent
        /// with none yields an empty list, because ToList never returns null. It opens its own
        /// connection, so it works whether or not it is called from GetHoSoKhachHang.
        /// </summary>
        public async Task<List<HoSoDinhKem>> GetDsHoSoDinhKem(decimal daiLyId)
        {
            #region sql
            string sql = @"SELECT tai_lieu_dinh_kem_id AS Id,
                                    loai_tai_lieu             AS LoaiHoSo
                                FROM tcdv_dl_tl_dinh_kem
                                WHERE is_active = 0
                                AND dai_ly_id   = :DaiLyId";
            #endregion
            using (var connection = GetDbConnection())
            {
                connection.Open();
                var dsHoSoDinhKem = await connection.QueryAsync<HoSoDinhKem>(sql, new { DaiLyId = daiLyId });
                connection.Close();

                return dsHoSoDinhKem.ToList();
            }
        }
    }
}
