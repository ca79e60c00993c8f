/*
 * Describes one cookie group by name and image strings, with fallbacks that use Preview when a
 * specific image is empty.
 */
namespace PelteLix
{
    // Model for a cookie group.
    public class CookieGroup
    {
        public string Name { get; set; }
        public string Preview { get; set; }
        public string Outline { get; set; }
        public string Pattern { get; set; }

        /// <summary>
        /// Returns Outline unless it is null or empty; otherwise returns Preview, which may itself
        /// be null.
        /// </summary>
        public string OutlineOrPreview
        {
            get
            {
                if (!string.IsNullOrEmpty(Outline))
                {
                    return Outline;
                }

                return Preview;       
            }
        }

        /// <summary>
        /// Same fallback rule as OutlineOrPreview, applied to Pattern.
        /// </summary>
        public string PatternOrPreview
        {
            get
            {
                if (!string.IsNullOrEmpty(Pattern))
                {
                    return Pattern;
                }

                return Preview;
            }
        }

    }
}
