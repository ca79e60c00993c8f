#nullable enable
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Maui.Core.Extensions;

namespace Microsoft.Maui.Controls;

/// <summary>
/// Extension methods on <see cref="SearchBar"/> to support color animations based on <see cref="Color"/>.
/// </summary>
//  This is a generated file, do not edit!
[global::System.CodeDom.Compiler.GeneratedCode("CommunityToolkit.Maui.SourceGenerators.Generators.TextColorToGenerator", "1.0.0.0")]
[global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
static class ColorAnimationExtensions_SearchBar
{
	/// <summary>
	/// Gives a SearchBar a color animation based on TextColor
	/// </summary>
	/// <param name="element">The element being animated.</param>
	/// <param name="color">The target of the animation.</param>
	/// <param name="rate">The refresh rate of the animation in milliseconds (custom duration). The default is <c>16u</c>.</param>
	/// <param name="length">The length of the animation in milliseconds (custom duration). The default is <c>250u</c>.</param>
	/// <param name="easing">The easing function object.</param>
	/// <param name="token">Used to cancel the action.</param>
	/// <returns>A <see cref="Task"/> containing a <see langword="bool"/> which indicates whether the animation completed or was interrupted.</returns>
	/// <exception cref="ArgumentNullException"><paramref name="element"/> and/or <paramref name="color"/> is <see langword="null"/>.</exception>
	public static Task<bool> TextColorTo(this SearchBar element, Color color, uint rate = 16, uint length = 250, Easing? easing = null, CancellationToken token = default)
	{
		ArgumentNullException.ThrowIfNull(element);
		ArgumentNullException.ThrowIfNull(color);

		if (element is null)
		{
			throw new ArgumentException("Element must implement ITextStyle", nameof(element));
		}
		if (element.TextColor is null)
		{
			element.TextColor = Colors.Transparent;
		}

		var animationCompletionSource = new TaskCompletionSource<bool>();

		try
		{
			Animation animation = new Animation();
			animation.Add(0, 1, element.AnimateRed(color.Red));
			animation.Add(0, 1, element.AnimateGreen(color.Green));
			animation.Add(0, 1, element.AnimateBlue(color.Blue));
			animation.Add(0, 1, element.AnimateAlpha(color.Alpha));

			animation.Commit(element, "TextColorTo", rate, length, easing, (d, b) => animationCompletionSource.SetResult(true));
		}
		catch (ArgumentException ex)
		{
			Trace.WriteLine($"{ex.GetType().Name} thrown in {typeof(ColorAnimationExtensions_SearchBar).FullName}: {ex.Message}");
			animationCompletionSource.SetResult(false);
		}

		return animationCompletionSource.Task.WaitAsync(token);
	}

	internal static Animation AnimateRed(this SearchBar element, float targetRed)
	{
		return new Animation(v => element.TextColor = element.TextColor.WithRed(v), element.TextColor.Red, targetRed);
	}
	internal static Animation AnimateGreen(this SearchBar element, float targetGreen)
	{
		return new Animation(v => element.TextColor = element.TextColor.WithGreen(v), element.TextColor.Green, targetGreen);
	}
	internal static Animation AnimateBlue(this SearchBar element, float targetBlue)
	{
		return new Animation(v => element.TextColor = element.TextColor.WithBlue(v), element.TextColor.Blue, targetBlue);
	}
	internal static Animation AnimateAlpha(this SearchBar element, float targetAlpha)
	{
		return new Animation(v => element.TextColor = element.TextColor.WithAlpha((float)v), element.TextColor.Alpha, targetAlpha);
	}
}
