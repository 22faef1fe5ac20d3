/*
 * Holds one autocomplete suggestion as a display label and a value.
 */
namespace Business.CommonBusiness
{
    public class AutoCompleteBO
    {
        public string label { get; set; }
        public string value { get; set; }
    }
}
