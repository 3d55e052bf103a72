/*
 * Packs a generated file as a name, a content type and raw bytes.
 */
namespace Requests.API.Application.Models.Reports
{
    public class CsvFile
    {
        public string Name { get; set; }
        public string ContentType { get; set; }
        public byte[] FileStream { get; set; }
    }
}
