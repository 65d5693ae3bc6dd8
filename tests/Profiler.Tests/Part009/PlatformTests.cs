/*
 * Checks that the package manager factory finds its platform module by name. Run in the test
 * folder, it returns an instance of that module's PackageManager type. Run from a fresh
 * application domain whose base folder holds only the platform and test assemblies, it throws
 * FileNotFoundException.
 */
using System;
using System.IO;
using Telerik.JustTrace.Platform;
using Xunit;

namespace Profiler.Tests.Part009
{
    /// <summary>
    /// 026's loader of the Windows 8 platform module (the module stand-in sits beside the tests).
    /// </summary>
    public class PlatformTests
    {
        private const string ModuleName = "Telerik.JustTrace.Platform.Windows8";

        [Fact]
        public void Get_LoadsTheModuleByName_AndGivesItsPackageManager()
        {
            var manager = new PackageManagerFactory().Get();

            Assert.Equal(ModuleName + ".PackageManager", manager.GetType().FullName);
        }

        /// <summary>
        /// Runs the call in a new application domain whose base folder is appBase.
        /// </summary>
        private static void RunInDomain(string appBase, CrossAppDomainDelegate call)
        {
            // The domain is unloaded in finally, so it goes away even when the callback throws;
            // the exception still reaches the caller, where Assert.Throws observes it.
            var domain = AppDomain.CreateDomain("platform test", null, new AppDomainSetup { ApplicationBase = appBase });
            try
            {
                domain.DoCallBack(call);
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        /// <summary>
        /// Static, so the CrossAppDomainDelegate has no target object that would have to be
        /// marshalled into the other domain.
        /// </summary>
        private static void Get()
        {
            new PackageManagerFactory().Get();
        }

        [Fact]
        public void Get_WithoutTheModule_Throws()
        {
            var bare = Path.Combine(Path.GetTempPath(), "jt-platform-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(bare);
            try
            {
                // Only these two assemblies are copied, so the platform module is absent from the
                // new base folder while the factory and this test class still load.
                foreach (var name in new[] { "Telerik.JustTrace.Platform.dll", "Profiler.Tests.dll" })
                {
                    File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name), Path.Combine(bare, name));
                }

                Assert.Throws<FileNotFoundException>(() => RunInDomain(bare, Get));
            }
            finally
            {
                // Removed recursively in finally, so the copied assemblies do not stay in the temp
                // directory after a failure.
                Directory.Delete(bare, true);
            }
        }
    }
}
