/*
 * Carries a language name, which stays settable after construction.
 */
namespace PriraFen.Models {
    public class LanguageChangedMessage {
        public string Name { get; set; }
        public LanguageChangedMessage(string name) {
            Name = name;
        }
    }
}
