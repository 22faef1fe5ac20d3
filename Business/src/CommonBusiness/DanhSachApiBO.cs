namespace Business.CommonBusiness
{
    /// <summary>
    /// One row of the API list, with the name of its group.
    /// </summary>
    public class DanhSachApiBO
    {
        public int API_ID { get; set; }
        public string TEN_API { get; set; }
        public string LINK_API { get; set; }
        public string TEN_NHOM { get; set; }
        public short IS_ACTIVE { get; set; }
        public int NHOM_ID { get; set; }
    }
}
