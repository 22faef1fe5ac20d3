/*
 * Holds one MAGIAODICH row with its codes, amounts and status, each of the thirteen fields a
 * string.
 */
using DAL;
using DAL.Mongo;
using MongoDB.Driver;
using Newtonsoft.Json;

namespace Business.CommonBusiness
{
    public class DOANHTHUCHITIET
    {
        public string MAGIAODICH { get; set; }
        /// <summary>
        /// NGAYGIAODICH is a date held as text, so its format is whatever the filler wrote.
        /// </summary>
        public string NGAYGIAODICH { get; set; }
        public string MAMATHANG { get; set; }
        public string MADICHVU { get; set; }
        public string MACTV { get; set; }
        public string MACUAHANG { get; set; }
        public string MATINH { get; set; }
        public string MAHUYEN { get; set; }
        public string MAKENHBAN { get; set; }
        /// <summary>
        /// DOANHTHUGIAODICH and HESOQUYDOI are numbers carried as text; parse both before
        /// arithmetic.
        /// </summary>
        public string DOANHTHUGIAODICH { get; set; }
        public string TRANGTHAIGIAODICH { get; set; }
        public string HESOQUYDOI { get; set; }
        public string NHANVIENPT { get; set; }
    }
}
