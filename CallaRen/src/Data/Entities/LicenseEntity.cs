/*
 * SQLite row for a license, keyed by integer Id, with a name and URL.
 */
using SQLite;

namespace CallaRen.Data.Entities
{
    public class LicenseEntity
	{
		[PrimaryKey]
		public int Id { get; set;}
		public string Name { get; set; }
		public string Url { get; set; }
    }
}
