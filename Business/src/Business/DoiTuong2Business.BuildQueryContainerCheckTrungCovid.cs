/*
 * Builds NEST Elasticsearch query containers that look for matching DoiTuongCovidBO records when
 * checking for duplicates. Each of the three private builders starts from a term on IS_ACTIVE
 * equal to 0. It then ANDs on one clause for each search field that is filled in, so blank
 * criteria never narrow the result. The first builder combines address filters, picked by
 * LoaiDiaChi, with birth date, name, phone, insurance card and identity number. The other two keep
 * only the insurance-card or identity-number path. None of them share state; each returns the
 * combined container.
 */
using Oracle.ManagedDataAccess.Client;
using System;
using Model.TCMR;
using System.Data.OleDb;
using System.Data;
using System.Linq.Expressions;
using NPOI.SS.Formula.Functions;
using Business.CommonBusiness;
using Dapper;
using Business.CommonBusiness.Elasticsearch;
using DoiTuongCovidBO = Business.CommonBusiness.Elasticsearch.DoiTuongCovidBO;
using Nest;
using Nest.JsonNetSerializer;
using Newtonsoft.Json;
using System.Data.Entity;

namespace Business.Business
{
    public partial class DoiTuong2Business : GenericBussiness<DOI_TUONG_2>
    {
        #region CheckTrung

        #region Lọc C/H/X/T theo địa chỉ

