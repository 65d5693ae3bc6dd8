namespace Telerik.JustTrace.Api.WCFCommandService
{
    using System;
    using System.CodeDom.Compiler;
    using System.ServiceModel;

    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [ServiceContractAttribute(ConfigurationName = "WCFCommandService.IMemoryCommandServer")]
    public interface IMemoryCommandServer
    {
        [OperationContractAttribute(Action = "http://tempuri.org/IMemoryCommandServer/CloseMemoryCommandServer", ReplyAction = "http://tempuri.org/IMemoryCommandServer/CloseMemoryCommandServerResponse")]
        int CloseMemoryCommandServer();

        [OperationContractAttribute(Action = "http://tempuri.org/IMemoryCommandServer/GetMemoryProfilerSnapshot", ReplyAction = "http://tempuri.org/IMemoryCommandServer/GetMemoryProfilerSnapshotResponse")]
        int GetMemoryProfilerSnapshot(bool isTerminateProfilee);

        [OperationContractAttribute(Action = "http://tempuri.org/IMemoryCommandServer/InduceGC", ReplyAction = "http://tempuri.org/IMemoryCommandServer/InduceGCResponse")]
        int InduceGC();
    }
}
