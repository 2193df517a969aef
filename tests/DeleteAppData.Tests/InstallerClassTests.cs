/*
 * Tests for InstallerClass on a plain test host. The first test checks that constructing the class
 * removes the WirelessSG folder under XDG_CONFIG_HOME, that this does nothing when the folder is
 * absent, and that a file it cannot delete is only reported on the console. The second checks that
 * Uninstall deletes WSG.Common.dll from the class's assembly folder and leaves other files there.
 * Each test restores the console and environment in finally.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace DeleteAppData.Tests
{
    // One class, so its tests run one after another: they set the process's environment and console.
    public class InstallerClassTests
    {
        [Fact]
        public void CreatingTheInstallerWipesThePerUserDataFolder()
        {
            // A fresh random folder is used as XDG_CONFIG_HOME, so the WirelessSG folder the class
            // deletes lies inside it and not in the real user profile.
            var config = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            var data = Path.Combine(config, "WirelessSG");
            // A subfolder with a file in it shows the delete is recursive.
            Directory.CreateDirectory(Path.Combine(data, "cache"));
            File.WriteAllText(Path.Combine(data, "settings.xml"), "<settings />");
            File.WriteAllText(Path.Combine(data, "cache", "page.html"), "<html />");
            var locked = Path.Combine(data, "log.txt");
            var console = Console.Out;
            var saved = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
            try
            {
                using (new InstallerClass())
                {
                    Assert.False(Directory.Exists(data));
                    // Only WirelessSG goes; its parent must survive.
                    Assert.True(Directory.Exists(config));
                }

                // With no data folder, creating the class does nothing.
                using (new InstallerClass())
                {
                    Assert.False(Directory.Exists(data));
                }

                // A file that cannot be deleted, as a locked one on Windows, is only written to the console.
                Directory.CreateDirectory(data);
                File.WriteAllText(locked, "log");
                // chattr +i marks the file immutable, so deleting it fails, as a locked file
                // would.
                Process.Start("chattr", "+i " + locked).WaitForExit();
                var output = new StringWriter();
                Console.SetOut(output);
                using (new InstallerClass())
                {
                    Assert.Contains("SafeDeleteDirectory Installer Class : ", output.ToString());
                }
            }
            finally
            {
                Console.SetOut(console);
                // The immutable flag must be cleared first, or deleting the temp tree would fail.
                if (File.Exists(locked))
                    Process.Start("chattr", "-i " + locked).WaitForExit();
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", saved);
                Directory.Delete(config, true);
            }
        }

        [Fact]
        public void UninstallRemovesTheSharedLibraryFromTheInstallFolder()
        {
            // The class looks for the library beside its own assembly, so the test file is written
            // there.
            var folder = Path.GetDirectoryName(typeof(InstallerClass).Assembly.Location);
            var library = Path.Combine(folder, "WSG.Common.dll");
            var other = Path.Combine(folder, "Other.txt");
            File.WriteAllText(library, "library");
            File.WriteAllText(other, "other");
            var console = Console.Out;
            try
            {
                using (Installer installer = new InstallerClass())
                {
                    installer.Uninstall(new Hashtable());
                    Assert.False(File.Exists(library));
                    // Files other than the library must be left alone.
                    Assert.True(File.Exists(other));

                    // A missing file does not throw.
                    installer.Uninstall(new Hashtable());

                    // A delete that fails is only written to the console.
                    Directory.CreateDirectory(library);
                    // With a directory now at the library's path, deleting the file fails, and the
                    // message is captured here.
                    var output = new StringWriter();
                    Console.SetOut(output);
                    installer.Uninstall(new Hashtable());
                    Assert.Contains("SafeDeleteFile Installer Class : ", output.ToString());
                }
            }
            finally
            {
                Console.SetOut(console);
                File.Delete(other);
                // Uninstall already removed the library file; only the directory made above is
                // left.
                if (Directory.Exists(library))
                    Directory.Delete(library);
            }
        }
    }
}
