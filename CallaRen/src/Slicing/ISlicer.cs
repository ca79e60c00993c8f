namespace CallaRen.Slicing
{
    /// <summary>
    /// A slicer turns a model at url into printer code with the given JSON settings.
    /// </summary>
    public interface ISlicer
    {
        void SliceNetFile(string url, string jsonSetting);
    }
}
