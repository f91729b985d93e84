using System;
using torneTec.Common.ManagedAbstractionLayer;
using Xunit;

// Global and EventLog hold static state: the tests run one after the other on one root.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace torneTec.Common.ManagedAbstractionLayer.Tests
{
    /// <summary>
    /// The one application data root that all tests share; the abstraction layer is initialised on it once.
    /// </summary>
    public static class TestRoot
    {
        /// <summary>
        /// Tests read Path before using Global or EventLog, so this initialiser runs first.
        /// </summary>
        public static readonly string Path = Initialize();

        private static string Initialize()
        {
            // A new GUID per run keeps files left by earlier runs out of the tests.
            string root = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "maltests-" + Guid.NewGuid().ToString("N")).ToLower();
            Global.InitializeAbstractionLayer(root);
            return root;
        }
    }
}
