namespace ZalneLix.Fusion.LS.Client.LicService
{

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class GetInstallationStatusRequest
    {

        [System.ServiceModel.MessageBodyMemberAttribute(Name="GetInstallationStatus", Namespace="http://tempuri.org/", Order=0)]
        public ZalneLix.Fusion.LS.Client.LicService.GetInstallationStatusRequestBody Body;

        public GetInstallationStatusRequest()
        {
        }

        public GetInstallationStatusRequest(ZalneLix.Fusion.LS.Client.LicService.GetInstallationStatusRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public class GetInstallationStatusRequestBody
    {

        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public System.Guid ApplicationGUID;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string DomainUrl;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string LicenseNumber;

        public GetInstallationStatusRequestBody()
        {
        }

        public GetInstallationStatusRequestBody(System.Guid ApplicationGUID, string DomainUrl, string LicenseNumber)
        {
            this.ApplicationGUID = ApplicationGUID;
            this.DomainUrl = DomainUrl;
            this.LicenseNumber = LicenseNumber;
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class GetInstallationStatusResponse
    {

        [System.ServiceModel.MessageBodyMemberAttribute(Name="GetInstallationStatusResponse", Namespace="http://tempuri.org/", Order=0)]
        public ZalneLix.Fusion.LS.Client.LicService.GetInstallationStatusResponseBody Body;

        public GetInstallationStatusResponse()
        {
        }

        public GetInstallationStatusResponse(ZalneLix.Fusion.LS.Client.LicService.GetInstallationStatusResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public class GetInstallationStatusResponseBody
    {

        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public ZalneLix.Fusion.LS.Client.LicService.InstallationStatus GetInstallationStatusResult;

        public GetInstallationStatusResponseBody()
        {
        }

        public GetInstallationStatusResponseBody(ZalneLix.Fusion.LS.Client.LicService.InstallationStatus GetInstallationStatusResult)
        {
            this.GetInstallationStatusResult = GetInstallationStatusResult;
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public class GetApplicationRegistrationUrlResponseBody
    {

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string GetApplicationRegistrationUrlResult;

        public GetApplicationRegistrationUrlResponseBody()
        {
        }

        public GetApplicationRegistrationUrlResponseBody(string GetApplicationRegistrationUrlResult)
        {
            this.GetApplicationRegistrationUrlResult = GetApplicationRegistrationUrlResult;
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class GetApplicationDownloadUrlRequest
    {

        [System.ServiceModel.MessageBodyMemberAttribute(Name="GetApplicationDownloadUrl", Namespace="http://tempuri.org/", Order=0)]
        public ZalneLix.Fusion.LS.Client.LicService.GetApplicationDownloadUrlRequestBody Body;

        public GetApplicationDownloadUrlRequest()
        {
        }

        public GetApplicationDownloadUrlRequest(ZalneLix.Fusion.LS.Client.LicService.GetApplicationDownloadUrlRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public class GetApplicationDownloadUrlRequestBody
    {

        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public System.Guid ApplicationGUID;

        public GetApplicationDownloadUrlRequestBody()
        {
        }

        public GetApplicationDownloadUrlRequestBody(System.Guid ApplicationGUID)
        {
            this.ApplicationGUID = ApplicationGUID;
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class GetApplicationDownloadUrlResponse
    {

        [System.ServiceModel.MessageBodyMemberAttribute(Name="GetApplicationDownloadUrlResponse", Namespace="http://tempuri.org/", Order=0)]
        public ZalneLix.Fusion.LS.Client.LicService.GetApplicationDownloadUrlResponseBody Body;

        public GetApplicationDownloadUrlResponse()
        {
        }

        public GetApplicationDownloadUrlResponse(ZalneLix.Fusion.LS.Client.LicService.GetApplicationDownloadUrlResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public class GetApplicationDownloadUrlResponseBody
    {

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string GetApplicationDownloadUrlResult;

        public GetApplicationDownloadUrlResponseBody()
        {
        }

        public GetApplicationDownloadUrlResponseBody(string GetApplicationDownloadUrlResult)
        {
            this.GetApplicationDownloadUrlResult = GetApplicationDownloadUrlResult;
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class CheckTrialRequest
    {

        [System.ServiceModel.MessageBodyMemberAttribute(Name="CheckTrial", Namespace="http://tempuri.org/", Order=0)]
        public ZalneLix.Fusion.LS.Client.LicService.CheckTrialRequestBody Body;

        public CheckTrialRequest()
        {
        }

        public CheckTrialRequest(ZalneLix.Fusion.LS.Client.LicService.CheckTrialRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public class CheckTrialRequestBody
    {

        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public System.Guid ApplicationGUID;

        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public System.Guid dnnGuid;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string domainUrl;

        public CheckTrialRequestBody()
        {
        }

        public CheckTrialRequestBody(System.Guid ApplicationGUID, System.Guid dnnGuid, string domainUrl)
        {
            this.ApplicationGUID = ApplicationGUID;
            this.dnnGuid = dnnGuid;
            this.domainUrl = domainUrl;
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class CheckTrialResponse
    {

        [System.ServiceModel.MessageBodyMemberAttribute(Name="CheckTrialResponse", Namespace="http://tempuri.org/", Order=0)]
        public ZalneLix.Fusion.LS.Client.LicService.CheckTrialResponseBody Body;

        public CheckTrialResponse()
        {
        }

        public CheckTrialResponse(ZalneLix.Fusion.LS.Client.LicService.CheckTrialResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class FeatureLicensedRequest
    {

        [System.ServiceModel.MessageBodyMemberAttribute(Name="FeatureLicensed", Namespace="http://tempuri.org/", Order=0)]
        public ZalneLix.Fusion.LS.Client.LicService.FeatureLicensedRequestBody Body;

        public FeatureLicensedRequest()
        {
        }

        public FeatureLicensedRequest(ZalneLix.Fusion.LS.Client.LicService.FeatureLicensedRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public class FeatureLicensedRequestBody
    {

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string LicenseNumber;

        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public int FeatureId;

        public FeatureLicensedRequestBody()
        {
        }

        public FeatureLicensedRequestBody(string LicenseNumber, int FeatureId)
        {
            this.LicenseNumber = LicenseNumber;
            this.FeatureId = FeatureId;
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class LicensesSoapClient : System.ServiceModel.ClientBase<ZalneLix.Fusion.LS.Client.LicService.LicensesSoap>, ZalneLix.Fusion.LS.Client.LicService.LicensesSoap
    {

        public LicensesSoapClient()
        {
        }

        public LicensesSoapClient(string endpointConfigurationName) :
                base(endpointConfigurationName)
        {
        }

        public LicensesSoapClient(string endpointConfigurationName, string remoteAddress) :
                base(endpointConfigurationName, remoteAddress)
        {
        }

        public LicensesSoapClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) :
                base(endpointConfigurationName, remoteAddress)
        {
        }

        public LicensesSoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) :
                base(binding, remoteAddress)
        {
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ZalneLix.Fusion.LS.Client.LicService.GetInstallationStatusResponse ZalneLix.Fusion.LS.Client.LicService.LicensesSoap.GetInstallationStatus(ZalneLix.Fusion.LS.Client.LicService.GetInstallationStatusRequest request)
        {
            return base.Channel.GetInstallationStatus(request);
        }

        public ZalneLix.Fusion.LS.Client.LicService.InstallationStatus GetInstallationStatus(System.Guid ApplicationGUID, string DomainUrl, string LicenseNumber)
        {
            ZalneLix.Fusion.LS.Client.LicService.GetInstallationStatusRequest inValue = new ZalneLix.Fusion.LS.Client.LicService.GetInstallationStatusRequest();
            inValue.Body = new ZalneLix.Fusion.LS.Client.LicService.GetInstallationStatusRequestBody();
            inValue.Body.ApplicationGUID = ApplicationGUID;
            inValue.Body.DomainUrl = DomainUrl;
            inValue.Body.LicenseNumber = LicenseNumber;
            ZalneLix.Fusion.LS.Client.LicService.GetInstallationStatusResponse retVal = ((ZalneLix.Fusion.LS.Client.LicService.LicensesSoap)(this)).GetInstallationStatus(inValue);
            return retVal.Body.GetInstallationStatusResult;
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ZalneLix.Fusion.LS.Client.LicService.GetApplicationRegistrationUrlResponse ZalneLix.Fusion.LS.Client.LicService.LicensesSoap.GetApplicationRegistrationUrl(ZalneLix.Fusion.LS.Client.LicService.GetApplicationRegistrationUrlRequest request)
        {
            return base.Channel.GetApplicationRegistrationUrl(request);
        }

        public string GetApplicationRegistrationUrl(System.Guid ApplicationGUID)
        {
            ZalneLix.Fusion.LS.Client.LicService.GetApplicationRegistrationUrlRequest inValue = new ZalneLix.Fusion.LS.Client.LicService.GetApplicationRegistrationUrlRequest();
            inValue.Body = new ZalneLix.Fusion.LS.Client.LicService.GetApplicationRegistrationUrlRequestBody();
            inValue.Body.ApplicationGUID = ApplicationGUID;
            ZalneLix.Fusion.LS.Client.LicService.GetApplicationRegistrationUrlResponse retVal = ((ZalneLix.Fusion.LS.Client.LicService.LicensesSoap)(this)).GetApplicationRegistrationUrl(inValue);
            return retVal.Body.GetApplicationRegistrationUrlResult;
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ZalneLix.Fusion.LS.Client.LicService.GetApplicationDownloadUrlResponse ZalneLix.Fusion.LS.Client.LicService.LicensesSoap.GetApplicationDownloadUrl(ZalneLix.Fusion.LS.Client.LicService.GetApplicationDownloadUrlRequest request)
        {
            return base.Channel.GetApplicationDownloadUrl(request);
        }

        public string GetApplicationDownloadUrl(System.Guid ApplicationGUID)
        {
            ZalneLix.Fusion.LS.Client.LicService.GetApplicationDownloadUrlRequest inValue = new ZalneLix.Fusion.LS.Client.LicService.GetApplicationDownloadUrlRequest();
            inValue.Body = new ZalneLix.Fusion.LS.Client.LicService.GetApplicationDownloadUrlRequestBody();
            inValue.Body.ApplicationGUID = ApplicationGUID;
            ZalneLix.Fusion.LS.Client.LicService.GetApplicationDownloadUrlResponse retVal = ((ZalneLix.Fusion.LS.Client.LicService.LicensesSoap)(this)).GetApplicationDownloadUrl(inValue);
            return retVal.Body.GetApplicationDownloadUrlResult;
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ZalneLix.Fusion.LS.Client.LicService.CheckTrialResponse ZalneLix.Fusion.LS.Client.LicService.LicensesSoap.CheckTrial(ZalneLix.Fusion.LS.Client.LicService.CheckTrialRequest request)
        {
            return base.Channel.CheckTrial(request);
        }

        public string CheckTrial(System.Guid ApplicationGUID, System.Guid dnnGuid, string domainUrl)
        {
            ZalneLix.Fusion.LS.Client.LicService.CheckTrialRequest inValue = new ZalneLix.Fusion.LS.Client.LicService.CheckTrialRequest();
            inValue.Body = new ZalneLix.Fusion.LS.Client.LicService.CheckTrialRequestBody();
            inValue.Body.ApplicationGUID = ApplicationGUID;
            inValue.Body.dnnGuid = dnnGuid;
            inValue.Body.domainUrl = domainUrl;
            ZalneLix.Fusion.LS.Client.LicService.CheckTrialResponse retVal = ((ZalneLix.Fusion.LS.Client.LicService.LicensesSoap)(this)).CheckTrial(inValue);
            return retVal.Body.CheckTrialResult;
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ZalneLix.Fusion.LS.Client.LicService.FeatureLicensedResponse ZalneLix.Fusion.LS.Client.LicService.LicensesSoap.FeatureLicensed(ZalneLix.Fusion.LS.Client.LicService.FeatureLicensedRequest request)
        {
            return base.Channel.FeatureLicensed(request);
        }

        public bool FeatureLicensed(string LicenseNumber, int FeatureId)
        {
            ZalneLix.Fusion.LS.Client.LicService.FeatureLicensedRequest inValue = new ZalneLix.Fusion.LS.Client.LicService.FeatureLicensedRequest();
            inValue.Body = new ZalneLix.Fusion.LS.Client.LicService.FeatureLicensedRequestBody();
            inValue.Body.LicenseNumber = LicenseNumber;
            inValue.Body.FeatureId = FeatureId;
            ZalneLix.Fusion.LS.Client.LicService.FeatureLicensedResponse retVal = ((ZalneLix.Fusion.LS.Client.LicService.LicensesSoap)(this)).FeatureLicensed(inValue);
            return retVal.Body.FeatureLicensedResult;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="LicService.LicensesSoap")]
    public interface LicensesSoap
    {

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/GetInstallationStatus", ReplyAction="*")]
        ZalneLix.Fusion.LS.Client.LicService.GetInstallationStatusResponse GetInstallationStatus(ZalneLix.Fusion.LS.Client.LicService.GetInstallationStatusRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/GetApplicationRegistrationUrl", ReplyAction="*")]
        ZalneLix.Fusion.LS.Client.LicService.GetApplicationRegistrationUrlResponse GetApplicationRegistrationUrl(ZalneLix.Fusion.LS.Client.LicService.GetApplicationRegistrationUrlRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/GetApplicationDownloadUrl", ReplyAction="*")]
        ZalneLix.Fusion.LS.Client.LicService.GetApplicationDownloadUrlResponse GetApplicationDownloadUrl(ZalneLix.Fusion.LS.Client.LicService.GetApplicationDownloadUrlRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/CheckTrial", ReplyAction="*")]
        ZalneLix.Fusion.LS.Client.LicService.CheckTrialResponse CheckTrial(ZalneLix.Fusion.LS.Client.LicService.CheckTrialRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/FeatureLicensed", ReplyAction="*")]
        ZalneLix.Fusion.LS.Client.LicService.FeatureLicensedResponse FeatureLicensed(ZalneLix.Fusion.LS.Client.LicService.FeatureLicensedRequest request);
    }
}
