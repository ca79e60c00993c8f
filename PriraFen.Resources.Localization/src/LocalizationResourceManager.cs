/*
 * A single shared object holds the app's current UI culture and serves localized resources from
 * AppResources. The constructor maps the operating system's culture onto one of nine locale codes
 * and applies it through SetCulture. SetCulture updates AppResources.Culture and LanguageName,
 * then raises PropertyChanged so bound views refresh. The indexer looks up any resource in the
 * current culture, and translate and ErrorString build on it to turn keys into text.
 * GetWebLangName shortens LanguageName to a two-letter code, while SlicingStatusString returns
 * fixed English labels without any resource lookup.
 */
using System.ComponentModel;

namespace PriraFen.Resources.Localization;

public class LocalizationResourceManager : INotifyPropertyChanged
{
    /// <summary>
    /// Created once when the type is initialized; the private constructor means callers of the code
    /// shown here reach the manager only through this property.
    /// </summary>
    public static LocalizationResourceManager Instance { get; } = new LocalizationResourceManager();

    private LocalizationResourceManager()
    {
        // Only the language prefix of the OS culture matters, and each region collapses to one
        // fixed locale. For example, "zh-TW" becomes "zh-CN" and "de-AT" becomes "de-DE". "pt-BR"
        // matches no prefix and falls to "en-US", as does an empty invariant-culture name.
        string cultureName = System.Globalization.CultureInfo.CurrentCulture.Name;
        if (cultureName.StartsWith("zh-"))
            cultureName = "zh-CN";
        else if(cultureName.StartsWith("ja-"))
            cultureName = "ja-JP";
        else if (cultureName.StartsWith("fr-"))
            cultureName = "fr-FR";
        else if (cultureName.StartsWith("it-"))
            cultureName = "it-IT";
        else if(cultureName.StartsWith("de-"))
            cultureName = "de-DE";
        else if(cultureName.StartsWith("es-"))
            cultureName = "es-ES";
        else if(cultureName.StartsWith("ru-"))
            cultureName = "ru-RU";
        else if(cultureName.StartsWith("ko-"))
            cultureName = "ko-KR";
        else
            cultureName = "en-US";   //默认冻结到英语
        // This runs during construction, before anything can subscribe, so the PropertyChanged
        // raised inside SetCulture reaches no handlers here.
        this.SetCulture(new System.Globalization.CultureInfo(cultureName));
        LanguageName = AppResources.Culture.Name;
    }

    /// <summary>
    /// The setter is public, but assigning it directly neither changes AppResources.Culture nor
    /// raises PropertyChanged. After such an assignment, GetWebLangName follows the new value while
    /// the indexer keeps using the old culture.
    /// </summary>
    public string LanguageName { get; set; } = "";

    /// <summary>
    /// Looks up resourceKey in the culture last passed to SetCulture. A null lookup result, such as
    /// an unknown key, is replaced by an empty byte array, so this indexer never returns null.
    /// Anything that needs text must check for a string, as translate does.
    /// </summary>
    public object this[string resourceKey] => AppResources.ResourceManager.GetObject(resourceKey, AppResources.Culture) ?? Array.Empty<byte>();

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// This is the only method here that changes the active culture. Views bound to the indexer
    /// pick up the new language only because of the event raised at the end.
    /// </summary>
    public void SetCulture(System.Globalization.CultureInfo culture)
    {
        AppResources.Culture = culture;
        LanguageName = culture.Name;
        // A null property name tells listeners that every property changed. Bindings that use
        // indexer keys are therefore re-read in the new culture, not just LanguageName.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
    }

    /// <summary>
    /// Returns the resource text when the key maps to a string in the current culture. Otherwise it
    /// returns the key itself. For example, a missing "ERROR_10000" comes back as "ERROR_10000",
    /// and so does a key that maps to a non-string resource such as an image.
    /// </summary>
    string translate(string str)
    {
        var ret = this[str];
        if (ret != null && ret is string strRet) return strRet;
        return str;
    }

