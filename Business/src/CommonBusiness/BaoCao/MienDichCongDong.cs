/*
 * Defines two data-only types for a community immunity report: a filter that narrows it by area,
 * date range and data type, and one row of dose counts per area. Neither type has behaviour, so
 * every member is an auto-property that defaults to zero or null until set.
 */
using AutoMapper;
using DAL;
using Model;
using Business.CommonBusiness.BaoCaoCovid;

namespace Business.CommonBusiness.BaoCao
{
    /// <summary>
    /// Filter like GetVxcbBM04InputViewBO but without facility, facility type or year.
    /// </summary>
    public class GetMdcdInputViewBO
    {
        /// <summary>
        /// The area ids are non-nullable ints, so an id left unset reads as 0, not null.
        /// </summary>
        public int VungMienId { get; set; }
        public int TinhId { get; set; }
        public int HuyenId { get; set; }
        public int XaId { get; set; }
        /// <summary>
        /// The date bounds are plain strings, so nothing here checks their format or that TuNgay
        /// comes before ToiNgay.
        /// </summary>
        public string TuNgay { get; set; }
        public string ToiNgay { get; set; }
        public int LoaiSoLieu { get; set; }
    }

    /// <summary>
    /// Per-area community immunity row. Most antigens have dose counts 1 to 4, while BL and IPV are
    /// single totals.
    /// </summary>
    public class MienDichCongDongBO
    {
        /// <summary>
        /// The area name stays null unless assigned, while each count below starts at 0.
        /// </summary>
        public string TEN_DIA_PHUONG { get; set; }
        public int SO_DOI_TUONG { get; set; }
        public int BCG { get; set; }
        public int VGBSS_TRUOC_24 { get; set; }
        public int VGBSS_SAU_24 { get; set; }
        public int VGB1 { get; set; }
        public int VGB2 { get; set; }
        public int VGB3 { get; set; }
        public int VGB4 { get; set; }
        public int BH1 { get; set; }
        public int BH2 { get; set; }
        public int BH3 { get; set; }
        public int BH4 { get; set; }
        public int HG1 { get; set; }
        public int HG2 { get; set; }
        public int HG3 { get; set; }
        public int HG4 { get; set; }
        public int UV1 { get; set; }
        public int UV2 { get; set; }
        public int UV3 { get; set; }
        public int UV4 { get; set; }
        public int Hib1 { get; set; }
        public int Hib2 { get; set; }
        public int Hib3 { get; set; }
        public int Hib4 { get; set; }
        public int BL { get; set; }
        public int IPV { get; set; }
        /// <summary>
        /// From Soi1 on, antigens have two or three dose fields rather than four.
        /// </summary>
        public int Soi1 { get; set; }
        public int Soi2 { get; set; }
        public int Rbl1 { get; set; }
        public int Rbl2 { get; set; }
        public int Qb1 { get; set; }
        public int Qb2 { get; set; }
        public int VNNB1 { get; set; }
        public int VNNB2 { get; set; }
        public int VNNB3 { get; set; }
        public int TD1 { get; set; }
        public int TD2 { get; set; }
        /// <summary>
        /// ROTA and PHECAU are single fields, like BL and IPV.
        /// </summary>
        public int ROTA { get; set; }
        public int PHECAU { get; set; }
    }
}
