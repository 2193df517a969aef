using System;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows;

// General Information about an assembly is controlled through the following 
// set of attributes. Change these attribute values to modify the information
// associated with an assembly.
[assembly: AssemblyTitle("Wireless@SGx")]
[assembly: AssemblyDescription("")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("Wireless@SG")]
[assembly: AssemblyProduct("Wireless@SGx")]

[assembly: AssemblyCopyright("Copyright ©  BRARORIA Singapore")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]
[assembly: ComVisible(false)]
[assembly: Guid("bc9c148c-2074-46b3-bacf-fbe93efc3b47")]
[assembly: AssemblyVersion("3.0.4.1001")]
[assembly: AssemblyFileVersion("3.0.4.1001")]
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

[assembly: NeutralResourcesLanguage("en")]