        /// <summary>
        /// LoaiDiaChi chooses the address fields: 0 accepts a match on either the TT_ or the HK_
        /// field at each level, 1 uses only TT_ fields, and 2 uses only HK_ fields. Any other value
        /// adds no address clause at all.
        /// </summary>
        private QueryContainer BuildQueryContainer_CheckTrungCovid(QueryContainerDescriptor<DoiTuongCovidBO> query, SearchDoiTuongBO searchBO)
        {
            //Loại dữ liệu
            var container = query.Term(p => p.IS_ACTIVE, 0)  ;
            //End loại dữ liệu

            if (searchBO.GioiTinh != null && searchBO.GioiTinh != -1)
            {
                // Both null and -1 leave gender unfiltered, so -1 works as an "any" value.
                container = container && query.Term(f=>f.GIOI_TINH,searchBO.GioiTinh);
            }
            //Địa chỉ thường trú
            if (searchBO.LoaiDiaChi == 0)
            {
                if (searchBO.VungMienId != null)
                {
                    // The parentheses keep the OR inside a single AND clause. For example,
                    // VungMienId 5 matches a record whose TT_VUNG_MIEN_ID or HK_VUNG_MIEN_ID is
                    // the string "5". The IDs are turned into strings, so they are compared as
                    // exact terms.
                    container = container && (query.Term(f=>f.TT_VUNG_MIEN_ID,searchBO.VungMienId.ToString()) || query.Term(f=>f.HK_VUNG_MIEN_ID,searchBO.VungMienId.ToString()));
                }
                // Each level is its own OR pair, so a record can match the province through its
                // TT_ field and the district through its HK_ field.
                if (searchBO.TinhId != null)
                {
                    container = container && (query.Term(f=>f.TT_TINH_ID,searchBO.TinhId.ToString()) || query.Term(f=>f.HK_TINH_ID,searchBO.TinhId.ToString())) ;
                }
                if (searchBO.HuyenId != null)
                {
                    container = container && (query.Term(f=>f.TT_HUYEN_ID,searchBO.HuyenId.ToString()) ||  query.Term(f=>f.HK_HUYEN_ID,searchBO.HuyenId.ToString()));
                }
                if (searchBO.XaId != null)
                {
                    container = container && (query.Term(f=>f.TT_XA_ID,searchBO.XaId.ToString()) || query.Term(f=>f.HK_XA_ID,searchBO.XaId.ToString()));
                }
                // Every level that is set must match; levels left null are simply skipped, so a
                // village can be filtered without giving a province.
                if (searchBO.ThonApId != null)
                {
                    container = container && (query.Term(f=>f.TT_THON_AP_ID,searchBO.ThonApId.ToString()) || query.Term(f=>f.HK_THON_AP_ID,searchBO.ThonApId.ToString()));
                }
            }
                //Địa chỉ tạm trú
            else if (searchBO.LoaiDiaChi == 1)
            {
                // Only the TT_ fields take part here, so records matching solely on HK_ fields are
                // excluded.
                if (searchBO.VungMienId != null)
                {
                    container = container && query.Term(f=>f.TT_VUNG_MIEN_ID,searchBO.VungMienId.ToString());
                }
                if (searchBO.TinhId != null)
                {
                    container = container && query.Term(f=>f.TT_TINH_ID,searchBO.TinhId.ToString());
                }
                if (searchBO.HuyenId != null)
                {
                    container = container && query.Term(f=>f.TT_HUYEN_ID,searchBO.HuyenId.ToString()); 
                }
                if (searchBO.XaId != null)
                {
                    container = container && query.Term(f=>f.TT_XA_ID,searchBO.XaId.ToString());
                }
                if (searchBO.ThonApId != null)
                {
                    container = container && query.Term(f=>f.TT_THON_AP_ID,searchBO.ThonApId.ToString());
                }
            }
                //Địa chỉ hộ khẩu
            else if  (searchBO.LoaiDiaChi == 2)
            {
                // Mirrors the previous branch but uses only the HK_ fields.
                if (searchBO.VungMienId != null)
                {
                    container = container && query.Term(f=>f.HK_VUNG_MIEN_ID,searchBO.VungMienId.ToString()); 
                }
                if (searchBO.TinhId != null)
                {
                    container = container && query.Term(f=>f.HK_TINH_ID,searchBO.TinhId.ToString());
                }
                if (searchBO.HuyenId != null)
                {
                    container = container && query.Term(f=>f.HK_HUYEN_ID,searchBO.HuyenId.ToString()); 
                }
                if (searchBO.XaId != null)
                {
                    container = container && query.Term(f=>f.HK_XA_ID,searchBO.XaId.ToString());
                }
                if (searchBO.ThonApId != null)
                {
                    container = container && query.Term(f=>f.HK_THON_AP_ID,searchBO.ThonApId.ToString());
                }
            }
            #endregion Điều kiện lọc theo địa chỉ <=C/H/X/T>

            #region trùng Ngày sinh, HoVaTen, SDT, MaDinhDanh, The_Bao_Hiem_Y_Te
            // Lọc Ngày Sinh

            if (searchBO.ngaySinh != null)
            {                
                // ngaySinh must be exactly yyyyMMdd or ParseExact throws a FormatException; a null
                // provider means the current culture is used.
                DateTime nooni = DateTime.ParseExact(searchBO.ngaySinh, "yyyyMMdd", null);
                // The parsed date has an unspecified Kind, so ToUniversalTime treats it as
                // server-local time. On a UTC+7 server, "19900115" becomes "1990-01-14T17:00:00Z".
                string ngaySinhStr = nooni.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss'Z'");
                // A match query, not a term, is used against NGAY_SINH with that UTC string.
                container = container && query.Match(m => m.Field(f=>f.NGAY_SINH).Query(ngaySinhStr));
                
            }
            //Lọc tên đối tượng
            if (!string.IsNullOrWhiteSpace(searchBO.TenDoiTuong))
            {
                // This is an exact term on the keyword subfield after trimming only the outer
                // spaces, so case and inner spacing must match the stored name.
                container = container && query.Term(m => m.Field(f=>f.HO_TEN.Suffix("keyword")).Value(searchBO.TenDoiTuong.Trim()));
            }

            //Lọc SDT
            if (!string.IsNullOrWhiteSpace(searchBO.SoDienThoai))
            {
                // Trimmed phone numbers are compared as a term on the main field, with no keyword
                // suffix.
                container = container && query.Term(m => m.Field(f=>f.SO_DIEN_THOAI).Value(searchBO.SoDienThoai.Trim()));
            }
            //Lọc BHYT
            if (!string.IsNullOrWhiteSpace(searchBO.theBHYT))
            {
                // The insurance card is matched on the main THE_BHYT field here; the dedicated
                // builder below uses its keyword subfield instead.
                container = container && query.Term(m=>m.Field(f=>f.THE_BHYT).Value(searchBO.theBHYT.Trim()));
            }
            //Lọc số giấy tờ
            if (!string.IsNullOrWhiteSpace(searchBO.MaDinhDanh))
            {
                // Trimmed identity number, matched as a term on the main field.
                container = container && query.Term(m=>m.Field(f=>f.MA_DINH_DANH).Value(searchBO.MaDinhDanh.Trim())); 
            }
            #endregion
            // If no criteria are set, only the IS_ACTIVE 0 clause is left, so every such record
            // matches.
            return container;
        }
        #region trùng thẻ bảo hiểm y tế Covid
        /// <summary>
        /// This is a narrower duplicate check: gender, birth date, name and insurance card only,
        /// with no address or phone filters.
        /// </summary>
        private QueryContainer BuildQueryContainer_CheckTrung_TheBHYT_Covid(QueryContainerDescriptor<DoiTuongCovidBO> query, SearchDoiTuongBO searchBO)
        {
            //Loại dữ liệu
            var container = query.Term(f => f.Field(p => p.IS_ACTIVE).Value(0) );
            //End loại dữ liệu

            if (searchBO.GioiTinh != null && searchBO.GioiTinh != -1)
            {
                // Here the gender value is sent as a string rather than as the nullable number
                // itself.
                container = container && query.Term(f => f.Field(p=>p.GIOI_TINH).Value(searchBO.GioiTinh.Value.ToString()));
            }

            //Lọc Ngày Sinh

            if (searchBO.ngaySinh != null)
            {
                // The same yyyyMMdd parsing and local-to-UTC shift as in the address-based builder
                // apply here.
                DateTime nooni = DateTime.ParseExact(searchBO.ngaySinh, "yyyyMMdd", null);
                string ngaySinhStr = nooni.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss'Z'");
                container = container && query.Match(m => m.Field(f=>f.NGAY_SINH).Query(ngaySinhStr));
            }
            //Lọc tên đối tượng
            if (!string.IsNullOrWhiteSpace(searchBO.TenDoiTuong))
            {
                container = container && query.Term(m => m.Field(f => f.HO_TEN.Suffix("keyword")).Value(searchBO.TenDoiTuong.Trim()));
            }
            if (!string.IsNullOrWhiteSpace(searchBO.theBHYT))
            {
                // The card number is trimmed and compared exactly against THE_BHYT.keyword.
                container = container && query.Term(t=>t.Field(f=>f.THE_BHYT.Suffix("keyword")).Value(searchBO.theBHYT.Trim()));
            }
            // If the card and the other fields are blank, the result reduces to the IS_ACTIVE 0
            // term.
            return container;
        }

