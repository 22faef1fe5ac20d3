// Stand-in for NEST 6's SearchDescriptor.AllTypes(), written from the project's callers, over
// NEST 7: Elasticsearch 7 keeps one mapping type per index, so searching all types of an index is
// searching the index, and the request stays as it is.
namespace Nest
{
    public static class Nest6SearchAllTypes
    {
        public static SearchDescriptor<T> AllTypes<T>(this SearchDescriptor<T> descriptor) where T : class => descriptor;
    }
}
