/*
 * Builds an Elasticsearch query (NEST) over DoiTuongBO documents from the filters in a
 * SearchDoiTuongBO. It starts from a clause that requires IsDeleted to match "false" and ANDs one
 * more clause for each filled-in criterion: sex, age group, address levels, creating unit, ethnic
 * group, birth-date range, codes, names, phone, follow-up status and pregnancy stage. The date
 * cut-offs are computed once from today's local date at midnight and shared by the age and
 * pregnancy clauses. The creating-unit filter is the only step that reads the database, through
 * DmNguoidungBusiness. The combined container is returned for the caller to run.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Model.TCMR;
using System.Linq.Expressions;
using System.Data.Entity;
using Dapper;
using Business.CommonBusiness;
using Business.CommonBusiness.Elasticsearch;
using Nest;
using MongoDB.Driver;
using MongoDB.Bson;
using DAL.Mongo;

namespace Business.Business
{
    public partial class DoiTuong2Business : GenericBussiness<DOI_TUONG_2>
    {
        /// <summary>
        /// The query descriptor is used only as a factory for each clause. BaoCaoPN changes only
        /// the QUADINHMUC age branch, and every filter left null or set to its ALL value adds
        /// nothing.
        /// </summary>
        private QueryContainer BuildQueryContainerAdvanced(QueryContainerDescriptor<DoiTuongBO> query, SearchDoiTuongBO searchBO, UserInfoBO userInfo, bool BaoCaoPN = false)
        {
            // Every later clause is ANDed onto this one, so deleted records stay out of every
            // result whatever else is chosen.
            var queryContainer = query.Match(x => x.Field(y => y.DoiTuong2.IsDeleted).Query("false"));

            DmNguoidungBusiness dmNguoidungBusiness;
            // DateTime.Now.Date drops the time of day, so each cut-off falls at local midnight and
            // a range gives the same answer all day.
            var ago5Year = DateTime.Now.Date.AddYears(-5);
            var ago15Year = DateTime.Now.Date.AddYears(-15);
            var ago35Year = DateTime.Now.Date.AddYears(-35);
            var dateNow = DateTime.Now.Date;
            var ago10month = DateTime.Now.Date.AddMonths(-10);

            // Passing this check does not filter anything; ALL is the explicit "no filter" value.
            // The match query text is searchBO.GioiTinh.ToString().
            if (searchBO.GioiTinh != null && (int)searchBO.GioiTinh != (int)GIOI_TINH.ALL)
            {
                queryContainer &= query.Match(x => x.Field(y => y.DoiTuong2.GioiTinh).Query(searchBO.GioiTinh.ToString()));
            }

            // CÒN TUỔI KHÁM CHỮA BỆNH
            if (searchBO.LuaTuoi != null && (int)searchBO.LuaTuoi != (int)LUATUOI.ALL)
            {
                if ((int)searchBO.LuaTuoi == (int)LUATUOI.TRENDINHMUC) // TRÊN ĐỊNH MỨC(DÀNH CHO BC)
                {
                    // LessThan is strictly before the date exactly five years ago, so someone born
                    // on that day is not matched.
                    queryContainer &= query.DateRange(x => x.Field(y => y.DoiTuong2.NgaySinh).LessThan(ago5Year));
                }
                else if ((int)searchBO.LuaTuoi == (int)LUATUOI.QUADINHMUC) // QÚA ĐỊNH MỨC(DÀNH CHO BC)
                {
                    if (BaoCaoPN)
                    {

                        // The report variant keeps non-patients only, while the other branch keeps
                        // patients only.
                        queryContainer &= query.Term(x => x.Field(y => y.DoiTuong2.LaBenhNhan).Value(false));

                        // The whole OR expression is ANDed as one unit. A record passes if it was
                        // born after the 15-year cut-off and no later than today, or if it has a
                        // birth date on or before the 5-year cut-off.
                        queryContainer &= query.DateRange(x => x.Field(y => y.DoiTuong2.NgaySinh).GreaterThan(ago15Year).LessThanOrEquals(dateNow))
                        || (query.DateRange(x => x.Field(y => y.DoiTuong2.NgaySinh).LessThanOrEquals(ago5Year))
                        && query.Exists(x => x.Field(y => y.DoiTuong2.NgaySinh)));

                    }
                    else
                    {
                        queryContainer &= query.Term(x => x.Field(y => y.DoiTuong2.LaBenhNhan).Value(true));
                        queryContainer &= query.DateRange(x => x.Field(y => y.DoiTuong2.NgaySinh).LessThan(ago5Year));
                    }
                }
            }

            // KHOẢNG VÙNG, TỈNH, QUẬN
            if (searchBO.LoaiDiaChi == (int)EnumKhuVuc.DkThuongTru)
            {

                // LoaiDiaChi picks which set of address fields is searched. For permanent
                // residence each level accepts either the DiaChiThuongTru field or the HanhChinh1
                // field. The levels are ANDed with each other, so giving both TinhId and HuyenId
                // requires both to match, and nothing checks that the IDs are consistent.
                if (searchBO.VungMienId != null) //VÙNG
                {
                    queryContainer &= query.Term(x => x.Field(y => y.DoiTuong2.DiaChiThuongTruVungMienId).Value(searchBO.VungMienId)) ||
                        query.Term(x => x.Field(y => y.DoiTuong2.HanhChinh1VungMienId).Value(searchBO.VungMienId));
                }

                if (searchBO.TinhId != null) //TỈNH
                {

                    queryContainer &= query.Term(x => x.Field(y => y.DoiTuong2.DiaChiThuongTruTinhId).Value(searchBO.TinhId)) ||
                        query.Term(x => x.Field(y => y.DoiTuong2.HanhChinh1TinhId).Value(searchBO.TinhId));
                }

                if (searchBO.HuyenId != null) //HUYỆN
                {

                    queryContainer &= query.Term(x => x.Field(y => y.DoiTuong2.DiaChiThuongTruHuyenId).Value(searchBO.HuyenId)) ||
                        query.Term(x => x.Field(y => y.DoiTuong2.HanhChinh1HuyenId).Value(searchBO.HuyenId));
                }

                if (searchBO.XaId != null) //XÃ
                {
                    queryContainer &= query.Term(x => x.Field(y => y.DoiTuong2.DiaChiThuongTruXaId).Value(searchBO.XaId)) ||
                        query.Term(x => x.Field(y => y.DoiTuong2.HanhChinh1XaId).Value(searchBO.XaId));
                }

                if (searchBO.ThonApId != null) //APTHON
                {
                    queryContainer &= query.Term(x => x.Field(y => y.DoiTuong2.DiaChiThuongTruThonApId).Value(searchBO.ThonApId)) ||
                        query.Term(x => x.Field(y => y.DoiTuong2.HanhChinh1ThonApId).Value(searchBO.ThonApId));
                }
            }

            else if (searchBO.LoaiDiaChi == (int)EnumKhuVuc.DkTamTru)
            {

                if (searchBO.VungMienId != null) //VÙNG
                {
                    // For temporary residence only the HanhChinh2 fields are checked, with no
                    // second field as an alternative.
                    queryContainer &= query.Term(x => x.Field(y => y.DoiTuong2.HanhChinh2VungMienId).Value(searchBO.VungMienId));
                }

                if (searchBO.TinhId != null) //TỈNH
                {

                    queryContainer &= query.Term(x => x.Field(y => y.DoiTuong2.HanhChinh2TinhId).Value(searchBO.TinhId));
                }

                if (searchBO.HuyenId != null) //HUYỆN
                {

                    queryContainer &= query.Term(x => x.Field(y => y.DoiTuong2.HanhChinh2HuyenId).Value(searchBO.HuyenId));
                }

                if (searchBO.XaId != null) //XÃ
                {
                    queryContainer &= query.Term(x => x.Field(y => y.DoiTuong2.HanhChinh2XaId).Value(searchBO.XaId));
                }

                if (searchBO.ThonApId != null) //APTHON
                {
                    queryContainer &= query.Term(x => x.Field(y => y.DoiTuong2.HanhChinh2ThonApId).Value(searchBO.ThonApId));
                }
            }

            else if (searchBO.LoaiDiaChi == (int)EnumKhuVuc.NoiO)
            {
                if (searchBO.VungMienId != null) //VÙNG
                {
                    // The NoiO branch uses only the NoiO fields. A LoaiDiaChi value outside the
                    // three handled kinds adds no address clause, even if IDs are given.
                    queryContainer &= query.Term(x => x.Field(y => y.DoiTuong2.NoiOVungMienId).Value(searchBO.VungMienId));
                }

                if (searchBO.TinhId != null) //TỈNH
                {

                    queryContainer &= query.Term(x => x.Field(y => y.DoiTuong2.NoiOTinhId).Value(searchBO.TinhId));
                }

                if (searchBO.HuyenId != null) //HUYỆN
                {

                    queryContainer &= query.Term(x => x.Field(y => y.DoiTuong2.NoiOHuyenId).Value(searchBO.HuyenId));
                }

                if (searchBO.XaId != null) //XÃ
                {
                    queryContainer &= query.Term(x => x.Field(y => y.DoiTuong2.NoiOXaId).Value(searchBO.XaId));
                }

                if (searchBO.ThonApId != null) //APTHON
                {
                    queryContainer &= query.Term(x => x.Field(y => y.DoiTuong2.NoiOThonApId).Value(searchBO.ThonApId));
                }
            }

            //ĐƠN VỊ TẠO

            if (searchBO.DonViTao != null)
            {
                // A new Entities context is created for this lookup each time the filter is used.
                // The unit's user is then matched through the login name stored in NguoiTaoId.
                dmNguoidungBusiness = new DmNguoidungBusiness(new Entities());
                var nguoiTao = dmNguoidungBusiness.GetByCoSoId(searchBO.DonViTao.Value);
                if (nguoiTao != null)
                {
                    queryContainer &= query.Term(x => x.Field(y => y.DoiTuong2.NguoiTaoId).Value(nguoiTao.TENDANGNHAP));
                }
                else
                {
                    // When no user is found for the unit, the filter is still applied with the
                    // value "0". Records only match if NguoiTaoId holds "0".
                    queryContainer &= query.Term(x => x.Field(y => y.DoiTuong2.NguoiTaoId).Value("0"));
                }
            }


            // THÔNG TIN BỆNH NHÂN
            if (searchBO.DanTocId != null)
            {
                queryContainer &= query.Term(x => x.Field(y => y.DoiTuong2.DanTocId).Value(searchBO.DanTocId));
            }


            if (searchBO.NgaySinhTu != null)
            {
                // ParseExact needs exactly the dd/MM/yyyy pattern and throws a FormatException
                // otherwise, including for an empty string, because only null is skipped. The
                // lower bound is inclusive.
                var ngaySinhTu = DateTime.ParseExact(searchBO.NgaySinhTu, "dd/MM/yyyy", null);
                queryContainer &= query.DateRange(x => x.Field(y => y.DoiTuong2.NgaySinh).GreaterThanOrEquals(ngaySinhTu));
            }
            if (searchBO.NgaySinhToi != null)
            {
                // The upper bound is moved one day ahead and made exclusive. So "31/12/2020"
                // becomes < 01/01/2021 00:00, which takes in every time on the chosen day only.
                var ngaySinhToi = DateTime.ParseExact(searchBO.NgaySinhToi, "dd/MM/yyyy", null).AddDays(1);
                queryContainer &= query.DateRange(x => x.Field(y => y.DoiTuong2.NgaySinh).LessThan(ngaySinhToi));
            }

            if (!string.IsNullOrWhiteSpace(searchBO.MaDoiTuong))
            {
                // Term is an exact, unanalyzed comparison, so the code must match the stored value
                // character for character. Strings that are only whitespace are skipped.
                queryContainer &= query.Term(x => x.Field(y => y.DoiTuong2.MaDoituong).Value(searchBO.MaDoiTuong));
            }

            if (!string.IsNullOrWhiteSpace(searchBO.TenDoiTuong))
            {
                // MatchPhrase analyzes the text and needs its words to appear together and in
                // order. For example, a search for part of a full name still matches, but words in
                // a different order do not.
                queryContainer &= query.MatchPhrase(x => x.Field(y => y.DoiTuong2.TenDoituong).Query(searchBO.TenDoiTuong));
            }

            if (!string.IsNullOrWhiteSpace(searchBO.TenMe))
            {
                queryContainer &= query.MatchPhrase(x => x.Field(y => y.DoiTuong2.HoTenMe).Query(searchBO.TenMe));
            }

            if (!string.IsNullOrWhiteSpace(searchBO.TenBo))
            {
                queryContainer &= query.MatchPhrase(x => x.Field(y => y.DoiTuong2.HoTenBo).Query(searchBO.TenBo));
            }

            if (!string.IsNullOrWhiteSpace(searchBO.TenNguoiGiamHo))
            {
                queryContainer &= query.MatchPhrase(x => x.Field(y => y.DoiTuong2.TenNguoiGiamHo).Query(searchBO.TenNguoiGiamHo));
            }
            if (!string.IsNullOrWhiteSpace(searchBO.MaDinhDanh))
            {
                // MaDinhDanh is an exact Term match, like MaDoiTuong.
                queryContainer &= query.Term(x => x.Field(y => y.DoiTuong2.MaDinhDanh).Value(searchBO.MaDinhDanh));
            }
            // SĐT QUẦY/CHĂM SÓC KH/NGƯỜI THÂN
            if (!string.IsNullOrWhiteSpace(searchBO.SoDienThoai)) //SDT
            {
                // One phone number is checked against three fields. A hit in any one of them is
                // enough, and the OR group as a whole is ANDed onto the query.
                queryContainer &= query.Term(x => x.Field(y => y.DoiTuong2.SoDienThoaiNguoiThan).Value(searchBO.SoDienThoai))
                    || query.Term(x => x.Field(y => y.DoiTuong2.SoDienThoaiChamSoc).Value(searchBO.SoDienThoai))
                    || query.Term(x => x.Field(y => y.DoiTuong2.SoDienThoai).Value(searchBO.SoDienThoai));
            }


            // THEO DÕI
            // TINH_TRANG_THEO_DOI 1- con theo doi,0- het theo doi, 2- het acc, 3- tat ca
            if (searchBO.TinhTrangTheoDoi == (int)EnumTinhTrangTheoDoi.ConTheoDoi)
            {
                // Only ConTheoDoi and HetTheoDoi add a clause. Any other TinhTrangTheoDoi value,
                // such as the "all" option, leaves follow-up status unfiltered.
                queryContainer &= query.Term(x => x.Field(y => y.DoiTuong2.DoHetTheoDoi).Value(false));
            }
            else if (searchBO.TinhTrangTheoDoi == (int)EnumTinhTrangTheoDoi.HetTheoDoi)
            {
                queryContainer &= query.Term(x => x.Field(y => y.DoiTuong2.DoHetTheoDoi).Value(true));
            }

            //TinhTrangMangThai 1 - 3 thang dau,2 > 3 thang dau, 3 - ALL
            if (searchBO.TinhTrangMangThai == (int)EnumTinhTrangMangThai.BaThangDau)
            {
                // A record needs all four parts. It must be pregnant, have LaThangTheoDoi false,
                // and have a follow-up date after the ten-month cut-off. The last part accepts a
                // follow-up date up to today, or a record with no follow-up date at all.
                queryContainer &= query.Term(x => x.Field(y => y.DoiTuong2.LaDangMangThai).Value(true))
                    && query.Term(x => x.Field(y => y.DoiTuong2.LaThangTheoDoi).Value(false))
                    && query.DateRange(x => x.Field(y => y.DoiTuong2.NgayThangTheoDoi).GreaterThan(ago10month))
                    && (query.DateRange(x => x.Field(y => y.DoiTuong2.NgayThangTheoDoi).LessThanOrEquals(dateNow))
                    || !query.Exists(x => x.Field(y => y.DoiTuong2.NgayThangTheoDoi)));
            }

            else if (searchBO.TinhTrangMangThai == (int)EnumTinhTrangMangThai.LonHonBaThangDau)
            {
                // A pregnant record with a follow-up date that does not meet the rest of the
                // BaThangDau block, so the two options never overlap. Any change to one must be
                // mirrored here.
                queryContainer &= query.Term(x => x.Field(y => y.DoiTuong2.LaDangMangThai).Value(true))
                    && query.Exists(x => x.Field(y => y.DoiTuong2.NgayThangTheoDoi))
                    && !(query.Term(x => x.Field(y => y.DoiTuong2.LaThangTheoDoi).Value(false))
                    && query.DateRange(x => x.Field(y => y.DoiTuong2.NgayThangTheoDoi).GreaterThan(ago10month))
                    && (query.DateRange(x => x.Field(y => y.DoiTuong2.NgayThangTheoDoi).LessThanOrEquals(dateNow))
                    || !query.Exists(x => x.Field(y => y.DoiTuong2.NgayThangTheoDoi))));
            }

            // The container holds only the conditions; paging, sorting and running the search are
            // left to the caller.
            return
                queryContainer;
        }
    }
}
