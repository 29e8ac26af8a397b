/*
 * Small file-system helpers behind ISystemIOOperation, so the real operations can be swapped out.
 * There is a real implementation, a no-op one with a fixed File_Exists answer, and a wrapper that
 * logs each call at Debug level before forwarding it. FileDeleter works only through the
 * interface.
 */
using Microsoft.Extensions.Logging;

namespace XREService.Services
{
    public static class FileDeleter
    {
        /// <summary>
        /// Case-insensitive prefix test: parent "C:\jobs" with path "C:\JOBS\a\f.dat" gives true.
        /// An empty parent, or a path no longer than the parent, gives false.
        /// </summary>
        public static bool CheckChildFolder(string parentFolder, string filePath)
        {
            int parentFolderLength = parentFolder.Length;
            if ((parentFolderLength == 0) || (filePath.Length <= parentFolderLength)) return false;
            // check at the top of the parent folder
            return string.Compare(parentFolder, filePath.Substring(0, parentFolderLength), true) == 0;
        }

        /// <summary>
        /// Deletes the file's whole containing directory recursively, such as "C:\jobs\a" for
        /// "C:\jobs\a\f.dat". If the file does not exist, nothing happens.
        /// </summary>
        public static void DeleteParentFolderOfFile(ISystemIOOperation op, string filePath)
        {
            if(op.File_Exists(filePath))
            {
                var parentName = System.IO.Path.GetDirectoryName(filePath);
                op.Directory_Delete(parentName, true);
            }
        }
    }

    /// <summary>
    /// ISystemIOOperation body class
    /// </summary>
    public class SystemIOOperationBody: ISystemIOOperation
	{
        public void Directory_Delete(string path, bool recursive) => System.IO.Directory.Delete(path, recursive);
        public bool File_Exists(string path) => System.IO.File.Exists(path);
	}

    /// <summary>
    /// ISystemIOOperation empty class
    /// </summary>
    public class SystemIOOperationEmpty : ISystemIOOperation
    {
        private bool _valueFileExists;
        /// <summary>
        /// File_Exists returns the value given here, false by default, and Directory_Delete does
        /// nothing.
        /// </summary>
        public SystemIOOperationEmpty(bool valueFileExists = false) { _valueFileExists = valueFileExists; }
        public void Directory_Delete(string path, bool recursive)
        {
        }
        public bool File_Exists(string path) => _valueFileExists;
    }

    /// <summary>
    /// ISystemIOOperation logger class
    /// </summary>
    public class SystemIOOperationLogger: ISystemIOOperation
	{
		ISystemIOOperation _body;
		ILogger _logger;
		public SystemIOOperationLogger(ISystemIOOperation body, ILogger logger) { (_body, _logger) = (body, logger); }
        public void Directory_Delete(string path, bool recursive)
        {
            _logger.LogDebug("Directory_Delete({path}, {recursive})", path, recursive);
            _body.Directory_Delete(path, recursive);
        }
        public bool File_Exists(string path)
		{
			using (_logger.BeginScope(nameof(File_Exists))) {
				_logger.LogDebug("File_Exists({path})", path);
				var ret = _body.File_Exists(path);
				_logger.LogDebug(" -> {ret}", ret);
				return ret;
            }
		}
	}
}
