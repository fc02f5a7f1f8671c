/*
 * Carries a package file path together with the source IDs from before and after a change, all set
 * once in the constructor.
 */
using System;

namespace DisplayBoardServer.Render.LayoutCache {
	internal sealed class PackageLayoutSourceChangedEventArgs : EventArgs {
		public PackageLayoutSourceChangedEventArgs(string path, string oldId, string newId) {
			PackageFilePath = path;
			OldSourceId = oldId;
			NewSourceId = newId;
		}

		public string PackageFilePath { get; }
		public string OldSourceId { get; }
		public string NewSourceId { get; }
	}
}
