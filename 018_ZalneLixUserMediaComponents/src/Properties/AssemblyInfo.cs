using System.Runtime.InteropServices;
using ZalneLix.Fusion.LS.Client;

// The product's id and the licence service it asks (part 001's client): the host's licence server on this machine.
[assembly: Guid("92593fb7-c32e-4a77-bf0b-151cbfeabcd1")]
[assembly: WebServiceUrl("https://127.0.0.1:8443/LicenseServer/Licenses.asmx")]
