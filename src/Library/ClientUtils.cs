/*
 * Static helpers that pick an unused random file path in a given folder or the temp folder, and
 * build a multi-line error message from an exception and its first inner exception.
 */
using System;
using System.IO;

namespace PriraTor.Connectors.Laserfiche.Library
{
    internal static class ClientUtils
    {
        #region Internal Methods

        internal static string GenerateTempFilePath(string folder_path = "", string extension = "tmp")
        {
            if (String.IsNullOrEmpty(folder_path))
                folder_path = Path.GetTempPath();

            string fileName = Path.ChangeExtension(Path.GetRandomFileName(), extension);
            string filePath = Path.Combine(folder_path, fileName);
            // Draws new random names until none matches an existing file, so the returned path
            // names no file present at check time.
            while (File.Exists(filePath))
            {
                fileName = Path.ChangeExtension(Path.GetRandomFileName(), extension);
                filePath = Path.Combine(folder_path, fileName);
            }

            return filePath;
        }

        internal static string FormatException(string message_prefix, Exception ex)
        {
            var error_msg = String.Format("{0}\r\n\r\nError = {1}", message_prefix, ex.Message);
            // Adds only one level of inner exception; deeper ones are left out.
            if (ex.InnerException != null)
                error_msg += String.Format("\r\n\r\nAdditional Info:\r\n{0}", ex.InnerException.Message);

            return error_msg;
        }

        #endregion
    }
}
