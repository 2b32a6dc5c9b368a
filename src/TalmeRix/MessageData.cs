namespace TalmeRix;

/// <summary>
/// Pairs a command name with an untyped payload, so receivers must cast Data.
/// </summary>
public class MessageData
{
    /// <summary>
    /// Sends the message indicate what you want to do
    /// </summary>
    public string? Command { get; set; }

    /// <summary>
    /// Sends the message with data from the sender
    /// </summary>
    public object? Data { get; set; }
}
