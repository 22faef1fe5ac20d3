/*
 * Shapes a per-area report. BaoCaoTinhHinhQuanLyDoiTuongBO is a full row with nullable id fields
 * and five int counts for each of three groups. BaoCaoTinhHinhQuanLyDoiTuongBO1 keeps only STT,
 * CO_SO_ID, BC_DIA_PHUONG and the counts. Each InputView pairs a list of its row type with one
 * more row. The six TrungLap classes each carry CO_SO_ID, BC_DIA_PHUONG and a single count whose
 * name matches a count in BO1, so their values can be joined to BO1 rows by CO_SO_ID.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
namespace Business.CommonBusiness.ThongKe
{
    public class BaoCaoTinhHinhQuanLyDoiTuongInputView
    {
        public List<BaoCaoTinhHinhQuanLyDoiTuongBO> DataDiaPhuong { get; set; }
        /// <summary>
        /// DataCong is a separate row, not an entry of DataDiaPhuong; both stay null until
        /// assigned.
        /// </summary>
        public BaoCaoTinhHinhQuanLyDoiTuongBO DataCong { get; set; }
    }
    public class BaoCaoTinhHinhQuanLyDoiTuongBO
    {
        public int STT { get; set; }

        /// <summary>
        /// These ids are nullable, so a row can leave any of them unset, while STT, LOAI_DOI_TUONG,
        /// HINHTHUC and the counts read as 0 when unset.
        /// </summary>
        public int? KHU_VUC { get; set; }

        public int? LOAI_CO_SO { get; set; }

        public int? TINH_ID { get; set; }

        public int? HUYEN_ID { get; set; }

        public int? CO_SO_ID { get; set; }

        public int LOAI_DOI_TUONG { get; set; }

        public DateTime? NGAY_TAO { get; set; }

        public int HINHTHUC { get; set; }

        public string BC_DIA_PHUONG { get; set; }

        /// <summary>
        /// Each group has five counts with the suffixes TL, TL_DA_XOA, NGT (SO_NGT for this group),
        /// BI_XOA and TONG_SO; the class does not derive TONG_SO from the others.
        /// </summary>
        public int DUOI_1_TUOI_TL { get; set; }

        public int DUOI_1_TUOI_TL_DA_XOA { get; set; }

        public int DUOI_1_TUOI_SO_NGT { get; set; }

        public int DUOI_1_TUOI_BI_XOA { get; set; }

        public int DUOI_1_TUOI_TONG_SO { get; set; }

        public int TU_1_DEN_5_TUOI_TL { get; set; }

        public int TU_1_DEN_5_TUOI_TL_DA_XOA { get; set; }

        public int TU_1_DEN_5_TUOI_NGT { get; set; }

        public int TU_1_DEN_5_TUOI_BI_XOA { get; set; }

        public int TU_1_DEN_5_TUOI_TONG_SO { get; set; }

        public int PHU_NU_CO_THAI_TL { get; set; }

        public int PHU_NU_CO_THAI_TL_DA_XOA { get; set; }

        public int PHU_NU_CO_THAI_NGT { get; set; }

        public int PHU_NU_CO_THAI_BI_XOA { get; set; }

        public int PHU_NU_CO_THAI_TONG_SO { get; set; }
    }

    public class BaoCaoTinhHinhQuanLyDoiTuongInputView1
    {
        public List<BaoCaoTinhHinhQuanLyDoiTuongBO1> DataDiaPhuong { get; set; }
        public BaoCaoTinhHinhQuanLyDoiTuongBO1 DataCong { get; set; }
    }
    public class BaoCaoTinhHinhQuanLyDoiTuongBO1
    {
        public int STT { get; set; }

        public int CO_SO_ID { get; set; }

        public string BC_DIA_PHUONG { get; set; }

        public int DUOI_1_TUOI_TL { get; set; }

        public int DUOI_1_TUOI_TL_DA_XOA { get; set; }

        public int DUOI_1_TUOI_SO_NGT { get; set; }

        public int DUOI_1_TUOI_BI_XOA { get; set; }

        public int DUOI_1_TUOI_TONG_SO { get; set; }

        public int TU_1_DEN_5_TUOI_TL { get; set; }

        public int TU_1_DEN_5_TUOI_TL_DA_XOA { get; set; }

        public int TU_1_DEN_5_TUOI_NGT { get; set; }

        public int TU_1_DEN_5_TUOI_BI_XOA { get; set; }

        public int TU_1_DEN_5_TUOI_TONG_SO { get; set; }

        public int PHU_NU_CO_THAI_TL { get; set; }

        public int PHU_NU_CO_THAI_TL_DA_XOA { get; set; }

        public int PHU_NU_CO_THAI_NGT { get; set; }

        public int PHU_NU_CO_THAI_BI_XOA { get; set; }

        public int PHU_NU_CO_THAI_TONG_SO { get; set; }
    }

    public class BaoCaoTinhHinhQuanLyDoiTuongDuoi1TuoiTrungLap
    {
        public int CO_SO_ID { get; set; }

        public string BC_DIA_PHUONG { get; set; }

        /// <summary>
        /// The only nullable count among the six TrungLap classes, so a null value here stays null
        /// instead of reading as 0.
        /// </summary>
        public int? DUOI_1_TUOI_TL { get; set; }
    }

    /// <summary>
    /// Same shape as the class above but with the DA_XOA count, which here is a non-nullable int.
    /// </summary>
    public class BaoCaoTinhHinhQuanLyDoiTuongDuoi1TuoiTrungLapDaXoa
    {
        public int CO_SO_ID { get; set; }

        public string BC_DIA_PHUONG { get; set; }

        public int DUOI_1_TUOI_TL_DA_XOA { get; set; }
    }

    public class BaoCaoTinhHinhQuanLyDoiTuongPhuNuCoThaiTrungLap
    {
        public int CO_SO_ID { get; set; }

        public string BC_DIA_PHUONG { get; set; }

        public int PHU_NU_CO_THAI_TL { get; set; }
    }

    public class BaoCaoTinhHinhQuanLyDoiTuongPhuNuCoThaiTrungLapDaXoa
    {
        public int CO_SO_ID { get; set; }

        public string BC_DIA_PHUONG { get; set; }

        public int PHU_NU_CO_THAI_TL_DA_XOA { get; set; }
    }

    public class BaoCaoTinhHinhQuanLyDoiTuongTu1Den5TuoiTrungLap
    {
        public int CO_SO_ID { get; set; }

        public string BC_DIA_PHUONG { get; set; }

        public int TU_1_DEN_5_TUOI_TL { get; set; }
    }

    public class BaoCaoTinhHinhQuanLyDoiTuongTu1Den5TuoiTrungLapDaXoa
    {
        public int CO_SO_ID { get; set; }

        public string BC_DIA_PHUONG { get; set; }

        public int TU_1_DEN_5_TUOI_TL_DA_XOA { get; set; }
    }
}
