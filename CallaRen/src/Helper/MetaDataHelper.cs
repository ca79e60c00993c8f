/*
 * Reads the pixel size of an image or video with MetadataExtractor and returns it as displayed,
 * swapping width and height when the metadata records a quarter turn. Both overloads share the
 * same logic. The detected MIME type in the file-type directory chooses the path: images read
 * "Image Width", "Image Height" and "Orientation" tags, and videos read "Width", "Height" and
 * "Rotation". A read or parse failure is written to the console and ends in null, as do missing or
 * non-positive dimensions.
 */
using MetadataExtractor;
using MetadataExtractor.Formats.FileType;

namespace CallaRen.Helper;

public static class MetaDataHelper
{
    /// <summary>
    /// Opens the file only for the metadata read; the using block disposes the stream even when a
    /// return leaves it early.
    /// </summary>
    public static SizeData? GetImageSize(string filepath)
    {
        try
        {
            var width = -1;
            var height = -1;
            int rotation = 0;
            // Defaults to image, so a file without a file-type directory or MIME tag takes the
            // image path.
            bool isImage = true;
            using (var stream = File.OpenRead(filepath))
            {
                var directories = ImageMetadataReader.ReadMetadata(stream);
                var fileTypeDirectory = directories.OfType<FileTypeDirectory>().FirstOrDefault();
                if (fileTypeDirectory != null)
                {
                    foreach (var item in fileTypeDirectory.Tags)
                    {
                        if (item.Name == "Detected MIME Type")
                        {
                            // Any MIME type containing "video", such as "video/mp4", selects the
                            // video path; if there are several such tags, the last one decides.
                            if (item.Description.Contains("video")) isImage = false;
                            else isImage = true;
                        }
                    }
                }
                if (isImage)
                {
                    bool isRotated = false;
                    // Tags are scanned across all directories in order, so a later "Image Width"
                    // or "Image Height" overwrites an earlier one unless an Orientation tag has
                    // already ended the scan.
                    foreach (var directory in directories)
                    {
                        foreach (var tag in directory.Tags)
                        {
                            if (tag.Name == "Image Height")
                            {
                                // Descriptions may carry a unit: "1080 pixels" splits to "1080",
                                // while a bare "1080" is parsed directly. Any other text makes
                                // int.Parse throw, which leads to null through the catch.
                                if (tag.Description.Contains("pixels"))
                                    height = int.Parse(tag.Description.Split(' ')[0]);
                                else height = int.Parse(tag.Description);
                            }
                            else if (tag.Name == "Image Width")
                            {
                                if (tag.Description.Contains("pixels"))
                                    width = int.Parse(tag.Description.Split(' ')[0]);
                                else
                                    width = int.Parse(tag.Description);
                            }
                            else if (tag.Name == "Orientation")
                            {
                                // Only descriptions containing one of these two phrases set the
                                // flag; others, such as a 180-degree turn, keep the stored axes.
                                if (tag.Description.Contains("Rotate 90 CW") || tag.Description.Contains("Rotate 270 CW"))
                                {
                                    isRotated = true;
                                }

                                // Once both sizes are known, the Orientation tag ends the scan:
                                // for 4000 x 3000 with a "Rotate 90 CW" description, this returns
                                // 3000 wide and 4000 high. If Orientation comes before the sizes,
                                // the flag is kept and applied after the scan.
                                if (width > 0 && height > 0)
                                {
                                    if (isRotated)
                                        return new SizeData(height, width);
                                    return new SizeData(width, height);
                                }
                            }
                        }
                    }

                    // Reached when no Orientation tag followed both sizes; a width or height still
                    // at -1 falls through to null.
                    if (width > 0 && height > 0)
                    {
                        if (isRotated)
                            return new SizeData(height, width);
                        return new SizeData(width, height);
                    }
                }
                else
                {
                    foreach (var directory in directories)
                    {
                        foreach (var tag in directory.Tags)
                        {
                            if (tag.Name == "Height")
                            {
                                // Only positive values are kept, so a zero "Height" tag in one
                                // directory does not erase a real one found in another.
                                var h = int.Parse(tag.Description);
                                if (h > 0) height = h;
                            }
                            else if (tag.Name == "Width")
                            {
                                var w = int.Parse(tag.Description);
                                if (w > 0) width = w;
                            }
                            else if (tag.Name == "Rotation")
                            {
                                rotation = int.Parse(tag.Description);
                            }
                        }
                    }
                    if (width > 0 && height > 0)
                    {
                        // Rotation is compared in whole degrees: 90, -90 and 270 swap the axes,
                        // while 0, 180 or any other value keeps them. A 1920 x 1080 video with
                        // rotation 90 is reported as 1080 x 1920.
                        if (rotation == 90 || rotation == -90 || rotation == 270)
                            return new SizeData(height, width);
                        return new SizeData(width, height);
                    }
                }
            }
        }
        catch (Exception e)
        {
            // Errors are only printed, so callers cannot tell a read failure from a file without
            // dimensions.
            Console.WriteLine(e.Message);
        }

        return null;
    }

