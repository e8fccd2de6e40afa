/*
 * Loads URL plugins from assemblies in the site's bin folder and calls them through reflection.
 * Each call finds the first type named SEOPlugin, creates it with its parameterless constructor
 * and invokes a method by fixed name. The arguments are passed in an object array, so the plugin's
 * out and ref results can be read back from the array slots. ParseUrl and ParseRewriteUrl walk the
 * plugin dictionary in order and stop at the first plugin that reports a match. On a plugin
 * exception they log it and, if the plugin config asks for it, disable the plugin and remove the
 * cached plugin dictionary. Enable calls a plugin's enable method and rethrows any failure.
 */
using System;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using System.Web;
using DotNetNuke.Services.Log.EventLog;
using DotNetNuke.Common;
using DotNetNuke.Services.Mail;
using ZalneLix.SEO.URLProvider.Data;
using ZalneLix.SEO.URLProvider.Config;

namespace ZalneLix.SEO.URLProvider.Utils.Plugins
{
    #region abstract classes
    /// <summary>
    /// These names are matched exactly through reflection. A plugin must declare a type with this
    /// simple name, in any namespace, and public methods with these names, so changing a value
    /// stops existing plugins from being found.
    /// </summary>
    public abstract class ConstsPlugin
    {
        public static string _c_PluginClassName = "SEOPlugin";
        public static string _c_PluginParseUrlMethodName = "ParseUrl42x";
        public static string _c_ParseRewriteUrlMethodName = "ParseRewriteUrl42x";
        public static string _c_PluginEnableMethodName = "Enable42x";
        public static string _c_ParseRewriteUrlMethodNameEx = "ParseRewriteUrlEx42x";
    }
    #endregion

