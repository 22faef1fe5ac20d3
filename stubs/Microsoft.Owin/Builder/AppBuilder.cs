// Stand-in for Microsoft.Owin.Builder.AppBuilder, written for the host in stubs/: collects the
// middleware Startup adds and chains them in that order.
using System;
using System.Collections.Generic;
using System.Linq;
using Owin;

namespace Microsoft.Owin.Builder
{
    public class AppBuilder : IAppBuilder
    {
        private readonly List<Tuple<Type, object[]>> _middleware = new List<Tuple<Type, object[]>>();

        public IAppBuilder Use(object middleware, params object[] args)
        {
            _middleware.Add(Tuple.Create((Type)middleware, args));
            return this;
        }

        /// <summary>Builds the chain; <paramref name="last"/> runs when every middleware passed the request on.</summary>
        public OwinMiddleware Build(OwinMiddleware last)
        {
            var next = last;
            for (var i = _middleware.Count - 1; i >= 0; i--)
            {
                var args = new object[] { next }.Concat(_middleware[i].Item2).ToArray();
                next = (OwinMiddleware)Activator.CreateInstance(_middleware[i].Item1, args);
            }
            return next;
        }
    }
}
