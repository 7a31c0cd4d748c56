// Stand-in for the connector host's SDK: common helpers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PriraTor.Connectors.Sdk.Core;

namespace PriraTor.Connectors.Sdk.Common
{
    /// <summary>
    /// MIME types by file extension.
    /// </summary>
    public static class MimeTypes
    {
        /// <summary>
        /// The MIME type of an extension such as ".pdf" (application/octet-stream when unknown).
        /// </summary>
        public static string GetMimeType(string extension)
        {
            return System.Web.MimeMapping.GetMimeMapping("file" + extension);
        }
    }

    /// <summary>
    /// File system helpers.
    /// </summary>
    public static class FileSystemUtil
    {
        /// <summary>
        /// Deletes a file; a failure is logged instead of thrown.
        /// </summary>
        public static void SafeDeleteFile(string file_path, ILogger logger)
        {
            try
            {
                File.Delete(file_path);
            }
            catch (Exception ex)
            {
                logger?.LogException(LogLevel.Warning, ex, false);
            }
        }
    }

    /// <summary>
    /// Sequence helpers.
    /// </summary>
    public static class EnumerableExtensions
    {
        /// <summary>
        /// The items that are not null.
        /// </summary>
        public static IEnumerable<T> NonNull<T>(this IEnumerable<T> source)
        {
            return source.Where(item => item != null);
        }
    }
}