    /// <summary>
    /// Derives the code from LanguageName, not from AppResources.Culture. For example, "ja-JP"
    /// gives "ja". Any value without one of the nine prefixes, including the empty initial value,
    /// gives "en". The prefixes do not overlap, so the order of the checks does not change the
    /// result.
    /// </summary>
    public string GetWebLangName()
    {
        if(LanguageName.StartsWith("en-"))
            return "en";
        if(LanguageName.StartsWith("zh-"))
            return "zh";
        if(LanguageName.StartsWith("ja-"))
            return "ja";
        if(LanguageName.StartsWith("fr-"))
            return "fr";
        if(LanguageName.StartsWith("it-"))
            return "it";
        if(LanguageName.StartsWith("de-"))
            return "de";
        if(LanguageName.StartsWith("es-"))
            return "es";
        if(LanguageName.StartsWith("ru-"))
            return "ru";
        if(LanguageName.StartsWith("ko-"))
            return "ko";
       
        return "en";
    }

    /// <summary>
    /// Each accepted code is looked up under the key "ERROR_" followed by its digits, for example
    /// 11040 becomes "ERROR_11040". Only these blocks are accepted: 10000–10007, 11000–11040,
    /// 12000–12001, 13001–13009, 14000–14011, 15000–15006, 16000–16007, 17000–17004, 18000–18003,
    /// 19000–19003 and 20000–20003.
    /// </summary>
    public string ErrorString(int code)
    {
        // A code in a gap, such as 11041, 12002 or 13000, hits the default branch. It returns the
        // literal English "Unknown Error", which is never translated. A listed code whose key has
        // no string resource returns the key text instead.
        switch (code)
        {
            case 10000:
                return translate("ERROR_10000");
            case 10001:
                return translate("ERROR_10001");
            case 10002:
                return translate("ERROR_10002");
            case 10003:
                return translate("ERROR_10003");
            case 10004:
                return translate("ERROR_10004");
            case 10005:
                return translate("ERROR_10005");
            case 10006:
                return translate("ERROR_10006");
            case 10007:
                return translate("ERROR_10007");
            case 11000:
                return translate("ERROR_11000");
            case 11001:
                return translate("ERROR_11001");
            case 11002:
                return translate("ERROR_11002");
            case 11003:
                return translate("ERROR_11003");
            case 11004:
                return translate("ERROR_11004");
            case 11005:
                return translate("ERROR_11005");
            case 11006:
                return translate("ERROR_11006");
            case 11007:
                return translate("ERROR_11007");
            case 11008:
                return translate("ERROR_11008");
            case 11009:
                return translate("ERROR_11009");
            case 11010:
                return translate("ERROR_11010");
            case 11011:
                return translate("ERROR_11011");
            case 11012:
                return translate("ERROR_11012");
            case 11013:
                return translate("ERROR_11013");
            case 11014:
                return translate("ERROR_11014");
            case 11015:
                return translate("ERROR_11015");
            case 11016:
                return translate("ERROR_11016");
            case 11017:
                return translate("ERROR_11017");
            case 11018:
                return translate("ERROR_11018");
            case 11019:
                return translate("ERROR_11019");
            case 11020:
                return translate("ERROR_11020");
            case 11021:
                return translate("ERROR_11021");
            case 11022:
                return translate("ERROR_11022");
            case 11023:
                return translate("ERROR_11023");
            case 11024:
                return translate("ERROR_11024");
            case 11025:
                return translate("ERROR_11025");
            case 11026:
                return translate("ERROR_11026");
            case 11027:
                return translate("ERROR_11027");
            case 11028:
                return translate("ERROR_11028");
            case 11029:
                return translate("ERROR_11029");
            case 11030:
                return translate("ERROR_11030");
            case 11031:
                return translate("ERROR_11031");
            case 11032:
                return translate("ERROR_11032");
            case 11033:
                return translate("ERROR_11033");
            case 11034:
                return translate("ERROR_11034");
            case 11035:
                return translate("ERROR_11035");
            case 11036:
                return translate("ERROR_11036");
            case 11037:
                return translate("ERROR_11037");
            case 11038:
                return translate("ERROR_11038");
            case 11039:
                return translate("ERROR_11039");
            case 11040:
                return translate("ERROR_11040");
            case 12000:
                return translate("ERROR_12000");
            case 12001:
                return translate("ERROR_12001");
            case 13001:
                return translate("ERROR_13001");
            case 13002:
                return translate("ERROR_13002");
            case 13003:
                return translate("ERROR_13003");
            case 13004:
                return translate("ERROR_13004");
            case 13005:
                return translate("ERROR_13005");
            case 13006:
                return translate("ERROR_13006");
            case 13007:
                return translate("ERROR_13007");
            case 13008:
                return translate("ERROR_13008");
            case 13009:
                return translate("ERROR_13009");
            case 14000:
                return translate("ERROR_14000");
            case 14001:
                return translate("ERROR_14001");
            case 14002:
                return translate("ERROR_14002");
            case 14003:
                return translate("ERROR_14003");
            case 14004:
                return translate("ERROR_14004");
            case 14005:
                return translate("ERROR_14005");
            case 14006:
                return translate("ERROR_14006");
            case 14007:
                return translate("ERROR_14007");
            case 14008:
                return translate("ERROR_14008");
            case 14009:
                return translate("ERROR_14009");
            case 14010:
                return translate("ERROR_14010");
            case 14011:
                return translate("ERROR_14011");
            case 15000:
                return translate("ERROR_15000");
            case 15001:
                return translate("ERROR_15001");
            case 15002:
                return translate("ERROR_15002");
            case 15003:
                return translate("ERROR_15003");
            case 15004:
                return translate("ERROR_15004");
            case 15005:
                return translate("ERROR_15005");
            case 15006:
                return translate("ERROR_15006");
            case 16000:
                return translate("ERROR_16000");
            case 16001:
                return translate("ERROR_16001");
            case 16002:
                return translate("ERROR_16002");
            case 16003:
                return translate("ERROR_16003");
            case 16004:
                return translate("ERROR_16004");
            case 16005:
                return translate("ERROR_16005");
            case 16006:
                return translate("ERROR_16006");
            case 16007:
                return translate("ERROR_16007");
            case 17000:
                return translate("ERROR_17000");
            case 17001:
                return translate("ERROR_17001");
            case 17002:
                return translate("ERROR_17002");
            case 17003:
                return translate("ERROR_17003");
            case 17004:
                return translate("ERROR_17004");
            case 18000:
                return translate("ERROR_18000");
            case 18001:
                return translate("ERROR_18001");
            case 18002:
                return translate("ERROR_18002");
            case 18003:
                return translate("ERROR_18003");
            case 19000:
                return translate("ERROR_19000");
            case 19001:
                return translate("ERROR_19001");
            case 19002:
                return translate("ERROR_19002");
            case 19003:
                return translate("ERROR_19003");
            case 20000:
                return translate("ERROR_20000");
            case 20001:
                return translate("ERROR_20001");
            case 20002:
                return translate("ERROR_20002");
            case 20003:
                return translate("ERROR_20003");
            default:
                return "Unknown Error";
        }
    }

