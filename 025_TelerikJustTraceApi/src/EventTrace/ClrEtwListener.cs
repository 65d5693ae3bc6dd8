namespace Telerik.JustTrace.Api.EventTrace
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Payload values of one ETW event by property name.
    /// </summary>
    public class PropertyBag : Dictionary<string, object>
    {
    }

    /// <summary>
    /// Turns the array fields of the events it lists into values.
    /// </summary>
    public interface IArrayConverter
    {
        IEnumerable<FullEventDescriptor> Events { get; }
    }

    /// <summary>
    /// The process-wide receiver of CLR runtime events; sessions profiling Silverlight
    /// subscribe to EventArrived. Events are raised through OnEventArrived by the trace consumer.
    /// </summary>
    public sealed class ClrEtwListener
    {
        public static readonly ClrEtwListener Instance = new ClrEtwListener();

        private ClrEtwListener()
        {
        }

        public event EventHandler<EventArrivedEventArgs> EventArrived;

        internal void OnEventArrived(EventArrivedEventArgs e)
        {
            var handler = this.EventArrived;
            if (handler != null)
            {
                handler(this, e);
            }
        }
    }
}

namespace Telerik.JustTrace.Api.EventTrace
{
    using System;
    using System.Management;

    public static class PropertyDataExt
    {
        /// <summary>
        /// The CLR type of a WMI property (its CIM type; arrays as arrays of it).
        /// </summary>
        public static Type ConvertType(this PropertyData propertyData)
        {
            Type type;
            switch (propertyData.Type)
            {
                case CimType.SInt8: type = typeof(sbyte); break;
                case CimType.UInt8: type = typeof(byte); break;
                case CimType.SInt16: type = typeof(short); break;
                case CimType.UInt16: type = typeof(ushort); break;
                case CimType.SInt32: type = typeof(int); break;
                case CimType.UInt32: type = typeof(uint); break;
                case CimType.SInt64: type = typeof(long); break;
                case CimType.UInt64: type = typeof(ulong); break;
                case CimType.Real32: type = typeof(float); break;
                case CimType.Real64: type = typeof(double); break;
                case CimType.Boolean: type = typeof(bool); break;
                case CimType.Char16: type = typeof(char); break;
                case CimType.DateTime: type = typeof(DateTime); break;
                case CimType.String: type = typeof(string); break;
                default: type = typeof(object); break;
            }
            return propertyData.IsArray ? type.MakeArrayType() : type;
        }
    }
}
