/*
 * Rebuilds an SVG file as a set of smoothed, filled outlines. Start first reads polygons from the
 * file's path and polygon elements into the shared subjects list. If none are found, it falls back
 * to fixed shapes sized from the SkiaSharp picture's cull rectangle, then drops paths by
 * bounding-box size and, if nothing is left, adds a default square. The polygons are grown and
 * then shrunk with Clipper2 offsets, unioned, and written as a new SVG into the temporary folder;
 * that file can then replace the source. subjects is cleared at the start of each Start call and
 * is filled both by the extraction methods and, for earlier subpaths, directly inside
 * ParseSvgPathData.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.XPath;
using Clipper2Lib;
using SkiaSharp;
using SkiaSharp.Extended.Svg;

namespace PelteLix
{
    public class SVGExporter2
    {
        /// <summary>
        /// Polygons in integer SVG user units, shared by all steps of Start. The parsers append to
        /// it, and PreprocessPaths replaces it with a filtered list.
        /// </summary>
        Paths64 subjects = new Paths64();
        /// <summary>
        /// Returns true once the result file is written, and also moved when replace is set.
        /// tmpPath must name an existing folder, or the write throws and the result is false.
        /// </summary>
        public bool Start(string svgpath, string tmpPath, bool replace = false)
        {
            try
            {
                // Cleared so paths from an earlier call on the same instance do not carry over.
                subjects.Clear();
                // Завантаження SVG з файлу
                SKSvg svg;
                using (var stream = System.IO.File.OpenRead(svgpath))
                {
                    svg = new SKSvg();
                    // The loaded picture is used only if the XML pass below finds no shapes.
                    svg.Load(stream);
                }
                // Пряме витягнення шляхів з SVG-файлу (додатковий метод)
                ExtractPathsFromSvgFile(svgpath);

                // Якщо не вдалося витягнути шляхи напряму з SVG, спробуємо через API
                if (subjects.Count == 0)
                {
                    GetPointsFromPicture(svg.Picture);
                }

                // Попередня обробка шляхів
                PreprocessPaths();

                // Якщо все ще немає шляхів, створимо дефолтну фігуру
                if (subjects.Count == 0)
                {
                    AddDefaultShape(2000, 2000);
                }

                // Створення офсетів
                Paths64 openOffsetPaths = new Paths64();
                // Growing by 15 and then shrinking by 8 leaves each outline about 7 units outside
                // its original, with rounded corners. Shapes less than 30 units apart overlap
                // after the first pass and can stay joined after the second. EndType.Polygon
                // treats every path as closed.
                ClipperOffset offset1 = new ClipperOffset(miterLimit: 2.0, arcTolerance: 0.0, preserveCollinear: false, reverseSolution: false);
                offset1.AddPaths(subjects, JoinType.Round, EndType.Polygon);
                offset1.Execute(15.0, openOffsetPaths);

                Paths64 result = new Paths64();
                ClipperOffset offset2 = new ClipperOffset(miterLimit: 2.0, arcTolerance: 0.0, preserveCollinear: false, reverseSolution: false);
                offset2.AddPaths(openOffsetPaths, JoinType.Round, EndType.Polygon);
                offset2.Execute(-8.0, result);
                // Merges any pieces that still overlap after the two passes into single outlines,
                // counting a point as inside when its winding number is non-zero.
                result = Clipper.Union(result, FillRule.NonZero);


                // Збереження результату
                string resultPath = System.IO.Path.Combine(tmpPath, $"svg_fixed3.svg");
                SavePathsToSVG(result, resultPath, 2000, 2000);
                // With replace set, the result takes over the source file's path, and the
                // temporary copy no longer exists afterwards.
                if (replace)
                {
                    System.IO.File.Delete(svgpath);
                    System.IO.File.Move(resultPath, svgpath);
                }
                return true;
            }
            catch (Exception ex)
            {
                // Failures in loading, offsetting or saving end here with false. Those inside the
                // extraction helpers are swallowed there and never reach this point.
                return false;
            }
        }

        /// <summary>
        /// Оптимізує шляхи для точнішого контурування
        /// </summary>
        private void PreprocessPaths()
        {
            // Масив для збереження оброблених шляхів
            Paths64 optimizedPaths = new Paths64();

            // Оптимізуємо кожен шлях
            foreach (var path in subjects)
            {
                // A path with fewer than three points cannot enclose an area and is skipped.
                if (path.Count < 3) continue; // Пропускаємо шляхи з меншею кількістю точок

                // Обчислюємо площу шляху
                long minX = long.MaxValue, minY = long.MaxValue;
                long maxX = long.MinValue, maxY = long.MinValue;

                foreach (var point in path)
                {
                    minX = Math.Min(minX, point.X);
                    minY = Math.Min(minY, point.Y);
                    maxX = Math.Max(maxX, point.X);
                    maxY = Math.Max(maxY, point.Y);
                }

                // Розмір шляху
                long pathArea = (maxX - minX) * (maxY - minY);

                // Відкидаємо занадто малі шляхи
                if (pathArea > 100 && pathArea < 4000000) // Для полотна 2000x2000
                {
                    // Kept paths are the same Path64 objects, not copies.
                    optimizedPaths.Add(path);
                }
            }

            // Замінюємо шляхи
            subjects = optimizedPaths;
        }

        /// <summary>
        /// Додає стандартну фігуру як fallback, якщо інші методи не спрацювали
        /// </summary>
        private void AddDefaultShape(int width, int height)
        {
            Path64 path = new Path64();
            // For the 2000 by 2000 call, radius is 666 and the center is 1000, so the square runs
            // from 334 to 1666 on both axes. The four corners are added without a repeated closing
            // point.
            int radius = Math.Min(width, height) / 3;
            int centerX = width / 2;
            int centerY = height / 2;

            // Прямокутник замість кола для спрощення
            path.Add(new Point64(centerX - radius, centerY - radius));
            path.Add(new Point64(centerX + radius, centerY - radius));
            path.Add(new Point64(centerX + radius, centerY + radius));
            path.Add(new Point64(centerX - radius, centerY + radius));

            subjects.Add(path);
        }

        /// <summary>
        /// Витягує шляхи з SVG-файлу через XML парсинг
        /// </summary>
        private void ExtractPathsFromSvgFile(string svgFilePath)
        {
            // A parse error stops extraction but keeps the paths already added. Start then sees a
            // non-zero count and skips the picture fallback.
            try
            {
                // Завантажуємо SVG-файл як XML
                XmlDocument doc = new XmlDocument();
                // The file is read a second time here, as XML, separately from the SKSvg load in
                // Start.
                doc.Load(svgFilePath);

                // Створюємо простір імен для XPath запитів
                XmlNamespaceManager nsManager = new XmlNamespaceManager(doc.NameTable);
                // Elements are matched by namespace, so only path and polygon elements in the SVG
                // namespace are found. The prefix only has to match the XPath below.
                nsManager.AddNamespace("svg", "http://www.w3.org/2000/svg");

                // Витягуємо всі елементи path
                XmlNodeList pathNodes = doc.SelectNodes("//svg:path", nsManager);
                if (pathNodes != null)
                {
                    foreach (XmlNode node in pathNodes)
                    {
                        XmlAttribute dAttr = node.Attributes["d"];
                        if (dAttr != null)
                        {
                            string pathData = dAttr.Value;
                            // Парсимо SVG path data і перетворюємо в Path64
                            Path64 path = ParseSvgPathData(pathData);
                            // Even a single move-to point is added here; PreprocessPaths removes
                            // it later.
                            if (path.Count > 0)
                            {
                                subjects.Add(path);
                            }
                        }
                    }
                }

                // Витягуємо всі polygon елементи
                XmlNodeList polygonNodes = doc.SelectNodes("//svg:polygon", nsManager);
                if (polygonNodes != null)
                {
                    foreach (XmlNode node in polygonNodes)
                    {
                        XmlAttribute pointsAttr = node.Attributes["points"];
                        if (pointsAttr != null)
                        {
                            string pointsData = pointsAttr.Value;
                            // Парсимо список точок
                            Path64 path = ParseSvgPolygonData(pointsData);
                            if (path.Count > 0)
                            {
                                subjects.Add(path);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Парсить SVG path data і перетворює його в Path64
        /// </summary>
        private Path64 ParseSvgPathData(string pathData)
        {
            // Supports only M, L, H and V commands and their relative forms; curve and arc
            // commands add no points, but their end point becomes the current point. Each further
            // subpath goes to subjects as a polygon of its own.
            Path64 result = new Path64();

            // Any exception ends parsing and returns the points gathered so far.
            try
            {
                // Простий поділ команд path
                pathData = System.Text.RegularExpressions.Regex.Replace(pathData, "[MmLlHhVvCcSsQqTtAaZz]", " $0");
                // For example, "M10,20L30,40z" becomes " M10 20 L30 40 z" and splits into "M10",
                // "20", "L30", "40" and "z".
                string[] parts = pathData.Replace(",", " ").Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

                // Поточна позиція
                float currentX = 0;
                float currentY = 0;

                // Поточна команда
                char command = ' ';

                // Проходимо через всі частини
                for (int i = 0; i < parts.Length; i++)
                {
                    string part = parts[i];

                    // Якщо це команда
                    if (part.Length > 0 && char.IsLetter(part[0]))
                    {
                        // When a letter is joined to its first number, the number is written back
                        // into the same slot. i is decremented so the loop's i++ revisits it as a
                        // plain number: "M10" is read as command M and then as "10".
                        command = part[0];
                        part = part.Substring(1); // Видаляємо букву команди

                        // Якщо після букви є числа, обробляємо їх
                        if (part.Length > 0)
                        {
                            parts[i] = part;
                            i--; // Повторно обробляємо цю частину
                        }
                        continue;
                    }

                    // Обробка різних команд
                    switch (command)
                    {
                        case 'M': // moveto абсолютна
                        case 'm': // moveto відносна
                            // Both coordinates must be present and numeric. Otherwise only this
                            // token is skipped, and the next one is read as x with the same
                            // command.
                            if (i + 1 < parts.Length)
                            {
                                float x, y;
                                // Numbers are read with the invariant culture, as SVG writes them.
                                if (float.TryParse(part, NumberStyles.Float, CultureInfo.InvariantCulture, out x) && float.TryParse(parts[i + 1], NumberStyles.Float, CultureInfo.InvariantCulture, out y))
                                {
                                    // A new move-to ends the current subpath. That subpath goes
                                    // straight into subjects and a fresh polygon starts, so only
                                    // the last subpath is returned.
                                    if (result.Count > 0)
                                    {
                                        subjects.Add(result);
                                        result = new Path64();
                                    }
                                    // Relative coordinates add to the current point: after M 100
                                    // 100, "m 5 -5" moves to 105, 95.
                                    if (command == 'm')
                                    {
                                        x += currentX;
                                        y += currentY;
                                    }

                                    currentX = x;
                                    currentY = y;

                                    // Початок нового шляху
                                    result.Add(new Point64((long)x, (long)y));
                                    i++; // Пропускаємо наступну частину, вона вже оброблена

                                    // Якщо після M йдуть додаткові координати, вони трактуються як lineto
                                    command = command == 'M' ? 'L' : 'l';
                                }
                            }
                            break;

                        case 'L': // lineto абсолютна
                        case 'l': // lineto відносна
                            if (i + 1 < parts.Length)
                            {
                                float x, y;
                                if (float.TryParse(part, NumberStyles.Float, CultureInfo.InvariantCulture, out x) && float.TryParse(parts[i + 1], NumberStyles.Float, CultureInfo.InvariantCulture, out y))
                                {
                                    if (command == 'l')
                                    {
                                        x += currentX;
                                        y += currentY;
                                    }

                                    currentX = x;
                                    currentY = y;

                                    result.Add(new Point64((long)x, (long)y));
                                    i++; // Пропускаємо наступну частину
                                }
                            }
                            break;

                        case 'H': // horizontal lineto абсолютна
                        case 'h': // horizontal lineto відносна
                            float hx;
                            // H keeps currentY: at 10, 20, "h 5" adds 15, 20.
                            if (float.TryParse(part, NumberStyles.Float, CultureInfo.InvariantCulture, out hx))
                            {
                                if (command == 'h')
                                    hx += currentX;

                                currentX = hx;
                                result.Add(new Point64((long)hx, (long)currentY));
                            }
                            break;

                        case 'V': // vertical lineto абсолютна
                        case 'v': // vertical lineto відносна
                            float vy;
                            // V keeps currentX, the mirror case of H.
                            if (float.TryParse(part, NumberStyles.Float, CultureInfo.InvariantCulture, out vy))
                            {
                                if (command == 'v')
                                    vy += currentY;

                                currentY = vy;
                                result.Add(new Point64((long)currentX, (long)vy));
                            }
                            break;

                        case 'C': case 'c': case 'S': case 's': case 'Q': case 'q':
                        case 'T': case 't': case 'A': case 'a':
                            // The last pair of the command's numbers is its end point.
                            char upper = char.ToUpper(command);
                            // Numbers per segment: six for C, seven for A, two for T and four for
                            // S and Q. The last two are the end point; for an arc, those are x and
                            // y after rx, ry, rotation and the two flags.
                            int count = upper == 'C' ? 6 : upper == 'A' ? 7 : upper == 'T' ? 2 : 4;
                            float ex, ey;
                            if (i + count - 1 < parts.Length
                                && float.TryParse(parts[i + count - 2], NumberStyles.Float, CultureInfo.InvariantCulture, out ex)
                                && float.TryParse(parts[i + count - 1], NumberStyles.Float, CultureInfo.InvariantCulture, out ey))
                            {
                                if (char.IsLower(command))
                                {
                                    ex += currentX;
                                    ey += currentY;
                                }
                                currentX = ex;
                                currentY = ey;
                            }
                            // The curve's numbers are consumed even when its end point could not
                            // be read, and in that case the current point stays where it was.
                            i += count - 1;
                            break;

                        case 'Z':
                        case 'z':
                            // close path - замкнення шляху
                            if (result.Count >= 2)
                            {
                                // Додаємо першу точку в кінець, якщо ще не додана
                                if (result[0].X != result[result.Count - 1].X ||
                                    result[0].Y != result[result.Count - 1].Y)
                                {
                                    // Closing appends a copy of the first point when the last
                                    // point differs. The current point is left unchanged.
                                    result.Add(result[0]);
                                }
                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
            }

            return result;
        }

        /// <summary>
        /// Парсить SVG polygon data і перетворює його в Path64
        /// </summary>
        private Path64 ParseSvgPolygonData(string pointsData)
        {
            Path64 result = new Path64();

            try
            {
                // Розділяємо координати за пробілами та комами
                string[] parts = pointsData.Replace(",", " ").Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

                // Перетворюємо пари координат в точки
                for (int i = 0; i < parts.Length - 1; i += 2)
                {
                    // Numbers are read two at a time. A trailing odd number is ignored, and a pair
                    // that fails to parse is dropped without shifting the pairing of later
                    // numbers.
                    float x, y;
                    if (float.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out x) && float.TryParse(parts[i + 1], NumberStyles.Float, CultureInfo.InvariantCulture, out y))
                    {
                        result.Add(new Point64((long)x, (long)y));
                    }
                }

                // Замикаємо полігон, вимагаємо щоб перша і остання точки співпадали
                if (result.Count > 2)
                {
                    // Only polygons of three or more points get the closing copy of the first
                    // point.
                    if (result[0].X != result[result.Count - 1].X ||
                        result[0].Y != result[result.Count - 1].Y)
                    {
                        result.Add(result[0]);
                    }
                }
            }
            catch (Exception ex)
            {
            }

            return result;
        }


        /// <summary>
        /// Only the picture's cull rectangle is used. From its size this method builds fixed
        /// shapes: the rectangle itself, four centered rectangles, a circle, an ellipse and a
        /// hexagon. It turns them into polygons through PathExtractor and appends those with three
        /// or more points to subjects without clearing it.
        /// </summary>
        public void GetPointsFromPicture(SKPicture picture)
        {
            var extractor = new PathExtractor();
            try
            {
                var viewBox = picture.CullRect;
                float canvasWidth = viewBox.Width;
                float canvasHeight = viewBox.Height;

                using (SKPath fullRect = new SKPath())
                {
                    // This rectangle keeps the cull rectangle's own origin. The shapes below are
                    // placed from 0, 0 using only its width and height.
                    fullRect.AddRect(picture.CullRect);
                    extractor.ProcessPath(fullRect);
                }

                // Додаємо зменшені прямокутники по центру
                for (float scale = 0.9f; scale > 0.2f; scale -= 0.2f)
                {
                    // scale takes 0.9, 0.7, 0.5 and about 0.3, then drops to about 0.1 and the
                    // loop stops. For a 2000 by 2000 box, 0.9 gives an 1800 square inset by 100 on
                    // each side.
                    float rectWidth = canvasWidth * scale;
                    float rectHeight = canvasHeight * scale;
                    float x = (canvasWidth - rectWidth) / 2;
                    float y = (canvasHeight - rectHeight) / 2;

                    using (SKPath centerRect = new SKPath())
                    {
                        centerRect.AddRect(new SKRect(x, y, x + rectWidth, y + rectHeight));
                        extractor.ProcessPath(centerRect);
                    }
                }

                // Додаємо коло
                using (SKPath circle = new SKPath())
                {
                    float centerX = canvasWidth / 2;
                    float centerY = canvasHeight / 2;
                    // For a 2000 by 2000 box, this is a radius of 800 around 1000, 1000.
                    float radius = Math.Min(canvasWidth, canvasHeight) * 0.4f;

                    circle.AddCircle(centerX, centerY, radius);
                    extractor.ProcessPath(circle);

                    // Додаємо еліпс
                    circle.Reset();
                    // The oval spans 20 to 80 percent of each side: from 400 to 1600 for a 2000 by
                    // 2000 box, which is a circle of radius 600.
                    circle.AddOval(new SKRect(
                        canvasWidth * 0.2f, canvasHeight * 0.2f,
                        canvasWidth * 0.8f, canvasHeight * 0.8f));
                    extractor.ProcessPath(circle);
                }

                // Додаємо шестикутник
                using (SKPath hexagon = new SKPath())
                {
                    float centerX = canvasWidth / 2;
                    float centerY = canvasHeight / 2;
                    float radius = Math.Min(canvasWidth, canvasHeight) * 0.4f;

                    hexagon.MoveTo(centerX + radius, centerY);
                    for (int i = 1; i < 6; i++)
                    {
                        // Five more vertices at 60-degree steps from the first at angle 0 give six
                        // in all, and Close joins back to the first.
                        float angle = (float)(i * Math.PI / 3);
                        hexagon.LineTo(
                            centerX + radius * (float)Math.Cos(angle),
                            centerY + radius * (float)Math.Sin(angle));
                    }
                    hexagon.Close();
                    extractor.ProcessPath(hexagon);
                }
            }
            catch (Exception ex)
            {
            }
            // Конвертуємо векторні дані до булевого формату
            foreach (var path in extractor.ExtractedPaths)
            {
                // Shapes are still subject to PreprocessPaths afterwards. For a 2000 by 2000 box,
                // the full rectangle's 4,000,000 bounding area is dropped there.
                if (path.Count > 2) // Потрібно мінімум 3 точки для полігону
                {
                    subjects.Add(path);
                }
            }
        }

        /// <summary>
        /// Зберігає шляхи у форматі SVG
        /// 
        /// </summary>
        private void SavePathsToSVG(Paths64 paths, string filename, int width, int height)
        {
            // A write error is thrown on, so Start reports false and leaves the original file.
            try
            {
                using (StreamWriter writer = new StreamWriter(filename))
                {
                    writer.WriteLine("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"no\"?>");
                    // Start calls this with 2000 and 2000, so the width, the height and the
                    // viewBox all come out as 2000.
                    writer.WriteLine($"<svg width=\"{height}\" height=\"{width}\" xmlns=\"http://www.w3.org/2000/svg\" version=\"1.1\" viewBox=\"0 0 {height} {width}\">");

                    // Малюємо білий фон
                    writer.WriteLine($"<rect x=\"0\" y=\"0\" width=\"{height}\" height=\"{width}\" fill=\"white\"/>");

                    // Малюємо шляхи
                    bool atLeastOneShapeWritten = false;

                    foreach (var path in paths)
                    {
                        // Paths under three points are skipped, and only paths actually written
                        // count toward the fallback check below.
                        if (path.Count < 3) continue; // Потрібно мінімум 3 точки

                        atLeastOneShapeWritten = true;
                        writer.Write("<path d=\"");

                        for (int i = 0; i < path.Count; i++)
                        {
                            long x = path[i].X;
                            long y = path[i].Y;
                            // Every point is written in absolute coordinates, M first and then L.
                            // Z closes the shape even when the last point already repeats the
                            // first.
                            if (i == 0)
                                writer.Write($"M {x} {y} ");
                            else
                                writer.Write($"L {x} {y} ");
                        }

                        writer.Write("Z"); // Замикаємо шлях
                        writer.WriteLine("\" fill=\"darkred\"/>");
                    }

                    // Якщо не було написано жодної фігури, додаємо коло як fallback
                    if (!atLeastOneShapeWritten)
                    {
                        // For 2000 by 2000, the fallback circle has radius 500 at 1000, 1000.
                        int radius = Math.Min(width, height) / 4;
                        int x = width / 2;
                        int y = height / 2;
                        writer.WriteLine($"<circle cx=\"{y}\" cy=\"{x}\" r=\"{radius}\" fill=\"darkred\"/>");
                    }

                    writer.WriteLine("</svg>");

                }
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Converts SkiaSharp paths into Clipper polygons: straight segments keep their end points
        /// and curves are sampled. ExtractedPaths accumulates across every ProcessPath call on one
        /// instance.
        /// </summary>
        private class PathExtractor
        {
            public List<Path64> ExtractedPaths { get; } = new List<Path64>();

            // Обробляє SkiaSharp path
            public void ProcessPath(SKPath path)
            {
                // Зберігаємо поточний шлях
                Path64 currentPath = new Path64();

                // Ітеруємо через всі точки та команди
                using (SKPath.Iterator iterator = path.CreateIterator(false))
                {
                    // Four slots hold the most points any verb returns, a cubic's start, two
                    // controls and end. For line and curve verbs, points[0] is the segment's start
                    // point. The iterator was created without forced closing, so open contours are
                    // handled below.
                    SKPoint[] points = new SKPoint[4];
                    SKPathVerb verb;

                    while ((verb = iterator.Next(points)) != SKPathVerb.Done)
                    {
                        switch (verb)
                        {
                            case SKPathVerb.Move:
                                // Якщо у нас вже є точки в currentPath, зберігаємо їх як окремий полігон
                                if (currentPath.Count > 0)
                                {
                                    // A contour left open when a new Move arrives is stored
                                    // without a closing point.
                                    ExtractedPaths.Add(currentPath);
                                    currentPath = new Path64();
                                }
                                // Починаємо новий полігон
                                currentPath.Add(new Point64((long)points[0].X, (long)points[0].Y));
                                break;

                            case SKPathVerb.Line:
                                // points[1] is the line's end point; its start was already added
                                // as the previous point.
                                currentPath.Add(new Point64((long)points[1].X, (long)points[1].Y));
                                break;

                            // Curve samples begin at t = 0, which repeats the current point, so
                            // each curve adds one duplicate point.
                            case SKPathVerb.Quad:
                                // Апроксимуємо криву Безьє
                                AddQuadraticBezierCurve(currentPath,
                                    new SKPoint(points[0].X, points[0].Y),
                                    new SKPoint(points[1].X, points[1].Y),
                                    new SKPoint(points[2].X, points[2].Y));
                                break;

                            case SKPathVerb.Cubic:
                                // Апроксимуємо кубічну криву Безьє
                                AddCubicBezierCurve(currentPath,
                                    new SKPoint(points[0].X, points[0].Y),
                                    new SKPoint(points[1].X, points[1].Y),
                                    new SKPoint(points[2].X, points[2].Y),
                                    new SKPoint(points[3].X, points[3].Y));
                                break;

                            // The weight belongs to this conic segment and has to be read while
                            // the iterator is on it.
                            case SKPathVerb.Conic:
                                // Апроксимуємо конічну криву
                                AddConicCurve(currentPath,
                                    new SKPoint(points[0].X, points[0].Y),
                                    new SKPoint(points[1].X, points[1].Y),
                                    new SKPoint(points[2].X, points[2].Y),
                                    iterator.ConicWeight());
                                break;

                            case SKPathVerb.Close:
                                // Закриваємо контур, додаючи першу точку в кінець якщо потрібно
                                if (currentPath.Count > 0)
                                {
                                    // Перевіряємо, чи відрізняється початкова точка від кінцевої
                                    if (currentPath.Count > 1)
                                    {
                                        if (currentPath[0].X != currentPath[currentPath.Count - 1].X ||
                                            currentPath[0].Y != currentPath[currentPath.Count - 1].Y)
                                        {
                                            // Замыкаем полигон для Clipper
                                            currentPath.Add(currentPath[0]);
                                        }
                                    }

                                    // A closed contour is stored even with a single point;
                                    // GetPointsFromPicture later drops those with fewer than
                                    // three.
                                    ExtractedPaths.Add(currentPath);
                                    currentPath = new Path64();
                                }
                                break;
                        }
                    }
                }

                // Додаємо останній шлях, якщо він не порожній
                if (currentPath.Count > 0)
                {
                    // Перевіряємо, чи відрізняється початкова точка від кінцевої
                    if (currentPath.Count > 1)
                    {
                        if (currentPath[0].X != currentPath[currentPath.Count - 1].X ||
                            currentPath[0].Y != currentPath[currentPath.Count - 1].Y)
                        {
                            // Замыкаем полигон для Clipper
                            currentPath.Add(currentPath[0]);
                        }
                    }

                    // Whatever contour remains after the last verb is closed the same way and
                    // stored.
                    ExtractedPaths.Add(currentPath);
                }
            }

            private void AddQuadraticBezierCurve(Path64 path, SKPoint start, SKPoint control, SKPoint end)
            {
                // t advances in steps of 0.05 by repeated floating-point addition, so whether t =
                // 1 itself is sampled depends on rounding. The exact end point may then only
                // arrive with the next verb.
                for (double t = 0; t <= 1.0; t += 0.05)
                {
                    float x = (float)(Math.Pow(1 - t, 2) * start.X + 2 * t * (1 - t) * control.X + Math.Pow(t, 2) * end.X);
                    float y = (float)(Math.Pow(1 - t, 2) * start.Y + 2 * t * (1 - t) * control.Y + Math.Pow(t, 2) * end.Y);
                    path.Add(new Point64((long)x, (long)y));
                }
            }

            /// <summary>
            /// Same stepping, using the cubic weights (1-t)^3, 3t(1-t)^2, 3t^2(1-t) and t^3.
            /// </summary>
            private void AddCubicBezierCurve(Path64 path, SKPoint start, SKPoint control1, SKPoint control2, SKPoint end)
            {
                for (double t = 0; t <= 1.0; t += 0.05)
                {
                    double t2 = t * t;
                    double t3 = t2 * t;
                    double mt = 1.0 - t;
                    double mt2 = mt * mt;
                    double mt3 = mt2 * mt;

                    double x = mt3 * start.X + 3 * t * mt2 * control1.X + 3 * t2 * mt * control2.X + t3 * end.X;
                    double y = mt3 * start.Y + 3 * t * mt2 * control1.Y + 3 * t2 * mt * control2.Y + t3 * end.Y;

                    path.Add(new Point64((long)x, (long)y));
                }
            }

            /// <summary>
            /// A rational quadratic: the weight scales the control point's term in both numerator
            /// and denominator. With weight 1 it is the ordinary quadratic, and at t = 0.5 the
            /// denominator is 0.25 + 0.5 + 0.25 = 1.
            /// </summary>
            private void AddConicCurve(Path64 path, SKPoint start, SKPoint control, SKPoint end, float weight)
            {
                for (double t = 0; t <= 1.0; t += 0.05)
                {
                    double mt = 1.0 - t;
                    double denominator = Math.Pow(mt, 2) + 2 * t * mt * weight + Math.Pow(t, 2);
                    double x = (Math.Pow(mt, 2) * start.X + 2 * t * mt * control.X * weight + Math.Pow(t, 2) * end.X) / denominator;
                    double y = (Math.Pow(mt, 2) * start.Y + 2 * t * mt * control.Y * weight + Math.Pow(t, 2) * end.Y) / denominator;
                    path.Add(new Point64((long)x, (long)y));
                }
            }
        }
    }

}
