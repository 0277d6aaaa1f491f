// Stand-in for Chime, the help-desk chat host: loads the QnA Maker Virtual Agent, offers it one seeker after
// another from stdin and relays each chat, printing what the plug-in sends.
using System;

/// <summary>
/// Calls Load first, then for each chat IncomingSeekerOffer and SeekerConnected on its first line
/// and ReceiveMessage on later ones; when DisconnectVirtualAgent clears chatOpen, or input ends, it
/// calls SeekerDisconnected, and UnLoad comes last.
/// </summary>
public class ChimeHost : IPluginManager
{
    bool chatOpen;

    public void SendIMToSeeker(int sessionId, string message)
    {
        Console.WriteLine("[" + sessionId + "] " + message);
    }

    public void DisconnectVirtualAgent(int sessionId, bool skipQueue)
    {
        Console.WriteLine("[" + sessionId + "] " + (skipQueue ? "seeker routed to a human agent" : "chat ended"));
        chatOpen = false;
    }

    public void LogMessageInChime(LoggingLevel level, string message)
    {
        Console.Error.WriteLine(level + ": " + message);
    }

    public static int Main(string[] args)
    {
        int queueId = int.Parse(args[0]);
        string email = args[1];
        var host = new ChimeHost();
        var agent = new QnAMaker();
        agent.SetPluginManager(host);
        var loaded = agent.Load();
        if (!loaded.Item1)
        {
            Console.Error.WriteLine("The virtual agent did not load, so Chime does not start it.");
            return 1;
        }
        var props = loaded.Item2;
        Console.WriteLine("Loaded " + props.Name + " " + props.Version + " (" + props.Type + ", " + props.Company + "): " + props.Description);
        Console.WriteLine("Type a question to start a chat.");
        int sessionId = 0;
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            if (!host.chatOpen)
            {
                sessionId++;
                host.chatOpen = agent.IncomingSeekerOffer(sessionId, "Queue " + queueId, queueId, email, line, null);
                if (!host.chatOpen)
                {
                    Console.WriteLine("[" + sessionId + "] the virtual agent declined the seeker");
                    continue;
                }
                agent.SeekerConnected(sessionId);
            }
            else
            {
                agent.ReceiveMessage(sessionId, email, line);
            }
            if (!host.chatOpen)
            {
                agent.SeekerDisconnected(sessionId);
            }
        }
        if (host.chatOpen)
        {
            agent.SeekerDisconnected(sessionId);
        }
        agent.UnLoad();
        return 0;
    }
}
