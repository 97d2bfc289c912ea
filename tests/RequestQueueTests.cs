using System.Linq;
using ACM.Persistance.Dao;
using ACM.Persistance.Entities;
using ACM.Persistance.Helpers;
using ACM.Persistance.Repositories;
using Evvezo.ACM;
using iBoxDB.LocalServer;
using Xunit;

namespace Tests
{
    public class RequestQueueTests : SdkTest
    {
        // The queue as ACMSDK.Start joins it: BoxDbHelper's database, a Dao on the request table, the repository.
        private static (DB, Dao<RequestEntity>, RequestRepository) Open()
        {
            DB db = BoxDbHelper.BuildDatabase();
            Dao<RequestEntity> dao = new Dao<RequestEntity>(db.Open(), EventData.REQUEST_TABLE_NAME);
            RequestRepository repository = new RequestRepository(dao);
            repository.Initialize();
            return (db, dao, repository);
        }

        [Fact]
        public void QueuedEntitiesLastAcrossReopeningAndLeaveOldestFirst()
        {
            var (db, _, repository) = Open();
            foreach (string json in new[] { "a", "b", "c" })
            {
                Assert.True(repository.Enqueue(new RequestEntity { Json = json }));
            }
            db.Close();

            var (_, dao, reopened) = Open();
            Assert.Equal(new[] { "a", "b", "c" }, reopened.TEntities.Select(entity => entity.Json));
            Assert.Equal("a", reopened.Dequeue().Json);
            reopened.Enqueue(new RequestEntity { Json = "d" });
            Assert.Equal(new[] { "b", "c", "d" }, dao.LoadAll().Select(entity => entity.Json));
            Assert.Equal(new[] { "b", "c", "d" }, reopened.TEntities.Select(entity => entity.Json));

            reopened.Clear();
            Assert.Equal(0, reopened.Count());
            Assert.Empty(dao.LoadAll());
        }
    }
}
