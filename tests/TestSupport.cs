using System;
using Act.Framework;
using Act.UI;

// The tests share the registry, the files of the Plugins folder and the library's static members.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace IxviVex.Tests
{
    static class TestSupport
    {
        /// <summary>A library logged on to a new, empty stand-in database.</summary>
        public static ActLibrary NewLibrary()
        {
            var framework = new ActFramework();
            framework.LogOn("tester", "", ".", "test-" + Guid.NewGuid());
            return new ActLibrary(framework);
        }

        /// <summary>An application logged on to a new, empty stand-in database, wrapped as add-ons wrap it.</summary>
        public static ActUI NewUI()
        {
            var app = new ActApplication(new ActFramework());
            app.LogOn("test-" + Guid.NewGuid(), "tester", "");
            return new ActUI(app);
        }
    }
}
