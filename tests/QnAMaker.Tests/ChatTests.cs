using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json;
using Xunit;

public class ChatTests
{
    static readonly string NL = Environment.NewLine;
    /// <summary>
    /// The field is static so the service starts once for the class, not once per test instance.
    /// </summary>
    static readonly int Port = StartService();
    const string PrinterAnswer = "Open Settings, Printers, choose Add a printer and pick the one on your floor.";
    const string ChangePasswordAnswer = "Press Ctrl+Alt+Del, choose Change a password and type the old and the new one.";

    readonly Recorder chime = new Recorder();
    readonly QnAMaker agent = new QnAMaker();

    public ChatTests()
    {
        // The settings are written before Load, which fails without QnA.json, and reset to
        // "welcome" because EditedSettingsReachTheNextSeeker leaves other text behind.
        WriteSettings("welcome");
        agent.SetPluginManager(chime);
        Assert.True(agent.Load().Item1);
    }

    static int StartService()
    {
        // Binding to port 0 lets the system pick a free port; the probe is stopped so that
        // HttpListener can take that port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        var listener = QnAMakerService.Listen(port.ToString());
        // The thread is a background thread so the endless Serve loop does not keep the test
        // process alive.
        new Thread(() => QnAMakerService.Serve(listener, "test-key")) { IsBackground = true }.Start();
        return port;
    }

    static QnAMaker.QueueSettings Settings(int id, string welcome)
    {
        return new QnAMaker.QueueSettings
        {
            Id = id, Host = "http://localhost:" + Port, Endpoint_key = "test-key", Kb = "helpdesk", Answers_Returned = 3,
            Welcome_Message = welcome, New_Question = "new question?", Question_Writeout = "pick a number", Question_Error = "no match",
            Answer_Post = "solved?", Answer_Error = "not on the list", End_Message = "bye"
        };
    }

    static void WriteSettings(string welcome)
    {
        var settings = new Dictionary<string, QnAMaker.QueueSettings> { ["Default"] = Settings(0, welcome), ["Billing"] = Settings(7, "billing welcome"), ["Old key"] = Settings(9, welcome) };
        settings["Old key"].Endpoint_key = "old-key";
        File.WriteAllText(LoadTests.SettingsPath, JsonConvert.SerializeObject(settings));
    }

    /// <summary>
    /// Queue 3 has no settings of its own, so the tests expect it to fall back to Default.
    /// </summary>
    bool Offer(int sessionId, int queueId = 3, string question = "printer")
    {
        return agent.IncomingSeekerOffer(sessionId, "Queue", queueId, "seeker@example.com", question, null);
    }

    void Connect(int sessionId, string question, int queueId = 3)
    {
        Assert.True(Offer(sessionId, queueId, question));
        Assert.True(agent.SeekerConnected(sessionId));
    }

    void Say(int sessionId, string message)
    {
        Assert.True(agent.ReceiveMessage(sessionId, "seeker@example.com", message));
    }

    [Fact]
    public void OfferTakesTheQueuesOwnSettingsElseDefaultAndIsDeclinedWithoutSettings()
    {
        Assert.True(Offer(1, 7));
        Assert.True(Offer(2, 3));
        agent.SeekerConnected(1);
        agent.SeekerConnected(2);
        Assert.Equal("billing welcome", chime.Sent(1)[0]);
        Assert.Equal("welcome", chime.Sent(2)[0]);

        // A QnAMaker that was never loaded has no settings, so it declines the offer.
        Assert.False(new QnAMaker().IncomingSeekerOffer(3, "Queue", 3, "seeker@example.com", "printer", null));
        agent.UnLoad();
        Assert.False(agent.ReceiveMessage(1, "seeker@example.com", "!!info"));
        Thread.Sleep(200);
        Assert.False(Offer(3));
    }

    [Fact]
    public void ConnectSendsTheWelcomeThenTheMatchesTheOneAnswerOrTheError()
    {
        Connect(1, "How do I reset my password");
        Connect(2, "printer jammed");
        Connect(3, "xyzzy");

        Assert.Equal(new[] { "welcome", "Please select from the following options." + NL + "1: How do I reset my password?" + NL
            + "2: How do I change my password?" + NL + "3: How do I connect to the VPN?" + NL + "pick a number" }, chime.WaitFor(1, 2));
        Assert.Equal(new[] { "welcome", PrinterAnswer, "solved?" }, chime.WaitFor(2, 3));
        Assert.Equal(new[] { "welcome", "no match" }, chime.WaitFor(3, 2));

        Connect(4, "printer", 9);
        // The 401 is logged as an error, which the recorder files under session 0, so seeker 4
        // gets nothing after the welcome.
        Assert.Contains("401", chime.WaitFor(0, 1).Single());
        Assert.Equal(new[] { "welcome" }, chime.Sent(4));
    }

