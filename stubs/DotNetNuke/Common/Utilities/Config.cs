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

        /// <summary>The data provider's database owner, with its trailing ".".</summary>
        public static string GetDataBaseOwner()
        {
            return DotNetNuke.Data.DataProvider.Instance().DatabaseOwner;
        }

        /// <summary>The data provider's object qualifier, with its trailing "_".</summary>
        public static string GetObjectQualifer()
        {
            return DotNetNuke.Data.DataProvider.Instance().ObjectQualifier;
        }
    }
}
