using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

// General Information about an assembly is controlled through the following
// set of attributes. Change these attribute values to modify the information
// associated with an assembly.
[assembly: AssemblyTitle("Ralrazo")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("")]
[assembly: AssemblyProduct("Ralrazo")]
[assembly: AssemblyCulture("")]

[assembly: ComVisible(false)]

[assembly: InternalsVisibleTo("Ralrazo.Tests")]

[assembly: AssemblyVersion("0.9.5722.33745")]
