/*
 * Builds a NEST query over DoiTuongLichSuTiemBo documents by AND-ing filter clauses onto one
 * QueryContainer. The first clauses apply to every call: an injection-date window from searchBO
 * and a term that keeps only documents with LST_IS_ACTIVE equal to 0. A birth-date window and a
 * nested antigen term are then added, chosen by loaiVacxin. Last comes one area term, chosen by
 * congDon and CAP_ID. The caller passes in the descriptor and runs the combined container that
 * comes back.
 */
using AutoMapper;
using AutoMapper.QueryableExtensions;
using Business.CommonBusiness;
using Business.CommonBusiness.Elasticsearch;
using Model.TCMR;
using Nest;
using System;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using System.Web.UI;

namespace Business.Business
{
    public partial class LichSuTiem2Business : GenericBussiness<LICH_SU_TIEM_2>
    {
        /// <summary>
        /// diaPhuongId is used only when congDon is false; otherwise the area value comes from the
        /// matching searchBO field.
        /// </summary>
        private QueryContainer BuildQueryContainerAdvancedMau03(QueryContainerDescriptor<DoiTuongLichSuTiemBo> query,
            BaoCaoSearchBO searchBO, decimal diaPhuongId, bool congDon, int loaiVacxin)
        {
            // Starts as null so the first &= returns just the first clause, since NEST treats a
            // null operand as no condition. Each later &= adds one more required clause.
            QueryContainer queryContainer = null;
            var today = DateTime.Now.Date;

            // ParseExact needs the exact dd/MM/yyyy form and throws FormatException otherwise. The
            // result has Kind Unspecified, so ToUniversalTime treats it as local time before the
            // range is sent.
            var tuNgay = DateTime.ParseExact(searchBO.TU_NGAY, "dd/MM/yyyy", null);

            queryContainer &= query
                .DateRange(r => r
                .Field(f => f.NGAY_TIEM)
                .GreaterThanOrEquals(tuNgay.ToUniversalTime())
            );

            // One day is added and the bound below is exclusive, so the whole end day is included.
            // For example, TOI_NGAY "31/03/2023" becomes 2023-04-01, and LessThan keeps all
            // injections dated 31 March.
            var toiNgay = DateTime.ParseExact(searchBO.TOI_NGAY, "dd/MM/yyyy", null).AddDays(1);

            queryContainer &= query
                .DateRange(r => r
                .Field(f => f.NGAY_TIEM)
                .LessThan(toiNgay.ToUniversalTime())
            );

            // Bỏ những bản ghi đã bị xóa
            queryContainer &= query
                .Term(t => t
                .Field(f => f.LST_IS_ACTIVE)
                .Value(0));

            // Vắcxin lao
            if (loaiVacxin == 1)
            {
                // Birth years are taken as whole calendar years before the start year. With
                // TU_NGAY "15/03/2023" the range is [2021-01-01, 2023-01-01), which covers
                // children born in 2021 or 2022.
                var tuNgaySinhLayDuLieu = new DateTime(tuNgay.Year - 2, 1, 1);
                var toiNgaySinhLayDuLieu = new DateTime(tuNgay.Year, 1, 1);

                queryContainer &= query
                    .DateRange(r => r
                    .Field(f => f.NGAY_SINH)
                    .GreaterThanOrEquals(tuNgaySinhLayDuLieu.ToUniversalTime())
                );

                queryContainer &= query
                    .DateRange(r => r
                    .Field(f => f.NGAY_SINH)
                    .LessThan(toiNgaySinhLayDuLieu.ToUniversalTime())
                );

                // The antigen condition runs as a nested query. A document matches if any one of
                // its LICH_SU_TIEM_KHANG_NGUYEN entries has the given KHANG_NGUYEN_ID. First()
                // only names the field path for NEST and is not evaluated on data.
                queryContainer &= query
                    .Nested(n => n
                    .Name("QueryNested")
                    .Path(p => p.LICH_SU_TIEM_KHANG_NGUYEN)
                    .Query(nq => nq
                        .Term(t => t
                            .Field(f => f.LICH_SU_TIEM_KHANG_NGUYEN.First().KHANG_NGUYEN_ID)
                        .Value(8)
                    )
                ));
            }

            // Vắcxin viêm gan B trẻ em
            else if (loaiVacxin == 2)
            {
                var tuNgaySinhLayDuLieu = new DateTime(tuNgay.Year - 2, 1, 1);
                // Unlike the other branches, this upper bound is 1 April of the start year, not 1
                // January. With a 2023 start date it also takes in births from January to March
                // 2023.
                var toiNgaySinhLayDuLieu = new DateTime(tuNgay.Year, 4, 1);

                queryContainer &= query
                    .DateRange(r => r
                    .Field(f => f.NGAY_SINH)
                    .GreaterThanOrEquals(tuNgaySinhLayDuLieu.ToUniversalTime())
                );

                queryContainer &= query
                    .DateRange(r => r
                    .Field(f => f.NGAY_SINH)
                    .LessThan(toiNgaySinhLayDuLieu.ToUniversalTime())
                );

                queryContainer &= query
                    .Nested(n => n
                    .Name("QueryNested")
                    .Path(p => p.LICH_SU_TIEM_KHANG_NGUYEN)
                    .Query(nq => nq
                        .Term(t => t
                            .Field(f => f.LICH_SU_TIEM_KHANG_NGUYEN.First().KHANG_NGUYEN_ID)
                        .Value(176)
                    )
                ));
            }

            // Vắcxin uốn ván
            else if (loaiVacxin == 3)
            {
                var tuNgaySinhLayDuLieu = new DateTime(tuNgay.Year - 2, 1, 1);
                var toiNgaySinhLayDuLieu = new DateTime(tuNgay.Year, 1, 1);

                queryContainer &= query
                    .DateRange(r => r
                    .Field(f => f.NGAY_SINH)
                    .GreaterThanOrEquals(tuNgaySinhLayDuLieu.ToUniversalTime())
                );

                queryContainer &= query
                    .DateRange(r => r
                    .Field(f => f.NGAY_SINH)
                    .LessThan(toiNgaySinhLayDuLieu.ToUniversalTime())
                );

                queryContainer &= query
                    .Nested(n => n
                    .Name("QueryNested")
                    .Path(p => p.LICH_SU_TIEM_KHANG_NGUYEN)
                    .Query(nq => nq
                        .Term(t => t
                            .Field(f => f.LICH_SU_TIEM_KHANG_NGUYEN.First().KHANG_NGUYEN_ID)
                        .Value(5)
                    )
                ));
            }

            // Vắc xin cúm
            else if (loaiVacxin == 4)
            {
                // This branch looks five years back. For a 2023 start it covers births from
                // 2018-01-01 up to, but not including, 2023-01-01.
                var tuNgaySinhLayDuLieu = new DateTime(tuNgay.Year - 5, 1, 1);
                var toiNgaySinhLayDuLieu = new DateTime(tuNgay.Year, 1, 1);

                queryContainer &= query
                    .DateRange(r => r
                    .Field(f => f.NGAY_SINH)
                    .GreaterThanOrEquals(tuNgaySinhLayDuLieu.ToUniversalTime())
                );

                queryContainer &= query
                    .DateRange(r => r
                    .Field(f => f.NGAY_SINH)
                    .LessThan(toiNgaySinhLayDuLieu.ToUniversalTime())
                );

                queryContainer &= query
                    .Nested(n => n
                    .Name("QueryNested")
                    .Path(p => p.LICH_SU_TIEM_KHANG_NGUYEN)
                    .Query(nq => nq
                        .Term(t => t
                            .Field(f => f.LICH_SU_TIEM_KHANG_NGUYEN.First().KHANG_NGUYEN_ID)
                        .Value(9)
                    )
                ));
            }

            // When loaiVacxin is not 1–4, no birth-date or antigen clause is added, and only the
            // date, active and area filters apply.
            if (congDon)
            {
                // With congDon true, each CAP_ID from 1 to 4 matches a pair of fields: the
                // registration area field and its own searchBO id, for example XA_DANG_KY_ID with
                // XA_ID. For any other CAP_ID no area term is added.
                if (searchBO.CAP_ID == 4)
                {
                    queryContainer &= query
                        .Term(t => t
                        .Field(f => f.XA_DANG_KY_ID)
                        .Value(searchBO.XA_ID)
                    );
                }
                else if (searchBO.CAP_ID == 3)
                {
                    queryContainer &= query
                        .Term(t => t
                        .Field(f => f.HUYEN_DANG_KY_ID)
                        .Value(searchBO.HUYEN_ID)
                    );
                }
                else if (searchBO.CAP_ID == 2)
                {
                    queryContainer &= query
                        .Term(t => t
                        .Field(f => f.TINH_DANG_KY_ID)
                        .Value(searchBO.TINH_ID)
                    );
                }
                else if (searchBO.CAP_ID == 1)
                {
                    queryContainer &= query
                        .Term(t => t
                        .Field(f => f.VUNG_MIEN_DANG_KY_ID)
                        .Value(searchBO.VUNG_MIEN_ID)
                    );
                }
            }
            else
            {
                // With congDon false, every branch compares against diaPhuongId. The field being
                // matched sits one level below the area that CAP_ID names; for CAP_ID 2, for
                // example, the code matches on HUYEN_DANG_KY_ID.
                if (searchBO.CAP_ID == 4)
                {
                    queryContainer &= query
                        .Term(t => t
                        .Field(f => f.XA_DANG_KY_ID)
                        .Value(diaPhuongId)
                    );
                }
                else if (searchBO.CAP_ID == 3)
                {
                    queryContainer &= query
                        .Term(t => t
                        .Field(f => f.XA_DANG_KY_ID)
                        .Value(diaPhuongId)
                    );
                }
                else if (searchBO.CAP_ID == 2)
                {
                    queryContainer &= query
                        .Term(t => t
                        .Field(f => f.HUYEN_DANG_KY_ID)
                        .Value(diaPhuongId)
                    );
                }
                else if (searchBO.CAP_ID == 0 || searchBO.CAP_ID == 1)
                {
                    // CAP_ID 0 and 1 share this branch and filter on TINH_DANG_KY_ID. Any other
                    // CAP_ID value adds no area term.
                    queryContainer &= query
                        .Term(t => t
                        .Field(f => f.TINH_DANG_KY_ID)
                        .Value(diaPhuongId)
                    );
                }
            }

            // If the loaiVacxin and CAP_ID branches add nothing, the container still holds the two
            // date bounds and the LST_IS_ACTIVE term.
            return queryContainer;
        }
    }
}
