using System.Runtime.InteropServices;
using ZalneLix.Fusion.LS.Client;

// The product's id and the licence service it asks (part 001's client): the host's licence server on this machine.
[assembly: Guid("5b8e2f41-6c3a-4d7e-9f15-2a04c7d9e863")]
[assembly: WebServiceUrl("https://127.0.0.1:8443/LicenseServer/Licenses.asmx")]
