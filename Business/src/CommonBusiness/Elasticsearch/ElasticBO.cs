using System;

namespace Business.CommonBusiness.Elasticsearch
{
    /// <summary>
    /// Where and over which month a stock report searches: the index and type of the transaction
    /// documents, the first day of the month and its last day.
    /// </summary>
    public class ElasticBO
    {
        public string index { get; set; }
        public string type { get; set; }
        public DateTime thangNam { get; set; }
        public DateTime toiNgay { get; set; }
    }
}
