/*
 * Deletes leftover data when the app is installed or removed; the install framework finds this
 * class through the RunInstaller attribute. The constructor clears a per-user folder under the
 * roaming AppData directory, and Uninstall removes one library beside this assembly. Each deletion
 * goes through a helper that catches every exception and writes it to the console, so a failed
 * delete never aborts setup.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Configuration.Install;

namespace DeleteAppData
{
    [RunInstaller(true)]
    public class InstallerClass : Installer
    {
        private IContainer components;

        /// <summary>
        /// Runs whenever the installer creates this class, on install and uninstall alike, so the
        /// per-user data folder is wiped each time. A failed wipe is only logged.
        /// </summary>
        public InstallerClass() 
		{
            var path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + Path.DirectorySeparatorChar + "WirelessSG";
            if (Directory.Exists(path))
                SafeDeleteDirectory(path);
        }

        public override void Uninstall(IDictionary savedState)
        {
            // The base uninstall runs first, and the extra library is deleted only after it
            // returns.
            base.Uninstall(savedState);
            try
            {
                var location = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                if (location != null && Directory.Exists(location))
                {
                    // File.Delete does not throw when the file is already absent, so a repeated
                    // uninstall is harmless.
                    SafeDeleteFile(location + @"\WSG.Common.dll");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(@"Uninstall Installer Class : " + ex.Message);
            }
        }

        private static void SafeDeleteFile(string file)
        {
            try
            {
                File.Delete(file);
            }
            catch (Exception ex)
            {
                Console.WriteLine(@"SafeDeleteFile Installer Class : " + ex.Message);
            }
        }

        private static void SafeDeleteDirectory(string directory)
        {
            try
            {
                // Recursive mode is needed because a non-empty folder would otherwise throw and be
                // left in place.
                Directory.Delete(directory, true);
            }
            catch (Exception ex)
            {
                Console.WriteLine(@"SafeDeleteDirectory Installer Class : " + ex.Message);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // components stays null unless InitializeComponent has run, so the null check is
            // required.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
        }
    }
}
