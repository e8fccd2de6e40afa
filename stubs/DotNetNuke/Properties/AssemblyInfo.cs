// The stand-in answers as the DNN 9 assembly that the parts target.
using System.Reflection;

[assembly: AssemblyVersion("9.4.0.0")]

// DNN's request modules (a stand-in assembly of their own) read the host's tables as the rest of the stand-in does.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("DotNetNuke.HttpModules")]
