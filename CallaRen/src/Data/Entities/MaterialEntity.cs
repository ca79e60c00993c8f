/*
 * Text-and-data pair filled by its only constructor; both properties stay settable afterwards.
 */
namespace CallaRen.Data.Entities
{
	public class MaterialEntity
    {
        public string Text { get; set; }
        public string Data { get; set; }
		public MaterialEntity(string text, string data)
        {
			this.Text = text;
			this.Data = data;
		}
    }
}
