/*
 * Holds the keys of one report lookup: Thang and Nam, the area ids at several levels, BenhID and
 * BaoCaoID.
 */
using DAL;
using DAL.Mongo;
using MongoDB.Driver;
using System;

namespace Business.CommonBusiness
{
    /// <summary>
    /// Du lieu bao cao vu dich
    /// </summary>
    public class BaoCaoVuDichSearchBO
    {
        /// <summary>
        /// ThangXem is text while Thang and Nam are numbers; nothing here keeps them in step.
        /// </summary>
        public string ThangXem { get; set; }
        public string TenBenh { get; set; }
        public int BenhID { get; set; }
        public int CoSoID { get; set; }
        public int XaID { get; set; }
        public short Thang { get; set; }
        public int Nam { get; set; }
        public short CapID { get; set; }
        public short VungMienID { get; set; }
        public int TinhID { get; set; }
        public int HuyenID { get; set; }
        public decimal BaoCaoID { get; set; }
        /// <summary>
        /// TrangThai alone is nullable; every other number falls back to 0 when unset.
        /// </summary>
        public Nullable<short> TrangThai { get; set; }
    }
}
