/*
 * VisibilityDetails holds excluded ids and ids included through a workflow or a distribution
 * group. EditOrViewVisibilityDetails holds two separate flags for edit and view.
 */
using System;
using System.Collections.Generic;

namespace Requests.API.Application.Models
{
    public class VisibilityDetails
    {
        public List<Guid> Excluded { get; set; }
        public List<Guid> IncludedWorkflow { get; set; }
        public List<Guid> IncludedDistGroup { get; set; }
    }

    public class EditOrViewVisibilityDetails
    {
        public bool CanEdit { get; set; }
        public bool CanView { get; set; }
    }
}
