/*
 * Plain holder for a group's id, name, first image URL and author details, with no SQLite
 * attributes.
 */
namespace CallaRen.Data.Entities
{
	public class GroupEntity 
	{
		public string Id { get; set; }
		public string Name { get; set; }
		public string FirstImageUrl { get; set; }
        public string AuthorName { get; set; }
        public string AuthorAvata { get; set; }
    }
}
