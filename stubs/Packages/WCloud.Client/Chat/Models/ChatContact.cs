// Stand-in for the maker's cloud SDK WCloud.Client (not to be had): the chat server's contact,
// conversation, inbox and campaign records.
namespace WCloud.Client.Chat.Models;

/// <summary>What the app sends to create or update its contact.</summary>
public class ChatReqContact
{
    public string Identifier { get; set; }
    public string Email { get; set; }
    public string Name { get; set; }
    public string PhoneNumber { get; set; }
    public string AvatarUrl { get; set; }
    public object CustomAttributes { get; set; }
}

/// <summary>A contact of an inbox. SourceId names it in the API, PubsubToken on the socket.</summary>
public class ChatContact
{
    public int Id { get; set; }
    public string SourceId { get; set; }
    public string PubsubToken { get; set; }
    public string Identifier { get; set; }
    public string Name { get; set; }
    public string Email { get; set; }
    public string PhoneNumber { get; set; }
    public string AvatarUrl { get; set; }
}

public class Conversation
{
    public int Id { get; set; }
    public int InboxId { get; set; }
    public string Status { get; set; }
    public ChatContact Contact { get; set; }
}

/// <summary>
/// An inbox and its working hours: WorkingHours holds seven days, Sunday first, read against
/// Timezone when WorkingHoursEnabled.
/// </summary>
public class ChatInbox
{
    public int Id { get; set; }
    public string Timezone { get; set; }
    public bool WorkingHoursEnabled { get; set; }
    public List<WorkingHour> WorkingHours { get; set; }
}

public class WorkingHour
{
    public bool ClosedAllDay { get; set; }
    public bool OpenAllDay { get; set; }
    public int? OpenHour { get; set; }
    public int? OpenMinutes { get; set; }
    public int? CloseHour { get; set; }
    public int? CloseMinutes { get; set; }
}

public class ChatCampaign
{
}
