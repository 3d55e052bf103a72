using System;

namespace Requests.Infrastructure.Entities
{
    /// <summary>
    /// An allowed upload; Extension keeps its leading dot, e.g. ".pdf".
    /// </summary>
    public class SupportedFileType
    {
        public Guid Id { get; set; }
        public string Extension { get; set; }
        public string ContentType { get; set; }
    }
}
