/*
 * Loads per-queue settings from a JSON file beside the plugin assembly and answers seeker
 * questions through a QnA Maker knowledge base, relaying choices and answers via the plugin
 * manager. Load reads the settings, checks the entry assembly version and starts a watcher that
 * reloads the settings when JSON files in the plugin folder change. IncomingSeekerOffer picks a
 * queue's settings and stores a SessionData. SeekerConnected sends the welcome and starts
 * QuestionResults, which posts to the service and lists the matches. ReceiveMessage then reacts to
 * each reply. SETTINGS and _openSessions are shared by all sessions, and SetPluginManager must run
 * before any session call because every reply goes through _pluginManager.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Net;
using System.Linq;
public class QnAMaker : IVirtualAgent
{
    public QnAMaker() {}

    /// <summary>
    /// Directory holding this assembly; the log folder and QnA.json are both resolved against it.
    /// </summary>
    private static string pluginPath = Path.GetDirectoryName(typeof(QnAMaker).Assembly.Location);
    private static string logFileLocation = Path.Combine(pluginPath, "Logs", "QnA_Virtual_Agent_Log.txt");
    /// <summary>
    /// Static and reassigned by OnRenamed, so after a rename every later reload reads the file
    /// under its new name.
    /// </summary>
    private static string settingsLocation = Path.Combine(pluginPath, "QnA.json");

    /// <summary>
    /// One entry per offered session, found by SessionId with First; with duplicate IDs the
    /// earliest entry wins, and SeekerDisconnected removes only that one.
    /// </summary>
    private readonly List<SessionData> _openSessions = new List<SessionData>();
    /// <summary>
    /// Keyed by entry name, with the key "Default" as the fallback queue; a reload replaces the
    /// whole dictionary instead of editing it.
    /// </summary>
    private Dictionary<string, QueueSettings> SETTINGS = new Dictionary<string, QueueSettings>();

    private IPluginManager _pluginManager;

    /// <summary>
    /// Kept in a field so the watcher stays referenced while it raises events.
    /// </summary>
    private FileSystemWatcher _watcher;

    /// <summary>
    /// Static so that writes from session calls and watcher callbacks go through one lock and never
    /// interleave in the shared log file.
    /// </summary>
    private static readonly object _logLock = new object();

    /// <summary>
    /// Only assigned in Load, so GetState reports Unknown from then on.
    /// </summary>
    private VirtualAgentState va_state;

    private static string VAName = "QnA Maker Virtual Agent";
    private static string VAVersion = "1.0.3";
    private static string VADescription = "Take the users question and return possible solutions. Allow the agent to move to an agent if they didn't get help";

    #region Virtual Agent Interface
    /// <summary>
    /// Returns true only when the settings load and the version check passes. The watcher starts
    /// before the first read, so an edit made during loading still triggers a reload. A false
    /// version check still lets the settings load; it only turns the returned flag false.
    /// Exceptions are logged and rethrown to the host.
    /// </summary>
    public Tuple<bool, VirtualAgentProps> Load()
    {
        try
        {
            va_state = VirtualAgentState.Unknown;
            var props = new VirtualAgentProps(VAName, VAVersion, VirtualAgentType.Eyecatcher, VADescription, "Example Software Co.");
            var chimeVersionCompatible = QueryChimeBuild(logFileLocation);
            CreateFileWatcher(pluginPath);
            if (LoadQnAResources())
            {
                LogMessage(logFileLocation, "LoadQnAResources returned true, so virtual agent can start");
                return new Tuple<bool, VirtualAgentProps>(chimeVersionCompatible, props);
            }
            LogMessage(logFileLocation, "LoadQnAResources returned false, so virtual agent can't be started");
            return new Tuple<bool, VirtualAgentProps>(false, props);
        }
        catch (Exception ex)
        {
            LogMessage(logFileLocation, ("Error occured when loading Virtual Agent" + ex.Message));
            throw;
        }
    }

    /// <summary>
    /// Reads the whole file and deserializes it into a name-to-settings map. SETTINGS is assigned
    /// only after deserialization succeeds, so malformed JSON throws first, is logged, returns
    /// false and leaves the previous settings in place. A missing file also returns false without
    /// touching SETTINGS.
    /// </summary>
    public bool LoadQnAResources()
    {
        try
        {
            if (File.Exists(settingsLocation))
            {
                using (StreamReader sr = new StreamReader(settingsLocation))
                {
                    string json = sr.ReadToEnd();
                    SETTINGS = JsonConvert.DeserializeObject<Dictionary<string, QueueSettings>>(json);
                    LogMessage(logFileLocation, "Found and deserialized the settings jsonm file");
                    return true;
                }
            }
            LogMessage(logFileLocation, "Couldn't find the QnA.json file");
            return false;
        }
        catch (Exception ex)
        {
            LogMessage(logFileLocation, ("Error occured when loading settings" + ex.Message));
            return false;
        }

    }
    /// <summary>
    /// Watches the plugin folder for any *.json file rather than only QnA.json, so writing,
    /// creating, deleting or renaming any JSON file there reloads settingsLocation. Exceptions are
    /// logged and rethrown, which makes Load fail.
    /// </summary>
    public void CreateFileWatcher(string path)
    {
        try
        {
            LogMessage(logFileLocation, "Creating a new FileSystemWatcher and setting up its properties");
            FileSystemWatcher watcher = new FileSystemWatcher
            {
                Path = path,
                NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.FileName | NotifyFilters.DirectoryName,
                Filter = "*.json"
            };
            _watcher = watcher;

            watcher.Changed += OnChanged;
            watcher.Created += OnChanged;
            watcher.Deleted += OnChanged;
            watcher.Renamed += OnRenamed;
            LogMessage(logFileLocation, "Added watchers");
            // Turned on last so that all four handlers are attached before the first event can
            // fire.
            watcher.EnableRaisingEvents = true;
        }
        catch (Exception ex)
        {
            LogMessage(logFileLocation, ("Error occured when creating file watcher" + ex.Message));
            throw;
        }
    }
    /// <summary>
    /// Any change, including deletion, rereads settingsLocation; after a delete the file is
    /// missing, so the reload returns false and the old SETTINGS stay.
    /// </summary>
    private void OnChanged(object source, FileSystemEventArgs e)
    {
        LoadQnAResources();
    }
    /// <summary>
    /// Points settingsLocation at the new name of whichever JSON file was renamed, then reloads
    /// from it.
    /// </summary>
    private void OnRenamed(object source, RenamedEventArgs e)
    {
        settingsLocation = e.FullPath;
        LoadQnAResources();
    }
    public bool QueryChimeBuild(string preLoadedLoggingFile)
    {
        Version version = Assembly.GetEntryAssembly().GetName().Version;
        AssemblyName assembly = Assembly.GetEntryAssembly().GetName();
        Version MinBuild = new Version(2, 6, 0);
        LogMessage(preLoadedLoggingFile, "Need version " + MinBuild + " to run. Assembly " + assembly + " on version: " + version);
        return version > MinBuild;
    }
    /// <summary>
    /// Creates the Logs folder and file on demand and appends one timestamped entry. The entry ends
    /// with an extra blank line because the message already carries NewLine before WriteLine adds
    /// its own. Everything runs under _logLock, so the existence checks and the append form one
    /// step.
    /// </summary>
    static private void LogMessage(string preLoadedLoggingFile, string message)
    {
        lock (_logLock)
        {
            if (!Directory.Exists(Path.Combine(pluginPath, "Logs")))
            {
                Directory.CreateDirectory(Path.Combine(pluginPath, "Logs"));
            }

            if (!File.Exists(preLoadedLoggingFile))
            {
                File.Create(preLoadedLoggingFile).Dispose();
            }

            using (StreamWriter logFile = File.AppendText(preLoadedLoggingFile))
            {
                logFile.WriteLine(DateTime.Now + " - " + message + Environment.NewLine);
            }
        }
    }
    /// <summary>
    /// Clears both settings and sessions. Any later session call then fails its First lookup, which
    /// the catch blocks log.
    /// </summary>
    public bool UnLoad()
    {
        SETTINGS.Clear();
        _openSessions.Clear();
        return true;
    }

    public void SetPluginManager(IPluginManager pm)
    {
        _pluginManager = pm;
    }

    public VirtualAgentState GetState()
    {
        return va_state;
    }

    /// <summary>
    /// Walks SETTINGS in enumeration order. An entry whose Id equals queueID wins and stops the
    /// loop, while a "Default" entry is taken only provisionally and can be replaced by a later
    /// exact match. Example: with entries Default (Id 0) and Sales (Id 7), queueID 7 picks Default
    /// and then Sales and stops; queueID 3 keeps Default. The method returns false only for empty
    /// settings or an exception. With no match it still stores the session, with queueFound false.
    /// </summary>
    public bool IncomingSeekerOffer(int sessionId, string queueName, int queueID, string email, string question, PreviousSessionState? prevState)
    {
        try
        {
            LogMessage(logFileLocation, (sessionId + " - Incoming Seeker offer"));
            bool queueFound = false;
            // Placeholder that stays in use only when no entry matches; SessionData then swaps in
            // its own empty settings anyway.
            QueueSettings queueSetting = new QueueSettings();
            if (SETTINGS.Count > 0)
            {
                LogMessage(logFileLocation, "Session: " + sessionId + " - Settings has stuff in it - SETTINGS.count = " + SETTINGS.Count);
                for (int i = 0; i < SETTINGS.Count; i++)
                {
                    KeyValuePair<string, QueueSettings> item = SETTINGS.ElementAt(i);
                    if (queueID == item.Value.Id)
                    {
                        LogMessage(logFileLocation, ("Session: " + sessionId + " - Found a setting with the same queue ID as the current queue: "));
                        queueSetting = item.Value;
                        queueFound = true;
                        break;
                    }
                    else if (item.Key == "Default")
                    {
                        LogMessage(logFileLocation, ("Session: " + sessionId + " - Default set"));
                        queueSetting = item.Value;
                        queueFound = true;
                    }
                }
            }
            else
            {
                LogMessage(logFileLocation, ("Session: " + sessionId + " - Nothing found in the settings object"));
                return false;
            }
            SessionData seekerSessionData = new SessionData(queueID, sessionId, question, queueSetting, queueFound);
            _openSessions.Add(seekerSessionData);
            return true;
        }
        catch (Exception ex)
        {
            LogMessage(logFileLocation, ("Session: " + sessionId + " - Error occured in IncomingSeekerOffer" + ex.Message));
            return false;
        }

    }
    /// <summary>
    /// A missing session makes First throw, which is logged, and the method returns false.
    /// QuestionResults is async void, so this method returns true as soon as the HTTP call is under
    /// way. Lookup failures are logged inside QuestionResults and never reach this return value.
    /// </summary>
    public bool SeekerConnected(int sessionId)
    {

        try
        {
            LogMessage(logFileLocation, ("Session: " + sessionId + " - Seeker connected"));
            SessionData seekerSessionData = _openSessions.First(a => a.SessionId == sessionId);
            seekerSessionData.ConvState = ConversationState.Question;
            _pluginManager.SendIMToSeeker(sessionId, seekerSessionData.QS.Welcome_Message);
            LogMessage(logFileLocation, ("Session: " + sessionId + " - Sent the welcome message to seeker, now starting to grab question results"));
            QuestionResults(seekerSessionData);
            return true;
        }
        catch (Exception ex)
        {
            LogMessage(logFileLocation, ("Session: " + sessionId + " - Error occured in SeekerConnected" + ex.Message));
            return false;
        }

    }
    public void SeekerDisconnected(int sessionId)
    {
        try
        {
            LogMessage(logFileLocation, ("Session: " + sessionId + " - Beginning seeker disconnected"));
            // First throws when the session is unknown, so a second disconnect for the same ID is
            // only logged.
            _openSessions.Remove(_openSessions.First(a => a.SessionId == sessionId));
            LogMessage(logFileLocation, ("Session: " + sessionId + " - Seeker " + sessionId + " disconnected"));
        }
        catch (Exception ex)
        {
            LogMessage(logFileLocation, ("Session: " + sessionId + " - Error occured in SeekerDisconnected" + ex.Message));
        }
    }
    /// <summary>
    /// The order of the checks decides the outcome. "Agent" or "agent" leaves for a live agent. Any
    /// nonzero integer selects an option, so "05" selects option 5 before the prefix check sees the
    /// leading 0. A bare "n" or "0" asks for the question text. Any other text starting with "n" or
    /// "0" becomes a new question. "y" ends the chat only after an answer has been shown. "!!info"
    /// reports this agent. Any other text is ignored and still returns true.
    /// </summary>
    public bool ReceiveMessage(int sessionId, string email, string msg)
    {
        try
        {
            SessionData seekerSessionData = _openSessions.First(a => a.SessionId == sessionId);
            LogMessage(logFileLocation, ("Session: " + sessionId + " - Received message from the seeker: " + msg));
            _pluginManager.LogMessageInChime(LoggingLevel.Debug, "message received: " + msg);

            int num;
            if (msg == "Agent" || msg == "agent")
            {
                LogMessage(logFileLocation, ("Session: " + sessionId + " - User wants to route to an agent"));
                bool skipQueue = true;
                // Passed as true here and false in the resolve branch; the plugin manager decides
                // what each value does.
                _pluginManager.DisconnectVirtualAgent(sessionId, skipQueue);
            }
            else if (Int32.TryParse(msg, out num) && num != 0)
            {
                LogMessage(logFileLocation, ("Session: " + sessionId + " - User picked an option from the list"));
                WriteOutAnswers(num, seekerSessionData);
            }
            else if (msg == "n" || msg == "0")
            {
                LogMessage(logFileLocation, ("Session: " + sessionId + " - User wants a new question, but didn't type the question out"));
                _pluginManager.SendIMToSeeker(sessionId, seekerSessionData.QS.New_Question);
            }
            else if (msg.StartsWith("0") || msg.StartsWith("n"))
            {
                LogMessage(logFileLocation, ("Session: " + sessionId + " - User is entering a new question"));
                // Drops only the one-character prefix; for example "nreset password" becomes
                // "reset password", and so does "no thanks" becoming "o thanks".
                seekerSessionData.CurrentQuestion = msg.Substring(1);
                LogMessage(logFileLocation, ("Session: " + sessionId + " - Reassigned the new quesion starting the question results"));
                QuestionResults(seekerSessionData);
            }
            else if (msg == "y" && seekerSessionData.ConvState == ConversationState.Answer)
            {
                LogMessage(logFileLocation, ("Session: " + sessionId + " - User wants to resolve"));
                _pluginManager.SendIMToSeeker(sessionId, seekerSessionData.QS.End_Message);
                bool skipQueue = false;
                _pluginManager.DisconnectVirtualAgent(sessionId, skipQueue);
            }
            else if (msg == "!!info")
            {
                LogMessage(logFileLocation, ("Session: " + sessionId + " - User wants info about the app"));
                _pluginManager.SendIMToSeeker(sessionId, ("Virtual Agent Information:" + Environment.NewLine + "Name: " + VAName + Environment.NewLine + "Version: " + VAVersion + Environment.NewLine + "Description: " + VADescription));

            }
            return true;
        }
        catch (Exception ex)
        {
            LogMessage(logFileLocation, ("Session: " + sessionId + " - Error occured ReceiveMessage " + ex.Message));
            return false;
        }
    }

    /// <summary>
    /// Async void, so every exception must be caught here; none can reach the caller. The URL is
    /// Host plus "/qnamaker/knowledgebases/{Kb}/generateAnswer". When no queue matched, nothing is
    /// sent to the seeker and the session waits for further messages.
    /// </summary>
    private async void QuestionResults(SessionData seekerSessionData)
    {
        try
        {
            LogMessage(logFileLocation, ("Session: " + seekerSessionData.SessionId + " - Started QuestionResults"));
            if (seekerSessionData.QueueFound)
            {
                LogMessage(logFileLocation, ("Session: " + seekerSessionData.SessionId + " - Queue Settings has stuff in it"));
                string host = seekerSessionData.QS.Host;
                string kb = seekerSessionData.QS.Kb;
                string service = "/qnamaker";
                string method = "/knowledgebases/" + kb + "/generateAnswer";
                // Example: question "reset password" with Answers_Returned 3 serializes to
                // {"question":"reset password ","top":3}.
                var question = JsonConvert.SerializeObject(new { question = seekerSessionData.CurrentQuestion + " ", top = seekerSessionData.QS.Answers_Returned });
                LogMessage(logFileLocation, ("Session: " + seekerSessionData.SessionId + " - About to post to QnA api and get back question results"));
                var uri = host + service + method;
                var response = await Post(uri, question, seekerSessionData);
                LogMessage(logFileLocation, ("Session: " + seekerSessionData.SessionId + " - Api Post returned with response"));
                _pluginManager.LogMessageInChime(LoggingLevel.Debug, response);
                seekerSessionData.ResponseList.Clear();
                // The fresh dictionary replaces the old one. WriteOutQuestions and WriteOutAnswers
                // read only its "answers" entry.
                seekerSessionData.ResponseList = JsonConvert.DeserializeObject<Dictionary<string, Response[]>>(response);
                LogMessage(logFileLocation, ("Session: " + seekerSessionData.SessionId + " - Deserialized the json response, now writing out questions for seeker"));
                WriteOutQuestions(seekerSessionData);
            }
            else
            {
                LogMessage(logFileLocation, ("Session: " + seekerSessionData.SessionId + " - Queue Settings doesn't have anything in it"));
            }
        }
        catch (Exception ex)
        {
            LogMessage(logFileLocation, ("Session: " + seekerSessionData.SessionId + " - Error occured QuestionResults " + ex.Message));
        }
    }

    /// <summary>
    /// Builds an authenticated POST with the queue's endpoint key as "EndpointKey &lt;key&gt;" and
    /// returns the raw response body. ServicePointManager.SecurityProtocol is process-wide, so
    /// setting it here affects every connection in the process. A non-success status makes
    /// EnsureSuccessStatusCode throw; the error is reported to the host log and the file log, then
    /// rethrown to QuestionResults.
    /// </summary>
    private async Task<string> Post(string uri, string body, SessionData seekerSessionData)
    {
        try
        {
            string endpoint_key = seekerSessionData.QS.Endpoint_key;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            LogMessage(logFileLocation, ("Session: " + seekerSessionData.SessionId + " - Started post function"));

            // A new HttpClient is created and disposed for each request.
            using (var client = new HttpClient())
            {
                using (var request = new HttpRequestMessage())
                {
                    request.Method = HttpMethod.Post;
                    request.RequestUri = new Uri(uri);
                    request.Content = new StringContent(body, Encoding.UTF8, "application/json");
                    request.Headers.Add("Authorization", "EndpointKey " + endpoint_key);

                    LogMessage(logFileLocation, ("Session: " + seekerSessionData.SessionId + " - Built out request, about to send to api"));
                    try
                    {
                        var response = await client.SendAsync(request);
                        LogMessage(logFileLocation, ("Session: " + seekerSessionData.SessionId + " - Received response from api" + response.Content.ToString()));
                        response.EnsureSuccessStatusCode();
                        return await response.Content.ReadAsStringAsync();
                    }
                    catch (Exception ex)
                    {
                        LogMessage(logFileLocation, ("Session: " + seekerSessionData.SessionId + " - " + ex.Message));
                        _pluginManager.LogMessageInChime(LoggingLevel.Error, ("Making request " + request.RequestUri + " - " + ex.Message + "\r\n" + ex.ToString()));
                        throw;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            LogMessage(logFileLocation, ("Session: " + seekerSessionData.SessionId + " - Error occured in Post " + ex.Message));
            throw;
        }

    }

    /// <summary>
    /// Resets the state to Question so that "y" is ignored until an answer is shown. With several
    /// matches it sends a 1-based list using each match's first question, followed by
    /// Question_Writeout. With exactly one match it sends the answer directly. With none it sends
    /// Question_Error. Errors send Question_Error and rethrow, and QuestionResults logs them.
    /// </summary>
    public void WriteOutQuestions(SessionData seekerSessionData)
    {
        try
        {
            seekerSessionData.Resp = new Response();
            seekerSessionData.ConvState = ConversationState.Question;
            LogMessage(logFileLocation, ("Session: " + seekerSessionData.SessionId + " - Writing out questions for seeker"));
            StringBuilder sb = new StringBuilder();
            sb.Append("Please select from the following options." + Environment.NewLine);
            int answerCount = seekerSessionData.ResponseList["answers"].Length;
            if (answerCount > 1)
            {
                // if more than one option to choose from
                for (int i = 0; i < answerCount; i++)
                {
                    seekerSessionData.Resp = seekerSessionData.ResponseList["answers"][i];
                    sb.Append(String.Format("{0}: {1}" + Environment.NewLine, i + 1, seekerSessionData.Resp.Questions[0]));
                }
                sb.Append(seekerSessionData.QS.Question_Writeout);
                LogMessage(logFileLocation, ("Session: " + seekerSessionData.SessionId + " - Sending options to Seeker"));
                _pluginManager.SendIMToSeeker(seekerSessionData.SessionId, sb.ToString());
            }
            else if (answerCount == 1)
            {
                // if only one option to choose from
                LogMessage(logFileLocation, ("Session: " + seekerSessionData.SessionId + " - Only one option found, moving to WriteOutAnswers"));
                WriteOutAnswers(1, seekerSessionData);
            }
            else
            {
                // if no questions were returned
                LogMessage(logFileLocation, ("Session: " + seekerSessionData.SessionId + " - No options were returned, something must have gone wrong"));
                _pluginManager.SendIMToSeeker(seekerSessionData.SessionId, seekerSessionData.QS.Question_Error);
            }
        }
        catch (Exception ex)
        {
            LogMessage(logFileLocation, ("Session: " + seekerSessionData.SessionId + " - Error occured in WriteOutQuestions " + ex.Message));
            _pluginManager.SendIMToSeeker(seekerSessionData.SessionId, seekerSessionData.QS.Question_Error);
            throw;
        }

    }
    /// <summary>
    /// num is the 1-based option the seeker typed. With three answers, 2 reads index 1, while 4
    /// fails the bound check, sends Answer_Error and returns to Question. A valid pick sends the
    /// answer and then Answer_Post, and sets Answer so that "y" can close the chat. A negative pick
    /// such as -1 passes the check, but index -2 throws, so the catch sends Answer_Error; the
    /// exception is not rethrown.
    /// </summary>
    public void WriteOutAnswers(int num, SessionData seekerSessionData)
    {
        try
        {
            if (seekerSessionData.ResponseList["answers"].Length >= num)
            {
                seekerSessionData.ConvState = ConversationState.Answer;
                LogMessage(logFileLocation, ("Session: " + seekerSessionData.SessionId + " - Writing out answer to the question they picked"));
                StringBuilder sb = new StringBuilder();
                seekerSessionData.Resp = seekerSessionData.ResponseList["answers"][num - 1];
                sb.Append(seekerSessionData.Resp.Answer);
                LogMessage(logFileLocation, ("Session: " + seekerSessionData.SessionId + " - Sending answers to Seeker"));
                _pluginManager.SendIMToSeeker(seekerSessionData.SessionId, sb.ToString());
                _pluginManager.SendIMToSeeker(seekerSessionData.SessionId, seekerSessionData.QS.Answer_Post);
            }
            else
            {
                seekerSessionData.ConvState = ConversationState.Question;
                _pluginManager.SendIMToSeeker(seekerSessionData.SessionId, seekerSessionData.QS.Answer_Error);
                LogMessage(logFileLocation, ("Session: " + seekerSessionData.SessionId + " - "));
            }
        }
        catch (Exception ex)
        {
            LogMessage(logFileLocation, ("Session: " + seekerSessionData.SessionId + " - Error occured in WriteOutAnswers" + ex.Message));
            seekerSessionData.ConvState = ConversationState.Question;
            _pluginManager.SendIMToSeeker(seekerSessionData.SessionId, seekerSessionData.QS.Answer_Error);
        }
    }
    #endregion

    #region Queue Setting Classes
    /// <summary>
    /// One entry of QnA.json, filled by Json.NET. Id is compared with the offered queue ID, Host is
    /// the base URL, Answers_Returned is sent as top, and each message string is sent to the seeker
    /// verbatim at its step of the conversation.
    /// </summary>
    public class QueueSettings
    {
        public int Id { get; set; }
        public string Host { get; set; }
        public string Endpoint_key { get; set; }
        public string Kb { get; set; }
        public int Answers_Returned { get; set; }
        public string Welcome_Message { get; set; }
        public string New_Question { get; set; }
        public string Question_Writeout { get; set; }
        public string Question_Error { get; set; }
        public string Answer_Post { get; set; }
        public string Answer_Error { get; set; }
        public string End_Message { get; set; }
    }

    /// <summary>
    /// Per-session state that lives from IncomingSeekerOffer until SeekerDisconnected. The
    /// constructor's two branches differ only in QS: when no queue matched, QS is a new
    /// QueueSettings whose strings are all null.
    /// </summary>
    public class SessionData
    {
        public ConversationState ConvState { get; set; }
        public Response Resp { get; set; }
        /// <summary>
        /// Replaced after every lookup; until the first lookup it is empty, so an early numeric
        /// reply hits a missing "answers" key and is answered with Answer_Error.
        /// </summary>
        public Dictionary<string, Response[]> ResponseList { get; set; }
        public QueueSettings QS { get; set; }
        public bool QueueFound { get; set; }
        public int QueueId { get; set; }
        public int SessionId { get; set; }
        public string CurrentQuestion { get; set; }
        public SessionData(int queueID, int sessionId, string question, QueueSettings queueSetting, bool queueFound)
        {
            if (queueFound)
            {
                Resp = new Response();
                ResponseList = new Dictionary<string, Response[]>();
                QS = queueSetting;
                QueueFound = queueFound;
                QueueId = queueID;
                SessionId = sessionId;
                CurrentQuestion = question;
            }
            else
            {
                Resp = new Response();
                ResponseList = new Dictionary<string, Response[]>();
                QS = new QueueSettings();
                QueueFound = queueFound;
                QueueId = queueID;
                SessionId = sessionId;
                CurrentQuestion = question;
            }

        }
    }
    #endregion

    #region QnA Maker JSON Reponse Classes

    /// <summary>
    /// Shape of one element of the response's "answers" array. This class reads only Questions[0],
    /// as the option label, and Answer, as the reply text.
    /// </summary>
    public class Response
    {
        public string[] Questions { get; set; }

        public string Answer { get; set; }

        public float Score { get; set; }

        public int Id { get; set; }

        public string Source { get; set; }

        public string[] Metadata { get; set; }
    }

    #endregion

    /// <summary>
    /// Answer is set only after an answer has been sent, and that is the only state in which "y"
    /// ends the chat.
    /// </summary>
    public enum ConversationState
    {
        Question,
        Answer
    }
}
