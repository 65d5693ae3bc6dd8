namespace Telerik.JustTrace.Api.WCFCommandService
{
    using System;
    using System.CodeDom.Compiler;
    using System.ServiceModel;

    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [ServiceContractAttribute(ConfigurationName = "WCFCommandService.ITracingCommandServer")]
    public interface ITracingCommandServer
    {
        [OperationContractAttribute(Action = "http://tempuri.org/ITracingCommandServer/ClosePerformaceCommandServer", ReplyAction = "http://tempuri.org/ITracingCommandServer/ClosePerformaceCommandServerResponse")]
        int ClosePerformaceCommandServer();

        [OperationContractAttribute(Action = "http://tempuri.org/ITracingCommandServer/EnableTrace", ReplyAction = "http://tempuri.org/ITracingCommandServer/EnableTraceResponse")]
        int EnableTrace();

        [OperationContractAttribute(Action = "http://tempuri.org/ITracingCommandServer/DisableTrace", ReplyAction = "http://tempuri.org/ITracingCommandServer/DisableTraceResponse")]
        int DisableTrace();

        [OperationContractAttribute(Action = "http://tempuri.org/ITracingCommandServer/GetTracingProfilerSnapshot", ReplyAction = "http://tempuri.org/ITracingCommandServer/GetTracingProfilerSnapshotResponse")]
        int GetTracingProfilerSnapshot(bool isTerminateProfilee);

        [OperationContractAttribute(Action = "http://tempuri.org/ITracingCommandServer/InduceGC", ReplyAction = "http://tempuri.org/ITracingCommandServer/InduceGCResponse")]
        int InduceGC();
    }
}
