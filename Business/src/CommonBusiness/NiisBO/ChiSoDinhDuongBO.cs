namespace Business.CommonBusiness.NiisBO
{
    #region Using
    using System;
    #endregion

    /// <summary>
    /// Input measurements and results for a child's growth indices. The L, M and S fields are
    /// nullable reference parameters for weight-for-age and height-for-age, while the scores and
    /// statuses are outputs.
    /// </summary>
    public class ChiSoDinhDuongBO
    {
        /// <summary>  
        ///     <para>Ngày sinh của trẻ</para>
        /// </summary>
        /// 
        public string NgaySinh { get; set; }
        /// <summary>  
        ///     <para>Ngày thực đo</para>
        /// </summary>
        public DateTime NgayDo { get; set; }

        /// <summary>  
        ///     <para>Cân nặng</para>
        /// </summary>
        public double CanNang { get; set; }

        /// <summary>  
        ///     <para>Chiều cao</para>
        /// </summary>
        public double ChieuCao { get; set; }

        /// <summary>  
        ///     <para>Trẻ bú sữa mẹ hoàn toàn?</para>
        /// </summary>
        public short? BuSuaMe { get; set; }

        /// <summary>  
        ///     <para>Trẻ uống vitamin A?</para>
        /// </summary>
        public short? UongVitaminA { get; set; }

        public double? Lwfa { get; set; }

        public double? Mwfa { get; set; }

        public double? Swfa { get; set; }

        public double? Lhfa { get; set; }

        public double? Mhfa { get; set; }

        public double? Shfa { get; set; }

        /// <summary>
        /// Non-nullable score, so it reads 0 until it is computed.
        /// </summary>
        public double WfaScore { get; set; }

        public string WfaStatus { get; set; }

        public double WfhScore { get; set; }

        public string WfhStatus { get; set; }

        public double HfaScore { get; set; }

        public string HfaStatus { get; set; }
    }
}
