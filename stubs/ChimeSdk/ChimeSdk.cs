// Stand-in for Chime's plug-in SDK, which no registry serves: only the types and members
// that the QnA Maker Virtual Agent implements or calls, in the global namespace as it uses them.
using System;

public interface IVirtualAgent
{
    Tuple<bool, VirtualAgentProps> Load();
    bool UnLoad();
    void SetPluginManager(IPluginManager pm);
    VirtualAgentState GetState();
    bool IncomingSeekerOffer(int sessionId, string queueName, int queueID, string email, string question, PreviousSessionState? prevState);
    bool SeekerConnected(int sessionId);
    void SeekerDisconnected(int sessionId);
    bool ReceiveMessage(int sessionId, string email, string msg);
}

public interface IPluginManager
{
    void SendIMToSeeker(int sessionId, string message);
    void DisconnectVirtualAgent(int sessionId, bool skipQueue);
    void LogMessageInChime(LoggingLevel level, string message);
}

public class VirtualAgentProps
{
    public VirtualAgentProps(string name, string version, VirtualAgentType type, string description, string company)
    {
        Name = name;
        Version = version;
        Type = type;
        Description = description;
        Company = company;
    }

    public string Name { get; }
    public string Version { get; }
    public VirtualAgentType Type { get; }
    public string Description { get; }
    public string Company { get; }
}

public enum VirtualAgentType { Eyecatcher }

public enum VirtualAgentState { Unknown }

public enum PreviousSessionState { }

public enum LoggingLevel { Debug, Error }
