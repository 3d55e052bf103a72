/*
 * Serialises a Request entity, together with its additional field submissions, responses, workflow
 * responses and status history, into one XML string for an external integration. The whole tree is
 * built in a single nested XDocument expression, and each child collection becomes a wrapper
 * element holding one element per item.
 */
using System.Linq;
using System.Xml.Linq;
using Requests.Infrastructure.Entities;

namespace Requests.API.Application.Helpers
{
    /// <summary>
    /// Holds no state, so its one static method can be called without an instance.
    /// </summary>
    public class ExternalIntegrationXmlHelper
    {
        /// <summary>
        /// Submissions, Responses, WorkflowResponses and StatusHistory must be non-null, because
        /// Select on a null sequence throws ArgumentNullException. An empty collection yields an
        /// empty wrapper element such as &lt;Responses /&gt;.
        /// </summary>
        public static string GenerateXmlFromRequest(Request request)
        {
            // When IsConfidential is true, the conditional yields null, which LINQ to XML ignores
            // as content, so CreatedBy and CreatedByName are left out of the root rather than
            // written empty. Null scalar values elsewhere still produce empty elements. DateTime
            // values are written through XmlConvert in round-trip form, not the current culture.
            // The Select projections are enumerated while this constructor runs, so the entity's
            // collections must already be loaded at that point.
            var xmlDoc = new XDocument(
                new XElement("Request",
                    new XElement("RequestId", request.RequestId),
                    new XElement("FriendlyId", request.FriendlyId),
                    new XElement("Body", request.Body),
                    new XElement("LocationId", request.LocationId),
                    new XElement("CreatedDate", request.CreatedDate),
                    request.IsConfidential ? null : new XElement("CreatedBy", request.CreatedBy),
                    request.IsConfidential ? null : new XElement("CreatedByName", request.CreatedByName),
                    new XElement("ModifiedBy", request.ModifiedBy),
                    new XElement("ModifiedDate", request.ModifiedDate),
                    new XElement("IsDeleted", request.IsDeleted),
                    new XElement("DeletedBy", request.DeletedBy),
                    new XElement("DeletedDate", request.DeletedDate),
                    new XElement("CategoryId", request.CategoryId),
                    new XElement("IsConfidential", request.IsConfidential),
                    new XElement("AssignedTo", request.AssignedTo),
                    new XElement("AssignedToName", request.AssignedToName),
                    new XElement("AssignedDateTime", request.AssignedDateTime),
                    new XElement("CurrentStatusId", request.CurrentStatusId),
                    new XElement("FileId", request.FileId),
                    new XElement("FileName", request.FileName),
                    new XElement("AdditionalFieldSubmissions",
                        request.Submissions.Select(submission =>
                            new XElement("Submission",
                                new XElement("RequestId", submission.RequestId),
                                new XElement("AdditionalFieldId", submission.AdditionalFieldId),
                                new XElement("Answer", submission.Answer)))),
                    new XElement("Responses",
                        request.Responses.Select(response =>
                            new XElement("Response",
                                new XElement("ResponseId", response.ResponseId),
                                new XElement("ResponseBody", response.ResponseBody),
                                new XElement("CreatedDate", response.CreatedDate),
                                new XElement("CreatedBy", response.CreatedBy),
                                new XElement("ModifiedBy", response.ModifiedBy),
                                new XElement("ModifiedDate", response.ModifiedDate),
                                new XElement("IsDeleted", response.IsDeleted),
                                new XElement("DeletedBy", response.DeletedBy),
                                new XElement("DeletedDate", response.DeletedDate),
                                new XElement("RequestId", response.RequestId)))),
                    new XElement("WorkflowResponses",
                        request.WorkflowResponses.Select(workflowResponse =>
                            new XElement("WorkflowResponse",
                                new XElement("RequestId", workflowResponse.RequestId),
                                new XElement("GroupId", workflowResponse.GroupId),
                                new XElement("Step", workflowResponse.Step),
                                new XElement("CreatedDate", workflowResponse.CreatedDate),
                                new XElement("CreatedBy", workflowResponse.CreatedBy),
                                new XElement("RespondedAt", workflowResponse.RespondedAt),
                                new XElement("RespondedBy", workflowResponse.RespondedBy),
                                new XElement("StaffNote", workflowResponse.StaffNote),
                                new XElement("Status", workflowResponse.Status)))),
                    new XElement("StatusHistory",
                        request.StatusHistory.Select(statusChange =>
                            new XElement("StatusChange",
                                new XElement("StatusChangeId", statusChange.StatusChangeId),
                                new XElement("CreatedBy", statusChange.CreatedBy),
                                new XElement("CreatedDate", statusChange.CreatedDate),
                                new XElement("StatusComment", statusChange.StatusComment),
                                new XElement("StatusId", statusChange.StatusId),
                                new XElement("RequestId", statusChange.RequestId))))));
            // XDocument.ToString returns indented XML without an XML declaration.
            return xmlDoc.ToString();
        }
    }
}
