/*
 * Builds the Elasticsearch (NEST) filter used to select vaccination-history records for a report
 * over a date range. Every condition is joined with the NEST `&&` operator, which combines them
 * into a bool query where all must match. Negated terms (`!`) become must-not clauses. The query
 * first applies fixed filters on injection date, three flags and birth date. It then adds an
 * optional form-of-vaccination filter and one location branch, chosen by `congDon`, `CAP_ID`,
 * `loaiCoSo` and `LOAI_TY_LE`.
 */
using Dapper;
using System;
using Business.CommonBusiness;
using Business.CommonBusiness.Elasticsearch;
using System.Data;
using Nest;
using AutoMapper;
using ElasticBo = Business.CommonBusiness.Elasticsearch;
using Model.TCMR;
using System.Data.Entity;

namespace Business.Business
{
    public partial class LichSuTiem2Business : GenericBussiness<LICH_SU_TIEM_2>
    {

        /// <summary>
        /// Parses TU_NGAY and TOI_NGAY with ParseExact and a null provider, so the current culture
        /// is used. A missing or malformed date throws rather than widening the range. With
        /// `congDon` set, location IDs come from `searchBO`; otherwise `diaPhuongId` is used.
        /// </summary>
        private QueryContainer BuildQueryContainerLichSuTiemDPT_VGB_HIB(QueryContainerDescriptor<DoiTuongLichSuTiemBo> query, BaoCaoSearchBO searchBO, decimal diaPhuongId, short? loaiCoSo, bool congDon)
        {
            //dk truyen vao tu ngay den ngay
            DateTime tuNgay = DateTime.ParseExact(searchBO.TU_NGAY, "dd/MM/yyyy", null);
            // Parsed dates have Unspecified kind, so ToUniversalTime treats them as local time
            // before comparing with the stored NGAY_TIEM.
            QueryContainer queryContainer = query
                .DateRange(r => r.Field(f => f.NGAY_TIEM)
                .GreaterThanOrEquals(tuNgay.ToUniversalTime()));
            // Adding one day and using LessThan makes the end date inclusive. For example,
            // TOI_NGAY "31/01/2024" gives NGAY_TIEM < 01/02/2024 00:00, so the whole of the 31st
            // is covered.
            DateTime toiNgay = DateTime.ParseExact(searchBO.TOI_NGAY, "dd/MM/yyyy", null).AddDays(1);

            queryContainer = queryContainer
                && query.DateRange(r => r.Field(f => f.NGAY_TIEM)
                .LessThan(toiNgay.ToUniversalTime()));

            // Only records where DPT_VGB_HIB and TCMR both equal 1 and LST_IS_ACTIVE equals 0 are
            // kept.
            queryContainer = queryContainer && query.Term(t => t.Field(f => f.DPT_VGB_HIB).Value(1));
            queryContainer = queryContainer && query.Term(t => t.Field(f => f.TCMR).Value(1));
            queryContainer = queryContainer && query.Term(t => t.Field(f => f.LST_IS_ACTIVE).Value(0));
            // The birth-date lower bound is 1 January of the year before the start date. For
            // example, TU_NGAY 15/03/2024 keeps NGAY_SINH on or after 01/01/2023.
            DateTime tuNgaySinhLayDuLieu = new DateTime(tuNgay.Year - 1, 1, 1);
            queryContainer = queryContainer && query
                .DateRange(r => r.Field(f => f.NGAY_SINH)
                .GreaterThanOrEquals(tuNgaySinhLayDuLieu.ToUniversalTime()));

            // A LOAI_BAO_CAO of zero or less adds no HINH_THUC_TIEM_CHUNG filter, so every form is
            // counted.
            if (searchBO.LOAI_BAO_CAO > 0)
            {
                queryContainer = queryContainer && query.Term(t => t.Field(f => f.HINH_THUC_TIEM_CHUNG).Value(searchBO.LOAI_BAO_CAO));
            }

            // In this branch, CAP_ID 4, 3, 2 and 1 select the facility field at xa, huyen, tinh or
            // vung mien level. Each is matched against the same-level ID in searchBO. Any other
            // CAP_ID adds no location filter.
            if (congDon)
            {
                if (searchBO.CAP_ID == 4)
                {
                    queryContainer = queryContainer && query.Term(t => t.Field(f => f.CO_SO_XA_ID).Value(searchBO.XA_ID));
                    // LOAI_TY_LE 1 keeps records whose registered unit equals the facility's unit.
                    // LOAI_TY_LE 2 keeps those registered elsewhere, through a must-not term. Any
                    // other value leaves the registered unit unfiltered.
                    if (searchBO.LOAI_TY_LE == 1)
                    {
                        queryContainer = queryContainer && query.Term(t => t.Field(f => f.XA_DANG_KY_ID).Value(searchBO.XA_ID));
                    }
                    else if (searchBO.LOAI_TY_LE == 2)
                    {
                        queryContainer = queryContainer && !query.Term(t => t.Field(f => f.XA_DANG_KY_ID).Value(searchBO.XA_ID));
                    }
                }
                else if (searchBO.CAP_ID == 3)
                {
                    queryContainer = queryContainer && query.Term(t => t.Field(f => f.CO_SO_HUYEN_ID).Value(searchBO.HUYEN_ID));
                    if (searchBO.LOAI_TY_LE == 1)
                    {
                        queryContainer = queryContainer && query.Term(t => t.Field(f => f.HUYEN_DANG_KY_ID).Value(searchBO.HUYEN_ID));
                    }
                    else if (searchBO.LOAI_TY_LE == 2)
                    {
                        queryContainer = queryContainer && !query.Term(t => t.Field(f => f.HUYEN_DANG_KY_ID).Value(searchBO.HUYEN_ID));
                    }
                }
                else if (searchBO.CAP_ID == 2)
                {
                    queryContainer = queryContainer && query.Term(t => t.Field(f => f.CO_SO_TINH_ID).Value(searchBO.TINH_ID));
                    if (searchBO.LOAI_TY_LE == 1)
                    {
                        queryContainer = queryContainer && query.Term(t => t.Field(f => f.TINH_DANG_KY_ID).Value(searchBO.TINH_ID));
                    }
                    else if (searchBO.LOAI_TY_LE == 2)
                    {
                        queryContainer = queryContainer && !query.Term(t => t.Field(f => f.TINH_DANG_KY_ID).Value(searchBO.TINH_ID));
                    }
                }
                else if (searchBO.CAP_ID == 1)
                {
                    queryContainer = queryContainer && query.Term(t => t.Field(f => f.CO_SO_VUNG_MIEN_ID).Value(searchBO.VUNG_MIEN_ID));
                    if (searchBO.LOAI_TY_LE == 1)
                    {
                        queryContainer = queryContainer && query.Term(t => t.Field(f => f.VUNG_MIEN_DANG_KY_ID).Value(searchBO.VUNG_MIEN_ID));
                    }
                    else if (searchBO.LOAI_TY_LE == 2)
                    {
                        queryContainer = queryContainer && !query.Term(t => t.Field(f => f.VUNG_MIEN_DANG_KY_ID).Value(searchBO.VUNG_MIEN_ID));
                    }
                }
            }
            else
            {
                // A null loaiCoSo compares unequal to 0, so it falls through to the CO_SO_TIEM_ID
                // branch below.
                if (loaiCoSo == 0)
                {
                    // Every comparison here uses diaPhuongId. CAP_ID 4 and 3 both filter on xa
                    // fields, 2 on huyen fields, and 1 or 0 on tinh fields. Other CAP_ID values
                    // add no location filter.
                    if (searchBO.CAP_ID == 4)
                    {
                        queryContainer = queryContainer && query.Term(t => t.Field(f => f.CO_SO_XA_ID).Value(diaPhuongId));
                        // Same LOAI_TY_LE rule as the congDon branch: 1 keeps records registered
                        // in diaPhuongId, and 2 excludes them.
                        if (searchBO.LOAI_TY_LE == 1)
                        {
                            queryContainer = queryContainer && query.Term(t => t.Field(f => f.XA_DANG_KY_ID).Value(diaPhuongId));
                        }
                        else if (searchBO.LOAI_TY_LE == 2)
                        {
                            queryContainer = queryContainer && !query.Term(t => t.Field(f => f.XA_DANG_KY_ID).Value(diaPhuongId));
                        }
                    }
                    else if (searchBO.CAP_ID == 3)
                    {
                        queryContainer = queryContainer && query.Term(t => t.Field(f => f.CO_SO_XA_ID).Value(diaPhuongId));
                        if (searchBO.LOAI_TY_LE == 1)
                        {
                            queryContainer = queryContainer && query.Term(t => t.Field(f => f.XA_DANG_KY_ID).Value(diaPhuongId));
                        }
                        else if (searchBO.LOAI_TY_LE == 2)
                        {
                            queryContainer = queryContainer && !query.Term(t => t.Field(f => f.XA_DANG_KY_ID).Value(diaPhuongId));
                        }
                    }
                    else if (searchBO.CAP_ID == 2)
                    {
                        queryContainer = queryContainer && query.Term(t => t.Field(f => f.CO_SO_HUYEN_ID).Value(diaPhuongId));
                        if (searchBO.LOAI_TY_LE == 1)
                        {
                            queryContainer = queryContainer && query.Term(t => t.Field(f => f.HUYEN_DANG_KY_ID).Value(diaPhuongId));
                        }
                        else if (searchBO.LOAI_TY_LE == 2)
                        {
                            queryContainer = queryContainer && !query.Term(t => t.Field(f => f.HUYEN_DANG_KY_ID).Value(diaPhuongId));
                        }
                    }
                    else if (searchBO.CAP_ID == 1 || searchBO.CAP_ID == 0)
                    {
                        queryContainer = queryContainer && query.Term(t => t.Field(f => f.CO_SO_TINH_ID).Value(diaPhuongId));
                        if (searchBO.LOAI_TY_LE == 1)
                        {
                            queryContainer = queryContainer && query.Term(t => t.Field(f => f.TINH_DANG_KY_ID).Value(diaPhuongId));
                        }
                        else if (searchBO.LOAI_TY_LE == 2)
                        {
                            queryContainer = queryContainer && !query.Term(t => t.Field(f => f.TINH_DANG_KY_ID).Value(diaPhuongId));
                        }

                    }
                }
                else
                {
                    // Any nonzero or null loaiCoSo matches the single vaccination facility by ID,
                    // with no registered-unit condition.
                    queryContainer = queryContainer && query.Term(t => t.Field(f => f.CO_SO_TIEM_ID).Value(diaPhuongId));
                }
            }
            // The caller receives the combined container, with every filter added above.
            return queryContainer;
        }
    }
}
