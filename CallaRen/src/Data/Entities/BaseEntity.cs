/*
 * Shared base that gives SQLite rows a string primary key and creation and last-modified times.
 */
using SQLite;
using System;

namespace CallaRen.Data.Entities
{
	public class BaseEntity
	{
		[PrimaryKey]
		public string Id { get; set; }
		public DateTime CreatedTime { get; set; }
		public DateTime LastModifiedTime { get; set; }
    }
}
