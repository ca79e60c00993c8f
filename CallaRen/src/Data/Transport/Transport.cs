/*
 * Turns messages from the chat client into ChatLocalMessage items for display, using a shared
 * timestamp formatter. ChatMsgToLocalData converts only message types 0 and 1, while
 * MsgObjectToLocalData takes any MessageObject. Both fill the same fields and classify by content:
 * text when Content is non-empty, otherwise by the prefix of the first attachment's FileType. A
 * null result means the message was skipped, because of its type, a missing or unknown attachment,
 * or any exception such as a null Sender. Each item gets the same fixed inbox identifier from the
 * class constant.
 */
using CallaRen.Data.Entities;
using CallaRen.Models;
using System;
using System.Collections.Generic;
using WCloud.Client.Chat.Models;

namespace CallaRen.Data.Transport
{
    public class Transport
    {
        /// <summary>
        /// Stamped on every converted message, whatever inbox the source message came from.
        /// </summary>
        private const string ChatInboxIdentifier = "YOUR_CHAT_INBOX_IDENTIFIER";

        /// <summary>
        /// Only message types 0 and 1 can produce an item; every other type returns null.
        /// </summary>
        public static ChatLocalMessage? ChatMsgToLocalData(ChatMessage msg)
        {
            try
            {
                if (msg.MessageType == 0 || msg.MessageType == 1)
                {
                    // AvatarUrl is used when present, and Thumbnail only when AvatarUrl is null or
                    // empty. A null Sender throws here, and the catch returns null.
                    string senderAvatar = msg.Sender.AvatarUrl;
                    if (String.IsNullOrEmpty(senderAvatar))
                        senderAvatar = msg.Sender.Thumbnail;

                    ChatLocalMessage localmsg = new ChatLocalMessage()
                    {
                        Id = msg.Id,
                        Text = msg.Content,
                        InboxIdentifier = ChatInboxIdentifier,
                        CreatedAt = msg.CreatedAt,
                        Time = ConvertTimestampToDateString(msg.CreatedAt),
                        ConversationId = msg.ConversationId,
                        ContentType = msg.ContentType,
                        SenderImage = senderAvatar,
                        SenderName = msg.Sender.Name,
                        SenderIsCustomer = msg.Sender.IsCustomer()
                    };

                    // Text takes priority even when attachments exist; only an empty or null
                    // Content falls through to attachment handling.
                    if (!string.IsNullOrEmpty(localmsg.Text))
                    {
                        localmsg.MessageType = AppMessageType.Text;
                    }
                    else
                    {

                        if (msg.Attachments != null)
                        {
                            List<ChatAttachment> chatAttachments = msg.Attachments;
                            if (chatAttachments.Count > 0)
                            {
                                // Only the first attachment is turned into the item; any others
                                // are not represented.
                                var attachment = chatAttachments[0];
                                localmsg.DonwloadUrl = attachment.DataUrl;
                                localmsg.FileSize = attachment.FileSize;

                                // The display text is the URL's last path segment,
                                // percent-decoded, so a URL ending in my%20photo.jpg shows "my
                                // photo.jpg".
                                var fileNameWithExtension = Path.GetFileName(attachment.DataUrl);
                                var fileName = Uri.UnescapeDataString(fileNameWithExtension);
                                localmsg.Text = fileName;

                                // FileType is matched by prefix, so any value starting with
                                // "image" counts as an image, and a null FileType throws into the
                                // catch. Video and file items get fixed local icon names instead
                                // of a server thumbnail.
                                if (attachment.FileType.StartsWith("image"))
                                {
                                    localmsg.MessageType = AppMessageType.Image;
                                    localmsg.Thumbnail = attachment.ThumbUrl;
                                }
                                else if (attachment.FileType.StartsWith("video"))
                                {
                                    localmsg.MessageType = AppMessageType.Video;
                                    localmsg.Thumbnail = "video.png";
                                }
                                else if (attachment.FileType.StartsWith("file"))
                                {
                                    localmsg.MessageType = AppMessageType.File;
                                    localmsg.Thumbnail = "file.png";
                                }
                                else
                                {
                                    // An unrecognized type drops the whole message, even though
                                    // download URL, size and text were already set.
                                    return null;
                                }
                            }
                            else
                            {
                                // An empty attachment list with empty Content leaves nothing to
                                // show.
                                return null;
                            }
                        }
                        else
                        {
                            return null;
                        }
                    }

                    return localmsg;
                }
                else if (msg.MessageType == 3)
                {
                    ChatLocalMessage localmsg = new ChatLocalMessage()
                    {
                        Id = msg.Id,
                        Text = msg.Content,
                        InboxIdentifier = ChatInboxIdentifier,
                        CreatedAt = msg.CreatedAt,
                        Time = ConvertTimestampToDateString(msg.CreatedAt),
                        ConversationId = msg.ConversationId,
                        ContentType = msg.ContentType,
                        SenderImage = "NONE",
                        SenderName = "System",
                        SenderIsCustomer = false
                    };

                    return null;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Same mapping and classification as the type 0 and 1 branch above, but with no
        /// MessageType check.
        /// </summary>
        public static ChatLocalMessage? MsgObjectToLocalData(MessageObject msg)
        {
            try
            {
                // Same avatar fallback; a null Sender ends in the catch and returns null.
                string senderAvatar = msg.Sender.AvatarUrl;
                if (String.IsNullOrEmpty(senderAvatar))
                    senderAvatar = msg.Sender.Thumbnail;

                ChatLocalMessage localmsg = new ChatLocalMessage()
                {
                    Id = msg.Id,
                    Text = msg.Content,
                    InboxIdentifier = ChatInboxIdentifier,
                    CreatedAt = msg.CreatedAt,
                    Time = ConvertTimestampToDateString(msg.CreatedAt),
                    ConversationId = msg.ConversationId,
                    ContentType = msg.ContentType,
                    SenderImage = senderAvatar,
                    SenderName = msg.Sender.Name,
                    SenderIsCustomer = msg.Sender.IsCustomer()
                };

                if (!string.IsNullOrEmpty(localmsg.Text))
                {
                    localmsg.MessageType = AppMessageType.Text;
                }
                else
                {

                    if (msg.Attachments != null)
                    {
                        List<ChatAttachment> chatAttachments = msg.Attachments;
                        if (chatAttachments.Count > 0)
                        {
                            // Same first-attachment rule, file-name decoding and FileType prefix
                            // test as ChatMsgToLocalData.
                            var attachment = chatAttachments[0];
                            localmsg.DonwloadUrl = attachment.DataUrl;
                            localmsg.FileSize = attachment.FileSize;

                            var fileNameWithExtension = Path.GetFileName(attachment.DataUrl);
                            var fileName = Uri.UnescapeDataString(fileNameWithExtension);
                            localmsg.Text = fileName;

                            if (attachment.FileType.StartsWith("image"))
                            {
                                localmsg.MessageType = AppMessageType.Image;
                                localmsg.Thumbnail = attachment.ThumbUrl;
                            }
                            else if (attachment.FileType.StartsWith("video"))
                            {
                                localmsg.MessageType = AppMessageType.Video;
                                localmsg.Thumbnail = "video.png";
                            }
                            else if (attachment.FileType.StartsWith("file"))
                            {
                                localmsg.MessageType = AppMessageType.File;
                                localmsg.Thumbnail = "file.png";
                            }
                            else
                            {
                                // Unknown attachment types are skipped here too.
                                return null;
                            }
                        }
                        else
                        {
                            return null;
                        }
                    }
                    else
                    {
                        return null;
                    }
                }

                return localmsg;
            }
            catch (Exception)
            {
                return null;
            }
        }


        /// <summary>
        /// Reads seconds, unlike the milliseconds in DeviceTransport, and converts to local time. A
        /// message from today shows only the culture's long time pattern, for example "2:05:09 PM"
        /// under en-US. One from earlier this year shows month, day and 24-hour time, as "MM/dd
        /// 14:05". Other years add a two-digit year. In both custom formats the slash is the
        /// culture's date separator, not a literal character.
        /// </summary>
        public static string ConvertTimestampToDateString(long timestamp)
        {
            DateTimeOffset createTime = DateTimeOffset.FromUnixTimeSeconds(timestamp);
            createTime = createTime.ToLocalTime();
            var date = createTime.DateTime;
            // Compared against DateTime.Today, so the cutoff between time-only and dated output is
            // local midnight.
            if (date.Date == DateTime.Today)
            {
                return date.ToString("T");
            }
            else if (date.Year == DateTime.Today.Year)
            {
                return date.ToString("MM/dd HH:mm");
            }
            else
            {
                return date.ToString("yy/MM/dd HH:mm");
            }
        }
    }
}
