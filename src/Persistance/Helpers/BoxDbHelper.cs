/*
 * Opens an iBoxDB database under the app's persistent data path, with the request table keyed by
 * Id.
 */
using ACM.Persistance.Entities;
using Evvezo.ACM;
using iBoxDB.LocalServer;
using UnityEngine;

namespace ACM.Persistance.Helpers
{
	public class BoxDbHelper
	{
		public static DB BuildDatabase(long dbNumber = 1)
		{
			try
			{
				// A failure to set the root is logged and then ignored.
				DB.Root(Application.persistentDataPath);
			}
			catch (System.Exception e)
			{
				Debug.Log("BoxDbHelper " + e);
			}

			var db = new DB(dbNumber);

			db.GetConfig()
				.EnsureTable<RequestEntity>(EventData.REQUEST_TABLE_NAME, "Id");

			return db;
		}

	}
}
