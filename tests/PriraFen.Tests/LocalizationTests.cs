/*
 * Tests the shared LocalizationResourceManager: its culture choice from the current culture, a
 * TranslateExtension binding that follows SetCulture, web language codes, error and slicing status
 * texts, and the app's generated TextColorTo animations. InCulture switches the shared manager and
 * then restores the previous language, so later tests see the culture they expect.
 */
using System.Globalization;
using Microsoft.Maui.Dispatching;
using PriraFen.Resources.Localization;

namespace PriraFen.Tests;

public class LocalizationTests
{
    static LocalizationResourceManager Loc => LocalizationResourceManager.Instance;

    public LocalizationTests() => PlatformHost.Boot();

    // Runs body in the given culture, then puts the shared manager back as it was.
    static void InCulture(string name, Action body)
    {
        // The language name is saved, and a CultureInfo is built from it again in finally, even
        // when body throws.
        var saved = Loc.LanguageName;
        try { Loc.SetCulture(new CultureInfo(name)); body(); }
        finally { Loc.SetCulture(new CultureInfo(saved)); }
    }

    [Theory]
    [InlineData("zh-TW", "zh-CN")]
    [InlineData("pt-BR", "en-US")]
    public void CultureIsChosenFromTheCurrentCulture(string current, string chosen)
    {
        // Both cultures are saved because constructing a manager sets AppResources.Culture too.
        var (savedCurrent, savedResources) = (CultureInfo.CurrentCulture, AppResources.Culture);
        try
        {
            CultureInfo.CurrentCulture = new CultureInfo(current);
            // A new private instance runs the start-up choice again without touching the shared
            // one: zh-TW maps to zh-CN, and pt-BR falls back to en-US.
            var manager = (LocalizationResourceManager)Activator.CreateInstance(typeof(LocalizationResourceManager), nonPublic: true);
            Assert.Equal(chosen, manager.LanguageName);
            Assert.Equal(chosen, AppResources.Culture.Name);
        }
        finally
        {
            CultureInfo.CurrentCulture = savedCurrent;
            AppResources.Culture = savedResources;
        }
    }

    // Bindings refresh on the UI thread, as on the phone.
    [Fact]
    public Task SetCultureSwitchesTheTextOfATranslatedLabel() => PlatformHost.Window.Dispatcher.DispatchAsync(() =>
    {
        // The binding from ProvideValue lets the label's text change with the culture without Text
        // being set again.
        var label = new Label();
        label.SetBinding(Label.TextProperty, new TranslateExtension { Name = "ERROR_10001" }.ProvideValue(null));
        InCulture("en-US", () => Assert.Equal("Error 10001", label.Text));
        InCulture("zh-CN", () => Assert.Equal("错误 10001", label.Text));
    });

    [Theory]
    [InlineData("ja-JP", "ja")]
    [InlineData("pt-BR", "en")]
    public void GetWebLangNameFollowsTheCulture(string culture, string code) =>
        InCulture(culture, () => Assert.Equal(code, Loc.GetWebLangName()));

    [Fact]
    public void ErrorStringIsTranslatedAndUnknownCodesAreNamedSo()
    {
        InCulture("en-US", () => Assert.Equal("Error 11000", Loc.ErrorString(11000)));
        InCulture("zh-CN", () => Assert.Equal("错误 20003", Loc.ErrorString(20003)));
        // Outside InCulture, the unknown code 99999 is expected to read Unknown Error.
        Assert.Equal("Unknown Error", Loc.ErrorString(99999));
    }

    [Theory]
    [InlineData("SLICING", "Slicing")]
    [InlineData("printCmdSent", "Data has been sent to the printer.")]
    [InlineData("paused", "Unknown status")]
    public void SlicingStatusStringIgnoresCase(string status, string text) =>
        Assert.Equal(text, Loc.SlicingStatusString(status));

    // The generated TextColorTo classes are internal to the app assembly.
    static Task<bool> TextColorTo(View view, Color color) =>
        (Task<bool>)Type.GetType($"Microsoft.Maui.Controls.ColorAnimationExtensions_{view.GetType().Name}, PriraFen")
            .GetMethod("TextColorTo")
            .Invoke(null, [view, color, 16u, 100u, null, CancellationToken.None]);

    [Fact]
    public async Task TextColorToReachesTheTargetInTheWindow()
    {
        // The views go on the window's page because TextColorTo returns false for a view outside a
        // window, as the last test shows.
        var page = (ContentPage)PlatformHost.Window.Page;
        var saved = page.Content;
        // Four view types, each with its own generated extension class found by the view's type
        // name.
        View[] views = [new Picker(), new SearchBar(), new TimePicker(), new RadioButton()];
        page.Content = new VerticalStackLayout { Children = { views[0], views[1], views[2], views[3] } };
        try
        {
            var target = Color.FromArgb("#CC336699");
            foreach (var view in views)
            {
                // Each animation gets up to ten seconds, must report true, and must leave exactly
                // the target colour, compared as ARGB hex with alpha.
                Assert.True(await TextColorTo(view, target).WaitAsync(TimeSpan.FromSeconds(10)));
                Assert.Equal(target.ToArgbHex(true), ((ITextStyle)view).TextColor.ToArgbHex(true));
            }
        }
        finally { page.Content = saved; }
    }

    [Fact]
    public async Task TextColorToOutsideAWindowFails() =>
        Assert.False(await TextColorTo(new Picker(), Colors.Red));
}
