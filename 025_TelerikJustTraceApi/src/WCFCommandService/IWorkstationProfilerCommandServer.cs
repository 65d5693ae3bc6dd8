namespace Telerik.JustTrace.Api.WCFCommandService
{
    using System;
    using System.CodeDom.Compiler;
    using System.ServiceModel;
    using System.Threading.Tasks;

    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [ServiceContractAttribute(ConfigurationName = "WCFCommandService.IWorkstationProfilerCommandServer")]
    public interface IWorkstationProfilerCommandServer
    {
        [OperationContractAttribute(Action = "http://tempuri.org/IWorkstationProfilerCommandServer/CloseWorkstationProfilerCommandServer", ReplyAction = "http://tempuri.org/IWorkstationProfilerCommandServer/CloseWorkstationProfilerCommandServerResponse")]
        int CloseWorkstationProfilerCommandServer();

        [OperationContractAttribute(Action = "http://tempuri.org/IWorkstationProfilerCommandServer/CloseWorkstationProfilerCommandServer", ReplyAction = "http://tempuri.org/IWorkstationProfilerCommandServer/CloseWorkstationProfilerCommandServerResponse")]
        Task<int> CloseWorkstationProfilerCommandServerAsync();

        [OperationContractAttribute(Action = "http://tempuri.org/IWorkstationProfilerCommandServer/EnableWorkstationProfiler", ReplyAction = "http://tempuri.org/IWorkstationProfilerCommandServer/EnableWorkstationProfilerResponse")]
        int EnableWorkstationProfiler();

        [OperationContractAttribute(Action = "http://tempuri.org/IWorkstationProfilerCommandServer/EnableWorkstationProfiler", ReplyAction = "http://tempuri.org/IWorkstationProfilerCommandServer/EnableWorkstationProfilerResponse")]
        Task<int> EnableWorkstationProfilerAsync();

        [OperationContractAttribute(Action = "http://tempuri.org/IWorkstationProfilerCommandServer/DisableWorkstationProfiler", ReplyAction = "http://tempuri.org/IWorkstationProfilerCommandServer/DisableWorkstationProfilerResponse")]
        int DisableWorkstationProfiler();

        [OperationContractAttribute(Action = "http://tempuri.org/IWorkstationProfilerCommandServer/DisableWorkstationProfiler", ReplyAction = "http://tempuri.org/IWorkstationProfilerCommandServer/DisableWorkstationProfilerResponse")]
        Task<int> DisableWorkstationProfilerAsync();

        [OperationContractAttribute(Action = "http://tempuri.org/IWorkstationProfilerCommandServer/InduceGCWorkstationProfiler", ReplyAction = "http://tempuri.org/IWorkstationProfilerCommandServer/InduceGCWorkstationProfilerResponse")]
        int InduceGCWorkstationProfiler();

        [OperationContractAttribute(Action = "http://tempuri.org/IWorkstationProfilerCommandServer/InduceGCWorkstationProfiler", ReplyAction = "http://tempuri.org/IWorkstationProfilerCommandServer/InduceGCWorkstationProfilerResponse")]
        Task<int> InduceGCWorkstationProfilerAsync();
    }
}
