// Stand-in for MiniProfiler (namespace StackExchange.Profiling), written from the project's
// callers: Global.asax starts a profiler for each local request and stops it at the end. The
// profiler times the request; a kept result is written to the trace (there is no results UI).
using System.Diagnostics;
using System.Web;

namespace StackExchange.Profiling
{
    public class MiniProfiler
    {
        private const string ItemKey = "StackExchange.Profiling.MiniProfiler";
        private readonly Stopwatch _watch = Stopwatch.StartNew();
        private readonly string _name;

        private MiniProfiler(string name) { _name = name; }

        /// <summary>Starts timing the current HTTP request.</summary>
        public static MiniProfiler Start()
        {
            var context = HttpContext.Current;
            if (context == null) return null;
            var profiler = new MiniProfiler(context.Request.Url.AbsolutePath);
            context.Items[ItemKey] = profiler;
            return profiler;
        }

        /// <summary>Stops the current request's profiler; unless discarded, its duration is traced.</summary>
        public static void Stop(bool discardResults = false)
        {
            var context = HttpContext.Current;
            var profiler = context?.Items[ItemKey] as MiniProfiler;
            if (profiler == null) return;
            context.Items.Remove(ItemKey);
            profiler._watch.Stop();
            if (!discardResults)
                Trace.WriteLine(string.Format("MiniProfiler {0}: {1} ms", profiler._name, profiler._watch.ElapsedMilliseconds));
        }
    }
}
