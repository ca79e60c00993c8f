/*
 * Implements ISlicer with a SliceNetFile that returns at once without using its url or settings
 * arguments.
 */
namespace CallaRen.Slicing
{
    public class CloudSlicer: ISlicer
    {
        public CloudSlicer()
        {

        }
        public void SliceNetFile(string url, string jsonSetting)
        {
            return;
        }
    }
}
