using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Xunit;

// Records what the plug-in sends to Chime, and errors it logs there as session 0's; replies to a seeker's
// question arrive later, from the thread pool.
public class Recorder : IPluginManager
{
    readonly List<Tuple<int, string>> messages = new List<Tuple<int, string>>();
    public readonly List<Tuple<int, bool>> Disconnects = new List<Tuple<int, bool>>();

    public void SendIMToSeeker(int sessionId, string message)
    {
        lock (messages) messages.Add(Tuple.Create(sessionId, message));
    }

    public void DisconnectVirtualAgent(int sessionId, bool skipQueue)
    {
        // The messages lock guards Disconnects too.
        lock (messages) Disconnects.Add(Tuple.Create(sessionId, skipQueue));
    }

    public void LogMessageInChime(LoggingLevel level, string message)
    {
        // Debug lines are dropped; errors go under session 0 so tests can wait for them.
        if (level == LoggingLevel.Error) SendIMToSeeker(0, message);
    }

    public List<string> Sent(int sessionId)
    {
        lock (messages) return messages.Where(m => m.Item1 == sessionId).Select(m => m.Item2).ToList();
    }

    public List<string> WaitFor(int sessionId, int count)
    {
        // Polls every 50 ms for up to 10 s; the list returned may hold more than count.
        for (int waited = 0; waited < 10000 && Sent(sessionId).Count < count; waited += 50) Thread.Sleep(50);
        var sent = Sent(sessionId);
        Assert.True(sent.Count >= count, "waited for " + count + " messages, got: " + string.Join(" | ", sent));
        return sent;
    }
}
