/*
 * Generic paging envelope: one page of T items, with the page number, page size and total item
 * count.
 */
using System.Collections.Generic;

namespace NiisApiGateway.Common
{
    public class BaseListResponse<T>
    {
        public List<T> data { get; set; }
        public int page_number { get; set; }
        public int page_size { get; set; }
        public int total_items { get; set; }
    }
}
