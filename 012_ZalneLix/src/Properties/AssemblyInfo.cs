using System.Runtime.InteropServices;
using ZalneLix.Fusion.LS.Client;

// The product's id (its trial id in Consts) and the trial service it asks (part 001's client): the host's licence
// server on this machine. Its licence-key checks go through part 019, whose addresses are settings.
[assembly: Guid("985d6fc4-2252-427d-abbf-147d0c7f9a35")]
[assembly: WebServiceUrl("https://127.0.0.1:8443/LicenseServer/Licenses.asmx")]
