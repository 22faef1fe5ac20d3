/*
 * Defines a search input whose HINH_THUC_TIM_KIEM getter turns a comma-separated LOAI_CO_SO_STR
 * into the LOAI_CO_SO list and then classifies that list as 0, 1 or 2. It also defines a view
 * wrapper and its row type of int counts. Each read of the getter rewrites LOAI_CO_SO, so a
 * non-empty string overrides a list that was set directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using DAL;
using Model;
using Business.CommonBusiness.BaoCaoCovid;

namespace Business.CommonBusiness.BaoCao
{
    public class GetTcteVacXinCoBanMoRongInputViewBO
    {
        public List<int> LOAI_CO_SO { get; set; }
        public string LOAI_CO_SO_STR { get; set; }
        public int PHAN_LOAI { get; set; }
        public int CAP_ID { get; set; }
        public int VUNG_MIEN_ID { get; set; }
        public int TINH_ID { get; set; }
        public int HUYEN_ID { get; set; }
        public int XA_ID { get; set; }
        public int CO_SO_ID { get; set; }
        public string TU_NGAY { get; set; }
        public string TOI_NGAY { get; set; }
        public int LOAI_SO_LIEU { get; set; }
        public int YEAR { get; set; }

        /// <summary>
        /// Returns 0 when the list is exactly [0], 1 when it holds 0 among other values and 2 when
        /// it holds no 0. For example, "0" gives 0, "0,3" gives 1 and "2,3" gives 2.
        /// </summary>
        public short HINH_THUC_TIM_KIEM
        {
            get
            {
                // Each piece must parse as an int: "1, 2" works because int.Parse allows
                // surrounding spaces, but "1,,2" throws FormatException.
                if(!string.IsNullOrEmpty(LOAI_CO_SO_STR))
                {
                    LOAI_CO_SO = LOAI_CO_SO_STR.Split(',').Select(x =>
                    {
                        return int.Parse(x);
                    }).ToList();
                }

                // When the string is null or empty, LOAI_CO_SO must already be non-null, because
                // Contains is called on it directly.
                if (LOAI_CO_SO.Contains(0))
                {
                    if(LOAI_CO_SO.Count == 1)
                    {
                        return 0;
                    }
                    return 1;
                }
                return 2;

            }
        }
    }

    public class TCTEVXCBMoRongMau03TTTCTE01_View
    {
        public List<TCTEVXCBMoRongMau03TTTCTE01> DataDiaPhuong { get; set; }
        public TCTEVXCBMoRongMau03TTTCTE01 DataCong { get; set; }
        public TCTEVXCBMoRongMau03TTTCTE01 DataCongDon { get; set; }
        public int LoaiSoLieu { get; set; }
    }

    public class TCTEVXCBMoRongMau03TTTCTE01
    {
        public string TEN_DIA_PHUONG { get; set; }
        public int SO_TRE_DUOI_1_TUOI { get; set; }
        public int SO_TRE_DUOC_BAO_VE_UVSS { get; set; }
        public int VGBSS_TRUOC_24 { get; set; }
        public int VGBSS_SAU_24 { get; set; }
        public int BCG { get; set; }
        public int QUINVAXEM1 { get; set; }
        public int QUINVAXEM2 { get; set; }
        public int QUINVAXEM3 { get; set; }
        public int BOPV1 { get; set; }
        public int BOPV2 { get; set; }
        public int BOPV3 { get; set; }
        public int IPV { get; set; }
        public int SOI { get; set; }
    }
}
