/*
 * Maps a file name to a MIME content type by matching its extension, ignoring case, against the
 * supplied supported file types.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Requests.Infrastructure.Entities;

namespace Requests.API.Application.Helpers
{
    public class FileExtensionHelper
    {
        public static string GetContentType(string fileName, List<SupportedFileType> fileTypes)
        {
            // GetExtension keeps the leading dot, so "Report.PDF" gives ".pdf"; stored extensions
            // must include the dot to match.
            var extension = Path.GetExtension(fileName).ToLowerInvariant();
            var supportedFileType = fileTypes.FirstOrDefault(ft => ft.Extension.ToLowerInvariant() == extension);
            if (supportedFileType != null && !string.IsNullOrEmpty(supportedFileType.ContentType))
            {
                return supportedFileType.ContentType;
            }
            // Used when no type matches or the matched ContentType is empty.
            return "application/octet-stream";
        }
    }
}
