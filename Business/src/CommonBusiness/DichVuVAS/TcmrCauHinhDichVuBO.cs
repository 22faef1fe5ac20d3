/*
 * Two shapes are defined here. One row ties a single DICH_VU_ID to a DIA_PHUONG_ID and CAP. The
 * add shape carries many service ids for one diaPhuongId and cap.
 */
using System.Collections.Generic;

namespace Business.CommonBusiness.DichVuVAS
{
    public class TcmrCauHinhDichVuBO
    {
        public decimal TCMR_CAU_HINH_DICH_VU_ID { get; set; }
        public decimal DIA_PHUONG_ID { get; set; }
        public short CAP { get; set; }
        public decimal DICH_VU_ID { get; set; }
    }
    public class TcmrCauHinhDichVuAddBO
    {
        public decimal diaPhuongId { get; set; }
        public short cap { get; set; }
        /// <summary>
        /// Not initialised, so it is null until a caller assigns a list.
        /// </summary>
        public List<decimal> lsDichVuId { get; set; }
    }
}
