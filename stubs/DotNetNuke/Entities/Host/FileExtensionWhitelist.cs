// Stand-in for DNN's FileExtensionWhitelist: the extensions a list allows.
using System;
using System.Linq;

namespace DotNetNuke.Entities.Controllers
{
    public class FileExtensionWhitelist
    {
        private readonly string[] _extensions;

        public FileExtensionWhitelist(string extensionList)
        {
            _extensions = extensionList.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(e => e.Trim().TrimStart('.').ToLowerInvariant()).ToArray();
        }

        public bool IsAllowedExtension(string extension)
        {
            return !string.IsNullOrEmpty(extension) && _extensions.Contains(extension.TrimStart('.').ToLowerInvariant());
        }
    }
}
