// Stand-in for Microsoft.Owin.OwinStartupAttribute and PathString, written from the project's
// callers: [assembly: OwinStartup(typeof(Startup))] names the class the host configures.
using System;

namespace Microsoft.Owin
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class OwinStartupAttribute : Attribute
    {
        public OwinStartupAttribute(Type startupType)
        {
            StartupType = startupType;
        }

        public Type StartupType { get; private set; }
    }

    public struct PathString
    {
        public PathString(string value)
        {
            Value = value;
        }

        public string Value { get; private set; }
    }
}
