/*
 * Holds a list of UonVanPhuNu rows plus two standalone rows of the same type, DataCong and
 * DataCongDon. The row type stores all counts as decimals. Its DIA_PHUONG_ID and CAP are nullable,
 * so a row can exist without either.
 */
using System.Collections.Generic;
using AutoMapper;
using DAL;
using Model;

namespace Business.CommonBusiness.BaoCao
{
    public class TiemPhongUonVanPhuNuBo
    {
        public List<UonVanPhuNu> DataDiaPhuong { get; set; }
        public UonVanPhuNu DataCong { get; set; }
        public UonVanPhuNu DataCongDon { get; set; }
    }

    /// <summary>
    /// Dose fields come in pairs, one with a _TN suffix and one without, for each dose number in
    /// two groups, SO_PNCT_ and SO_PN1535_. Only the SO_PNCT_ group has _PLUS fields.
    /// </summary>
    public class UonVanPhuNu
    {
        /// <summary>
        /// Null here is distinct from 0, unlike the decimal counts below, which default to 0 when
        /// unset.
        /// </summary>
        public decimal? DIA_PHUONG_ID { get; set; }
        public string TEN_DIA_PHUONG { get; set; }
        public int? CAP { get; set; }
        public decimal SO_PHU_NU_CO_THAI { get; set; }
        public decimal SO_PNCT_UV1_TN { get; set; }
        public decimal SO_PNCT_UV1 { get; set; }
        public decimal SO_PNCT_UV2_TN { get; set; }
        public decimal SO_PNCT_UV2 { get; set; }
        public decimal SO_PNCT_UV3_TN { get; set; }
        public decimal SO_PNCT_UV3 { get; set; }
        public decimal SO_PNCT_UV4_TN { get; set; }
        public decimal SO_PNCT_UV4 { get; set; }
        public decimal SO_PNCT_UV5_TN { get; set; }
        public decimal SO_PNCT_UV5 { get; set; }
        public decimal SO_PNCT_UV2_TN_PLUS { get; set; }
        public decimal SO_PNCT_UV2_PLUS { get; set; }
        public decimal SO_PHU_NU_15_35 { get; set; }
        public decimal SO_PN1535_UV1_TN { get; set; }
        public decimal SO_PN1535_UV1 { get; set; }
        public decimal SO_PN1535_UV2_TN { get; set; }
        public decimal SO_PN1535_UV2 { get; set; }
        public decimal SO_PN1535_UV3_TN { get; set; }
        public decimal SO_PN1535_UV3 { get; set; }
        public decimal SO_PN1535_UV4_TN { get; set; }
        public decimal SO_PN1535_UV4 { get; set; }
        public decimal SO_PN1535_UV5_TN { get; set; }
        public decimal SO_PN1535_UV5 { get; set; }
        public decimal CHET_SO_SINH_TONG { get; set; }
        public decimal CHET_SO_SINH_DIEU_TRA { get; set; }
        public decimal UVSS_MAC { get; set; }
        public decimal UVSS_DIEU_TRA { get; set; }
        public decimal UVSS_CHET { get; set; }
    }
}
