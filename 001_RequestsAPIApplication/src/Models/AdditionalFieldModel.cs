/*
 * Describes the extra fields a category asks for, each with its options. An option with a logic
 * branch points to a further AdditionalFieldModel, which has its own options, so fields and
 * options can nest to any depth.
 */
using System;
using System.Collections.Generic;

namespace Requests.API.Application.Models
{
    /// <summary>
    /// FieldType holds the Infrastructure FieldType value as an int.
    /// </summary>
    public class AdditionalFieldModel
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public int FieldType { get; set; }
        public bool IsMandatory { get; set; }
        public int? FieldCharacterLimit { get; set; }
        public List<AdditionalFieldOptionModel> AdditionalFieldOptionModels { get; set; }
    }

    public class AdditionalFieldOptionModel
    {
        public Guid Id { get; set; }
        public string OptionText { get; set; }
        public bool HasLogicBranch { get; set; }
        public AdditionalFieldModel LogicBranchField { get; set; }
    }
}
