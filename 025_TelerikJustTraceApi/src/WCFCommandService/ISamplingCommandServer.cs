namespace Telerik.JustTrace.Api.WCFCommandService
{
    using System;
    using System.CodeDom.Compiler;
    using System.ServiceModel;

    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [ServiceContractAttribute(ConfigurationName = "WCFCommandService.ISamplingCommandServer")]
    public interface ISamplingCommandServer
    {
        [OperationContractAttribute(Action = "http://tempuri.org/ISamplingCommandServer/CloseSamplingCommandServer", ReplyAction = "http://tempuri.org/ISamplingCommandServer/CloseSamplingCommandServerResponse")]
        int CloseSamplingCommandServer();

        [OperationContractAttribute(Action = "http://tempuri.org/ISamplingCommandServer/EnableSampling", ReplyAction = "http://tempuri.org/ISamplingCommandServer/EnableSamplingResponse")]
        int EnableSampling();

        [OperationContractAttribute(Action = "http://tempuri.org/ISamplingCommandServer/DisableSampling", ReplyAction = "http://tempuri.org/ISamplingCommandServer/DisableSamplingResponse")]
        int DisableSampling();

        [OperationContractAttribute(Action = "http://tempuri.org/ISamplingCommandServer/SendProfiledInformation", ReplyAction = "http://tempuri.org/ISamplingCommandServer/SendProfiledInformationResponse")]
        int SendProfiledInformation();

        [OperationContractAttribute(Action = "http://tempuri.org/ISamplingCommandServer/GetSamplingProfilerSnapshot", ReplyAction = "http://tempuri.org/ISamplingCommandServer/GetSamplingProfilerSnapshotResponse")]
        int GetSamplingProfilerSnapshot(bool isTerminateProfilee);

        [OperationContractAttribute(Action = "http://tempuri.org/ISamplingCommandServer/InduceGC", ReplyAction = "http://tempuri.org/ISamplingCommandServer/InduceGCResponse")]
        int InduceGC();
    }
}
