/*
 * Holder for a single string array property named testlist.
 */
namespace CallaRen.Data.Entities
{
    public class TestEntity
    {
		public string[] testlist { get; set; }
	}
}
