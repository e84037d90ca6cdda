/*
 * Categories of messages that services pass to MessageSend subscribers.
 */
namespace UIShell.ALService
{
    public enum MessageType
    {
        PORT,
        WRITE,
        READ,
        NOTE,
        ERROR,
        OTHER
    }
}
