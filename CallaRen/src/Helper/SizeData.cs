namespace CallaRen.Helper
{
    /// <summary>
    /// Width and height of an image or video, as displayed.
    /// </summary>
    public class SizeData
    {
        public int Width { get; set; }
        public int Height { get; set; }
        public SizeData(int width, int height)
        {
            Width = width;
            Height = height;
        }
    }
}
