using System.Data.Entity;
using System.Linq;
using Model.TCMR;

namespace DAL.Repository
{
    /// <summary>
    /// Entity Framework access to one entity set. Insert, Update and Delete only stage the change
    /// on the context; Save writes every staged change of that context at once.
    /// </summary>
    public class GenericRepository<T> where T : class
    {
        protected Entities context;

        /// <summary>
        /// Without a context the repository works on a new Entities of its own.
        /// </summary>
        public GenericRepository(Entities context = null)
        {
            this.context = context ?? new Entities();
        }

        public IQueryable<T> All
        {
            get { return context.Set<T>(); }
        }

        public T Find(params object[] keyValues)
        {
            return context.Set<T>().Find(keyValues);
        }

        public void Insert(T entity)
        {
            context.Set<T>().Add(entity);
        }

        /// <summary>
        /// Marks the whole row as changed, so a detached entity is written back with all its
        /// columns.
        /// </summary>
        public void Update(T entity)
        {
            context.Entry(entity).State = EntityState.Modified;
        }

        public void Delete(T entity)
        {
            context.Entry(entity).State = EntityState.Deleted;
        }

        public int Save()
        {
            return context.SaveChanges();
        }
    }
}
