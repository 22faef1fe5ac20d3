/*
 * Finds the doi_tuong_2 rows whose MA_DOI_TUONG and gioi_tinh equal the search object's values and
 * whose is_active is 0, and returns them as DOI_TUONG_2 objects through the inherited Query
 * helper.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Security.Policy;
using AutoMapper;
using Business.CommonBusiness;
using Business.CommonBusiness.Elasticsearch;
using Business.CommonHelper;
using Dapper;
using Model.TCMR;
using Nest;
using Oracle.ManagedDataAccess.Client;


namespace Business.Business
{
    public partial class DoiTuong2Business : GenericBussiness<DOI_TUONG_2>
    {
        #region QLTC_CheckTrung_DoiTuong_Oracle_ImportDoiTuong
        /// <summary>
        /// QLTC_CheckTrung_DoiTuong_Oracle_ImportDoiTuong
        /// </summary>
        /// <param name="searchBO"></param>
        /// <returns></returns>
        public List<DOI_TUONG_2> CheckTrung_DoiTuong_Oracle_ImportDoiTuong(SearchDoiTuongBO searchBO)
        {
            // The colon-prefixed names are Oracle bind variables, so the search values are passed
            // as parameters rather than written into the SQL text.
            var sql = $@"   SELECT *
                                    FROM doi_tuong_2
                                    WHERE MA_DOI_TUONG = :MA_DOI_TUONG
                                    and gioi_tinh = :GioiTinh 
                                    and is_active = 0
                            ";

            var param = new DynamicParameters();
            // Parameter names must match the :MA_DOI_TUONG and :GioiTinh placeholders exactly, or
            // the bind fails.
            param.Add("MA_DOI_TUONG", searchBO.MaDoiTuong);
            param.Add("GioiTinh", searchBO.GioiTinh);

            var result = this.Query<DOI_TUONG_2>(sql, param).ToList();

            return result;
        }
        #endregion

        /// <summary>
        /// Pairs a dose id with a vaccination date; both are nullable, so a missing value stays
        /// null instead of zero or DateTime.MinValue.
        /// </summary>
        public class NGAY_TIEM_MUI_TIEM_OBJECT
        {
            public int? MUI_TIEM_ID { get; set; }
            public DateTime? NGAY_TIEM { get; set; }
        }
    }
}
