/*
 * One row of lot figures placed in a tree through TT and PARRENT_TT. Its SO_HIEN_CON is worked out
 * again on every read from the stored counts.
 */
namespace Business.CommonBusiness.NghiepVuKho.TruyVanVacXin
{
    public class SoLieuLoVacXinBO
    {
        ///<summary>
        ///Cây_ID
        ///</summary>
        public string TT { get; set; }
        ///<summary>
        ///Cây cha ID
        ///</summary>
        public string PARRENT_TT { get; set; }
        ///<summary>
        ///Div_ID
        ///</summary>
        public string DIV_ID { get; set; }
        public short CAP_ID { get; set; }
        public short PHAN_LOAI { get; set; }
        public int CO_SO_ID { get; set; }
        /// <summary>
        /// Nullable, so a row can have no value here, while CO_SO_ID is always a plain int.
        /// </summary>
        public int? CO_SO_CHA_ID { get; set; }
        public string TEN_VACXIN { get; set; }
        public string SO_LO { get; set; }
        public int DIA_PHUONG_ID { get; set; }
        public string TEN_DIA_PHUONG { get; set; }
        public decimal SO_NHAN { get; set; }
        public decimal SO_NHAP_TRA_LAI { get; set; }
        public decimal SO_XUAT_CAP_PHAT { get; set; }
        public decimal SO_XUAT_TRA_LAI { get; set; }
        public decimal SO_XUAT_SU_DUNG { get; set; }
        public decimal SO_XUAT_HUY { get; set; }
        public decimal SO_XUAT_KIEM_DINH { get; set; }
        /// <summary>
        /// Read-only and computed on every read. It adds SO_NHAN and SO_NHAP_TRA_LAI, then
        /// subtracts all five SO_XUAT_ columns. For example, 100 + 5 − 40 − 2 − 30 − 1 − 2 gives
        /// 30. Nothing clamps the result, so it can go negative. Because there is no setter, a
        /// deserializer cannot fill it.
        /// </summary>
        public decimal SO_HIEN_CON
        {
            get
            {
                return SO_NHAN + SO_NHAP_TRA_LAI - SO_XUAT_CAP_PHAT - SO_XUAT_TRA_LAI - SO_XUAT_SU_DUNG - SO_XUAT_HUY - SO_XUAT_KIEM_DINH;
            }
        }
    }
}
