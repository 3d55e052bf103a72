/*
 * Identifies an article by id and name, with a nullable category id.
 */
using System;

namespace Requests.API.Application.Models.EntityLinkWithNewsModels
{
    public class ArticleEntityDetailsDto
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public Guid? Category { get; set; }
    }
}
