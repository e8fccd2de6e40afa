using System.Runtime.InteropServices;

// The test assembly is the licence client's caller here, as a product assembly is: its Guid is the application's id.
[assembly: Guid("cfbac4f3-3c5a-4c1d-8f37-101ee3fe8fb7")]
