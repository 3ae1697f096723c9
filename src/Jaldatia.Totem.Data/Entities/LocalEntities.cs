/*
 * Entity Framework 6 context over the local store, exposing one set for each entity class; its
 * connection string is looked up from the config entry named LocalEntities.
 */
namespace Jaldatia.Totem.Data.Entities
{
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;
    using System.ComponentModel.DataAnnotations.Schema;

    public class LocalEntities : DbContext
    {
        public LocalEntities()
            : base("name=LocalEntities")
        {
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Throwing here stops Entity Framework from building the model from these classes by
            // convention, so the context works only with a model defined outside Code First.
            throw new UnintentionalCodeFirstException();
        }

        public virtual DbSet<Adicional> Adicional { get; set; }
        public virtual DbSet<Categoria> Categoria { get; set; }
        public virtual DbSet<Payment> Payment { get; set; }
        public virtual DbSet<InitialConfig> InitialConfig { get; set; }
        public virtual DbSet<Producto> Producto { get; set; }
        public virtual DbSet<Sales> Sales { get; set; }
    }
}
