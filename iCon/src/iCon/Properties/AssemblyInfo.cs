using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

// AssemblyTitle is the product name, AssemblyDescription its product id (wndUpdate names the
// installer "App<Description>Update.exe"), AssemblyCompany the registry and data folder name,
// and AssemblyTrademark the web address that the About window opens.
[assembly: AssemblyTitle("iCon")]
[assembly: AssemblyDescription("iCon")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("Ralbevel")]
[assembly: AssemblyProduct("iCon")]
[assembly: AssemblyCopyright("Copyright © Ralbevel")]
[assembly: AssemblyTrademark("http://www.ralbevel.com")]
[assembly: AssemblyCulture("")]
[assembly: ComVisible(false)]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
[assembly: InternalsVisibleTo("iCon.Tests")]
