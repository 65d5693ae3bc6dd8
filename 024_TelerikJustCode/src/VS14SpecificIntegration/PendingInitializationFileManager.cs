/*
 * Uses the running document table through IVsRunningDocumentTable4 to tell whether a document,
 * found by cookie or by path, still carries the pending-initialization flag, and forces
 * initialization by requesting its document data. The table is fetched once in the constructor
 * from the application object's service provider and is shared by all three methods. Each method
 * catches and logs any exception and then returns false, so callers get the same answer for an
 * unknown document as for a failure.
 */
using System;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Telerik.JustCode.Common;
using Telerik.JustCode.Services;
using System.ComponentModel.Composition;

namespace Telerik.JustCode.VS14SpecificIntegration
{
    /// <summary>
    /// Service that keeps track of files that are pending initialization.
    /// Needed due to a known problem with RDT when a file is opened in the temp project- the initialization is asyncronous
    /// </summary>
    [Services.Obfusaction.DoNotObfuscate]
    [Export(typeof(IPendingInitializationFileManager))]
    [PartMetadata("VisualStudioTargetVersion", 8)]
    [PartMetadata("JustCodeCreationTimeMetadata", (int)JustCodeCreationTime.OnInitialization)]
    internal class PendingInitializationFileManager : IPendingInitializationFileManager
    {
        /// <summary>
        /// Bit mask that is tested with a bitwise AND, so other flags set on the document do not
        /// change the result.
        /// </summary>
        private const uint PendingInitializationFlag = (uint)_VSRDTFLAGS4.RDT_PendingInitialization;

        private readonly IVsRunningDocumentTable4 docTable;

        [ImportingConstructor]
        public PendingInitializationFileManager(IApplicationObjectProvider provider)
        {
            var serviceProvider = new ServiceProvider((Microsoft.VisualStudio.OLE.Interop.IServiceProvider)provider.ApplicationObject);
            // The cast throws if the service does not implement the version-4 interface. A null
            // service passes the cast, and the methods then fail inside their try blocks, log the
            // error and return false.
            docTable = (IVsRunningDocumentTable4)serviceProvider.GetService(typeof(SVsRunningDocumentTable));
        }

        public bool IsFilePendingInitialization(uint docCookie)
        {
            try
            {
                if (docTable.IsCookieValid(docCookie))
                {
                    uint docInfoFlags = docTable.GetDocumentFlags(docCookie);
                    // Example: flags holding the pending bit plus any others give true; flags
                    // without that bit give false.
                    return (docInfoFlags & PendingInitializationFlag) == PendingInitializationFlag;
                }
            }
            catch (Exception exception)
            {
                Logger.LogException(exception);
            }

            return false;
        }

        public bool IsFilePendingInitialization(string filePath)
        {
            try
            {
                // An unknown moniker skips the lookup and returns false without raising an
                // exception.
                if (docTable.IsMonikerValid(filePath))
                {
                    uint docCookie = docTable.GetDocumentCookie(filePath);
                    uint docInfoFlags = docTable.GetDocumentFlags(docCookie);
                    return (docInfoFlags & PendingInitializationFlag) == PendingInitializationFlag;
                }
            }
            catch (Exception exception)
            {
                Logger.LogException(exception);
            }
            
            return false;
        }

        public bool InitializeFile(string filePath)
        {
            try
            {
                if (docTable.IsMonikerValid(filePath))
                {
                    uint docCookie = docTable.GetDocumentCookie(filePath);
                    // Called only for its side effect of getting the table to initialize the
                    // document. The returned object is discarded.
                    docTable.GetDocumentData(docCookie);
                    // True means only that the table knew the path and the call did not throw.
                    return true;
                }
            }
            catch (Exception exception)
            {
                Logger.LogException(exception);
            }

            return false;
        }
    }
}