    /// <summary>
    /// Maps a status token to a fixed English label; the translate method and the resource manager
    /// are not used. Passing null throws when ToLower is called.
    /// </summary>
    public string SlicingStatusString(string status)
    {
        // Lowercasing makes the match case-insensitive, so "SlicingFinished" and "SLICINGFINISHED"
        // both give "Slicing Finished". ToLower uses the thread's current culture, not
        // AppResources.Culture, so SetCulture has no effect on it.
        string lowerStatus = status.ToLower();
        // Tokens are compared whole after lowercasing, with no trimming: " queuing" with a leading
        // space matches nothing and returns "Unknown status". Most labels simply add spaces
        // between words, for example "gcodeuploaded" becomes "Gcode Uploaded". "printcmdsent"
        // instead returns the full sentence "Data has been sent to the printer."
        if (lowerStatus.Equals("error"))
            return "Error";
        else if (lowerStatus.Equals("computingrequest"))
            return "Computing Request";
        else if (lowerStatus.Equals("taskcreated"))
            return "Task Created";
        else if (lowerStatus.Equals("queuing"))
            return "Queuing";
        else if (lowerStatus.Equals("slicing"))
            return "Slicing";
        else if(lowerStatus.Equals("slicingfinished"))
            return "Slicing Finished";
        else if (lowerStatus.Equals("gcodeuploading"))
            return "Gcode Uploading";
        else if (lowerStatus.Equals("gcodeuploaded"))
            return "Gcode Uploaded";
        else if (lowerStatus.Equals("printcmdsent"))
            return "Data has been sent to the printer.";
        else
            return "Unknown status";
    }
}
