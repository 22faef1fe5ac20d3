/*
 * Input parameter bag of int identifiers, a TuNgay/ToiNgay range and a Year, with no logic or
 * validation of its own.
 */
using AutoMapper;
using DAL;
using Model;
using Business.CommonBusiness.BaoCaoCovid;

namespace Business.CommonBusiness.BaoCao
{
    public class GetTcte02InputViewBO
    {
        public int LoaiCoSo { get; set; }
        public int CapId { get; set; }
        public int VungMienId { get; set; }
        public int TinhId { get; set; }
        public int HuyenId { get; set; }
        public int XaId { get; set; }
        public int CoSoId { get; set; }
        /// <summary>
        /// The range ends stay raw strings, and no date format is enforced here.
        /// </summary>
        public string TuNgay { get; set; }
        public string ToiNgay { get; set; }
        public int LoaiSoLieu { get; set; }
        public int Year { get; set; }
    }
}
