/*
 * Binds Repository to RequestEntity, passing the given Dao to the base.
 */
using ACM.Persistance.Dao;
using ACM.Persistance.Entities;

namespace ACM.Persistance.Repositories
{
	class RequestRepository : Repository<RequestEntity>
	{
		public RequestRepository(Dao<RequestEntity> dao) : base(dao){}
	}
}
