/*
 * Base shape with a single RowNo, a 64-bit row number for ordered results.
 */
namespace Business.DTO
{
    public class OrderedDto
    {
        public long RowNo { get; set; }
    }
}
