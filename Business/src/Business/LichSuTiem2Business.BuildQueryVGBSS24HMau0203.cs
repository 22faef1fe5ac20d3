/*
 * Builds a NEST Elasticsearch query over DoiTuongLichSuTiemBo documents for a vaccination report
 * by ANDing filters onto one QueryContainer with NEST's && operator. Fixed filters come first:
 * NGAY_TIEM within the inclusive TU_NGAY–TOI_NGAY day range, THU_TU_MUI_TIEM 1, TCMR 1,
 * LST_IS_ACTIVE 0, and a birth-date floor derived from the start year. An optional
 * HINH_THUC_TIEM_CHUNG filter follows, then location filters. When congDon is true, the location
 * ids come from searchBO and depend on CAP_ID. Otherwise they come from diaPhuongId and depend on
 * loaiCoSo and CAP_ID.
 */
using Business.CommonBusiness;
using Business.CommonBusiness.Elasticsearch;
using Model.TCMR;
using Nest;
using System;

namespace Business.Business
{
    public partial class LichSuTiem2Business : GenericBussiness<LICH_SU_TIEM_2>
    {
        /// <summary>
        /// TU_NGAY and TOI_NGAY must match "dd/MM/yyyy" exactly, or ParseExact throws before any
        /// query is built. diaPhuongId is only read when congDon is false.
        /// </summary>
        private QueryContainer BuildQueryContainerLichSuTiemVGBSS_24HMau0203(QueryContainerDescriptor<DoiTuongLichSuTiemBo> query, BaoCaoSearchBO searchBO, decimal diaPhuongId, short? loaiCoSo, bool congDon)
        {
            QueryContainer queryContainer = default(QueryContainer);
            DateTime now = DateTime.Now;
            _ = now.Date;
            // With a null provider, ParseExact uses the current culture, and the parsed value has
            // DateTimeKind.Unspecified. The later ToUniversalTime calls therefore treat it as
            // server-local midnight and shift it by the local UTC offset.
            now = DateTime.ParseExact(searchBO.TU_NGAY, "dd/MM/yyyy", null);
            DateTime tuNgay = now;
            queryContainer = query.DateRange((DateRangeQueryDescriptor<DoiTuongLichSuTiemBo> r) => r.Field((DoiTuongLichSuTiemBo f) => f.NGAY_TIEM).GreaterThanOrEquals(tuNgay.ToUniversalTime()));
            now = DateTime.ParseExact(searchBO.TOI_NGAY, "dd/MM/yyyy", null);
            // Adding one day and then using LessThan makes the end day inclusive. For a TOI_NGAY
            // of day D, the bound is midnight at the start of D+1, so every time on D matches and
            // nothing on D+1 does.
            DateTime toiNgay = now.AddDays(1.0);
            queryContainer = queryContainer && query.DateRange((DateRangeQueryDescriptor<DoiTuongLichSuTiemBo> r) => r.Field((DoiTuongLichSuTiemBo f) => f.NGAY_TIEM).LessThan(toiNgay.ToUniversalTime()));
            // Term filters run in filter-less must context, so each one must match exactly. Only
            // documents with dose order 1, TCMR 1 and LST_IS_ACTIVE 0 are kept.
            queryContainer = queryContainer && query.Term((TermQueryDescriptor<DoiTuongLichSuTiemBo> t) => t.Field((DoiTuongLichSuTiemBo f) => f.THU_TU_MUI_TIEM).Value(1));
            queryContainer = queryContainer && query.Term((TermQueryDescriptor<DoiTuongLichSuTiemBo> t) => t.Field((DoiTuongLichSuTiemBo f) => f.TCMR).Value(1));
            queryContainer = queryContainer && query.Term((TermQueryDescriptor<DoiTuongLichSuTiemBo> t) => t.Field((DoiTuongLichSuTiemBo f) => f.LST_IS_ACTIVE).Value(0));
            // The birth-date floor is January 1 of the year before the start date. A start date in
            // year Y keeps people born on or after 1 January of Y−1. Births after the range are
            // not excluded here.
            DateTime tuNgaySinhLayDuLieu = new DateTime(tuNgay.Year - 1, 1, 1);
            queryContainer = queryContainer && query.DateRange((DateRangeQueryDescriptor<DoiTuongLichSuTiemBo> r) => r.Field((DoiTuongLichSuTiemBo f) => f.NGAY_SINH).GreaterThanOrEquals(tuNgaySinhLayDuLieu.ToUniversalTime()));
            // A zero or negative LOAI_BAO_CAO adds no HINH_THUC_TIEM_CHUNG restriction.
            if (searchBO.LOAI_BAO_CAO > 0)
            {
                queryContainer = queryContainer && query.Term((TermQueryDescriptor<DoiTuongLichSuTiemBo> t) => t.Field((DoiTuongLichSuTiemBo f) => f.HINH_THUC_TIEM_CHUNG).Value(searchBO.LOAI_BAO_CAO));
            }
            // The cumulative path takes the area id from searchBO at the level named by CAP_ID: 4
            // commune (XA), 3 district (HUYEN), 2 province (TINH), 1 region (VUNG_MIEN). Any other
            // CAP_ID adds no location filter at all.
            if (congDon)
            {
                if (searchBO.CAP_ID == 4)
                {
                    queryContainer = queryContainer && query.Term((TermQueryDescriptor<DoiTuongLichSuTiemBo> t) => t.Field((DoiTuongLichSuTiemBo f) => f.CO_SO_XA_ID).Value(searchBO.XA_ID));
                    // LOAI_TY_LE 1 keeps people whose registered area equals the facility's area.
                    // LOAI_TY_LE 2 keeps those registered elsewhere. Any other value leaves
                    // registration unfiltered.
                    if (searchBO.LOAI_TY_LE == 1)
                    {
                        queryContainer = queryContainer && query.Term((TermQueryDescriptor<DoiTuongLichSuTiemBo> t) => t.Field((DoiTuongLichSuTiemBo f) => f.XA_DANG_KY_ID).Value(searchBO.XA_ID));
                    }
                    else if (searchBO.LOAI_TY_LE == 2)
                    {
                        // NEST turns the negated term into a bool must_not clause. Documents that
                        // lack XA_DANG_KY_ID therefore also pass this filter.
                        queryContainer = queryContainer && !query.Term((TermQueryDescriptor<DoiTuongLichSuTiemBo> t) => t.Field((DoiTuongLichSuTiemBo f) => f.XA_DANG_KY_ID).Value(searchBO.XA_ID));
                    }
                }
                else if (searchBO.CAP_ID == 3)
                {
                    queryContainer = queryContainer && query.Term((TermQueryDescriptor<DoiTuongLichSuTiemBo> t) => t.Field((DoiTuongLichSuTiemBo f) => f.CO_SO_HUYEN_ID).Value(searchBO.HUYEN_ID));
                    if (searchBO.LOAI_TY_LE == 1)
                    {
                        queryContainer = queryContainer && query.Term((TermQueryDescriptor<DoiTuongLichSuTiemBo> t) => t.Field((DoiTuongLichSuTiemBo f) => f.HUYEN_DANG_KY_ID).Value(searchBO.HUYEN_ID));
                    }
                    else if (searchBO.LOAI_TY_LE == 2)
                    {
                        queryContainer = queryContainer && !query.Term((TermQueryDescriptor<DoiTuongLichSuTiemBo> t) => t.Field((DoiTuongLichSuTiemBo f) => f.HUYEN_DANG_KY_ID).Value(searchBO.HUYEN_ID));
                    }
                }
                else if (searchBO.CAP_ID == 2)
                {
                    queryContainer = queryContainer && query.Term((TermQueryDescriptor<DoiTuongLichSuTiemBo> t) => t.Field((DoiTuongLichSuTiemBo f) => f.CO_SO_TINH_ID).Value(searchBO.TINH_ID));
                    if (searchBO.LOAI_TY_LE == 1)
                    {
                        queryContainer = queryContainer && query.Term((TermQueryDescriptor<DoiTuongLichSuTiemBo> t) => t.Field((DoiTuongLichSuTiemBo f) => f.TINH_DANG_KY_ID).Value(searchBO.TINH_ID));
                    }
                    else if (searchBO.LOAI_TY_LE == 2)
                    {
                        queryContainer = queryContainer && !query.Term((TermQueryDescriptor<DoiTuongLichSuTiemBo> t) => t.Field((DoiTuongLichSuTiemBo f) => f.TINH_DANG_KY_ID).Value(searchBO.TINH_ID));
                    }
                }
                else if (searchBO.CAP_ID == 1)
                {
                    queryContainer = queryContainer && query.Term((TermQueryDescriptor<DoiTuongLichSuTiemBo> t) => t.Field((DoiTuongLichSuTiemBo f) => f.CO_SO_VUNG_MIEN_ID).Value(searchBO.VUNG_MIEN_ID));
                    if (searchBO.LOAI_TY_LE == 1)
                    {
                        queryContainer = queryContainer && query.Term((TermQueryDescriptor<DoiTuongLichSuTiemBo> t) => t.Field((DoiTuongLichSuTiemBo f) => f.VUNG_MIEN_DANG_KY_ID).Value(searchBO.VUNG_MIEN_ID));
                    }
                    else if (searchBO.LOAI_TY_LE == 2)
                    {
                        queryContainer = queryContainer && !query.Term((TermQueryDescriptor<DoiTuongLichSuTiemBo> t) => t.Field((DoiTuongLichSuTiemBo f) => f.VUNG_MIEN_DANG_KY_ID).Value(searchBO.VUNG_MIEN_ID));
                    }
                }
            }
            else
            {
                // The short? is widened to int?. The test is true only when loaiCoSo has the value
                // 0. Null or any nonzero value goes to the facility filter at the end.
                int? num = loaiCoSo;
                if ((num.GetValueOrDefault() == 0) & num.HasValue)
                {
                    // In this branch diaPhuongId is matched one level above searchBO's own id
                    // fields. CAP_ID 4 and 3 both filter commune fields, 2 filters district
                    // fields, and 0 or 1 filter province fields. Other CAP_ID values add no
                    // location filter.
                    if (searchBO.CAP_ID == 4)
                    {
                        queryContainer = queryContainer && query.Term((TermQueryDescriptor<DoiTuongLichSuTiemBo> t) => t.Field((DoiTuongLichSuTiemBo f) => f.CO_SO_XA_ID).Value(diaPhuongId));
                        if (searchBO.LOAI_TY_LE == 1)
                        {
                            queryContainer = queryContainer && query.Term((TermQueryDescriptor<DoiTuongLichSuTiemBo> t) => t.Field((DoiTuongLichSuTiemBo f) => f.XA_DANG_KY_ID).Value(diaPhuongId));
                        }
                        else if (searchBO.LOAI_TY_LE == 2)
                        {
                            queryContainer = queryContainer && !query.Term((TermQueryDescriptor<DoiTuongLichSuTiemBo> t) => t.Field((DoiTuongLichSuTiemBo f) => f.XA_DANG_KY_ID).Value(diaPhuongId));
                        }
                    }
                    else if (searchBO.CAP_ID == 3)
                    {
                        // This is the same commune filter as the CAP_ID 4 case. diaPhuongId is
                        // compared against CO_SO_XA_ID and XA_DANG_KY_ID.
                        queryContainer = queryContainer && query.Term((TermQueryDescriptor<DoiTuongLichSuTiemBo> t) => t.Field((DoiTuongLichSuTiemBo f) => f.CO_SO_XA_ID).Value(diaPhuongId));
                        if (searchBO.LOAI_TY_LE == 1)
                        {
                            queryContainer = queryContainer && query.Term((TermQueryDescriptor<DoiTuongLichSuTiemBo> t) => t.Field((DoiTuongLichSuTiemBo f) => f.XA_DANG_KY_ID).Value(diaPhuongId));
                        }
                        else if (searchBO.LOAI_TY_LE == 2)
                        {
                            queryContainer = queryContainer && !query.Term((TermQueryDescriptor<DoiTuongLichSuTiemBo> t) => t.Field((DoiTuongLichSuTiemBo f) => f.XA_DANG_KY_ID).Value(diaPhuongId));
                        }
                    }
                    else if (searchBO.CAP_ID == 2)
                    {
                        queryContainer = queryContainer && query.Term((TermQueryDescriptor<DoiTuongLichSuTiemBo> t) => t.Field((DoiTuongLichSuTiemBo f) => f.CO_SO_HUYEN_ID).Value(diaPhuongId));
                        if (searchBO.LOAI_TY_LE == 1)
                        {
                            queryContainer = queryContainer && query.Term((TermQueryDescriptor<DoiTuongLichSuTiemBo> t) => t.Field((DoiTuongLichSuTiemBo f) => f.HUYEN_DANG_KY_ID).Value(diaPhuongId));
                        }
                        else if (searchBO.LOAI_TY_LE == 2)
                        {
                            queryContainer = queryContainer && !query.Term((TermQueryDescriptor<DoiTuongLichSuTiemBo> t) => t.Field((DoiTuongLichSuTiemBo f) => f.HUYEN_DANG_KY_ID).Value(diaPhuongId));
                        }
                    }
                    else if ((searchBO.CAP_ID == 0) || (searchBO.CAP_ID == 1))
                    {
                        // CAP_ID 0 is accepted here alongside 1, but it has no branch on the
                        // cumulative path.
                        queryContainer = queryContainer && query.Term((TermQueryDescriptor<DoiTuongLichSuTiemBo> t) => t.Field((DoiTuongLichSuTiemBo f) => f.CO_SO_TINH_ID).Value(diaPhuongId));
                        if (searchBO.LOAI_TY_LE == 1)
                        {
                            queryContainer = queryContainer && query.Term((TermQueryDescriptor<DoiTuongLichSuTiemBo> t) => t.Field((DoiTuongLichSuTiemBo f) => f.TINH_DANG_KY_ID).Value(diaPhuongId));
                        }
                        else if (searchBO.LOAI_TY_LE == 2)
                        {
                            queryContainer = queryContainer && !query.Term((TermQueryDescriptor<DoiTuongLichSuTiemBo> t) => t.Field((DoiTuongLichSuTiemBo f) => f.TINH_DANG_KY_ID).Value(diaPhuongId));
                        }
                    }
                }
                else
                {
                    // When loaiCoSo is null or nonzero, diaPhuongId is read as a single facility
                    // id. No LOAI_TY_LE registration filter is applied in this case.
                    queryContainer = queryContainer && query.Term((TermQueryDescriptor<DoiTuongLichSuTiemBo> t) => t.Field((DoiTuongLichSuTiemBo f) => f.CO_SO_TIEM_ID).Value(diaPhuongId));
                }
            }
            // Only the query description is returned. The caller must place it in a search request
            // to run it, and any parse errors have already been thrown above.
            return queryContainer;
        }
    }
}
