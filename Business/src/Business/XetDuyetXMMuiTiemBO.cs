/*
 * Holds one record of a vaccine-dose review for display: creation, edit, processing and
 * appointment dates, the people involved, a status code with its name, the vaccine and dose order,
 * and two image lists. It has only auto-properties and no behaviour.
 */
using System;
using System.Collections.Generic;
using Oracle.ManagedDataAccess.Client;
using Model.TCMR;
using log4net;

namespace Business.Business
{
    public class XetDuyetXMMuiTiemBO
    {
        /// <summary>
        /// The date properties are nullable so that absent values stay null, while the int
        /// properties such as TRANG_THAI default to 0.
        /// </summary>
        public DateTime? NGAY_TAO { get; set; }
        public DateTime? NGAY_SUA { get; set; }
        public string HO_TEN { get; set; }
        public int TRANG_THAI { get; set; }
        public string TEN_TRANG_THAI { get; set; }
        public string TEN_LOAI_HINH { get; set; }
        public string TENCOSO { get; set; }
        public int ROWNUM { get; set; }
        public string NOI_DUNG_XAC_ZALTEBEX{ get; set; }
        public DateTime? NGAY_XU_LY { get; set; }
        public DateTime? NGAY_HEN { get; set; }
        public string KET_QUA_XU_LY { get; set; }
        public string TEN_VACXIN { get; set; }
        public int XAC_ZALTEBEX_ID { get; set; }
        public DateTime? NGAY_TIEM { get; set; }
        public string NGUOI_TAO { get; set; }
        public string NGUOI_SUA { get; set; }
        public string NGUOI_XU_LY { get; set; }
        public int THU_TU_MUI_TIEM { get; set; }
        /// <summary>
        /// The two image lists use different element types and are null until a caller assigns
        /// them.
        /// </summary>
        public List<IMAGES_XACMINH> IMAGES { get; set; }
        public List<THUE_BAO_XAC_ZALTEBEX_IMAGE> XACMINH_IMAGE_SHOW { get; set; }
    }
}
