// Stands in for BitmapToVector.SkiaSharp's PotraceSkiaSharp (package not served): a small tracer
// that turns the dark regions of a bitmap into closed, filled SKPaths in bitmap pixels. Pixels
// darker than mid-grey over white are dark; each 4-connected dark region gives one path made of
// its pixel-edge outline and the outlines of its holes, outline clockwise and holes the other way,
// so both fill rules leave the holes empty. Only the corners of the outlines are kept.
namespace BitmapToVector.SkiaSharp;

using global::SkiaSharp;

public static class PotraceSkiaSharp
{
    public static IEnumerable<SKPath> Trace(PotraceParam param, SKBitmap bitmap)
    {
        int w = bitmap.Width, h = bitmap.Height;
        var pixels = bitmap.Pixels;
        var dark = new bool[w * h];
        for (int i = 0; i < dark.Length; i++)
        {
            var c = pixels[i];
            var luma = 0.299 * c.Red + 0.587 * c.Green + 0.114 * c.Blue;
            dark[i] = (luma * c.Alpha + 255.0 * (255 - c.Alpha)) / 255.0 < 128;
        }

        var label = new int[w * h];
        var stack = new Stack<int>();
        int regions = 0;
        for (int start = 0; start < dark.Length; start++)
        {
            if (!dark[start] || label[start] != 0)
                continue;
            label[start] = ++regions;
            stack.Push(start);
            // Directed pixel edges with the region on their right (y down), keyed by start vertex.
            var edges = new Dictionary<int, List<int>>();
            void Edge(int x0, int y0, int x1, int y1)
            {
                int from = y0 * (w + 1) + x0;
                if (!edges.TryGetValue(from, out var list))
                    edges[from] = list = new List<int>(1);
                list.Add(y1 * (w + 1) + x1);
            }
            while (stack.Count > 0)
            {
                int p = stack.Pop(), x = p % w, y = p / w;
                if (!Visit(x, y - 1)) Edge(x, y, x + 1, y);
                if (!Visit(x + 1, y)) Edge(x + 1, y, x + 1, y + 1);
                if (!Visit(x, y + 1)) Edge(x + 1, y + 1, x, y + 1);
                if (!Visit(x - 1, y)) Edge(x, y + 1, x, y);
            }
            yield return Outline(edges, w + 1);
        }

        // True when (x, y) is dark, so no edge lies between it and its neighbour; queues it.
        bool Visit(int x, int y)
        {
            if (x < 0 || y < 0 || x >= w || y >= h || !dark[y * w + x])
                return false;
            int i = y * w + x;
            if (label[i] == 0)
            {
                label[i] = regions;
                stack.Push(i);
            }
            return true;
        }
    }

    // Joins the edges into closed loops; where two diagonal pixels meet, the loop turns round the
    // pixel it is on, which keeps diagonal neighbours apart.
    private static SKPath Outline(Dictionary<int, List<int>> edges, int stride)
    {
        var path = new SKPath();
        var corners = new List<SKPoint>();
        foreach (var first in edges.Keys.ToList())
        {
            while (edges.TryGetValue(first, out var open) && open.Count > 0)
            {
                corners.Clear();
                int at = Take(edges, first, 0, stride), firstStep = at - first, step = firstStep;
                while (at != first)
                {
                    int next = Take(edges, at, step, stride);
                    if (next - at != step)
                        corners.Add(new SKPoint(at % stride, at / stride));
                    step = next - at;
                    at = next;
                }
                if (firstStep != step)
                    corners.Add(new SKPoint(first % stride, first / stride));
                path.AddPoly(corners.ToArray(), true);
            }
        }
        return path;
    }

    // Removes and returns an edge leaving vertex, preferring the right turn from step.
    private static int Take(Dictionary<int, List<int>> edges, int vertex, int step, int stride)
    {
        var list = edges[vertex];
        int pick = 0;
        if (list.Count > 1)
        {
            // Turning right in y-down coordinates: +x to +y, +y to -x, -x to -y, -y to +x.
            int right = step == 1 ? stride : step == stride ? -1 : step == -1 ? -stride : 1;
            pick = Math.Max(0, list.IndexOf(vertex + right));
        }
        int to = list[pick];
        list.RemoveAt(pick);
        if (list.Count == 0)
            edges.Remove(vertex);
        return to;
    }
}
