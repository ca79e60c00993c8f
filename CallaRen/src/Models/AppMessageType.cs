/*
 * The kind of a chat message: text, or the kind of attached file.
 */
namespace CallaRen.Models
{
    public enum AppMessageType
    {
        Text,
        Image,
        Video,
        File
    }
}
