using System;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Requests.Infrastructure.EntityConfigurations
{
    /// <summary>
    /// Keeps the entity's builder in a field, so derived configurations only write Configure().
    /// </summary>
    public abstract class BaseEntityConfiguration<T> : IEntityTypeConfiguration<T> where T : class
    {
        protected EntityTypeBuilder<T> builder;

        public void Configure(EntityTypeBuilder<T> builder)
        {
            this.builder = builder;
            Configure();
        }

        public abstract void Configure();

        protected void HasRequiredField<TProperty>(Expression<Func<T, TProperty>> field) =>
            builder.Property(field).IsRequired();
    }
}
