namespace GarlaZa.Core.Data
{
	/// <summary>
	/// Factory class to persist AccessRights.
	/// </summary>
	public class AccessRightFactory
	{
		/// <summary>
		/// Returns AccessRights for given ID entity.
		/// </summary>
		/// <param name="objectID">Entity ID.</param>
		/// <param name="ownerID">Owner ID.</param>
		/// <param name="tableName">Name of table in which entity is stored</param>
		/// <returns>The access rights for the given entity.</returns>
		public static int GetAccessRights(int objectID, int ownerID,
			string tableName)
		{
			// Ids below 1 return 0 (no rights) without a query.
			if (objectID < 1 || ownerID < 1)
			{
				return 0;
			}
			System.Data.Common.DbDataReader reader =
				Data.DatabaseHandler.GetReader("spGarlaZaGetAccessRights", tableName,
				objectID, ownerID);

			int rights = 0;
			try
			{
				// No row means no rights, so 0 is returned.
				if (reader.Read())
				{
					rights = reader.GetInt32(0);
				}
			}
			finally
			{
				reader.Close();
			}

			return rights;
		}

		/// <summary>
		/// Sets AccessRights for given ID entity
		/// </summary>
		/// <param name="objectID">Entity ID</param>
		/// <param name="ownerID">Owner ID</param>
		/// <param name="tableName">Name of table in which entity is stored</param>
		/// <param name="accessLevel">Access rights to be put in the DB.</param>
		public static void SetAccessRights(int objectID, int ownerID,
			string tableName, int accessLevel)
		{
			// Only commits or rolls back a transaction it started itself; an outer transaction is
			// left to its owner.
			bool intrans = DatabaseHandler.InTransaction;
			try
			{
				Data.DatabaseHandler.ExecuteNonQuery(true, "spGarlaZaSetAccessRights", tableName,
					objectID, ownerID, accessLevel);

				if (!intrans)
				{
					Data.DatabaseHandler.Commit();
				}
			}
			catch
			{
				if (!intrans)
				{
					Data.DatabaseHandler.Rollback();
				}
				// The original exception is rethrown after the rollback.
				throw;
			}
		}

		/// <summary>
		/// Removes AccessRights for given ID entity
		/// </summary>
		/// <param name="objectID">Entity ID</param>
		/// <param name="ownerID">Owner ID</param>
		/// <param name="tableName">Name of table in which entity is stored</param>
		public static void RemoveAccessRights(int objectID,
			int ownerID, string tableName)
		{
			bool intrans = DatabaseHandler.InTransaction;
			try
			{
				Data.DatabaseHandler.ExecuteNonQuery(true, "spGarlaZaRemoveAccessRights", tableName,
					objectID, ownerID);

				if (!intrans)
				{
					Data.DatabaseHandler.Commit();
				}
			}
			catch
			{
				if (!intrans)
				{
					Data.DatabaseHandler.Rollback();
				}
				throw;
			}
		}

		/// <summary>
		/// Removes all AccessRights for given ID entity.
		/// </summary>
		/// <param name="objectID">Entity ID.</param>
		/// <param name="userTableName">Name of user table.</param>
		/// <param name="groupTableName">Name of group table.</param>
		public static void RemoveAccessRights(int objectID,
			string userTableName, string groupTableName)
		{
			// Clears the rights of every owner in both the user and group tables for this object.
			bool intrans = DatabaseHandler.InTransaction;
			try
			{
				Data.DatabaseHandler.ExecuteNonQuery(true, "spGarlaZaRemoveAllAccessRights",
					userTableName, groupTableName, objectID);

				if (!intrans)
				{
					Data.DatabaseHandler.Commit();
				}
			}
			catch
			{
				if (!intrans)
				{
					Data.DatabaseHandler.Rollback();
				}
				throw;
			}
		}
	}
}