    /// <summary>
    /// Reads from the stream's current position and does not dispose it, so the caller keeps
    /// ownership; a null stream returns null without reading.
    /// </summary>
    public static SizeData? GetImageSize(Stream stream)
    {
        try
        {
            var width = -1;
            var height = -1;
            int rotation = 0;
            bool isImage = true;
            if (stream != null)
            {
                var directories = ImageMetadataReader.ReadMetadata(stream);
                var fileTypeDirectory = directories.OfType<FileTypeDirectory>().FirstOrDefault();
                if (fileTypeDirectory != null)
                {
                    foreach (var item in fileTypeDirectory.Tags)
                    {
                        if (item.Name == "Detected MIME Type")
                        {
                            if (item.Description.Contains("video")) isImage = false;
                            else isImage = true;
                        }
                    }
                }
                // As in the file variant, a quarter-turn Orientation swaps width and height.
                if (isImage)
                {
                    bool isRotated = false;
                    foreach (var directory in directories)
                    {
                        foreach (var tag in directory.Tags)
                        {
                            if (tag.Name == "Image Height")
                            {
                                if (tag.Description.Contains("pixels"))
                                    height = int.Parse(tag.Description.Split(' ')[0]);
                                else height = int.Parse(tag.Description);
                            }
                            else if (tag.Name == "Image Width")
                            {
                                if (tag.Description.Contains("pixels"))
                                    width = int.Parse(tag.Description.Split(' ')[0]);
                                else
                                    width = int.Parse(tag.Description);
                            }
                            else if (tag.Name == "Orientation")
                            {
                                if (tag.Description.Contains("Rotate 90 CW") || tag.Description.Contains("Rotate 270 CW"))
                                {
                                    isRotated = true;
                                }
                                if (width > 0 && height > 0)
                                {
                                    if (isRotated)
                                        return new SizeData(height, width);
                                    return new SizeData(width, height);
                                }
                            }
                        }
                    }
                    if (width > 0 && height > 0)
                    {
                        if (isRotated)
                            return new SizeData(height, width);
                        return new SizeData(width, height);
                    }
                }
                else
                {
                    foreach (var directory in directories)
                    {
                        foreach (var tag in directory.Tags)
                        {
                            if (tag.Name == "Height")
                            {
                                var h = int.Parse(tag.Description);
                                if (h > 0) height = h;
                            }
                            else if (tag.Name == "Width")
                            {
                                var w = int.Parse(tag.Description);
                                if (w > 0) width = w;
                            }
                            else if (tag.Name == "Rotation")
                            {
                                rotation = int.Parse(tag.Description);
                            }
                        }
                    }
                    if (width > 0 && height > 0)
                    {
                        if (rotation == 90 || rotation == -90 || rotation == 270)
                            return new SizeData(height, width);
                        return new SizeData(width, height);
                    }
                }
            }
        }
        catch (Exception e)
        {
            // As in the file overload, exceptions end here and the method returns null.
            Console.WriteLine(e.Message);
        }

        return null;
    }
}
