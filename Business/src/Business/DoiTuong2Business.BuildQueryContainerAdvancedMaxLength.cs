/*
 * Builds a NEST query for DoiTuongBO documents in Elasticsearch from the filled fields of a
 * SearchDoiTuongBO. The method starts from a match-all query and ANDs on one clause for each
 * criterion that is set: gender, age group, address under one of three address modes, creating
 * unit, DanTocId, birth-date bounds, identifiers, names, phone, follow-up status and pregnancy
 * status. Criteria left null, blank or at -1 add nothing. Only the creating-unit step reads data
 * outside the query, through a DmNguoidungBusiness lookup. The composed QueryContainer is returned
 * to the caller.
 */
using System;
using System.Linq;
using Model.TCMR;
using Nest;
using Business.CommonBusiness;
using Oracle.ManagedDataAccess.Client;
using Business.CommonBusiness.Elasticsearch;
using Model;

namespace Business.Business
{
    #region implement class business
    // comment: generating by automatic tool, please replace it is extended from type of generic !
    public partial class DoiTuong2Business : GenericBussiness<DOI_TUONG_2>
    {
        /// <summary>
        /// Builds the query without running it. BaoCaoPN only changes what the NGUOICAO age group
        /// filters on. The clauses are independent, so their order does not change the result.
        /// </summary>
        private QueryContainer BuildQueryContainerAdvancedMaxLength(QueryContainerDescriptor<DoiTuongBO> query, SearchDoiTuongBO searchBO, UserInfoBO userInfo, bool BaoCaoPN = false)
        {
            // NEST overloads & and | to build bool must and should clauses. Because of that,
            // starting from MatchAll lets each step simply AND onto the running container. If no
            // criterion is set, the returned query matches every document.
            QueryContainer queryContainer = query.MatchAll();
            #region thiết lập mốc thời gian
            // All bounds below are relative to today's date at midnight rather than the current
            // time, so a record's outcome changes only when the day changes.
            DateTime DateNow = DateTime.Now.Date;
            DateTime ago5Year = DateTime.Now.Date.AddYears(-5);
            DateTime ago15Year = DateTime.Now.Date.AddYears(-15);
            DateTime ago35Year = DateTime.Now.Date.AddYears(-35);
            DateTime ago10month = DateTime.Now.Date.AddMonths(-10); // mốc thời gian để lấy đối tượng mở hồ sơ cách đây 10 tháng
            #endregion
            #region Điều kiện cơ bản
            //Nam = 1, Nữ = 0 (trong elastic fileter với 0 trả về là false)
            //Nếu giới tính check all ( giới tính == -1 ) thì không cần break voted , nếu những giá trị khác thì builder query 
            if (searchBO.GioiTinh != null)
            {
                //Nếu giới tính check all ( giới tính == -1 ) thì không cần break voted , nếu những giá trị khác thì builder queryNếu giới tính check all ( giới tính == -1 ) thì không cần break voted , nếu những giá trị khác thì builder query
                if ((int?)searchBO.GioiTinh != -1)
                {
                    // A value of 0 becomes false.ToString(), which is "False", and any other value
                    // becomes "True". For example, GioiTinh = 1 sends Match("True") against
                    // GioiTinh, while -1 skips the clause entirely.
                    queryContainer = queryContainer & query.Match(m => m.Field(f => f.GioiTinh).Query(((((int)searchBO.GioiTinh) == 0) ? false : true).ToString()));
                }
            }

            #region Xử lý tuổi
            if (searchBO.LuaTuoi != null)
            {
                //nếu = -1 thui tất cả thôi
                if ((int?)searchBO.LuaTuoi != -1)
                {
                    // Any LuaTuoi value other than -1, TREEM or NGUOICAO adds no age clause.
                    if ((int?)searchBO.LuaTuoi == (int)LuaTuoi.TREEM)
                    {
                        // The bound is strict. A person born exactly 15 years ago today is
                        // excluded, and one born a day later is included.
                        queryContainer = queryContainer & query.DateRange(c => c.Field(f => f.NgaySinh).GreaterThan(ago15Year));
                    }
                    else if ((int)searchBO.LuaTuoi == (int)LuaTuoi.NGUOICAO)
                    {
                        #region phần mới
                        if (BaoCaoPN == true)
                        {
                            #region điều kiện
                            // Requires LOAI_MANG_THAI = 2 and one of two expected-date windows.
                            // The first window is NGAY_MANG_THAI_DU_KIEN from 280 days ago up to
                            // yesterday. The second is from 295 days ago up to, but not including,
                            // 280 days ago, and that one also requires NGAY_SINH to exist. For
                            // example, a date 285 days ago matches only when NGAY_SINH is present.
                            queryContainer = queryContainer &
                            query.Term(f => f.Field(g => g.LOAI_MANG_THAI).Value(2)) &
                            (
                                    (
                                        query.DateRange(
                                                        r =>
                                                        r.Field(f => f.NGAY_MANG_THAI_DU_KIEN)
                                                        .GreaterThanOrEquals(DateNow.AddDays(-280))
                                                        .LessThanOrEquals(DateNow.AddDays(-1))
                                        )
                                        | (
                                            query.DateRange(
                                                            r =>
                                                            r.Field(f => f.NGAY_MANG_THAI_DU_KIEN)
                                                            .LessThan(DateNow.AddDays(-280))
                                                            .GreaterThanOrEquals(DateNow.AddDays(-295))
                                            )
                                            & query.Exists(e => e.Field(f => f.NGAY_SINH))
                                        )
                                    )
                            );
                            #endregion

                        }
                        #endregion
                        else
                        {
                            #region cũ
                            // Without BaoCaoPN, the filter needs HUONG_TRO_CAP_XA_HANG_THANG = 2
                            // and NGAY_SINH no later than 295 days before today.
                            queryContainer = queryContainer & query.Term(f => f.Field(g => g.HUONG_TRO_CAP_XA_HANG_THANG).Value(2)) &
                                                            query.DateRange(r =>
                                                                    r.Field(f => f.NGAY_SINH).LessThanOrEquals(DateNow.AddDays(-295)));
                            #endregion
                        }
                    }
                }

            }
            #endregion
            #endregion
            #region Loại Địa Chỉ
            //Nếu là không hiện ra thì thôi
            if (searchBO.LoaiDiaChi == (int)LoaiDiaChi.KHONG_HIEN_THI)
            {
                // In this mode each level matches either the main field or its NguonGocId
                // counterpart. The levels are ANDed with each other, so giving TinhId and HuyenId
                // requires both to match, each through either field. Any LoaiDiaChi value outside
                // the three handled modes adds no address clause.
                if (searchBO.VungMienId != null)
                {
                    queryContainer = queryContainer & (query.Term(t => t.Field(f => f.VungMienId).Value(searchBO.VungMienId)) | query.Term(t => t.Field(f => f.VungMienNguonGocId).Value(searchBO.VungMienId)));
                }
                if (searchBO.TinhId != null)
                {
                    queryContainer = queryContainer & (query.Term(t => t.Field(f => f.TinhId).Value(searchBO.TinhId)) | query.Term(t => t.Field(f => f.TinhNguonGocId).Value(searchBO.TinhId)));
                }
                if (searchBO.HuyenId != null)
                {
                    queryContainer = queryContainer & (query.Term(t => t.Field(f => f.HuyenId).Value(searchBO.HuyenId)) | query.Term(t => t.Field(f => f.HuyenNguonGocId).Value(searchBO.HuyenId)));
                }
                if (searchBO.XaId != null)
                {
                    queryContainer = queryContainer & (query.Term(t => t.Field(f => f.XaId).Value(searchBO.XaId)) | query.Term(t => t.Field(f => f.XaNguonGocId).Value(searchBO.XaId)));
                }
                if (searchBO.ThonApId != null)
                {
                    queryContainer = queryContainer & (query.Term(t => t.Field(f => f.ThonApId).Value(searchBO.ThonApId)) | query.Term(t => t.Field(f => f.ThonApNguonGocId).Value(searchBO.ThonApId)));
                }
            }
            //Theo địa chỉ cứng ví dụ như hộ khẩu
            else if (searchBO.LoaiDiaChi == (int)LoaiDiaChi.CO_DINH/*fix cung*/)
            {
                // In the CO_DINH mode, only the main address fields are compared, with exact term
                // matches for each level that is set.
                if (searchBO.VungMienId != null)
                {
                    queryContainer = queryContainer & query.Term(t => t.Field(f => f.VungMienId).Value(searchBO.VungMienId));
                }
                if (searchBO.TinhId != null)
                {
                    queryContainer = queryContainer & query.Term(t => t.Field(f => f.TinhId).Value(searchBO.TinhId));
                }
                if (searchBO.HuyenId != null)
                {
                    queryContainer = queryContainer & query.Term(t => t.Field(f => f.HuyenId).Value(searchBO.HuyenId));
                }
                if (searchBO.XaId != null)
                {
                    queryContainer = queryContainer & query.Term(t => t.Field(f => f.XaId).Value(searchBO.XaId));
                }
                if (searchBO.ThonApId != null)
                {
                    queryContainer = queryContainer & query.Term(t => t.Field(f => f.ThonApId).Value(searchBO.ThonApId));
                }
            }
            //Theo Địa chỉ hiện tại ví dụ như tạm trú
            else if (searchBO.LoaiDiaChi == (int)LoaiDiaChi.HIEN_TAI)
            {
                //Tinh hien tai
                if (searchBO.VungMienId != null)
                {
                    // In the HIEN_TAI mode, the TamTru address fields are compared instead of the
                    // main ones.
                    queryContainer = queryContainer & query.Term(t => t.Field(f => f.VungMienIdTamTru).Value(searchBO.VungMienId));
                }
                if (searchBO.TinhId != null)
                {
                    queryContainer = queryContainer & query.Term(t => t.Field(f => f.TinhIdTamTru).Value(searchBO.TinhId));
                }
                if (searchBO.HuyenId != null)
                {
                    queryContainer = queryContainer & query.Term(t => t.Field(f => f.HuyenIdTamTru).Value(searchBO.HuyenId));
                }
                if (searchBO.XaId != null)
                {
                    queryContainer = queryContainer & query.Term(t => t.Field(f => f.XaIdTamTru).Value(searchBO.XaId));
                }
                if (searchBO.ThonApId != null)
                {
                    queryContainer = queryContainer & query.Term(t => t.Field(f => f.ThonApIdTamTru).Value(searchBO.ThonApId));
                }
            }
            #endregion
            #region Đơn vị tạo
            if (searchBO.DonViTao != null)
            {
                // Every call that sets DonViTao creates a new Entities context and does a lookup
                // by GetByCoSoId.
                DmNguoidung cs = new DmNguoidungBusiness(new Entities()).GetByCoSoId(searchBO.DonViTao.Value);
                if (cs != null)
                {
                    // When a user is found, the filter is on NguoiTao matching that user's
                    // TEN_NGUOI_DUNG, and DonViTaoId is not checked. The two branches never apply
                    // together.
                    queryContainer = queryContainer & query.Term(f => f.Field(t => t.NguoiTao).Value(cs.TEN_NGUOI_DUNG));
                }
                else
                {
                    // This fallback is used only when the lookup returns null.
                    queryContainer = queryContainer & query.Term(f => f.Field(t => t.DonViTaoId).Value(searchBO.DonViTao));
                }
            }
            #endregion
            #region Dân Tộc
            if (searchBO.DanTocId != null)
            {
                queryContainer = queryContainer & query.Term(t => t.Field(f => f.DanTocId).Value(searchBO.DanTocId));
            }
            #endregion
            #region Ngày sinh
            if (searchBO.NgaySinhTu != null)
            {
                // ParseExact throws FormatException for any text not in dd/MM/yyyy form, including
                // an empty string, and the exception passes out of this method. The lower bound is
                // inclusive.
                var ngaySinhTu = DateTime.ParseExact(searchBO.NgaySinhTu, "dd/MM/yyyy", null); queryContainer = queryContainer & query.DateRange(c => c.Field(f => f.NgaySinh).GreaterThanOrEquals(ngaySinhTu));
            }
            if (searchBO.NgaySinhToi != null)
            {
                // The upper bound is inclusive. When both dates are set, the two clauses together
                // form a closed range on NgaySinh.
                var ngaySinhToi = DateTime.ParseExact(searchBO.NgaySinhToi, "dd/MM/yyyy", null); queryContainer = queryContainer & query.DateRange(c => c.Field(f => f.NgaySinh).LessThanOrEquals(ngaySinhToi));
            }
            #endregion
            #region Mã đối tượng
            if (!string.IsNullOrWhiteSpace(searchBO.MaDoiTuong))
            {
                // Term is not analyzed, so the code must equal the stored value exactly.
                // Whitespace-only input is skipped by the check above.
                queryContainer = queryContainer & query.Term(t => t.Field(f => f.MaDoiTuong).Value(searchBO.MaDoiTuong));
            }
            #endregion
            #region tên đối tượng
            if (!string.IsNullOrWhiteSpace(searchBO.TenDoiTuong))
            {
                // MatchPhrase requires the analyzed terms to appear adjacent and in order in
                // HoTenSearch. The input is passed through RemoveSpecial first.
                queryContainer = queryContainer & query.MatchPhrase(t => t.Field(f => f.HoTenSearch).Query(searchBO.TenDoiTuong.RemoveSpecial()));
            }
            #endregion
            #region tên mẹ
            if (!string.IsNullOrWhiteSpace(searchBO.TenMe))
            {
                // This uses the same phrase matching as the name filter, applied to TenMe.
                queryContainer = queryContainer & query.MatchPhrase(t => t.Field(f => f.TenMe).Query(searchBO.TenMe.RemoveSpecial()));
            }
            #endregion
            #region tên bố
            if (!string.IsNullOrWhiteSpace(searchBO.TenBo))
            {
                queryContainer = queryContainer & query.MatchPhrase(t => t.Field(f => f.TenBo).Query(searchBO.TenBo.RemoveSpecial()));
            }
            #endregion
            #region tên người giám hộ
            if (!string.IsNullOrWhiteSpace(searchBO.TenNguoiGiamHo))
            {
                queryContainer = queryContainer & query.MatchPhrase(t => t.Field(f => f.TenNguoiGiamHo).Query(searchBO.TenNguoiGiamHo.RemoveSpecial()));
            }
            #endregion
            #region số định danh
            if (!string.IsNullOrWhiteSpace(searchBO.MaDinhDanh))
            {
                // This is an exact term match on MaDinhDanh.
                queryContainer = queryContainer & query.Term(t => t.Field(f => f.MaDinhDanh).Value(searchBO.MaDinhDanh));
            }
            #endregion
            #region số điện thoại
            if (!string.IsNullOrWhiteSpace(searchBO.SoDienThoai))
            {
                // The number matches if it equals any one of the four phone fields. This OR group
                // is then ANDed with the other criteria.
                queryContainer = queryContainer
                   & (
                       query.Term(t => t.Field(f => f.SoDt).Value(searchBO.SoDienThoai)) | query.Term(t => t.Field(f => f.SoDtBo).Value(searchBO.SoDienThoai)) | query.Term(t => t.Field(f => f.SoDtMe).Value(searchBO.SoDienThoai)) | query.Term(t => t.Field(f => f.SoDtNguoiThan).Value(searchBO.SoDienThoai))
                   );
            }
            #endregion
            #region tình trạng theo dõi
            // Only the values 1 and 0 filter on KhongTroCap. Any other value adds no clause.
            if (searchBO.TinhTrangTheoDoi == 1)
            {
                queryContainer = queryContainer & query.Term(t => t.Field(f => f.KhongTroCap).Value(StaticVariable.KHONG_TOI_TRO_CAP_THEO_DOI));
            }
            else if (searchBO.TinhTrangTheoDoi == 0)
            {
                queryContainer = queryContainer & query.Term(t => t.Field(f => f.KhongTroCap).Value(StaticVariable.TOI_TRO_CAP_THEO_DOI));
            }
            #endregion
            #region tình trạng mang thai
            if (searchBO.TinhTrangMangThai == (int)TINHTRANGMANGTHAI.MANG_THAI)
            {
                // A record counts as MANG_THAI when LOAI_MANG_THAI is that enum value,
                // NGAY_MANG_THAI_DU_KIEN is today or later, and NGAY_SINH is either missing or not
                // after today.
                queryContainer = queryContainer & query.Term(f => f.Field(g => g.LOAI_MANG_THAI).Value((int)TINHTRANGMANGTHAI.MANG_THAI)) & query.DateRange(r => r.Field(f => f.NGAY_MANG_THAI_DU_KIEN).GreaterThanOrEquals(DateNow)) & (query.DateRange(r => r.Field(f => f.NGAY_SINH).LessThanOrEquals(DateNow)) | !query.Exists(e => e.Field(f => f.NGAY_SINH)));
            }
            else if (searchBO.TinhTrangMangThai == (int)TINHTRANGMANGTHAI.DA_SINH)
            {
                // This is the exact negation of the MANG_THAI clause above. Every document
                // therefore falls into exactly one of the two filters, and DA_SINH also matches
                // records with any other LOAI_MANG_THAI or with an expected date already past.
                queryContainer = queryContainer &
                !(
                    query.Term(f => f.Field(g => g.LOAI_MANG_THAI).Value((int)TINHTRANGMANGTHAI.MANG_THAI)) &
                    query.DateRange(r => r.Field(f => f.NGAY_MANG_THAI_DU_KIEN).GreaterThanOrEquals(DateNow)) &
                    (query.DateRange(r => r.Field(f => f.NGAY_SINH).LessThanOrEquals(DateNow)) | !query.Exists(e => e.Field(f => f.NGAY_SINH)))
                );
            }
            #endregion
            // The container holds the running AND of every clause added above.
            return queryContainer;
        }
    }
    #endregion
}
