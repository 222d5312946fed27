/*
 * Directory operations for listing, checking, creating and deleting, so callers can run against a
 * substitute implementation.
 */
using System.IO;

namespace Melbevia.Retail.IntegrationAgent.Platform
{
    public interface IDirectoryHelper
    {
        string[] GetFiles(string path, string searchPattern, SearchOption searchOption);

        bool Exists(string path);

        DirectoryInfo CreateDirectory(string path);

        void Delete(string path);

        void Delete(string path, bool recursive);

    }
}
