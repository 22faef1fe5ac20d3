/*
 * Groups three plain data types. The input class repeats the GetTcte02InputViewBO shape and adds
 * DoTuoi. The view class holds a list of row objects in DataDiaPhuong, two standalone rows of the
 * same type and an int LoaiSoLieu. The row type pairs a TEN_DIA_PHUONG string with one int per
 * report column.
 */
using System.Collections.Generic;
using AutoMapper;
using DAL;
using Model;
using Business.CommonBusiness.BaoCaoCovid;

namespace Business.CommonBusiness.BaoCao
{
    public class GetTcteTheoKhangNguyenInputViewBO
    {
        public int LoaiCoSo { get; set; }
        public int CapId { get; set; }
        public int VungMienId { get; set; }
        public int TinhId { get; set; }
        public int HuyenId { get; set; }
        public int XaId { get; set; }
        public int CoSoId { get; set; }
        public string TuNgay { get; set; }
        public string ToiNgay { get; set; }
        public int LoaiSoLieu { get; set; }
        public int Year { get; set; }
        /// <summary>
        /// This is the only field beyond the GetTcte02InputViewBO shape, and it is a plain int with
        /// no range check.
        /// </summary>
        public int DoTuoi { get; set; }
    }

    /// <summary>
    /// DataCong and DataCongDon are separate properties of the row type and are null until
    /// assigned, as is the list.
    /// </summary>
    public class TCTETheoKhangNguyenMau01KN1T_View
    {
        public List<TCTETheoKhangNguyenMau01KN1T> DataDiaPhuong { get; set; }
        public TCTETheoKhangNguyenMau01KN1T DataCong { get; set; }
        public TCTETheoKhangNguyenMau01KN1T DataCongDon { get; set; }
        public int LoaiSoLieu { get; set; }
    }

    /// <summary>
    /// Every count is a non-nullable int, so a column that is never set reads as 0 rather than
    /// null.
    /// </summary>
    public class TCTETheoKhangNguyenMau01KN1T
    {
        public string TEN_DIA_PHUONG { get; set; }
        public int SO_TRE_DUOI_1_TUOI { get; set; }
        public int SO_TCDD { get; set; }
        public int SO_TIEM_DU_8MUI { get; set; }
        public int SO_TRE_DUOC_BAO_VE_UVSS { get; set; }
        public int VGBSS_TRUOC_24 { get; set; }
        public int VGBSS_SAU_24 { get; set; }
        public int BCG { get; set; }
        public int VGB1 { get; set; }
        public int VGB2 { get; set; }
        public int VGB3 { get; set; }
        public int BACHHAU1 { get; set; }
        public int BACHHAU2 { get; set; }
        public int BACHHAU3 { get; set; }
        public int HOGA1 { get; set; }
        public int HOGA2 { get; set; }
        public int HOGA3 { get; set; }
        public int UONVAN1 { get; set; }
        public int UONVAN2 { get; set; }
        public int UONVAN3 { get; set; }
        public int HIB1 { get; set; }
        public int HIB2 { get; set; }
        public int HIB3 { get; set; }
        public int OPV1 { get; set; }
        public int OPV2 { get; set; }
        public int OPV3 { get; set; }
        public int IPV { get; set; }
        public int SOI { get; set; }
    }

}
