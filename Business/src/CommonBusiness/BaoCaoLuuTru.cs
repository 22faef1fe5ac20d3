using DAL;
using DAL.Mongo;
using MongoDB.Driver;
using System.Collections.Generic;

namespace Business.CommonBusiness
{
    /// <summary>
    /// D? li?u bá»? sung
    /// L?c tháº¡ng thÃ¡i tá»«
    /// </summary>
    public class BaoCaoLuuTru
    {
        /// <summary>
        /// CAP_ID
        /// </summary>
        public int CAP_ID { get; set; }
        /// <summary>
        /// VUNG_MIEN_ID
        /// </summary>
        public int VUNG_MIEN_ID { get; set; }
        /// <summary>
        /// TINH_ID
        /// </summary>
        public int TINH_ID { get; set; }
        /// <summary>
        /// HUYEN_ID
        /// </summary>
        public int HUYEN_ID { get; set; }
        /// <summary>
        /// XA_ID
        /// </summary>
        public int XA_ID { get; set; }
        /// <summary>
        /// CO_SO_ID
        /// </summary>
        public int CO_SO_ID { get; set; }
        /// <summary>
        /// Tháº¡ng tá»« 
        /// </summary>
        public string TU_THANG { get; set; }
        /// <summary>
        /// tháº¡ng tá»›i 
        /// </summary>
        public string TOI_THANG { get; set; }
        /// <summary>
        /// LOAI_BAO_CAO
        /// </summary>
        public int LOAI_BAO_CAO { get; set; }
        /// <summary>
        /// PHAN_LOAI
        /// 0. Trong Ãá»?n
        /// 2. NgoÃ i Ãá»?n
        /// </summary>
        public int PHAN_LOAI { get; set; }
    }

    public class DataTableAjaxPostModels
    {
        public int draw { get; set; }
        public int start { get; set; }
        public int length { get; set; }
        public List<Column> columns { get; set; }
        public Search search { get; set; }
        public List<Order> order { get; set; }
    }

    public class Column
    {
        public string data { get; set; }
        public string name { get; set; }
        public bool searchable { get; set; }
        public bool orderable { get; set; }
        public Search search { get; set; }
    }

    public class Search
    {
        public string value { get; set; }
        public string regex { get; set; }
    }

    public class Order
    {
        public int column { get; set; }
        public string dir { get; set; }
    }
}
