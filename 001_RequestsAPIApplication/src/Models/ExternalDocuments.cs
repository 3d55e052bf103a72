/*
 * Bundles an integer identifier with one main document and an array of attachments, where each
 * document is a file name paired with its content as a string.
 */
namespace Requests.API.Application.Models
{
    public class ExternalDocuments
    {
        public int Omsid { get; set; }
        public ExternalDocument Housebrief { get; set; }
        public ExternalDocument[] Attachements { get; set; }
    }

    public class ExternalDocument
    {
        public string Filename { get; set; }
        public string Content { get; set; }
    }
}
