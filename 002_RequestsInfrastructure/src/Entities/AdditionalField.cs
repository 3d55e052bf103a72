using System;
using System.Collections.Generic;
using Requests.Infrastructure.Models.Enums;

namespace Requests.Infrastructure.Entities
{
    /// <summary>
    /// An extra question of a subcategory; a logic-branch field hangs off the option in
    /// ParentOptionId.
    /// </summary>
    public class AdditionalField
    {
        public Guid Id { get; set; }
        public Guid CategoryId { get; set; }
        public string Name { get; set; }
        public FieldType FieldType { get; set; }
        public bool IsMandatory { get; set; }
        public int? FieldCharacterLimit { get; set; }
        public Guid? ParentOptionId { get; set; }
        public AdditionalFieldOption ParentOption { get; set; }
        public ICollection<AdditionalFieldOption> AdditionalFieldsOptions { get; set; }
    }
}
