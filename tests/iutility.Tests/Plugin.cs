using Bricscad.ApplicationServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace iutility.Tests
{
    /// <summary>The plug-in loaded once, as the host loads it: a drawing open, then Initialize.</summary>
    static class Plugin
    {
        public static readonly Document LoadDocument = Application.DocumentManager.Add();
        public static readonly ExtApp App = Load();

        static ExtApp Load()
        {
            ExtApp app = new ExtApp();
            app.Initialize();
            return app;
        }
    }
}
