namespace ZalneLix.Fusion.LS.Client.LicService {
    using System;
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3190.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public enum InstallationStatus {
        
        /// <remarks/>
        Registered,
        
        /// <remarks/>
        Pending,
        
        /// <remarks/>
        NotRegistered,
        
        /// <remarks/>
        LocationInvalid,
        
        /// <remarks/>
        LicenseInvalid,
        
        /// <remarks/>
        LicenseExpired,
        
        /// <remarks/>
        ApplicationInvalid,
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3190.0")]
    public delegate void GetInstallationStatusCompletedEventHandler(object sender, GetInstallationStatusCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3190.0")]
    public delegate void GetLicenseValidToCompletedEventHandler(object sender, GetLicenseValidToCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3190.0")]
    public delegate void GetApplicationRegistrationUrlCompletedEventHandler(object sender, GetApplicationRegistrationUrlCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3190.0")]
    public delegate void GetApplicationDownloadUrlCompletedEventHandler(object sender, GetApplicationDownloadUrlCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3190.0")]
    public delegate void FeatureLicensedCompletedEventHandler(object sender, FeatureLicensedCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3190.0")]
    public delegate void CheckTrialCompletedEventHandler(object sender, CheckTrialCompletedEventArgs e);
}
