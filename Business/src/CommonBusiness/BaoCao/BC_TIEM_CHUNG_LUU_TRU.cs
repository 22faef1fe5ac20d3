/*
 * Row record pairing a decimal DIA_PHUONG_ID and a MA_TIEU_CHI code with a string VALUE.
 */
using DAL;
using Model;
using AutoMapper;
using Business.CommonBusiness.BaoCaoCovid;

namespace Business.CommonBusiness.BaoCao
{
    public class BC_TIEM_CHUNG_LUU_TRU
	{
		public decimal DIA_PHUONG_ID { get; set; }
		
		public string MA_TIEU_CHI { get; set; }
		
		public string VALUE { get; set; }
		
	}
}
