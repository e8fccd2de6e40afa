using System.Runtime.InteropServices;
using ZalneLix.Fusion.LS.Client;

// The product's id and the licence service it asks (part 001's client): the host's licence server on this machine.
[assembly: Guid("40ddb541-30c6-4f88-8c49-befc8f137e10")]
[assembly: WebServiceUrl("https://127.0.0.1:8443/LicenseServer/Licenses.asmx")]
