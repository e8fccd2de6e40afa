using System.Runtime.InteropServices;
using ZalneLix.Fusion.LS.Client;

// The product's id and the licence service it asks (part 001's client): the host's licence server on this machine.
[assembly: Guid("5b0d6f4e-3c1a-4b7e-9d2f-0a8c6e1f7b32")]
[assembly: WebServiceUrl("https://127.0.0.1:8443/LicenseServer/Licenses.asmx")]
