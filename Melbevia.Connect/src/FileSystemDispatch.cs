/*
 * Pairs a folder path with a destination name; both default to empty strings and are stored
 * without validation.
 */
namespace Melbevia.Connect
{
    public class FileSystemDispatch
    {
        private string _folderToWatch = string.Empty;
        
        private string _destinationName = string.Empty;

        public FileSystemDispatch()
        {
        }

        /// <summary>
        /// Stores both values exactly as given, including null or a path that does not exist.
        /// </summary>
        public FileSystemDispatch(string folderToWatch, string destinationName)
        {
            this._folderToWatch = folderToWatch;
            this._destinationName = destinationName;
        }

        #region Properties

        public string FolderToWatch
        {
            get { return this._folderToWatch; }
            set { this._folderToWatch = value; }
        }

        public string DestinationName
        {
            get { return this._destinationName; }
            set { this._destinationName = value; }
        }

        #endregion
    }
}
