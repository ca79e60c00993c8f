/*
 * SQLite database file name, open flags (read-write, create if absent, shared cache) and a full
 * path under the app data directory, rebuilt on each read.
 */
using CallaRen.Models;
using SQLite;

namespace CallaRen.Data.Transport {
	public static class DbSettings {
		public const string DatabaseFilename = "PriraFen.db";
		public const SQLiteOpenFlags Flags = SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.SharedCache;

		public static string DatabasePath
		{
			get
			{
				return Path.Combine(Microsoft.Maui.Storage.FileSystem.AppDataDirectory, DatabaseFilename);
			}
		}
	}
}
