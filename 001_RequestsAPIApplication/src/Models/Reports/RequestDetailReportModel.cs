/*
 * Shapes the detailed request report: RequestDetailReportDto pairs a file name with its rows, and
 * each RequestDetailRowModel is one request flattened into text columns.
 */
using System.Collections.Generic;

namespace Requests.API.Application.Models.Reports
{
    public class RequestDetailReportDto
    {
        public List<RequestDetailRowModel> Requests { get; set; }
        public string FileName { get; set; }
    }

    public class RequestDetailRowModel
    {
        /// <summary>
        /// RequestID is the only numeric column; every other column, including the dates and
        /// OpenDuration, is already a string, so any formatting must be done before a row is
        /// filled.
        /// </summary>
        public int RequestID { get; set; }
        public string Status { get; set; }
        public string InmateMIN { get; set; }
        public string InmateName { get; set; }
        public string InmateLocation { get; set; }
        public string SubmissionDate { get; set; }
        public string Category { get; set; }
        public string SubCategory { get; set; }
        public string RequestDetail { get; set; }
        public string StaffResponse { get; set; }
        public string ResponseDate { get; set; }
        public string ClosedBy { get; set; }
        public string AssignedStaffMember { get; set; }
        public string WorkflowRequest { get; set; }
        public string WorkflowGroups { get; set; }
        public string ClosureDate { get; set; }
        public string ClosedByWorkflowGroup { get; set; }
        public string OpenDuration { get; set; }
    }
}
