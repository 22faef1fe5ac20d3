/*
 * Carries one facility record as plain properties with no attributes, so serialized names equal
 * the property names. co_so_id is a decimal, while the tinh, huyen and xa ids are non-nullable int
 * and read as 0 when absent.
 */
namespace Business.CommonBusiness.NiisBO
{
    public class CoSoDto
    {
        public decimal co_so_id { get; set; }
        public string ten_co_so { get; set; }
        public int tinh_id { get; set; }
        public string ten_tinh { get; set; }
        public int huyen_id { get; set; }
        public string ten_huyen { get; set; }
        public int xa_id { get; set; }
        public string ten_xa { get; set; }
        public short cap_co_so { get; set; }
        public short loai_co_so { get; set; }
        public string geo_code { get; set; }
        public string dia_chi { get; set; }
        public string email { get; set; }
        public string so_dien_thoai { get; set; }
    }
}
