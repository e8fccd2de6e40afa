using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Web;
using System.Web.Caching;
using System.Xml;
using ZalneLix.SEO.URLProvider.Config;

namespace ZalneLix.SEO.URLProvider.Utils.ViewState
{
    /// <summary>
    /// View State Xml Provider. Every saved view state is written to its own file,
    /// XMLCache_N/&lt;key&gt;.xml, so it outlives an application restart. A state that was read
    /// or written is also kept in memory for the file cache timeout.
    /// </summary>
    public class XmlViewStateProvider : ViewStateProviderBase
    {
        private const string _c_MemoryCachePrefix = "ZALNELIX_ViewState_Xml_";
        // Old files are looked for at most once in this many minutes.
        private const int _c_CleanupIntervalMinutes = 10;

        private readonly int _fileCacheTimeout;
        private readonly int _recordCacheTimeout;
        private readonly bool _removeOnLoad;
        private readonly int _portalId;
        private readonly string _storeFolder;
        private readonly object _cleanupLock = new object();
        private DateTime _lastCleanup = DateTime.MinValue;

        /// <summary>
        /// fileCacheTimeout: minutes a state stays in memory; recordCacheTimeout: minutes a state
        /// file is kept and read; removeOnLoad ("True"/"False"): a state file is deleted once it
        /// has been read back. Timeouts that do not parse as a positive number take 5 and 60.
        /// </summary>
        public XmlViewStateProvider(string fileCacheTimeout, string recordCacheTimeout, string removeOnLoad, int portalId)
        {
            _fileCacheTimeout = parseMinutes(fileCacheTimeout, 5);
            _recordCacheTimeout = parseMinutes(recordCacheTimeout, 60);
            if (!bool.TryParse(removeOnLoad, out _removeOnLoad))
            {
                _removeOnLoad = false;
            }
            _portalId = portalId;
            _storeFolder = UtilsConfig.ReturnViewStateXmlStoreFolder(portalId);
        }

        /// <summary>
        /// Returns the state stored under the key followed by the key, as the cache provider does.
        /// The state is null when the key is not one of this provider's keys, or when its file is
        /// missing or older than the record timeout.
        /// </summary>
        public override ArrayList LoadPageState(string sViewStateKey)
        {
            ArrayList otp = new ArrayList();
            string returnViewState = null;

            if (isValidKey(sViewStateKey))
            {
                string memoryKey = _c_MemoryCachePrefix + _portalId + "_" + sViewStateKey;
                returnViewState = HttpRuntime.Cache[memoryKey] as string;

                if (returnViewState == null)
                {
                    returnViewState = readStateFile(sViewStateKey);
                    if (returnViewState != null && !_removeOnLoad)
                    {
                        addToMemory(memoryKey, returnViewState);
                    }
                }

                if (_removeOnLoad)
                {
                    HttpRuntime.Cache.Remove(memoryKey);
                    deleteStateFile(sViewStateKey);
                }
            }

            otp.Add(returnViewState);
            otp.Add(sViewStateKey);
            return otp;
        }

        /// <summary>
        /// Takes the state from the value="..." attribute of the hidden field, stores it and
        /// returns its key: the key already set for this request, or a new GUID.
        /// </summary>
        public override string SavePageState(string sViewState)
        {
            string sState = "";
            string sStart = "value=";
            int i = sViewState.ToLower().IndexOf(sStart);
            if (i > -1)
            {
                // The extra one skips the opening quote after "value=".
                i = i + (sStart.Length + 1);
                int j = sViewState.IndexOf("\"", i);
                if (j > i)
                {
                    sState = sViewState.Substring(i, (j - i));
                }
            }

            string sKey;
            if (HttpContext.Current != null && HttpContext.Current.Items["__VIEWSTATEKEY"] != null
                && isValidKey(HttpContext.Current.Items["__VIEWSTATEKEY"].ToString()))
            {
                sKey = HttpContext.Current.Items["__VIEWSTATEKEY"].ToString();
            }
            else
            {
                sKey = Guid.NewGuid().ToString();
            }

            writeStateFile(sKey, sState);
            addToMemory(_c_MemoryCachePrefix + _portalId + "_" + sKey, sState);
            removeOldFiles();
            return sKey;
        }

        #region Private Methods

        private static int parseMinutes(string value, int defaultValue)
        {
            int minutes;
            if (int.TryParse(value, out minutes) && minutes > 0)
            {
                return minutes;
            }
            return defaultValue;
        }

        /// <summary>
        /// Keys are GUIDs; anything else (it comes from the posted form) is refused, so it can
        /// never name a file outside the store folder.
        /// </summary>
        private static bool isValidKey(string key)
        {
            Guid guid;
            return !string.IsNullOrEmpty(key) && Guid.TryParse(key, out guid);
        }

        private string stateFileName(string key)
        {
            return _storeFolder + key.ToLowerInvariant() + ".xml";
        }

        private void addToMemory(string memoryKey, string state)
        {
            HttpRuntime.Cache.Remove(memoryKey);
            HttpRuntime.Cache.Add(memoryKey, state, null, DateTime.Now.AddMinutes(_fileCacheTimeout),
                                  System.Web.Caching.Cache.NoSlidingExpiration, CacheItemPriority.Normal, null);
        }

        private void writeStateFile(string key, string state)
        {
            if (!Directory.Exists(_storeFolder))
            {
                Directory.CreateDirectory(_storeFolder);
            }

            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Encoding = new UTF8Encoding(false);
            using (FileStream fileStream = new FileStream(stateFileName(key), FileMode.Create, FileAccess.Write, FileShare.Read))
            {
                using (XmlWriter writer = XmlWriter.Create(fileStream, settings))
                {
                    writer.WriteStartElement("ViewState");
                    writer.WriteAttributeString("key", key);
                    writer.WriteAttributeString("portalId", _portalId.ToString());
                    writer.WriteString(state);
                    writer.WriteEndElement();
                }
            }
        }

        private string readStateFile(string key)
        {
            string fileName = stateFileName(key);
            try
            {
                FileInfo file = new FileInfo(fileName);
                if (!file.Exists || file.LastWriteTime < DateTime.Now.AddMinutes(-_recordCacheTimeout))
                {
                    return null;
                }

                XmlDocument document = new XmlDocument();
                using (FileStream fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    document.Load(fileStream);
                }
                return document.DocumentElement.InnerText;
            }
            catch (IOException)
            {
                return null;
            }
            catch (XmlException)
            {
                return null;
            }
        }

        private void deleteStateFile(string key)
        {
            try
            {
                string fileName = stateFileName(key);
                if (File.Exists(fileName))
                {
                    File.Delete(fileName);
                }
            }
            catch (IOException)
            {
                // another request has it open; the cleanup removes it later
            }
        }

        /// <summary>
        /// Deletes the state files older than the record timeout.
        /// </summary>
        private void removeOldFiles()
        {
            lock (_cleanupLock)
            {
                if (_lastCleanup > DateTime.Now.AddMinutes(-_c_CleanupIntervalMinutes))
                {
                    return;
                }
                _lastCleanup = DateTime.Now;
            }

            DateTime oldest = DateTime.Now.AddMinutes(-_recordCacheTimeout);
            foreach (string fileName in Directory.GetFiles(_storeFolder, "*.xml"))
            {
                try
                {
                    if (File.GetLastWriteTime(fileName) < oldest)
                    {
                        File.Delete(fileName);
                    }
                }
                catch (IOException)
                {
                    // in use; tried again at the next cleanup
                }
            }
        }

        #endregion
    }
}
