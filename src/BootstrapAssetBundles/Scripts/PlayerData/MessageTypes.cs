/// <summary>
/// Gives the friend-invite message type a named constant.
/// </summary>
public static class MessageTypes
{
    public const int FRIEND_INVITE = MessageDataDB.MessageType.Invite;
}
