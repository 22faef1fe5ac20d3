/*
 * Builds the Elasticsearch filter for the 0303 vaccination-history report over
 * DoiTuongLichSuTiemBo documents by AND-ing term, date-range and nested clauses onto one
 * QueryContainer. It starts with the vaccination-date window and fixed flags. It then adds a
 * birth-year window and an antigen clause chosen by loaiVacxin, and an optional user-supplied
 * birth-date range. Finally it adds a location scope, taken either from searchBO's own area ids
 * (cumulative mode) or from diaPhuongId. Each step reassigns queryContainer, so every clause added
 * joins the same bool must/must_not, and the order of steps does not change the result.
 */
using AutoMapper;
using AutoMapper.Configuration;
using AutoMapper.QueryableExtensions;
using Business.CommonBusiness.Elasticsearch;
using DAL;
using System;
using System.Data.Common;
using System.Linq;
using Newtonsoft.Json;
using System.Linq.Expressions;
using Elasticsearch.Net;
using Nest;
using Business.CommonBusiness;

namespace Business.Business
{
    public partial class LichSuTiem2Business : GenericBussiness<Model.TCMR.LICH_SU_TIEM_2>
    {
        /// <summary>
        /// Returns a query whose clauses must all match. searchBO supplies the date strings and
        /// area ids. diaPhuongId is the area or facility id used outside cumulative mode. loaiCoSo
        /// picks facility-level versus area-level scoping. LoaiDuLieu picks whether the
        /// registration-area field must match, must not match, or is ignored. congDon switches the
        /// id source to searchBO.
        /// </summary>
        private QueryContainer BuildQueryContainerLichSuTiemMau0303(QueryContainerDescriptor<DoiTuongLichSuTiemBo> query,
            CommonBusiness.BaoCaoSearchBO searchBO, decimal diaPhuongId, Int16? loaiCoSo, int LoaiDuLieu, bool congDon, int loaiVacxin)
        {
            // Từ ngày/ đến ngày
            DateTime tuNgay = DateTime.ParseExact(searchBO.TU_NGAY, "dd/MM/yyyy", null);
            // The start bound is inclusive and starts at local midnight of TU_NGAY, shifted to UTC
            // by the server's offset.
            QueryContainer queryContainer = query.DateRange(r =>
                        r.Field(f => f.NGAY_TIEM)
                        .GreaterThanOrEquals(tuNgay.ToUniversalTime())
                    );
            DateTime denNgay = DateTime.ParseExact(searchBO.TOI_NGAY, "dd/MM/yyyy", null);
            // Adding a day and using LessThan makes the end date inclusive. An end day D becomes
            // the exclusive bound midnight of D+1, so every time on day D still matches.
            DateTime toiNgay = denNgay.AddDays(1);
            queryContainer = queryContainer && query.DateRange(r =>
                        r.Field(f => f.NGAY_TIEM)
                        .LessThan(toiNgay.ToUniversalTime())
                    );

            // These two fixed terms are applied on every call, regardless of report type or
            // location.
            queryContainer = queryContainer && query.Term(t => t.Field(f => f.TCMR).Value(1));

            queryContainer = queryContainer && query.Term(t => t.Field(f => f.LST_IS_ACTIVE).Value(0));


            // A LOAI_BAO_CAO of zero or below adds no HINH_THUC_TIEM_CHUNG filter, so every value
            // of that field matches.
            if (searchBO.LOAI_BAO_CAO > 0)
            {
                queryContainer = queryContainer && query.Term(t => t.Field(f => f.HINH_THUC_TIEM_CHUNG).Value(searchBO.LOAI_BAO_CAO));
            }

            // Đúng, đủ
            if (loaiVacxin == 1)
            {
                // The birth window is built from calendar years, not from the exact start date. If
                // tuNgay falls in year Y, births from 1 January of Y-2 up to, but not including, 1
                // January of Y match, which is two full years. loaiVacxin values other than 1, 3
                // and 4 add neither this window nor an antigen clause.
                DateTime tuNgaySinhLayDuLieu = new DateTime(tuNgay.Year - 2, 1, 1);
                DateTime toiNgaySinhLayDuLieu = new DateTime(tuNgay.Year, 1, 1);
                queryContainer = queryContainer && query.DateRange(r =>
                                   r.Field(f => f.NGAY_SINH)
                                   .GreaterThanOrEquals(tuNgaySinhLayDuLieu.ToUniversalTime())
                                   );

                queryContainer = queryContainer && query.DateRange(r =>
                                    r.Field(f => f.NGAY_SINH)
                                    .LessThan(toiNgaySinhLayDuLieu.ToUniversalTime())
                                   );

                // The nested query matches a document when at least one element of
                // LICH_SU_TIEM_KHANG_NGUYEN has the given KHANG_NGUYEN_ID. The First() call only
                // names the nested field path for NEST and is never executed. The Name sets the
                // clause's query name, which reports which named clauses matched a hit.
                queryContainer = queryContainer && query.Nested(n => n.Name("QueryNested")
                                     .Path(p => p.LICH_SU_TIEM_KHANG_NGUYEN)
                                     .Query(nq => nq.Term(t => t.Field(f => f.LICH_SU_TIEM_KHANG_NGUYEN.First().KHANG_NGUYEN_ID).Value(8)))
                            );
            }
            // An toàn
            else if(loaiVacxin == 3)
            {
                DateTime tuNgaySinhLayDuLieu = new DateTime(tuNgay.Year - 2, 1, 1);
                DateTime toiNgaySinhLayDuLieu = new DateTime(tuNgay.Year, 1, 1);
                queryContainer = queryContainer && query.DateRange(r =>
                                   r.Field(f => f.NGAY_SINH)
                                   .GreaterThanOrEquals(tuNgaySinhLayDuLieu.ToUniversalTime())
                                   );

                queryContainer = queryContainer && query.DateRange(r =>
                                    r.Field(f => f.NGAY_SINH)
                                    .LessThan(toiNgaySinhLayDuLieu.ToUniversalTime())
                                   );

                // This branch has the same shape as the loaiVacxin == 1 branch. Only the
                // KHANG_NGUYEN_ID value differs.
                queryContainer = queryContainer && query.Nested(n => n.Name("QueryNested")
                                     .Path(p => p.LICH_SU_TIEM_KHANG_NGUYEN)
                                     .Query(nq => nq.Term(t => t.Field(f => f.LICH_SU_TIEM_KHANG_NGUYEN.First().KHANG_NGUYEN_ID).Value(290)))
                            );
            }
            // tiêm bù
            else if (loaiVacxin == 4)
            {
                // This branch uses a five-year window. For a start year Y, births from 1 January
                // of Y-5 up to 1 January of Y match.
                DateTime tuNgaySinhLayDuLieu = new DateTime(tuNgay.Year - 5, 1, 1);
                DateTime toiNgaySinhLayDuLieu = new DateTime(tuNgay.Year, 1, 1);
                queryContainer = queryContainer && query.DateRange(r =>
                                   r.Field(f => f.NGAY_SINH)
                                   .GreaterThanOrEquals(tuNgaySinhLayDuLieu.ToUniversalTime())
                                   );

                queryContainer = queryContainer && query.DateRange(r =>
                                    r.Field(f => f.NGAY_SINH)
                                    .LessThan(toiNgaySinhLayDuLieu.ToUniversalTime())
                                   );

                queryContainer = queryContainer && query.Nested(n => n.Name("QueryNested")
                                     .Path(p => p.LICH_SU_TIEM_KHANG_NGUYEN)
                                     .Query(nq => nq.Term(t => t.Field(f => f.LICH_SU_TIEM_KHANG_NGUYEN.First().KHANG_NGUYEN_ID).Value(9)))
                            );
            }
            // Điều kiện ngày sinh
            if (searchBO.LOAI_NGAY_SINH == 1)
            {
                // This range is AND-ed with any birth window added above, so the result is their
                // intersection. If the two ranges do not overlap, no document can match. The same
                // dd/MM/yyyy parsing rule and the inclusive end-day handling used for NGAY_TIEM
                // apply here.
                DateTime tuNgaySinh = DateTime.ParseExact(searchBO.NGAYSINH_TU_NGAY, "dd/MM/yyyy", null);
                queryContainer = queryContainer && query.DateRange(r =>
                                   r.Field(f => f.NGAY_SINH)
                                   .GreaterThanOrEquals(tuNgaySinh.ToUniversalTime())
                                   );
                DateTime denNgaySinh = DateTime.ParseExact(searchBO.NGAYSINH_TOI_NGAY, "dd/MM/yyyy", null);
                DateTime toiNgaySinh = denNgaySinh.AddDays(1);
                queryContainer = queryContainer && query.DateRange(r =>
                                    r.Field(f => f.NGAY_SINH)
                                    .LessThan(toiNgaySinh.ToUniversalTime())
                                   );
            }
            // Phục vụ cho mốc thống kê cộng dồn
            if (congDon)
            {
                // In cumulative mode the scope comes from searchBO's own area ids, selected by
                // CAP_ID, and diaPhuongId is ignored. A CAP_ID outside 1 to 4 adds no location
                // clause at all.
                if (searchBO.CAP_ID == 4)
                {
                    queryContainer = queryContainer && query.Term(t => t.Field(f => f.CO_SO_XA_ID).Value(searchBO.XA_ID));
                    if (LoaiDuLieu == 1)
                    {
                        queryContainer = queryContainer && query.Term(t => t.Field(f => f.XA_DANG_KY_ID).Value(searchBO.XA_ID));
                    }
                    else if (LoaiDuLieu == 2)
                    {
                        // The negation adds a must_not clause. With LoaiDuLieu 2, this keeps
                        // records vaccinated at a facility in the area whose registration area is
                        // different. A document lacking the XA_DANG_KY_ID field also satisfies it.
                        queryContainer = queryContainer && !query.Term(t => t.Field(f => f.XA_DANG_KY_ID).Value(searchBO.XA_ID));
                    }
                }

                else if (searchBO.CAP_ID == 3)
                {
                    queryContainer = queryContainer && query.Term(t => t.Field(f => f.CO_SO_HUYEN_ID).Value(searchBO.HUYEN_ID));
                    if (LoaiDuLieu == 1)
                    {
                        queryContainer = queryContainer && query.Term(t => t.Field(f => f.HUYEN_DANG_KY_ID).Value(searchBO.HUYEN_ID));
                    }
                    else if (LoaiDuLieu == 2)
                    {
                        queryContainer = queryContainer && !query.Term(t => t.Field(f => f.HUYEN_DANG_KY_ID).Value(searchBO.HUYEN_ID));
                    }

                }
                else if (searchBO.CAP_ID == 2)
                {
                    queryContainer = queryContainer && query.Term(t => t.Field(f => f.CO_SO_TINH_ID).Value(searchBO.TINH_ID));
                    if (LoaiDuLieu == 1)
                    {
                        queryContainer = queryContainer && query.Term(t => t.Field(f => f.TINH_DANG_KY_ID).Value(searchBO.TINH_ID));
                    }
                    else if (LoaiDuLieu == 2)
                    {
                        queryContainer = queryContainer && !query.Term(t => t.Field(f => f.TINH_DANG_KY_ID).Value(searchBO.TINH_ID));
                    }

                }
                else if (searchBO.CAP_ID == 1)
                {
                    queryContainer = queryContainer && query.Term(t => t.Field(f => f.CO_SO_VUNG_MIEN_ID).Value(searchBO.VUNG_MIEN_ID));
                    if (LoaiDuLieu == 1)
                    {
                        queryContainer = queryContainer && query.Term(t => t.Field(f => f.VUNG_MIEN_DANG_KY_ID).Value(searchBO.VUNG_MIEN_ID));
                    }
                    else if (LoaiDuLieu == 2)
                    {
                        queryContainer = queryContainer && !query.Term(t => t.Field(f => f.VUNG_MIEN_DANG_KY_ID).Value(searchBO.VUNG_MIEN_ID));
                    }
                }
            }
            else
            {
                // A null loaiCoSo does not equal 0, so a null value falls to the else branch and
                // filters by CO_SO_TIEM_ID.
                if (loaiCoSo == 0)
                {
                    if (searchBO.CAP_ID == 4)
                    {
                        queryContainer = queryContainer && query.Term(t => t.Field(f => f.CO_SO_XA_ID).Value(diaPhuongId));
                        if (LoaiDuLieu == 1)
                        {
                            queryContainer = queryContainer && query.Term(t => t.Field(f => f.XA_DANG_KY_ID).Value(diaPhuongId));
                        }
                        else if (LoaiDuLieu == 2)
                        {
                            queryContainer = queryContainer && !query.Term(t => t.Field(f => f.XA_DANG_KY_ID).Value(diaPhuongId));
                        }
                    }

                    else if (searchBO.CAP_ID == 3)
                    {
                        // At CAP_ID 3, diaPhuongId is matched against the same CO_SO_XA_ID and
                        // XA_DANG_KY_ID fields as at CAP_ID 4. The field used is therefore one
                        // level below the one cumulative mode uses for the same CAP_ID. For
                        // example, CAP_ID 3 here filters on XA fields, while cumulative mode
                        // filters on HUYEN fields.
                        queryContainer = queryContainer && query.Term(t => t.Field(f => f.CO_SO_XA_ID).Value(diaPhuongId));
                        if (LoaiDuLieu == 1)
                        {
                            queryContainer = queryContainer && query.Term(t => t.Field(f => f.XA_DANG_KY_ID).Value(diaPhuongId));
                        }
                        else if (LoaiDuLieu == 2)
                        {
                            queryContainer = queryContainer && !query.Term(t => t.Field(f => f.XA_DANG_KY_ID).Value(diaPhuongId));
                        }

                    }
                    else if (searchBO.CAP_ID == 2)
                    {
                        queryContainer = queryContainer && query.Term(t => t.Field(f => f.CO_SO_HUYEN_ID).Value(diaPhuongId));
                        if (LoaiDuLieu == 1)
                        {
                            queryContainer = queryContainer && query.Term(t => t.Field(f => f.HUYEN_DANG_KY_ID).Value(diaPhuongId));
                        }
                        else if (LoaiDuLieu == 2)
                        {
                            queryContainer = queryContainer && !query.Term(t => t.Field(f => f.HUYEN_DANG_KY_ID).Value(diaPhuongId));
                        }

                    }
                    else if (searchBO.CAP_ID == 0 || searchBO.CAP_ID == 1)
                    {
                        // CAP_ID 0 and 1 share this branch and filter on TINH fields. Any other
                        // CAP_ID adds no location clause when loaiCoSo is 0.
                        queryContainer = queryContainer && query.Term(t => t.Field(f => f.CO_SO_TINH_ID).Value(diaPhuongId));
                        if (LoaiDuLieu == 1)
                        {
                            queryContainer = queryContainer && query.Term(t => t.Field(f => f.TINH_DANG_KY_ID).Value(diaPhuongId));
                        }
                        else if (LoaiDuLieu == 2)
                        {
                            queryContainer = queryContainer && !query.Term(t => t.Field(f => f.TINH_DANG_KY_ID).Value(diaPhuongId));
                        }

                    }
                }
                else
                {
                    // For a non-zero loaiCoSo, diaPhuongId is used as a facility id. No
                    // registration-area clause is added, so LoaiDuLieu has no effect here.
                    queryContainer = queryContainer && query.Term(t => t.Field(f => f.CO_SO_TIEM_ID).Value(diaPhuongId));
                }
            }


            // The caller receives the combined container. No clauses have been sent to
            // Elasticsearch at this point.
            return queryContainer;
        }
    }
}
