/*
 * Turns byte counts into short size strings and splits text into MAUI spans, with links underlined
 * in blue.
 */
using Microsoft.Maui.Controls;
using System.Text.RegularExpressions;

namespace CallaRen.Helper;

public class StringHelper
{

    /// <summary>
    /// Format bytes.
    /// </summary>
    /// <returns>The bytes.</returns>
    /// <param name="bytes">Bytes.</param>
    public static string FormatBytes(long bytes)
    {
        string[] Suffix = { "Byte", "KB", "MB", "GB", "TB" };
        int i = 0;
        double dblSByte = bytes;
        // Counts divisions by 1024: 1536 bytes gives 1.5 at index 1, so "1.5KB". Exactly 1024
        // fails this test and prints "1024Byte".
        if (bytes > 1024)
            for (i = 0; (bytes / 1024) > 0; i++, bytes /= 1024)
                dblSByte = bytes / 1024.0;
        return String.Format("{0:0.##}{1}", dblSByte, Suffix[i]);
    }

    public static FormatStringReslut FormatTextWithLinks(string text)
    {
        bool hasUrl = false;
        string url = string.Empty;
        // A link is a scheme and colon followed by word characters, '-', '.', '?', '&', '=', '/'
        // or '@'; a space or any other character ends it.
        string pattern = @"(?<url>(http|https|ftp|mailto):[\w\-\.\?\&\=\/@]+)";
        Regex regex = new Regex(pattern);
        FormattedString formattedString = new FormattedString();


        int currentIndex = 0;

        foreach (Match match in regex.Matches(text))
        {
            // Plain text between the previous match and this one becomes its own unstyled span.
            if (match.Index > currentIndex)
            {
                string substring = text.Substring(currentIndex, match.Index - currentIndex);
                formattedString.Spans.Add(new Span { Text = substring });
            }

            string urlMatch = match.Groups["url"].Value;
            Span urlSpan = new Span
            {
                Text = urlMatch,
                TextDecorations = TextDecorations.Underline,
                TextColor = Microsoft.Maui.Graphics.Colors.Blue,
            };

            formattedString.Spans.Add(urlSpan);
            if (!string.IsNullOrEmpty(urlMatch))
            {
                hasUrl = true;
                // With several links, Url holds the last one, while every link gets its own span.
                url = urlMatch;
            }
            currentIndex = match.Index + match.Length;
        }

        // Text after the final link, or all of the text when nothing matches, becomes the last
        // span.
        if (currentIndex < text.Length)
        {
            string remainingText = text.Substring(currentIndex);
            formattedString.Spans.Add(new Span { Text = remainingText });
        }
        return new() { HasUrl = hasUrl, Text = formattedString, Url = url };
    }

    /// <summary>
    /// Bytes2s the readable file size.
    /// </summary>
    /// <returns>The readable file size.</returns>
    /// <param name="length">Length.</param>
    public static string Bytes2ReadableFileSize(float length)
    {
        var gb = length / 1024 / 1024 / 1024;
        // Thresholds are strict, so exactly 1 GB prints "1024MB". Anything under 1 MB falls to KB:
        // 512 bytes gives "0.5KB".
        if (gb > 1)
        {
            var result = gb.ToString("0.##");
            return result + "GB";
        }

        var mb = length / 1024 / 1024;
        if (mb > 1)
        {
            var result = mb.ToString("0.##");
            return result + "MB";
        }

        var kb = length / 1024;
        {
            var result = kb.ToString("0.##");
            return result + "KB";
        }
    }
}

public class FormatStringReslut
{
    public bool HasUrl { get; set; }
    public FormattedString Text { get; set; }
    public string Url { get; set; }
}
