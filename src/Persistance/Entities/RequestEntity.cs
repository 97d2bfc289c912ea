/*
 * A stored request record holding an id and a text field, with value equality over both.
 */
namespace ACM.Persistance.Entities
{
	public class RequestEntity : IEntity
	{
		public long Id;
		public string Json;

		public long GetId() => Id;

		public void OnGenId(long Id) => this.Id = Id;

		public override string ToString()
		{
			return "Id : " + Id + ",json : " + Json;
		}

		private bool Equals(RequestEntity other)
		{
			return Id == other.Id && string.Equals(Json, other.Json);
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj)) return false;
			if (ReferenceEquals(this, obj)) return true;
			// The exact-type check stops a subclass instance from comparing equal to a base
			// instance.
			return obj.GetType() == GetType() && Equals((RequestEntity)obj);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				// Multiplying by 397 spreads the id bits before the XOR, and a null Json
				// contributes 0.
				return (Id.GetHashCode() * 397) ^ (Json != null ? Json.GetHashCode() : 0);
			}
		}
	}
}