    [Fact]
    public void ANumberSendsThatAnswerOrTheErrorPastTheList()
    {
        Connect(1, "password");
        chime.WaitFor(1, 2);

        Say(1, "2");
        Say(1, "3");

        // Skip(2) drops the welcome and the two-entry password list; 3 is past that list, so the
        // seeker gets Answer_Error.
        Assert.Equal(new[] { ChangePasswordAnswer, "solved?", "not on the list" }, chime.Sent(1).Skip(2));
    }

    [Fact]
    public void NOrZeroAsksForANewQuestionOrListsItsMatches()
    {
        Connect(1, "printer");
        chime.WaitFor(1, 3);

        Say(1, "n");
        Say(1, "0");
        Say(1, "0 password");

        // Skip(3) drops the welcome, the printer answer and Answer_Post; the text after 0 is asked
        // as a new question and its matches are listed.
        Assert.Equal(new[] { "new question?", "new question?", "Please select from the following options." + NL
            + "1: How do I reset my password?" + NL + "2: How do I change my password?" + NL + "pick a number" }, chime.WaitFor(1, 6).Skip(3));
    }

    [Fact]
    public void AgentRoutesTheSeekerToAHumanAgent()
    {
        Assert.True(Offer(1));

        // Either case of agent routes the seeker to a human (skipQueue true), even before
        // SeekerConnected.
        Say(1, "agent");
        Say(1, "Agent");

        Assert.Equal(new[] { Tuple.Create(1, true), Tuple.Create(1, true) }, chime.Disconnects);
    }

    [Fact]
    public void YesEndsTheChatOnlyAfterAnAnswer()
    {
        Connect(1, "password");
        Connect(2, "printer");
        chime.WaitFor(1, 2);
        chime.WaitFor(2, 3);

        Say(1, "y");
        Say(2, "y");

        // Session 1 has only the welcome and the list, so y there neither sends nor ends anything;
        // after an answer, y sends End_Message and disconnects without routing.
        Assert.Equal(2, chime.Sent(1).Count);
        Assert.Equal("bye", chime.Sent(2).Last());
        Assert.Equal(new[] { Tuple.Create(2, false) }, chime.Disconnects);
    }

    [Fact]
    public void InfoSendsTheNameVersionAndDescription()
    {
        Assert.True(Offer(1));

        Say(1, "!!info");

        Assert.Equal("Virtual Agent Information:" + NL + "Name: QnA Maker Virtual Agent" + NL + "Version: 1.0.3" + NL
            + "Description: Take the users question and return possible solutions. Allow the agent to move to an agent if they didn't get help", chime.Sent(1).Single());
    }

    [Fact]
    public void ADisconnectedSeekersSessionIsGone()
    {
        Assert.True(Offer(1));

        agent.SeekerDisconnected(1);

        Assert.False(agent.ReceiveMessage(1, "seeker@example.com", "!!info"));
    }

    [Fact]
    public void EditedSettingsReachTheNextSeeker()
    {
        // WriteSettings rewrites QnA.json in place, and the rename below replaces the file
        // outright; the plug-in is expected to notice both changes.
        WriteSettings("edited welcome");
        int sessionId = WaitForWelcome("edited welcome", 0);

        // an editor that saves a new file and renames it over QnA.json
        File.WriteAllText(LoadTests.SettingsPath + ".new", File.ReadAllText(LoadTests.SettingsPath).Replace("edited welcome", "saved welcome"));
        File.Move(LoadTests.SettingsPath + ".new", LoadTests.SettingsPath, true);
        WaitForWelcome("saved welcome", sessionId);
    }

    int WaitForWelcome(string welcome, int sessionId)
    {
        int first = sessionId;
        // Each try offers a new session, whose first message is its welcome; 100 tries 100 ms
        // apart give the 10 s named in the message.
        while (!(Offer(++sessionId) && agent.SeekerConnected(sessionId) && chime.Sent(sessionId)[0] == welcome))
        {
            Assert.True(sessionId < first + 100, "the edited settings were not loaded within 10 s");
            Thread.Sleep(100);
        }
        return sessionId;
    }
}
