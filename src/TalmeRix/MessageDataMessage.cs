/*
 * Wraps a MessageData in a toolkit ValueChangedMessage, which exposes it as Value.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace TalmeRix;

public class MessageDataMessage(MessageData value) : ValueChangedMessage<MessageData>(value)
{
}
