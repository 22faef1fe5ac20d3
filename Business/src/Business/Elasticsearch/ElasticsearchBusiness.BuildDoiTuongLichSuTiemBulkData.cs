/*
 * Turns DoiTuongLichSuTiemBo records into the flat array the Elasticsearch bulk API expects,
 * within the partial ElasticsearchBusiness class. Each record adds an index action followed by a
 * document that copies the record's fields under the same upper-case names. The index name comes
 * from application settings, and the document id is LICH_SU_TIEM_ID. Sending the same record again
 * therefore replaces the stored document instead of adding a second one.
 */
using Business.CommonBusiness;
using Business.CommonBusiness.Elasticsearch;
using Dapper;
using Elasticsearch.Net;
using Nest;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using static Business.CommonHelper.Constant;

namespace Business.Business.Elasticsearch
{
    public partial class ElasticsearchBusiness : GenericBussiness<object>
    {
        #region [Build Bulk Data]
        /// <summary>
        /// Returns twice as many entries as records, alternating action and document: three records
        /// give six entries, and an empty list gives an empty array. A missing app setting makes
        /// ToString throw NullReferenceException before any record is read.
        /// </summary>
        private object[] BuildDoiTuongLichSuTiemBulkData(List<DoiTuongLichSuTiemBo> dsDoiTuongLichSuTiem)
        {
            var defaultDoiTuongIndex = ConfigurationManager.AppSettings[ELASTICSEARCH_DEFAULT_LICH_SU_TIEM_INDEX].ToString();
            var operations = new List<object>();
            foreach (var item in dsDoiTuongLichSuTiem)
            {
                // The bulk API pairs each action with the line that follows it, so these two Add
                // calls must stay adjacent and in this order.
                operations.Add(new
                {
                    index = new
                    {
                        _index = defaultDoiTuongIndex,
                        _type = "lich_su_tiem",
                        _id = item.LICH_SU_TIEM_ID.ToString()
                    }
                });
                // The property names of this anonymous object become the JSON field names, so
                // renaming one changes the field stored in the index and breaks any query that
                // reads the old name.
                operations.Add(new
                {
                    LICH_SU_TIEM_ID = item.LICH_SU_TIEM_ID,
                    DOI_TUONG_ID = item.DOI_TUONG_ID,
                    VACXIN_ID = item.VACXIN_ID,
                    TCMR = item.TCMR,
                    THU_TU_MUI_TIEM = item.THU_TU_MUI_TIEM,
                    NGAY_TIEM = item.NGAY_TIEM,
                    SEO = item.SEO,
                    VGBSS_24H = item.VGBSS_24H,
                    HINH_THUC_TIEM_CHUNG = item.HINH_THUC_TIEM_CHUNG,
                    CO_SO_ID = item.CO_SO_ID,
                    TEN_CO_SO = item.TEN_CO_SO,
                    CO_SO_TIEM_ID = item.CO_SO_TIEM_ID,
                    TEN_CO_SO_TIEM = item.TEN_CO_SO_TIEM,
                    MA_DOI_TUONG = item.MA_DOI_TUONG,
                    HO_TEN = item.HO_TEN,
                    NGAY_SINH = item.NGAY_SINH,
                    GIOI_TINH = item.GIOI_TINH,
                    DIA_CHI = item.DIA_CHI,
                    VUNG_MIEN_ID = item.VUNG_MIEN_ID,
                    TINH_ID = item.TINH_ID,
                    HUYEN_ID = item.HUYEN_ID,
                    XA_ID = item.XA_ID,
                    THON_AP_ID = item.THON_AP_ID,
                    VUNG_MIEN_DANG_KY_ID = item.VUNG_MIEN_DANG_KY_ID,
                    TINH_DANG_KY_ID = item.TINH_DANG_KY_ID,
                    HUYEN_DANG_KY_ID = item.HUYEN_DANG_KY_ID,
                    XA_DANG_KY_ID = item.XA_DANG_KY_ID,
                    THON_AP_DANG_KY_ID = item.THON_AP_DANG_KY_ID,
                    TIEM_CHUNG_DAY_DU = item.TIEM_CHUNG_DAY_DU,
                    NGAY_TIEM_CHUNG_DAY_DU = item.NGAY_TIEM_CHUNG_DAY_DU,
                    DU_MUI_BAI_LIET = item.DU_MUI_BAI_LIET,
                    NGAY_DU_MUI_BAI_LIET = item.NGAY_DU_MUI_BAI_LIET,
                    TRE_DUOC_BAO_VE_UVSS = item.TRE_DUOC_BAO_VE_UVSS,
                    NGAY_BVUVSS = item.NGAY_BVUVSS,
                    NGUNG_THEO_DOI = item.NGUNG_THEO_DOI,
                    DT_IS_ACTIVE = item.DT_IS_ACTIVE,
                    LST_IS_ACTIVE = item.LST_IS_ACTIVE,
                    LICH_SU_MANG_THAI_ID = item.LICH_SU_MANG_THAI_ID,
                    IPV = item.IPV,
                    THU_TU_IPV = item.THU_TU_IPV,
                    DPT_VGB_HIB = item.DPT_VGB_HIB,
                    THU_TU_DPT_VGB_HIB = item.THU_TU_DPT_VGB_HIB,
                    PHAN_UNG_CHA_ID = item.PHAN_UNG_CHA_ID,
                    NGAY_PHAN_UNG = item.NGAY_PHAN_UNG,
                });
            }
           return operations.ToArray();
        }
        /// <summary>
        /// Groups the two nullable values, PHAN_UNG_CHA_ID and NGAY_PHAN_UNG, that each document
        /// above also carries.
        /// </summary>
        public class PHAN_UNG
        {
            public int? PHAN_UNG_CHA_ID { get; set; }
            public DateTime? NGAY_PHAN_UNG { get; set; }
        }
        #endregion
    }
}
