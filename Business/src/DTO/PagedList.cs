/*
 * Wraps one page of items with its page size, page number and total item count, serialized by
 * Newtonsoft.Json under snake_case names such as page_size and data_list.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Business.DTO
{
    public class PagedList<T>
    {
        [JsonProperty(PropertyName = "page_size")]
        public int PageSize { get; set; }

        [JsonProperty(PropertyName = "total_items")]
        public int TotalItem { get; set; }

        [JsonProperty(PropertyName = "page_number")]
        public int PageNumber { get; set; }

        [JsonProperty(PropertyName = "data_list")]
        public List<T> DataList { get; set; }
    }
}
