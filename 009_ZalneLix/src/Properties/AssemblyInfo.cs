using System.Reflection;

[assembly: AssemblyTitle("ZalneLix.ExtSrcMembershipImport")]
[assembly: AssemblyVersion("1.0.0.0")]
