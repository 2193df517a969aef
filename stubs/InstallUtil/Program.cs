// Stand-in for the installer host (InstallUtil, or the Windows installer's custom actions), which is
// not on these machines. It creates each [RunInstaller(true)] installer of an assembly, gives it the
// Context the host gives, and runs its install and commit steps, or with /u its uninstall step.
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.Reflection;

namespace InstallUtil
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            var uninstall = args.Length == 2 && args[0] == "/u";
            if (args.Length != (uninstall ? 2 : 1))
            {
                Console.Error.WriteLine("usage: InstallUtil [/u] ASSEMBLY");
                return 2;
            }
            var path = Path.GetFullPath(args[args.Length - 1]);
            try
            {
                foreach (var type in Assembly.LoadFrom(path).GetExportedTypes())
                {
                    var runInstaller = (RunInstallerAttribute)Attribute.GetCustomAttribute(type, typeof(RunInstallerAttribute));
                    if (!typeof(Installer).IsAssignableFrom(type) || runInstaller == null || !runInstaller.RunInstaller)
                        continue;
                    Console.WriteLine(type.FullName + ": create");
                    var installer = (Installer)Activator.CreateInstance(type);
                    // The Windows host writes the path with backslashes; Mono's InstallContext takes key=value.
                    installer.Context = new InstallContext(null, new[] { "assemblypath=" + path.Replace('/', '\\') });
                    var state = new Hashtable();
                    if (uninstall)
                    {
                        Console.WriteLine(type.FullName + ": Uninstall");
                        installer.Uninstall(state);
                        continue;
                    }
                    Console.WriteLine(type.FullName + ": Install");
                    installer.Install(state);
                    // .NET's Installer.Commit raises OnCommitting; Mono's does not, so it is called here.
                    Console.WriteLine(type.FullName + ": Commit");
                    typeof(Installer).GetMethod("OnCommitting", BindingFlags.Instance | BindingFlags.NonPublic)
                        .Invoke(installer, new object[] { state });
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex);
                return 1;
            }
            return 0;
        }
    }
}
