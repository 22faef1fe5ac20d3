// Stand-in for the NEST 6 members that the business code calls and the served NEST 7.17.5 no
// longer has, written from the project's callers, over NEST 7. Elasticsearch 7 keeps one mapping
// type per index, so a type name given to a request or a mapping selects nothing narrower than
// the index: Type(...) and TypeName(...) keep the request as it is.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Nest
{
    /// <summary>Mapping type names, as NEST 6 requests took them.</summary>
    public class Types
    {
        public string[] Names { get; }
        private Types(string[] names) { Names = names; }
        public static Types Type(params string[] names) => new Types(names);
        public static Types Parse(string names) => new Types(names.Split(',').Select(n => n.Trim()).ToArray());
        public static implicit operator Types(string name) => Parse(name);
    }

    public static class Nest6Extensions
    {
        /// <summary>NEST 6 request type; Elasticsearch 7 addresses the index's one type.</summary>
        public static TDescriptor Type<TDescriptor>(this TDescriptor descriptor, Types types) where TDescriptor : IDescriptor => descriptor;

        /// <summary>NEST 6 default mapping type of a CLR type; see <see cref="Type"/>.</summary>
        public static ClrTypeMappingDescriptor<TDocument> TypeName<TDocument>(this ClrTypeMappingDescriptor<TDocument> descriptor, string typeName)
            where TDocument : class => descriptor;

        /// <summary>A range query on a numeric field.</summary>
        public static QueryContainer NumericRange<T>(this QueryContainerDescriptor<T> query, Func<NumericRangeQueryDescriptor<T>, INumericRangeQuery> selector)
            where T : class => query.Range(selector);

        /// <summary>Orders the buckets by one criterion.</summary>
        public static TermsAggregationDescriptor<T> Order<T>(this TermsAggregationDescriptor<T> descriptor, TermsOrder order) where T : class
        {
            ((ITermsAggregation)descriptor).Order = new List<TermsOrder> { order };
            return descriptor;
        }

        /// <summary>A terms sub-aggregation of each bucket.</summary>
        public static TermsAggregationDescriptor<T> Terms<T>(this TermsAggregationDescriptor<T> descriptor, string name, Func<TermsAggregationDescriptor<T>, ITermsAggregation> selector)
            where T : class => descriptor.Aggregations(a => a.Terms(name, selector));

        /// <summary>A phrase match of <paramref name="query"/> on <paramref name="field"/>.</summary>
        public static MatchPhraseQueryDescriptor<T> Field<T, TValue>(this MatchPhraseQueryDescriptor<T> descriptor, Expression<Func<T, TValue>> field, string query)
            where T : class => descriptor.Field(field).Query(query);
    }
}
