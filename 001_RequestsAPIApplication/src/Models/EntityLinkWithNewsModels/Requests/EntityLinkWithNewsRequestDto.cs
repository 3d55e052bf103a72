namespace Requests.API.Application.Models.EntityLinkWithNewsModels.Requests
{
    /// <summary>
    /// Keyword is matched against subcategory and category names; Page and Items page the result.
    /// </summary>
    public class EntityLinkWithNewsRequestDto
    {
        public string Keyword { get; set; }
        public int Page { get; set; } = 1;
        public int Items { get; set; } = 10;
    }
}
