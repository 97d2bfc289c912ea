/*
 * Generic table access over an iBoxDB AutoBox. Each instance is bound to one table name, takes
 * fresh ids from the box's id generator when inserting, and loads or deletes rows by querying that
 * table.
 */
using System.Collections.Generic;
using ACM.Persistance.Entities;
using iBoxDB.LocalServer;

namespace ACM.Persistance.Dao
{
	public class Dao<TEntity> where TEntity : class, IEntity, new()
	{
		protected readonly AutoBox Auto;
		protected readonly string Table;

		public Dao(AutoBox auto, string table)
		{
			Auto = auto;
			Table = table;
		}

		public bool Save(TEntity entity)
		{
			// The id is set on the entity before Insert, so the stored row carries the newly
			// generated key.
			entity.OnGenId(GenerateNewId());
			return Auto.Insert(Table, entity);
		}

		public bool Update(TEntity entity) => Auto.Update(Table, entity);

		public List<TEntity> LoadAll() => Auto.Select<TEntity>($"from {Table}");

		public void Remove(params object[] key) => Auto.Delete(Table, key);

		public void RemoveAll()
		{
			var entities = Auto.Select<TEntity>($"from {Table}");

			foreach (var entity in entities)
			{
				Auto.Delete(Table, entity.GetId());
			}
		}

		public long GenerateNewId() => Auto.NewId();
	}
}
