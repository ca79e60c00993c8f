/*
 * Search history row whose Text is its primary key, so equal texts share one key; the
 * parameterless constructor leaves Text null.
 */
using SQLite;

namespace CallaRen.Data.Search {
	public class HistoryEntity 
    {
        [PrimaryKey]
        public string Text { get; set; }

        public HistoryEntity(string text)
        {
            this.Text = text;
        }

        public HistoryEntity()
        {
            this.Text = null;
        }
    }
}
