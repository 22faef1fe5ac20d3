/*
 * Manages system notices in THONG_BAO_HE_THONG with Dapper, and each method opens and closes its
 * own connection. A notice counts as live while is_active is 0: creation always writes 0,
 * GetDsThongBao lists only those rows, and XoaThongBaoHT hides a notice by setting the flag to 1
 * instead of deleting the row. Every method catches any exception, closes the connection and
 * reports failure as null or false, so callers never see the error itself.
 */
using Business.CommonBusiness.QuanTri;
using DAL.Repository;
using Model.TCMR;
using System.Collections.Generic;
using System.Linq;
using Dapper;
using System.Data;
using Business.DTO;

namespace Business.Business.QuanTri
{
    public class ThongBaoHeThongBusiness: GenericBussiness<Model.TCMR.THONG_BAO_HE_THONG>
    {
        /// <summary>
        /// The base receives null, and the repository wraps the given context, which may be null.
        /// </summary>
        public ThongBaoHeThongBusiness(Model.TCMR.Entities context = null) : base(null)
        {
            this.repository = new DAL.Repository.GenericRepository<Model.TCMR.THONG_BAO_HE_THONG>(context);
        }

        /// <summary>
        /// Dapper maps the snake_case columns onto the ThongBaoHTBO properties by name, ignoring
        /// case. Returns null both when no row has the id and when the query fails, so the two
        /// cases look the same to the caller.
        /// </summary>
        public ThongBaoHTBO GetThongBaoHTById(decimal thongBaoId)
        {
            using (System.Data.IDbConnection conn = this.GetDbConnection())
            {
                try
                {
                    conn.Open();

                    string query = @"
                                select 
                                    thong_bao_he_thong_id,
                                    noi_dung,
                                    danh_sach_nguoi_nhan,
                                    ngay_het_han,
                                    is_active
                                from 
                                    thong_bao_he_thong
                                where
                                    thong_bao_he_thong_id = :thongBaoId
                                ";


                    DynamicParameters param = new DynamicParameters();
                    param.Add("thongBaoId", thongBaoId);

                    // FirstOrDefault turns an empty result into null instead of throwing.
                    ThongBaoHTBO result = conn.Query<ThongBaoHTBO>(query, param).FirstOrDefault();

                    conn.Close();

                    return result;
                }
                catch
                {
                    conn.Close();
                    return null;
                }
            }
        }

        /// <summary>
        /// Sets is_active to 1 rather than deleting, which hides the notice from GetDsThongBao
        /// while GetThongBaoHTById still finds it. Returns true even when no row has that id, since
        /// the affected count is not checked.
        /// </summary>
        public bool XoaThongBaoHT(decimal thongBaoId)
        {
            using (System.Data.IDbConnection conn = this.GetDbConnection())
            {
                try
                {
                    conn.Open();

                    string query = @"
                                update
                                    thong_bao_he_thong
                                set
                                    is_active = 1
                                where
                                    thong_bao_he_thong_id = :thongBaoId
                                ";


                    DynamicParameters param = new DynamicParameters();
                    param.Add("thongBaoId", thongBaoId);

                    conn.Execute(query, param);

                    conn.Close();

                    return true;
                }
                catch
                {
                    conn.Close();
                    return false;
                }
            }
        }

        /// <summary>
        /// Replaces the content, expiry date and recipient list. is_active is left alone, so
        /// editing a hidden notice does not bring it back. Like XoaThongBaoHT, it returns true
        /// whether or not a row matched.
        /// </summary>
        public bool UpdateThongBaoHT(ThongBaoHTBO thongBao)
        {
            using (System.Data.IDbConnection conn = this.GetDbConnection())
            {
                try
                {
                    conn.Open();

                    string query = @"
                                update
                                    thong_bao_he_thong
                                set
                                    noi_dung = :noiDung,
                                    ngay_het_han = :ngayHetHan,
                                    danh_sach_nguoi_nhan = :danhSachNguoiNhan
                                where
                                    thong_bao_he_thong_id = :thongBaoId
                                ";

                    DynamicParameters param = new DynamicParameters();

                    param.Add("thongBaoId", thongBao.THONG_BAO_HE_THONG_ID);
                    param.Add("noiDung", thongBao.NOI_DUNG);
                    param.Add("ngayHetHan", thongBao.NGAY_HET_HAN);
                    param.Add("danhSachNguoiNhan", thongBao.DANH_SACH_NGUOI_NHAN);

                    conn.Execute(query, param);

                    conn.Close();

                    return true;
                }
                catch
                {
                    conn.Close();
                    return false;
                }
            }
        }

        /// <summary>
        /// New notices always start with is_active 0, so they appear in GetDsThongBao at once.
        /// </summary>
        public bool CreateThongBaoHT(ThongBaoHTBO thongBao)
        {
            using (System.Data.IDbConnection conn = this.GetDbConnection())
            {
                try
                {
                    conn.Open();

                    string query = string.Empty;

                    // With an id of 0 the insert writes 0 into the id column explicitly. For any
                    // other id the column is not sent and is left to the database, and the id
                    // value itself is never bound as a parameter.
                    if(thongBao.THONG_BAO_HE_THONG_ID == 0)
                    {
                        query = @"
                                insert into thong_bao_he_thong (thong_bao_he_thong_id, noi_dung, danh_sach_nguoi_nhan, ngay_het_han, is_active)
                                values (0, :noiDung, :dsNguoiNhan, :ngayHetHan, 0)
                                ";
                    }
                    else
                    {
                        query = @"
                                insert into thong_bao_he_thong (noi_dung, danh_sach_nguoi_nhan, ngay_het_han, is_active)
                                values (:noiDung, :dsNguoiNhan, :ngayHetHan, 0)
                                ";
                    }   

                    DynamicParameters param = new DynamicParameters();
                    param.Add("noiDung", thongBao.NOI_DUNG);
                    param.Add("ngayHetHan", thongBao.NGAY_HET_HAN);
                    param.Add("dsNguoiNhan", thongBao.DANH_SACH_NGUOI_NHAN);

                    conn.Execute(query, param);

                    conn.Close();

                    return true;
                }
                catch
                {
                    conn.Close();
                    return false;
                }
            }
        }

        /// <summary>
        /// Returns live notices ordered by id, an empty list when none exist, and null when the
        /// query throws.
        /// </summary>
        public List<ThongBaoHTBO> GetDsThongBao()
        {
            using (System.Data.IDbConnection conn = this.GetDbConnection())
            {
                try
                {
                    conn.Open();

                    string query = @"
                                select 
                                    thong_bao_he_thong_id,
                                    noi_dung,
                                    danh_sach_nguoi_nhan,
                                    ngay_het_han,
                                    is_active
                                from 
                                    thong_bao_he_thong
                                where
                                    is_active = 0
                                order by thong_bao_he_thong_id
                                ";

                    List<ThongBaoHTBO> result = conn.Query<ThongBaoHTBO>(query).ToList();
                    conn.Close();

                    return result;
                }
                catch
                {
                    conn.Close();
                    return null;
                }
            }
        }
    }
    
}
