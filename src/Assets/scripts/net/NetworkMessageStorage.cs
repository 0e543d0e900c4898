using System;
using System.Collections.Generic;
using System.Linq;

/** @brief the messages a peer has received and not yet handled, in the order they came */
public class NetworkMessageStorage
{
    private readonly List<NetworkMessage> messages = new List<NetworkMessage>();

    public void pushMessage(NetworkMessage message)
    {
        messages.Add(message);
    }

    public bool hasMessage()
    {
        return messages.Count > 0;
    }

    /** @brief the oldest message, taken out; null if there is none */
    public NetworkMessage popMessage()
    {
        var message = messages.FirstOrDefault();
        if (message != null)
        {
            messages.RemoveAt(0);
        }
        return message;
    }

    public int countMessages()
    {
        return messages.Count;
    }

    public bool hasMessageOfType(NetworkMessage.Type type)
    {
        return countMessagesOfType(type) > 0;
    }

    public int countMessagesOfType(NetworkMessage.Type type)
    {
        return messages.Count(m => m.type == type);
    }

    /** @brief the oldest message of that type, left in place; null if there is none */
    public T peekMessageOfType<T>(NetworkMessage.Type type) where T : NetworkMessage
    {
        return (T)messages.FirstOrDefault(m => m.type == type);
    }

    /** @brief the oldest message of that type, taken out; null if there is none */
    public T popMessageOfType<T>(NetworkMessage.Type type) where T : NetworkMessage
    {
        var message = peekMessageOfType<T>(type);
        if (message != null)
        {
            messages.Remove(message);
        }
        return message;
    }

    public IEnumerable<T> enumMessagesOfType<T>(NetworkMessage.Type type) where T : NetworkMessage
    {
        return messages.Where(m => m.type == type).Cast<T>();
    }

    /** @brief takes the messages of that type out, one by one, oldest first */
    public IEnumerable<T> enumPopMessagesOfType<T>(NetworkMessage.Type type) where T : NetworkMessage
    {
        T message;
        while ((message = popMessageOfType<T>(type)) != null)
        {
            yield return message;
        }
    }

    public void removeMessage(NetworkMessage message)
    {
        messages.Remove(message);
    }

    public void removeMessagesOfType(NetworkMessage.Type type)
    {
        messages.RemoveAll(m => m.type == type);
    }

    public void removeMessagesWhere(Func<NetworkMessage, bool> condition)
    {
        messages.RemoveAll(m => condition(m));
    }

    public override string ToString()
    {
        return string.Join(", ", messages.Select(m => m.type.ToString()));
    }
}