    public static class Plugins
    {
        #region public methods
        /// <summary>
        /// Returns true, along with the URL the plugin produced, from the first plugin whose
        /// ParseUrl42x returns true. Otherwise it returns false with an empty parsedUrl.
        /// </summary>
        public static bool ParseUrl(string urlToParse, out string parsedUrl, string pageExtension, string replaceChar, bool encodeNationalChars, string pHostUrl)
        {
            bool FoundUrl = false;
            bool callParseUrlFunction = false;
            parsedUrl = "";
            Dictionary<string, object> OrderedPlugins = PluginsDictionaryController.GetPluginsDictionary(60);
            foreach (KeyValuePair<string, object> item in OrderedPlugins)
            {
                // Once a plugin has reported a match, the loop ends before any further assembly is
                // loaded.
                if (callParseUrlFunction)
                {
                    break;
                }
                if (FoundUrl)
                {
                    PluginController pluginDBController = new PluginController();
                    pluginDBController.Disable((item.Value as PluginInfo).PluginID);
                }
                else
                {
                    // A plugin whose DLL file is not in the bin folder is skipped without logging.
                    string FileFullPath = Globals.ApplicationMapPath + "\\bin\\" + (item.Value as PluginInfo).PluginDLL;
                    if (File.Exists(FileFullPath))
                    {
                        #region dynamic library instantiation
                        try
                        {
                            Assembly pluginAssembly = Assembly.LoadFrom(FileFullPath);

                            Type classType = null;
                            Type[] types = pluginAssembly.GetTypes();

                            // Takes the first type in the assembly named SEOPlugin and stops
                            // searching there. If no type matches, nothing is invoked and the loop
                            // moves on.
                            foreach (Type type in types)
                            {
                                if (type.Name.Equals(ConstsPlugin._c_PluginClassName))
                                    classType = type;
                                if (classType != null)
                                    break;
                            }

                            if (classType != null)
                            {
                                MethodInfo miParse = classType.GetMethod(ConstsPlugin._c_PluginParseUrlMethodName);
                                var instance = Activator.CreateInstance(classType);

                                parsedUrl = "";
                                // The slot order must match the plugin method's parameters: url,
                                // output url, page extension, replace character, encode flag.
                                // Invoke writes the plugin's output url back into slot 1.
                                object[] args = new object[] { urlToParse, parsedUrl, pageExtension, replaceChar, encodeNationalChars };
                                // A missing method, or a return value that is not a bool, throws
                                // here and is handled by the catch below like any other plugin
                                // error.
                                callParseUrlFunction = (bool)miParse.Invoke(instance, args);
                                if (callParseUrlFunction)
                                    parsedUrl = args[1].ToString();
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any failure to load, find or invoke a plugin is logged here and the
                            // loop continues with the next plugin, so one broken plugin does not
                            // stop the others from being tried.
                            EventLogController objEventLog = new EventLogController();
                            LogInfo objEventLogInfo = new LogInfo();
                            objEventLogInfo.LogTypeKey = ExceptionLogController.ExceptionLogType.GENERAL_EXCEPTION.ToString();
                            PluginController pluginDBController = new PluginController();
                            bool disablePluginAutomatically = false;


                            PluginsConfig pluginConfig = new PluginsConfig();

                            // The auto-disable setting is read from the plugin config file each
                            // time an error occurs. It is false when that file does not exist.
                            String PluginSettingsFileName = UtilsConfig.ReturnPluginConfigFileName(Consts._c_MODULE_NAME);
                            if (File.Exists(PluginSettingsFileName))
                            {
                                pluginConfig = (PluginsConfig)UtilsConfig.Deserialize(PluginSettingsFileName, pluginConfig);
                                disablePluginAutomatically = pluginConfig.DisablePluginAutomatically;
                            }

                            // Reflection wraps an exception thrown inside the plugin, so the inner
                            // exception's message is preferred because it carries the plugin's own
                            // error text.
                            string errorMessage = ex.InnerException != null ? ex.InnerException.Message : ex.Message;
                            if (disablePluginAutomatically)
                            {
                                objEventLogInfo.AddProperty("ZalneLix.SEO.URLProvider.Plugins", "Exception with : " + (item.Value as PluginInfo).PluginDLL + "\r\n" + errorMessage + ".\r\nStack trace: " + ex.StackTrace + "\r\n" + "urlToParse: " + urlToParse + "Plugin will be disabled automatically");
                                objEventLog.AddLog(objEventLogInfo);
                                // The plugin is disabled in the database, and the cached plugin
                                // dictionary entry is then removed so the cached copy is not used
                                // again.
                                pluginDBController.Disable((item.Value as PluginInfo).PluginID);

                                if (HttpContext.Current.Cache[Consts._c_PLUGINS_DICTIONARY_CACHE] != null)
                                    HttpContext.Current.Cache.Remove(Consts._c_PLUGINS_DICTIONARY_CACHE);
                            }
                            else
                            {
                                objEventLogInfo.AddProperty("ZalneLix.SEO.URLProvider.Plugins", "Exception with : " + (item.Value as PluginInfo).PluginDLL + "\r\n" + errorMessage + ".\r\nStack trace: " + ex.StackTrace + "\r\n" + "urlToParse: " + urlToParse);
                                objEventLog.AddLog(objEventLogInfo);
                            }
                        }
                        #endregion
                    }
                }
            }

            return callParseUrlFunction;
        }

        /// <summary>
        /// Works like ParseUrl but also returns an HTTP status. It prefers ParseRewriteUrlEx42x and
        /// falls back to ParseRewriteUrl42x. The status is 200 unless an Ex method matches and
        /// returns a different one.
        /// </summary>
        public static bool ParseRewriteUrl(string urlToParse, string sendTo, out string parsedUrl, string pageExtension, string replaceChar, bool encodeNationalChars, out int httpStatus)
        {
            bool FoundUrl = false;

            parsedUrl = "";
            httpStatus = 200;
            Dictionary<string, object> OrderedPlugins = PluginsDictionaryController.GetPluginsDictionary(60);

            foreach (KeyValuePair<string, object> item in OrderedPlugins)
            {
                // The loop stops at the first plugin that reports a match, so plugin order decides
                // which rewrite wins.
                if (FoundUrl)
                {
                    break;
                }

                string FileFullPath = Globals.ApplicationMapPath + "\\bin\\" + (item.Value as PluginInfo).PluginDLL;
                if (System.IO.File.Exists(FileFullPath))
                {
                    #region dynamic library instantiation
                    try
                    {
                        Assembly pluginAssembly = Assembly.LoadFrom(FileFullPath);

                        Type classType = null;
                        Type[] types = pluginAssembly.GetTypes();

                        foreach (Type type in types)
                        {
                            if (type.Name.Equals(ConstsPlugin._c_PluginClassName))
                                classType = type;
                            if (classType != null)
                                break;
                        }

                        if (classType != null)
                        {
                            MethodInfo miParse = classType.GetMethod(ConstsPlugin._c_ParseRewriteUrlMethodNameEx);
                            if(miParse == null)
                            {
                                miParse = classType.GetMethod(ConstsPlugin._c_ParseRewriteUrlMethodName);
                                var instance = Activator.CreateInstance(classType);

                                parsedUrl = "";
                                // The older method takes six arguments: url, sendTo, output url,
                                // extension, replace character, encode flag. The rewritten url is
                                // read back from slot 2, and httpStatus stays 200.
                                object[] args = new object[] { urlToParse, sendTo, parsedUrl, pageExtension, replaceChar, encodeNationalChars };
                                FoundUrl = (bool)miParse.Invoke(instance, args);
                                if (FoundUrl)
                                    parsedUrl = args[2].ToString();
                            }
                            else
                            {
                                var instance = Activator.CreateInstance(classType);

                                parsedUrl = "";
                                // The Ex method receives a seventh slot seeded with 200. After a
                                // match, slot 6 is converted to the status, so a plugin that
                                // writes 301 there makes httpStatus 301. Without a match, the
                                // status stays 200.
                                object[] args = new object[] { urlToParse, sendTo, parsedUrl, pageExtension, replaceChar, encodeNationalChars, httpStatus };
                                FoundUrl = (bool)miParse.Invoke(instance, args);
                                if (FoundUrl)
                                {
                                    parsedUrl = args[2].ToString();
                                    httpStatus = Convert.ToInt32(args[6]);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors are handled as in ParseUrl, except that auto-disabling a plugin
                        // also sends a notification mail.
                        EventLogController objEventLog = new EventLogController();
                        LogInfo objEventLogInfo = new LogInfo();
                        objEventLogInfo.LogTypeKey = ExceptionLogController.ExceptionLogType.GENERAL_EXCEPTION.ToString();
                        PluginController pluginDBController = new PluginController();
                        bool disablePluginAutomatically = false;

                        PluginsConfig pluginConfig = new PluginsConfig();

                        String PluginSettingsFileName = UtilsConfig.ReturnPluginConfigFileName(Consts._c_MODULE_NAME);
                        if (File.Exists(PluginSettingsFileName))
                        {
                            pluginConfig = (PluginsConfig)UtilsConfig.Deserialize(PluginSettingsFileName, pluginConfig);
                            disablePluginAutomatically = pluginConfig.DisablePluginAutomatically;
                        }

                        string errorMessage = ex.InnerException != null ? ex.InnerException.Message : ex.Message;
                        if (disablePluginAutomatically)
                        {
                            objEventLogInfo.AddProperty("ZalneLix.SEO.URLProvider.Plugins", "Exception with : " + (item.Value as PluginInfo).PluginDLL + "\r\n" + errorMessage + ".\r\nStack trace: " + ex.StackTrace + "\r\n" + "urlToParse: " + urlToParse + "Plugin will be disabled automatically");
                            objEventLog.AddLog(objEventLogInfo);
                            sendMailWithException("[Plugin Disabled]", "ZalneLix.SEO.URLProvider.Plugins" + "\r\n" + "Exception with : " + (item.Value as PluginInfo).PluginDLL + "\r\n" + errorMessage + ".\r\nStack trace: " + ex.StackTrace + "\r\n" + "urlToParse: " + urlToParse + "Plugin will be disabled automatically");
                            pluginDBController.Disable((item.Value as PluginInfo).PluginID);

                            if (HttpContext.Current.Cache[Consts._c_PLUGINS_DICTIONARY_CACHE] != null)
                                HttpContext.Current.Cache.Remove(Consts._c_PLUGINS_DICTIONARY_CACHE);
                        }
                        else
                        {
                            objEventLogInfo.AddProperty("ZalneLix.SEO.URLProvider.Plugins", "Exception with : " + (item.Value as PluginInfo).PluginDLL + "\r\n" + errorMessage + ".\r\nStack trace: " + ex.StackTrace + "\r\n" + "urlToParse: " + urlToParse);
                            objEventLog.AddLog(objEventLogInfo);
                        }
                    }
                    #endregion
                }
            }

            return FoundUrl;
        }

        /// <summary>
        /// Loads one named plugin DLL and calls its Enable42x with the extension, the replace
        /// character, the encode flag and an error slot. A non-empty error that the plugin writes
        /// back is thrown as an ApplicationException. The method returns false when the file is
        /// missing or has no SEOPlugin type.
        /// </summary>
        public static bool Enable(string LibraryName, string PageExtension, string ReplaceChar, bool encodeNationalChars)
        {
            bool enabled = false;
            string error = "";

            string FileFullPath = Globals.ApplicationMapPath + "\\bin\\" + LibraryName;
            if (File.Exists(FileFullPath))
            {
                #region dynamic library instantiation
                try
                {
                    Assembly pluginAssembly = Assembly.LoadFrom(FileFullPath);

                    Type classType = null;
                    Type[] types = pluginAssembly.GetTypes();

                    foreach (Type type in types)
                    {
                        if (type.Name.Equals(ConstsPlugin._c_PluginClassName))
                            classType = type;
                        if (classType != null)
                            break;
                    }

                    if (classType != null)
                    {
                        MethodInfo miEnable = classType.GetMethod(ConstsPlugin._c_PluginEnableMethodName);
                        var instance = Activator.CreateInstance(classType);

                        object[] args = new object[] { PageExtension, ReplaceChar, encodeNationalChars, error };
                        enabled = (bool)miEnable.Invoke(instance, args);
                        error = args[3].ToString();
                        if (error != "")
                            throw new ApplicationException(error);
                    }
                }
                catch (Exception ex)
                {
                    // On any failure, the cached plugin dictionary entry is removed before the
                    // exception is passed on to the caller.
                    if (HttpContext.Current.Cache[Consts._c_PLUGINS_DICTIONARY_CACHE] != null)
                        HttpContext.Current.Cache.Remove(Consts._c_PLUGINS_DICTIONARY_CACHE);
                    throw ex;
                }
                #endregion
            }
            return enabled;
        }
        #endregion

        #region private methods

        /// <summary>
        /// Mails the text from the host email address to that same address. It does nothing when no
        /// host email is set, and any failure to send is ignored.
        /// </summary>
        private static void sendMailWithException(string subject, string body)
        {
            string from = DotNetNuke.Common.Globals.HostSettings["HostEmail"].ToString();
            if (String.IsNullOrEmpty(from))
                return;

            string to = from;
            try
            {
                Mail.SendMail(from, to, "", subject, body, "", "", "", "", "", "");
            }
            catch { }
        }
        #endregion
    }
}
