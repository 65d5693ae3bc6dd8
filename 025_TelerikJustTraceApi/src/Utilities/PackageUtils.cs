namespace Telerik.JustTrace.Api.Utilities
{
    using Ionic.Zip;

    public static class PackageUtils
    {
        /// <summary>
        /// Extracts every entry of the zip package into the folder (created when missing),
        /// overwriting files already there.
        /// </summary>
        public static void UnzipPackage(string zipFileName, string targetFolder)
        {
            using (var zip = ZipFile.Read(zipFileName))
            {
                zip.ExtractAll(targetFolder, ExtractExistingFileAction.OverwriteSilently);
            }
        }
    }
}
