/*
 * Event data for a finished session save: the list of file names and an exception. Both are stored
 * exactly as passed and are never checked for null.
 */
using System;
using System.Collections.Generic;

namespace Telerik.JustTrace.Api.Data.SavedSession
{
    public class SessionSavedEventArgs : EventArgs
    {
        readonly IList<string> filenames;
        readonly Exception ex;

        public SessionSavedEventArgs(IList<string> filenames, Exception ex)
        {
            this.filenames = filenames;
            this.ex = ex;
        }

        public IList<string> Filenames
        {
            get { return this.filenames; }
        }

        public Exception Exception
        {
            get { return this.ex; }
        }
    }
}
