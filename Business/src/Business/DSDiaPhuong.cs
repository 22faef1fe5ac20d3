/*
 * Carries a DIA_PHUONG_ID with its TEN_DIA_PHUONG and an optional LOAI_CO_SO code.
 */
using Business.Business;
namespace Business.Business
{
	public class DSDiaPhuong
	{
        public int DIA_PHUONG_ID { get; set; }
        public string TEN_DIA_PHUONG { get; set; }
        public short? LOAI_CO_SO { get; set; }
    }
}
