/*
 * Stages of the chat connection, from Disconnected through Connecting to Connected or Failed.
 */
namespace CallaRen.Models
{
    public enum ChatServerState
    {
        Disconnected,
        Connecting,
        Connected,
        Failed
    }
}
