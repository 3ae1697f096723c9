/*
 * Second Entity Framework context, which takes its connection from the TotemEntities config entry
 * and exposes only Sales.
 */
namespace Jaldatia.Totem.Data.Entities
{
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;
    using System.ComponentModel.DataAnnotations.Schema;

    public class TotemEntities : DbContext
    {
        public TotemEntities()
            : base("name=TotemEntities")
        {
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Like LocalEntities, it refuses Code First model building and needs a model defined
            // elsewhere.
            throw new UnintentionalCodeFirstException();
        }

        public virtual DbSet<Sales> Sales { get; set; }
    }
}
