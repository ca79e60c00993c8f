/*
 * Holds a named category of CookieGroup items in an observable collection filled from the given
 * sequence.
 */
using System.Collections.ObjectModel;

namespace PelteLix
{
    public class CookieCategoryGroup : ObservableCollection<CookieGroup>
    {
        public string CategoryName { get; set; }

        public CookieCategoryGroup(string categoryName, IEnumerable<CookieGroup> items) : base(items)
        {
            CategoryName = categoryName;
        }
    }
}
