// Stand-in for DNN's URL rewriter configuration: the rules of ~/SiteUrls.config (none where the file is missing).
using System.Collections.Generic;
using System.IO;
using System.Web.Hosting;
using System.Xml;

namespace DotNetNuke.HttpModules.Config
{
    public class RewriterRule
    {
        public string LookFor { get; set; }

        public string SendTo { get; set; }
    }

    public class RewriterRuleCollection : List<RewriterRule>
    {
    }

    public class RewriterConfiguration
    {
        private readonly RewriterRuleCollection _rules = new RewriterRuleCollection();

        public RewriterRuleCollection Rules
        {
            get { return _rules; }
        }

        public static RewriterConfiguration GetConfig()
        {
            // The file is read and parsed anew on every call, while DNN's GetConfig caches the
            // parsed rules.
            RewriterConfiguration config = new RewriterConfiguration();
            string file = HostingEnvironment.MapPath("~/SiteUrls.config");
            if (file != null && File.Exists(file))
            {
                XmlDocument document = new XmlDocument();
                document.Load(file);
                foreach (XmlElement rule in document.SelectNodes("//RewriterRule"))
                {
                    RewriterRule rewriterRule = new RewriterRule();
                    rewriterRule.LookFor = rule.SelectSingleNode("LookFor").InnerText;
                    rewriterRule.SendTo = rule.SelectSingleNode("SendTo").InnerText;
                    config.Rules.Add(rewriterRule);
                }
            }
            return config;
        }
    }
}
