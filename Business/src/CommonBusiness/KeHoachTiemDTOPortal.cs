/*
 * Six public properties marked with System.Runtime.Serialization's DataMember attribute. Ids are
 * plain ints and ngay_bat_dau is a non-nullable DateTime, unlike the decimal ids of the other plan
 * classes.
 */
using System;
using System.Runtime.Serialization;

namespace Business.CommonBusiness
{
    public class KeHoachTiemDTOPortal
    {
        [DataMember]
        public int ke_hoach_tiem_id { get; set; }
        [DataMember]
        public DateTime ngay_bat_dau { get; set; }
        [DataMember]
        public string ten_vacxin { get; set; }
        [DataMember]
        public int vacxin_id { get; set; }
        [DataMember]
        public string nguoi_thuc_hien_tiem { get; set; }
        [DataMember]
        public string noi_tiem { get; set; }
    }
}
