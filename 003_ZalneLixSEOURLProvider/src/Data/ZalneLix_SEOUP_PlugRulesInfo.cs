/*
 * Holds one plug rule's id, matched URL and rewrite target in backing fields, and compares
 * instances by PlgRuleId only.
 */
using System;

namespace ZalneLix.SEO.URLProvider.Data
{
	public class ZalneLix_SEOUP_PlugRulesInfo 
	{
    private int mPlgRuleId;
    private string mUrl;
    private string mUrlRewrite;

    // Properties

    public int PlgRuleId
    {
        get { return mPlgRuleId; }
        set { mPlgRuleId = value; }
    }
    public string Url
    {
        get { return mUrl; }
        set { mUrl = value; }
    }
    public string UrlRewrite
    {
        get { return mUrlRewrite; }
        set { mUrlRewrite = value; }
    }

    // Equals and GetHashCode

    public override bool Equals(object obj)
    {
        // The exact type check means a derived instance never equals one of this type. After that
        // only PlgRuleId is compared, so different Url or UrlRewrite values do not matter.
        if (obj == null || GetType() != obj.GetType())
        {
            return false;
        }
        else
        {
            ZalneLix_SEOUP_PlugRulesInfo compareObj = (ZalneLix_SEOUP_PlugRulesInfo)obj;
            return (mPlgRuleId.Equals(compareObj.PlgRuleId));
        }
    }

    public override int GetHashCode()
    {
        // Built from PlgRuleId alone so it stays consistent with Equals.
        return mPlgRuleId.GetHashCode();
    }

	}
}
