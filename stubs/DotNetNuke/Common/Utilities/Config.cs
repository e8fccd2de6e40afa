// Stand-in for DNN's Config: Touch marks web.config changed, so the application starts again.
using System;
using System.IO;

namespace DotNetNuke.Common.Utilities
{
    public class Config
    {
        public static void Touch()
        {
            File.SetLastWriteTime(Path.Combine(Globals.ApplicationMapPath, "web.config"), DateTime.Now);
        }

        /// <summary>The site's connection string (the data provider's).</summary>
        public static string GetConnectionString()
        {
            return DotNetNuke.Data.DataProvider.Instance().ConnectionString;
        }
    }
}
