using Connectivity.Library.Common.ContentCenter.Objects;
using Xunit;

// The library keeps its host application and its sign-in in static state: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Connectivity.Library.Common.Tests
{
    /// <summary>
    /// Plays the CAD host: one host stand-in for the whole test run, handed to the library once,
    /// as the host does when it loads the add-in.
    /// </summary>
    internal static class TestHost
    {
        public static readonly Inventor.Application App = Activate();

        private static Inventor.Application Activate()
        {
            var app = new Inventor.Application();
            InvAppWrapper.Activate(app);
            return app;
        }
    }
}
