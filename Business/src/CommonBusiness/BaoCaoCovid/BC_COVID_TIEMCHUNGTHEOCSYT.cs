/*
 * One row per CO_SO_Y_TE label. It holds a TONG_CONG int and ten categories, each an int _SL field
 * paired with a double _TL field. The class computes nothing, so no _TL value is derived here from
 * its _SL count or from TONG_CONG, and every unset field stays 0.
 */
namespace Business.CommonBusiness.BaoCaoCovid
{
    public class BC_COVID_TIEMCHUNGTHEOCSYT
    {
        public string CO_SO_Y_TE { get; set; }
        public int TONG_CONG { get; set; }

        public int LUC_LUONG_TUYEN_DAU_SL { get; set; }
        public double LUC_LUONG_TUYEN_DAU_TL { get; set; }

        public int CAN_BO_NGOAI_GIAO_SL { get; set; }
        public double CAN_BO_NGOAI_GIAO_TL { get; set; }

        public int CUNG_CAP_DICH_VU_SL { get; set; }
        public double CUNG_CAP_DICH_VU_TL { get; set; }

        public int LAM_TAI_COSO_GIAODUC_SL { get; set; }
        public double LAM_TAI_COSO_GIAODUC_TL { get; set; }

        public int MAC_BENH_MAN_TINH_SL { get; set; }
        public double MAC_BENH_MAN_TINH_TL { get; set; }

        public int SONG_TAI_VUNG_DICH_SL { get; set; }
        public double SONG_TAI_VUNG_DICH_TL { get; set; }

        public int DOI_TUONG_CHINH_SACH_SL { get; set; }
        public double DOI_TUONG_CHINH_SACH_TL { get; set; }

        public int LAM_VIEC_O_NUOC_NGOAI_SL { get; set; }
        public double LAM_VIEC_O_NUOC_NGOAI_TL { get; set; }

        public int BO_YTE_QUYET_DINH_SL { get; set; }
        public double BO_YTE_QUYET_DINH_TL { get; set; }

        public int KHAC_SL { get; set; }
        public double KHAC_TL { get; set; }
    }
}
