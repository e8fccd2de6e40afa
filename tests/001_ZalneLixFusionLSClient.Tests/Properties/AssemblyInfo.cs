using System.Runtime.InteropServices;
using ZalneLix.Fusion.LS.Client;

// The test assembly is the licence client's caller here, as a product assembly is: its Guid is the application's id and
// its licence service is the host's stand-in on this machine (the port the tests serve on).
[assembly: Guid("89fbffec-0f60-46f8-b77c-375007710c43")]
[assembly: WebServiceUrl("https://127.0.0.1:18002/LicenseServer/Licenses.asmx")]
