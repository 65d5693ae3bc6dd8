/*
 * GUID constants for the provider and its tracing, sampling and memory categories. The three
 * category GUIDs differ only in their second group, which GuidExt.ToTaskId reduces by 0xC2E0; for
 * example, C2E1 gives task 1.
 */
using System;

namespace Telerik.JustTrace.Api.EventTrace
{
    public static class JustTraceProfilerCategories
    {
        public static readonly Guid JustTraceProviderGuid = new Guid("{9CDE86C9-0810-463F-B2C5-71EEC232A69C}");
        
        public static readonly Guid TracingProfilerCategoryGuid = new Guid("{CDCAEA80-C2E1-4399-B413-2266CA6DE695}");
        
        public static readonly Guid SamplingProfilerCategoryGuid = new Guid("{CDCAEA80-C2E2-4399-B413-2266CA6DE695}");

        public static readonly Guid MemoryProfilerCategoryGuid = new Guid("{CDCAEA80-C2E3-4399-B413-2266CA6DE695}");
    }
}
