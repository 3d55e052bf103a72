/*
 * One choice of an additional field; ChildAdditionalField is the field whose ParentOptionId points
 * at this option.
 */
using System;

namespace Requests.Infrastructure.Entities
{
    public class AdditionalFieldOption
    {
        public Guid Id { get; set; }
        public Guid AdditionalFieldId { get; set; }
        public string OptionText { get; set; }
        public bool HasLogicBranch { get; set; }
        public AdditionalField ChildAdditionalField { get; set; }
    }
}
