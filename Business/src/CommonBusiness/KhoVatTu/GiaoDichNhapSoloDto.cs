/*
 * Holds one lot entry: its code, a text expiry, producer, creator, active flag and the storage,
 * site and item ids.
 */
using Business.DTO;
using System;

namespace Business.CommonBusiness.KhoVatTu
{
    public class GiaoDichNhapSoloDto
    {
        public string SoLo { get; set; }
        /// <summary>
        /// HanDung is a string here, while the other DTOs use DateTime? for it. Anything converting
        /// between them must parse the text.
        /// </summary>
        public string HanDung { get; set; }
        public decimal NhaSanXuatId { get; set; }
        public decimal NguoiTao { get; set; }
        /// <summary>
        /// A non-nullable DateTime, so it reads DateTime.MinValue until it is set.
        /// </summary>
        public DateTime NgayTao { get; set; }
        public int IsActive { get; set; }
        public decimal KhoId { get; set; }
        public decimal CoSoId { get; set; }
        public decimal VatTuId { get; set; }
    }
}
