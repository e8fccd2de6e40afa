// The stand-in answers as the DNN 9 assembly that the parts target.
using System.Reflection;

[assembly: AssemblyVersion("9.4.0.0")]
