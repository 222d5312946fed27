using System.IO;

namespace Melbevia.Retail.CounterPointCore.Platform.Utility
{
    /// <summary>
    /// File utilities; the agent platform's FileHelper serves every member but Save
    /// </summary>
    public class FileHelper : Melbevia.Retail.IntegrationAgent.Platform.FileHelper, IFileHelper
    {
        /// <summary>
        /// Writes the contents to the file, replacing it if it exists
        /// </summary>
        public void Save(string path, string contents)
        {
            File.WriteAllText(path, contents);
        }
    }
}
