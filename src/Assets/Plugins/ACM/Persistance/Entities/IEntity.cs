/*
 * Contract for objects that expose a numeric id and are handed a generated one.
 */
namespace ACM.Persistance.Entities
{
    public interface IEntity
    {
        long GetId();

        void OnGenId(long id);
    }
}
