using CommunityToolkit.Mvvm.ComponentModel;

namespace CallaRen.Models
{
    /// <summary>
    /// A CMS news item as the pages show it; CMSService.GetObservableCMSNews fills it from the item.
    /// </summary>
    public partial class ObservableCMSNewsV2 : ObservableObject
    {
        [ObservableProperty] int newsID;
        [ObservableProperty] string newsType;
        [ObservableProperty] string newsTitle;
        [ObservableProperty] string newsDetail;
        [ObservableProperty] bool isNew;
        [ObservableProperty] string newsDate;
        [ObservableProperty] string locale;
        [ObservableProperty] string dType;
        [ObservableProperty] string miniVersion;
    }
}
