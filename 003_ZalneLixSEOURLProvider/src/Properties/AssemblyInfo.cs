using System.Runtime.InteropServices;
using ZalneLix.Fusion.LS.Client;

// The product's id and the licence service it asks (part 001's client): the host's licence server on this machine.
[assembly: Guid("c90180bb-e6d8-4b0f-acaa-2c0d2bf704c7")]
[assembly: WebServiceUrl("https://127.0.0.1:8443/LicenseServer/Licenses.asmx")]
