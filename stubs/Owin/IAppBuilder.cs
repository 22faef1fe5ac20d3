// Stand-in for Owin.IAppBuilder, written from the project's callers: Startup hands it to the
// Use* extensions, which add their middleware through Use.
namespace Owin
{
    public interface IAppBuilder
    {
        /// <summary>Adds a middleware type, built later with the next middleware and <paramref name="args"/>.</summary>
        IAppBuilder Use(object middleware, params object[] args);
    }
}
