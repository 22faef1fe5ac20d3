// Stand-in for Microsoft.Owin's request context, written from the project's callers and the
// middleware in stubs/: one request, its response (buffered) and a bag for the host.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Principal;
using System.Threading.Tasks;

namespace Microsoft.Owin
{
    public class OwinContext
    {
        public OwinContext(OwinRequest request = null)
        {
            Environment = new Dictionary<string, object>();
            Request = request ?? new OwinRequest();
            Response = new OwinResponse();
        }

        public IDictionary<string, object> Environment { get; private set; }
        public OwinRequest Request { get; private set; }
        public OwinResponse Response { get; private set; }
    }

    public class OwinRequest
    {
        public OwinRequest()
        {
            Headers = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
            Body = Stream.Null;
        }

        public string Method { get; set; }
        public Uri Uri { get; set; }
        public PathString Path { get { return new PathString(Uri.AbsolutePath); } }
        public IDictionary<string, string[]> Headers { get; private set; }
        public Stream Body { get; set; }

        /// <summary>Set by authentication middleware; a host may keep it in its own request.</summary>
        public virtual IPrincipal User { get; set; }

        public string GetHeader(string name)
        {
            string[] values;
            return Headers.TryGetValue(name, out values) ? string.Join(",", values) : null;
        }
    }

    public class OwinResponse
    {
        public OwinResponse()
        {
            StatusCode = 200;
            Headers = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
            Body = new MemoryStream();
        }

        public int StatusCode { get; set; }
        public IDictionary<string, string[]> Headers { get; private set; }
        public MemoryStream Body { get; private set; }
    }

    /// <summary>One step of the pipeline; calls <see cref="Next"/> unless it answers the request itself.</summary>
    public abstract class OwinMiddleware
    {
        protected OwinMiddleware(OwinMiddleware next)
        {
            Next = next;
        }

        protected OwinMiddleware Next { get; private set; }

        public abstract Task Invoke(OwinContext context);
    }
}
