/*
 * SQLite row holding one isNew flag per NewsID, which is its primary key.
 */
using SQLite;

namespace CallaRen.Data.Entities
{
    public class CMSNewsEntity
    {
		[PrimaryKey]
		public int NewsID { get; set; }
		public bool isNew { get; set; }

	}
}
