/*
 * Keeps an in-memory FIFO queue of entities that mirrors a DAO store. Initialize loads the stored
 * entities into the queue, and each enqueue, dequeue, remove or clear then changes both the queue
 * and the store.
 */
using System.Collections.Generic;
using System.Linq;
using ACM.Persistance.Dao;
using ACM.Persistance.Entities;
using UnityEngine;

namespace ACM.Persistance.Repositories
{
	public abstract class Repository<TEntity> where TEntity : class, IEntity, new()
	{
		private readonly Dao<TEntity> _dao;
		internal Queue<TEntity> TEntities = new Queue<TEntity>();

		protected Repository(Dao<TEntity> dao)
		{
			_dao = dao;
		}

		internal int Count() => TEntities.Count;

		public virtual void Initialize()
		{
			foreach (var item in _dao.LoadAll()) { TEntities.Enqueue(item); }
		}

		public virtual bool Enqueue(TEntity entity)
		{
			// The entity stays queued even when the save returns false.
			TEntities.Enqueue(entity);
			bool isResult = _dao.Save(entity);
			if(isResult == false)
				Debug.LogError("Request entity save failed, entity: "+ entity);

			return isResult;
		}

		public virtual TEntity Dequeue()
		{
			// Throws on an empty queue before the store is touched.
			var entity = TEntities.Dequeue();
			_dao.Remove(entity.GetId());
			return entity;
		}

		public virtual void Remove(TEntity entity)
		{
			// Rebuilds the queue without the reference-equal matches and keeps the rest in order.
			TEntities = new Queue<TEntity>(TEntities.Where(item => item != entity));
			_dao.Remove(entity.GetId());
		}

		public virtual void Clear()
		{
			TEntities.Clear();
			_dao.RemoveAll();
		}

		protected long GenerateNewId() => _dao.GenerateNewId();
	}
}
