/*
 * Runs as a custom action during a Windows Installer setup. Install first lets the base installer
 * do its work, then writes binary and string values under the Image File Execution Options key for
 * the application executable; it writes them in the native registry view and, when a WOW6432Node
 * key exists, in the 32-bit view as well. At commit time it works out the install folder from the
 * assemblypath parameter and deletes the leftover .InstallState file there. If neither registry
 * view holds a version value for the WebView2 runtime, it offers to run the runtime installer
 * bundled in that folder. Registry and prompt failures are caught and only reported, so
 * installation goes on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using System.Windows;
using System.ComponentModel;


namespace WSG.Windows
{
    /// <summary>
    /// RunInstaller(true) lets installer tooling find and create this class when the assembly is
    /// run as a custom action.
    /// </summary>
    [RunInstaller(true)]
    public class InstallerClass : Installer
    {
        private IContainer components;

        /// <summary>
        /// Builds the designer container, which Dispose later releases.
        /// </summary>
        public InstallerClass()
        {
            InitializeComponent();
        }

        /// <summary>
        /// this function will be called after install screen
        /// </summary>
        /// <param name="savedState"></param>
        public override void Install(IDictionary savedState)
        {
            // The registry step runs after base.Install and catches its own registry exceptions,
            // so a failure there does not stop the install.
            base.Install(savedState);

            //Create Microsoft MitigationOptions
            CreateMitigationKeys();
        }

        /// <summary>
        /// Context.Parameters["assemblypath"] holds the full path of this assembly, and the other
        /// files are expected to sit in the same folder.
        /// </summary>
        protected override void OnCommitting(IDictionary savedState)
        {
            //get installed folder path
            var installedPath = Context.Parameters["assemblypath"];
            // Cuts the path at its last backslash to keep only the folder: "C:\App\Setup.dll"
            // becomes "C:\App".
            installedPath = installedPath.Substring(0, installedPath.LastIndexOf('\\'));

            //clean MSI filename.InstallState
            File.Delete(Path.Combine(installedPath, "Wireless@SGx.InstallState"));

            //Check WebView Runtime
            CheckRuntimeInstaller(installedPath);

            //base
            base.OnCommitting(savedState);
        }

        #region Private Methods
        /// <summary>
        /// create registy keys for Microsoft MitigationOptions
        /// </summary>
        private static void CreateMitigationKeys()
        {
            //this values are for setting MitigationOptions for Registoy by Binary
            var valueMitigationOptions =
                "00,00,00,00,00,00,00,10,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00";
            var valueMitigationAuditOptions =
                "00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00";

            //split and convert
            var valueMitigation = valueMitigationOptions
                .Split(',')
                .Select(x => Convert.ToByte(x, 16))
                .ToArray();

            // Each comma-separated token is read as a base-16 byte, so each string becomes a byte
            // array in the same order as its tokens.
            var valueAuditMitigation = valueMitigationAuditOptions
                .Split(',')
                .Select(x => Convert.ToByte(x, 16))
                .ToArray();

            // One try covers both registry views, so an exception in the first view, such as
            // denied write access to HKLM, also skips the WOW6432Node writes.
            try
            {
                //Setting Microsoft MitigationOptions for Registry
                var regVirtual =
                    Registry.LocalMachine.OpenSubKey(
                        "SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\Image File Execution Options\\Wireless@SGx.exe",
                        true);

                // OpenSubKey returns null when the key is missing; CreateSubKey then creates it,
                // along with any missing parent keys, and opens it for writing.
                if (regVirtual == null)
                {
                    regVirtual = Registry.LocalMachine.CreateSubKey(
                        "SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\Image File Execution Options\\Wireless@SGx.exe");
                }

                //set to Registy
                regVirtual.SetValue("MitigationOptions", valueMitigation, RegistryValueKind.Binary);
                regVirtual.SetValue("MitigationAuditOptions", valueAuditMitigation, RegistryValueKind.Binary);
                // No value kind is given, so the single-space string is stored as a plain string
                // value.
                regVirtual.SetValue("EAFModules", " ");
                regVirtual.Close();

                /***********************
                 * WOW6432Node
                 ***********************/
                //Setting Microsoft MitigationOptions for Registry
                var regBase =
                    Registry.LocalMachine.OpenSubKey(
                    "SOFTWARE\\WOW6432Node",
                    true);

                // The WOW6432Node key exists only on 64-bit Windows, so this check decides whether
                // the 32-bit view also gets the values. The handle was opened only as a test, so
                // it is closed straight away.
                if (regBase != null)
                {
                    regBase.Close();
                    regBase =
                        Registry.LocalMachine.OpenSubKey(
                            "SOFTWARE\\WOW6432Node\\Microsoft\\Windows NT\\CurrentVersion\\Image File Execution Options\\Wireless@SGx.exe",
                            true);

                    if (regBase == null)
                    {
                        regBase = Registry.LocalMachine.CreateSubKey(
                            "SOFTWARE\\WOW6432Node\\Microsoft\\Windows NT\\CurrentVersion\\Image File Execution Options\\Wireless@SGx.exe");
                    }

                    //set to Registy
                    regBase.SetValue("MitigationOptions", valueMitigation, RegistryValueKind.Binary);
                    regBase.SetValue("MitigationAuditOptions", valueAuditMitigation, RegistryValueKind.Binary);
                    regBase.SetValue("EAFModules", " ");
                    regBase.Close();
                }

            }

            //Exception
            catch (Exception e)
            {
                // The failure is only shown to the user and written to the console, and the method
                // returns normally.
                MessageBox.Show("Cannot able to create Registry Keys.");
                Console.WriteLine(e);
            }

        }

        /// <summary>
        /// Registry.GetValue with a full hive path returns the default null when the key or the
        /// value is missing. The runtime counts as installed if either view has a "pv" value. The
        /// user is asked only when both lookups are null and the bundled installer file exists.
        /// </summary>
        private static void CheckRuntimeInstaller(string installedPath)
        {
            string baseFile = Path.Combine(installedPath, "MicrosoftEdgeWebView2RuntimeInstallerX86.exe");
            string wow64Folder = @"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\Microsoft\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}";
            string folder = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}";
            string checkVersionKey = "pv";
            bool exist = File.Exists(baseFile);

            if ((Registry.GetValue(wow64Folder, checkVersionKey, null) == null) && (Registry.GetValue(folder, checkVersionKey, null) == null))
            {
                // Not installed
                try
                {
                    if (exist)
                    {
                        var result =
                            MessageBox.Show(
                                "To use all available features, the Wireless@SGx Application requires Microsoft Edge Webview 2 Runtime to be installed.\r\n\r\nWould you like to proceed with the download and installation of the Microsoft Edge Webview 2 Runtime? (This will require another XX MB of space.)\r\n\r\nPlease note: By selecting \"No\", you will not be able to utilise the application’s Speed Test and Hotspot Viewer functions. However, you will still be able to use the application to configure your device for Wireless@SGx connection.",
                                "Wireless@SGx", MessageBoxButton.YesNo, MessageBoxImage.Question,
                                MessageBoxResult.Yes, MessageBoxOptions.DefaultDesktopOnly);

                        if (result == MessageBoxResult.Yes)
                        {
                            // Waiting for the process to exit means OnCommitting returns only
                            // after the runtime installer has finished.
                            Process.Start(baseFile).WaitForExit();
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any exception from the prompt or from starting the process is only written
                    // to the console, and the commit still goes on.
                    Console.WriteLine(e.Message);
                }
            }
        }

        /// <summary>
        /// Reads CurrentMajorVersionNumber first, which Windows 10 and later store as a number.
        /// Otherwise it falls back to the CurrentVersion string. For example, "6.3" splits into "6"
        /// and "3" and returns 6. It returns 0 when nothing can be read or parsed.
        /// </summary>
        private static uint WinMajorVersion
        {
            get
            {
                // For Windows 10
                if (TryGetRegistryKey(
                    @"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CurrentMajorVersionNumber",
                    out dynamic major))
                {
                    // GetValue returns a number value boxed as int, and the dynamic cast converts
                    // it to uint at run time.
                    return (uint)major;
                }

                // For Windows 8.1 and below
                if (TryGetRegistryKey(
                    @"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CurrentVersion",
                    out object current))
                {
                    string[] split = ((string)current).Split('.');
                    // A string with no dot or with more than one dot, such as "6" or "6.3.1",
                    // gives 0.
                    if (split.Length != 2)
                    {
                        return 0;
                    }
                    if (!uint.TryParse(split[0], out uint version))
                    {
                        return 0;
                    }
                    return version;
                }
                return 0;
            }
        }

        /// <summary>
        /// Opens the key read-only under HKLM. It returns true only when the key exists and the
        /// value is not null. Any exception returns false and leaves value as null.
        /// </summary>
        private static bool TryGetRegistryKey(string path, string key, out object value)
        {
            value = null;
            try
            {
                using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(path))
                {
                    if (rk == null)
                    {
                        return false;
                    }
                    value = rk.GetValue(key);
                    return value != null;
                }
            }
            catch
            {
                return false;
            }
        }

        #endregion

        #region Overrides
        /// <summary>
        /// The designer container is released only when disposing is true; after that the base
        /// installer disposes its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
        #endregion
    }

}
