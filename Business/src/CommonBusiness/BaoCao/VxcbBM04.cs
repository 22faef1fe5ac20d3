/*
 * An input class and a row class. In the input class LoaiCoSo is a single string and CoSoId a
 * decimal, unlike the int-typed sibling inputs. The row class holds eight int counts twice in the
 * same object: once plain and once with a _CONG_DON suffix.
 */
using AutoMapper;
using DAL;
using Model;
using Business.CommonBusiness.BaoCaoCovid;

namespace Business.CommonBusiness.BaoCao
{
    public class GetVxcbBM04InputViewBO
    {
        public int VungMienId { get; set; }
        public int TinhId { get; set; }
        public int HuyenId { get; set; }
        public int XaId { get; set; }
        public string TuNgay { get; set; }
        public string ToiNgay { get; set; }
        public int LoaiSoLieu { get; set; }
        /// <summary>
        /// LoaiCoSo stays raw text here, whereas GetTcteVacXinCoBanMoRongInputViewBO splits its
        /// string on commas into ints.
        /// </summary>
        public string LoaiCoSo { get; set; }
        public int Year { get; set; }
        public decimal CoSoId { get; set; }
    }

    public class VxcbBM04BO
    {
        public string TEN_DIA_PHUONG { get; set; }
        public int TRE_18T_TUOI { get; set; }
        public int SOI_RUBELLA { get; set; }
        public int DPT { get; set; }
        public int SO_DOI_TUONG_VNNB12 { get; set; }
        public int VNNB1 { get; set; }
        public int VNNB2 { get; set; }
        public int SO_DOI_TUONG_VNNB3 { get; set; }
        public int VNNB3 { get; set; }

        /// <summary>
        /// These mirror the eight fields above one for one, so adding a column means adding both.
        /// </summary>
        public int TRE_18T_TUOI_CONG_DON { get; set; }
        public int SOI_RUBELLA_CONG_DON { get; set; }
        public int DPT_CONG_DON { get; set; }
        public int SO_DOI_TUONG_VNNB12_CONG_DON { get; set; }
        public int VNNB1_CONG_DON { get; set; }
        public int VNNB2_CONG_DON { get; set; }
        public int SO_DOI_TUONG_VNNB3_CONG_DON { get; set; }
        public int VNNB3_CONG_DON { get; set; }
    }
}