        #endregion
        #region trùng CMND Covid
        /// <summary>
        /// This is the identity-number counterpart of the card check: gender, birth date, name and
        /// MaDinhDanh, with no address filters.
        /// </summary>
        private QueryContainer BuildQueryContainer_CheckTrung_CMND_Covid(QueryContainerDescriptor<DoiTuongCovidBO> query, SearchDoiTuongBO searchBO)
        {
            //Loại dữ liệu
            var container = query.Term(m => m.Field(f => f.IS_ACTIVE).Value(0));
            //End loại dữ liệu

            if (searchBO.GioiTinh != null && searchBO.GioiTinh != -1)
            {
                // Gender is again sent as a string, and null or -1 skips the filter.
                container = container && query.Term(m => m.Field(f => f.GIOI_TINH).Value(searchBO.GioiTinh.Value.ToString()));
            }
            //Lọc Ngày Sinh
            if (searchBO.ngaySinh != null)
            {
                // An invalid or differently formatted ngaySinh throws here before any query is
                // built.
                DateTime nooni = DateTime.ParseExact(searchBO.ngaySinh, "yyyyMMdd", null);
                string ngaySinhStr = nooni.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss'Z'");
                container = container && query.Match(m => m.Field(f=>f.NGAY_SINH).Query(ngaySinhStr));
            }
            //Lọc tên đối tượng
            if (!string.IsNullOrWhiteSpace(searchBO.TenDoiTuong))
            {
                container = container && query.Term(m => m.Field(f=>f.HO_TEN.Suffix("keyword")).Value(searchBO.TenDoiTuong.Trim()));
            }
            //Lọc số giấy tờ
            if (!string.IsNullOrWhiteSpace(searchBO.MaDinhDanh))
            {
                // MaDinhDanh is matched as a term on the main field, not on a keyword subfield.
                container = container && query.Term(t=>t.Field(f=>f.MA_DINH_DANH).Value(searchBO.MaDinhDanh.Trim()));
            }
            // The returned container is the AND of every clause added above.
            return container;
        }

        #endregion
        #endregion
    }
}
