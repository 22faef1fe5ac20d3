/*
 * Turns the advanced search form in searchBO into one NEST QueryContainer over DoiTuongBO
 * documents, which the partial DoiTuong2CovidBusiness class can run against Elasticsearch. Each
 * filled criterion adds a clause joined with &, so a document must meet every criterion given,
 * while a few criteria accept any of several fields joined with |. Null, blank or -1 values add no
 * clause. Age and pregnancy rules are measured from today's local date, and the DonViTao criterion
 * looks up a user through DmNguoidungBusiness before its clause is built.
 */
using Model.TCMR;
using System;
using System.Data;
using System.Web;
using Business.CommonBusiness;
using Model;
using Nest;
using Business.CommonBusiness.Elasticsearch;
namespace Business.Business
{
    public partial class DoiTuong2CovidBusiness : GenericBussiness<DOI_TUONG_2_COVID>
    {
        /// <summary>
        /// BaoCaoPN changes only the Nguoi_Gia age branch.
        /// </summary>
        private QueryContainer BuildQueryContainerAdvanced(QueryContainerDescriptor<DoiTuongBO> query, SearchDoiTuongBO searchBO, UserInfoBO userInfo, bool BaoCaoPN = false)
        {

            // A match with neither field nor text has no condition, so NEST leaves it out when it
            // is combined with &, and later clauses start from an empty filter.
            QueryContainer qContainer = query.Match(m => m);
            // Every bound is taken from DateTime.Now.Date, local midnight, so results can shift
            // when the date changes.
            DateTime ago5Year = DateTime.Now.Date.AddYears(-5);
            DateTime ago15Year = DateTime.Now.Date.AddYears(-15);
            DateTime ago35Year = DateTime.Now.Date.AddYears(-35);
            DateTime dateNow = DateTime.Now.Date;
            DateTime ago10month = DateTime.Now.Date.AddMonths(-10);
            #region common


            if (searchBO.GioiTinh != null && searchBO.GioiTinh != -1)
            {
                // The stored code is the reverse of the form value: GioiTinh 1 searches for "0",
                // and any other value, such as 0, searches for "1".
                qContainer &= query.Match(m => m.Field(p => p.Gioitinh).Query(searchBO.GioiTinh == 1 ? "0" : "1"));
            }

            if (searchBO.LuaTuoi != null && searchBO.LuaTuoi != -1)
            {
                if (searchBO.LuaTuoi == (int)LuaTuoiEnum.Tre_Em)
                {


                    // Tre_Em keeps birth dates after today minus 15 years. A search run on
                    // 10/03/2024 therefore keeps people born after 10/03/2009.
                    qContainer &= (query.DateRange(r => r.Field(f => f.NgaySinh).GreaterThan(ago15Year)));

                }
                else if (searchBO.LuaTuoi == (int)LuaTuoiEnum.Nguoi_Gia)
                {
                    if (BaoCaoPN)
                    {
                        // Here & binds tighter than |, so the date test is (born within the last
                        // 50 years) OR (born within the last 49 years AND NgaySinh present). On
                        // 10/03/2024 the first range runs from 10/03/1974 to 10/03/2024.
                        qContainer = (qContainer &
                        query.Term(m => m.Gioitinh, (int)GioiTinhEnum.Nữ) &
                       ((query.DateRange(r => r.Field(f => f.NgaySinh).GreaterThanOrEquals(DateTime.Now.Date.AddYears(-50)).LessThanOrEquals(DateTime.Now.Date))) |
                         (query.DateRange(r => r.Field(f => f.NgaySinh).GreaterThanOrEquals(DateTime.Now.Date.AddYears(-49)).LessThanOrEquals(DateTime.Now.Date))) &
                         (query.Exists(e => e.Field(f => f.NgaySinh)))));
                    }
                    else
                    {
                        // Without BaoCaoPN this keeps women born between today minus 50 years and
                        // today, both ends inclusive.
                        qContainer = (qContainer &
                        query.Term(m => m.Gioitinh, (int)GioiTinhEnum.Nữ) &
                        query.DateRange(r => r.Field(f => f.NgaySinh).GreaterThanOrEquals(DateTime.Now.Date.AddYears(-50)).LessThanOrEquals(DateTime.Now.Date)));
                    }
                }
            }


            #endregion





            // Only the three LoaiDiaChi values below add address clauses. Any other value leaves
            // the location fields unfiltered. Within a branch, each level given adds its own
            // clause, so region, province, district, commune and hamlet must all match together.
            if (searchBO.LoaiDiaChi == (int)LoaiDiaChiEnum.Theo_DD_Hien_Tai)
            {
                #region dia chi dd hien tai

                if (searchBO.VungMienId != null)
                {
                    // For the current address, a region id may match either the current region
                    // field or the foreign-country field.
                    qContainer &= (query.Term(t => t.VungMienIdHt, searchBO.VungMienId) | query.Term(t => t.NgoaiquocgiaIdHt, searchBO.VungMienId));
                }
                if (searchBO.TinhId != null)

                {
                    // For each level from province down, a document matches on either its current
                    // address or its *bacsi address field.
                    qContainer &= (query.Term(t => t.TinhIdHt, searchBO.TinhId) | query.Term(t => t.TinhIdbacsi, searchBO.TinhId));
                }

                if (searchBO.HuyenId != null)
                {
                    qContainer &= (query.Term(t => t.QuanhuyenIdHt, searchBO.HuyenId) | query.Term(t => t.QuanhuyenIdbacsi, searchBO.HuyenId));
                }

                if (searchBO.XaId != null)
                {
                    qContainer &= (query.Term(t => t.XaIdHt, searchBO.XaId) | query.Term(t => t.XaIdbacsi, searchBO.XaId));
                }


                if (searchBO.ThonApId != null)
                {
                    qContainer &= (query.Term(t => t.ThonIdHt, searchBO.ThonApId) | query.Term(t => t.ThonIdbacsi, searchBO.ThonApId));
                }

                #endregion

            }
            else if (searchBO.LoaiDiaChi == (int)LoaiDiaChiEnum.Theo_DD_Khai_Sinh)
            {

                #region dia chi dd khai sinh

                if (searchBO.VungMienId != null)
                {
                    // The birth-place branch compares only the plain location fields, with no
                    // alternatives.
                    qContainer = (qContainer & query.Term(t => t.VungMienId, searchBO.VungMienId));
                }
                if (searchBO.TinhId != null)
                {
                    qContainer = (qContainer & query.Term(t => t.TinhId, searchBO.TinhId));
                }

                if (searchBO.HuyenId != null)
                {
                    qContainer = (qContainer & query.Term(t => t.QuanHuyenId, searchBO.HuyenId));
                }

                if (searchBO.XaId != null)
                {
                    qContainer = (qContainer & query.Term(t => t.XaId, searchBO.XaId));
                }


                if (searchBO.ThonApId != null)
                {
                    qContainer = (qContainer & query.Term(t => t.ThonId, searchBO.ThonApId));
                }

                #endregion

            }
            else if (searchBO.LoaiDiaChi == (int)LoaiDiaChiEnum.Dia_Chi_CAP_HUYET)
            {
                #region dia chi cut mau
                if (searchBO.VungMienId != null)
                {
                    // This branch compares only the Bs/bacsi location fields.
                    qContainer = (qContainer & query.Term(t => t.VungMienIdBs, searchBO.VungMienId));
                }
                if (searchBO.TinhId != null)
                {
                    qContainer = (qContainer & query.Term(t => t.TinhIdbacsi, searchBO.TinhId));
                }

                if (searchBO.HuyenId != null)
                {
                    qContainer = (qContainer & query.Term(t => t.QuanhuyenIdbacsi, searchBO.HuyenId));
                }

                if (searchBO.XaId != null)
                {
                    qContainer = (qContainer & query.Term(t => t.XaIdbacsi, searchBO.XaId));
                }


                if (searchBO.ThonApId != null)
                {
                    qContainer = (qContainer & query.Term(t => t.ThonIdbacsi, searchBO.ThonApId));
                }

                #endregion
            }

            if (searchBO.DonViTao != null)

            {
                // A new Entities context is created for each call. If a user is found for the
                // facility id, the filter matches the records that user created, and otherwise it
                // matches on LocalBstaoId.
                var nguoiTao = new DmNguoidungBusiness(new Entities()).GetByCoSoId((decimal)searchBO.DonViTao);

                if (nguoiTao != null)
                {
                    qContainer = (qContainer & query.Term(t => t.UserTao, nguoiTao.UserId));

                }
                else
                {
                    qContainer = (qContainer & query.Term(t => t.LocalBstaoId, searchBO.DonViTao));
                }

            }


            if (searchBO.DanTocId != null)
            {
                qContainer = (qContainer & query.Term(t => t.Dantoc, searchBO.DanTocId));
            }

            if (searchBO.NgaySinhTu != null)
            {
                // ParseExact needs exactly dd/MM/yyyy under the current culture, so "05/03/2020"
                // is 5 March 2020, and any other shape throws FormatException. The lower bound is
                // inclusive.
                DateTime NgaySinhTu = DateTime.ParseExact(searchBO.NgaySinhTu, "dd/MM/yyyy", null);
                qContainer = (qContainer & query.DateRange(r => r.Field(f => f.NgaySinh).GreaterThanOrEquals(NgaySinhTu)));

            }
            if (searchBO.NgaySinhToi != null)
            {
                DateTime NgaySinhToi = DateTime.ParseExact(searchBO.NgaySinhToi, "dd/MM/yyyy", null);
                // The Format string tells the server how to parse the bound; the serialised
                // DateTime is read by the second pattern. The bound itself is inclusive.
                qContainer = (qContainer & query.DateRange(r => r.Field(f => f.NgaySinh).LessThanOrEquals(NgaySinhToi).Format("dd/MM/yyyy||strict_date_optional_time")));
            }


            if (!string.IsNullOrWhiteSpace(searchBO.MaDoiTuong))
            {
                // Term compares the code as given, with no analysis, so case and spacing must
                // match the stored value.
                qContainer = (qContainer & query.Term(t => t.Madoituongls, searchBO.MaDoiTuong));
            }
            if (!string.IsNullOrWhiteSpace(searchBO.TenDoiTuong))
            {
                // MatchPhrase needs the analysed words of the name to appear together in the same
                // order.
                qContainer = (qContainer & query.MatchPhrase(t => t.Field(f => f.HoTen).Query(searchBO.TenDoiTuong)));
            }

            if (!string.IsNullOrWhiteSpace(searchBO.TenMe))
            {
                qContainer = (qContainer & query.MatchPhrase(t => t.Field(f => f.TenMe).Query(searchBO.TenMe)));
            }
            if (!string.IsNullOrWhiteSpace(searchBO.TenBo))
            {
                qContainer = (qContainer & query.MatchPhrase(t => t.Field(f => f.TenBo).Query(searchBO.TenBo)));
            }
            if (!string.IsNullOrWhiteSpace(searchBO.TenNguoiGiamHo))
            {
                qContainer = (qContainer & query.MatchPhrase(t => t.Field(f => f.TenNguoiGiamHo).Query(searchBO.TenNguoiGiamHo)));
            }

            if (!string.IsNullOrWhiteSpace(searchBO.MaDinhDanh))
            {
                qContainer = (qContainer & query.Term(t => t.MaDinhDanh, searchBO.MaDinhDanh));
            }
            if (!string.IsNullOrWhiteSpace(searchBO.SoDienThoai))
            {
                // A number matches if it equals any one of the four phone fields: own, protector,
                // relative or guardian.
                qContainer = (qContainer & (query.Term(t => t.Phone, searchBO.SoDienThoai) | query.Term(t => t.Sdtnguoibaoho, searchBO.SoDienThoai) | query.Term(t => t.Sdtnguoithan, searchBO.SoDienThoai) | query.Term(t => t.Sdtnguoigiamho, searchBO.SoDienThoai)));

            }


            if (searchBO.TinhTrangTheoDoi == (int)TinhTrangTheoDoiEnum.Dang_Theo_Doi)
            {
                qContainer = (qContainer & query.Term(t => t.IsTheodoi, true));
            }
            else if (searchBO.TinhTrangTheoDoi == (int)TinhTrangTheoDoiEnum.Da_Ket_Thuc)
            {
                // The negated term also keeps documents whose IsTheodoi is false or missing.
                qContainer = (qContainer & !query.Term(t => t.IsTheodoi, true));
            }


            if (searchBO.TinhTrangMangThai == (int)TinhTrangThaiSotRetVIDEnum.Dang_Mang_Thai)
            {
                // Dang_Mang_Thai needs four things: follow-up not completed, status equal to
                // Dang_Mang_Thai, due date after today, and an actual delivery date after today or
                // absent.
                qContainer = (qContainer & (query.Term(t => t.HoantatTheoDoi, false) & query.Term(t => t.TinhTrangMangThai, (int)TinhTrangThaiSotRetVIDEnum.Dang_Mang_Thai))
                    & (query.DateRange(r => r.Field(f => f.NgayDuKienSinh).GreaterThan(dateNow)))
                    & (query.DateRange(r => r.Field(f => f.NgayDeThuc).GreaterThan(dateNow)) | (!query.Exists(e => e.Field(f => f.NgayDeThuc))))
                    );
            }
            else if (searchBO.TinhTrangMangThai == (int)TinhTrangThaiSotRetVIDEnum.De_Thuong)
            {
                // De_Thuong is the exact negation of the four-part Dang_Mang_Thai condition, so
                // the two branches split the documents between them and must be changed together.
                // For example, a record whose due date was yesterday falls only under De_Thuong.
                qContainer = (qContainer
                    & !(query.Term(t => t.HoantatTheoDoi, false) &
                    query.Term(t => t.TinhTrangMangThai, (int)TinhTrangThaiSotRetVIDEnum.Dang_Mang_Thai) &
                    (query.DateRange(r => r.Field(f => f.NgayDuKienSinh).GreaterThan(dateNow))) &
                    ((query.DateRange(r => r.Field(f => f.NgayDeThuc).GreaterThan(dateNow))) | !query.Exists(e => e.Field(f => f.NgayDeThuc))))
                    );
            }
            // The caller receives the combined container and supplies paging and sorting itself.
            return qContainer;
        }
    }
}
