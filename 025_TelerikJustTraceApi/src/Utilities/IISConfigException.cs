/*
 * Exception that carries only a message and no inner exception; it is raised for IIS configuration
 * errors.
 */
using System;
using System.Management;
using System.Security.Principal;
using System.ServiceProcess;
using Microsoft.Win32;
using Telerik.JustTrace.Api.Extensions;

namespace Telerik.JustTrace.Api.Utilities
{
    public class IISConfigException : Exception
    {
        public IISConfigException(string message) : base(message)
        {
            
        }
    }
}
