/*
 * Maps an XML lookup response to an error code and a ThongTinCaNhan element, using XmlSerializer
 * attributes.
 */
using System.Xml.Serialization;

namespace Business.CommonBusiness.EHealth
{
    [XmlRoot("GetThongTinCaNhanByCmndCccdResponse", Namespace = "http://teca.com/sms/generated/ws/ncovi")]

    public class NGSPDoiTuong
    {
        [XmlElement("errorCode")]
        public string errorCode { get; set; }
        [XmlElement("thongTinCaNhan")]
        public ThongTinCaNhan thongTinCaNhan { get; set; }
    }
}
