/*
 * Pairs a DOI_TUONG_2_ID with an optional NGAYTIEMCUOI date value.
 */
using Business.Business;
using System;

namespace Business.Business
{
	public class ThongTinTCDD
	{
        public decimal DOI_TUONG_2_ID { get; set; }
        public DateTime? NGAYTIEMCUOI { get; set; }
    }
}
