// Stand-in for the install wizard host's ResourceHandler: unpacks a plug-in's embedded setup zip into a
// folder of its own under the temp folder, and copies folders into the site.
using System.IO;
using System.IO.Compression;
using EPiServer.Install.Wizard.Controls;

namespace EPiServer.Install.Wizard.Data
{
    public static class ResourceHandler
    {
        private static readonly string s_root = Path.Combine(Path.GetTempPath(), "setup-" + Path.GetRandomFileName());

        public static string GetSetupResourcePath(string name) {
            return Path.Combine(s_root, name);
        }

        public static void DeflateSetupResource(Stream resource, string name, IProgressForm progressForm) {
            string path = GetSetupResourcePath(name);
            if (Directory.Exists(path))
                Directory.Delete(path, true);
            using (ZipArchive zip = new ZipArchive(resource))
                zip.ExtractToDirectory(path);
            progressForm.SetProgress(100, null);
        }

        /// <summary>
        /// Copies the files and folders in source into destination, overwriting, creating what is missing.
        /// </summary>
        public static void CopyDirectoryContents(DirectoryInfo source, DirectoryInfo destination) {
            destination.Create();
            foreach (FileInfo file in source.GetFiles())
                file.CopyTo(Path.Combine(destination.FullName, file.Name), true);
            foreach (DirectoryInfo directory in source.GetDirectories())
                CopyDirectoryContents(directory, new DirectoryInfo(Path.Combine(destination.FullName, directory.Name)));
        }
    }
}
