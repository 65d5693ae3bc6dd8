/*
 * Carries the outcome of a file snapshot save: a count of snapshots still in progress and the
 * saved file names, which are copied into a private array.
 */
using System;
using System.Collections.Generic;

namespace Telerik.JustTrace.Api.Data.FileSnapshot {
	public class FileSnapshotSavedEventArgs : EventArgs {
	    private readonly int snapshotInProgressCount;
	    private readonly string[] filenames;

		public FileSnapshotSavedEventArgs(int snapshotInProgressCount, IList<string> filenames) {
			this.snapshotInProgressCount = snapshotInProgressCount;
            // A null list yields an empty array, so Filenames never returns null.
            if (filenames != null) {
                this.filenames = new string[filenames.Count];
                filenames.CopyTo(this.filenames, 0);
            } else {
                this.filenames = new string[0];
            }
		}

		public string[] Filenames {
			get { return filenames; }
		}

		public int SnapshotInProgressCount {
			get { return snapshotInProgressCount; }
		}
	}
}
