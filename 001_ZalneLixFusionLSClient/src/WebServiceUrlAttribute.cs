/*
 * Assembly-level attribute that holds the license service address, which LicenseUtility and
 * TrialChecker read through Value in their constructors.
 */
using System;

namespace ZalneLix.Fusion.LS.Client
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public class WebServiceUrlAttribute : Attribute
    {
        private string someText;

        public WebServiceUrlAttribute() : this(string.Empty)
        {
        }

        public WebServiceUrlAttribute(string txt)
        {
            someText = txt;
        }

        public string Value
        {
            get { return someText; }
            set { someText = value; }
        }
    }
}
