// Stand-in for the Azure QnA Maker runtime: serves generateAnswer on HttpListener for the knowledge bases
// in knowledgebases/, scoring each entry against the asked question on every request.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;

/// <summary>
/// Each POST reads the knowledge base file afresh and gives every entry the percentage of the asked
/// question's distinct words found in its best-matching question, rounded to two places; the real
/// service ranks answers with its own model instead.
/// </summary>
public class QnAMakerService
{
    public static void Main(string[] args)
    {
        string port = args.Length > 0 ? args[0] : "5000";
        string endpointKey = args.Length > 1 ? args[1] : "local-endpoint-key";
        var listener = Listen(port);
        Console.WriteLine("QnA Maker stand-in listening on http://localhost:" + port + "/");
        Serve(listener, endpointKey);
    }

    public static HttpListener Listen(string port)
    {
        var listener = new HttpListener();
        listener.Prefixes.Add("http://localhost:" + port + "/");
        listener.Start();
        return listener;
    }

    public static void Serve(HttpListener listener, string endpointKey)
    {
        while (true)
        {
            var context = listener.GetContext();
            try
            {
                Answer(context, endpointKey);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                context.Response.StatusCode = 400;
            }
            context.Response.Close();
        }
    }

    static void Answer(HttpListenerContext context, string endpointKey)
    {
        string[] path = context.Request.Url.AbsolutePath.Trim('/').Split('/');
        if (context.Request.HttpMethod != "POST" || path.Length != 4 || path[0] != "qnamaker" || path[1] != "knowledgebases" || path[3] != "generateAnswer")
        {
            context.Response.StatusCode = 404;
            return;
        }
        if (context.Request.Headers["Authorization"] != "EndpointKey " + endpointKey)
        {
            context.Response.StatusCode = 401;
            return;
        }
        string kbFile = Path.Combine(AppContext.BaseDirectory, "knowledgebases", Path.GetFileName(path[2]) + ".json");
        if (!File.Exists(kbFile))
        {
            context.Response.StatusCode = 404;
            return;
        }
        JsonElement body;
        using (var reader = new StreamReader(context.Request.InputStream))
        {
            body = JsonDocument.Parse(reader.ReadToEnd()).RootElement;
        }
        string[] asked = Words(body.GetProperty("question").GetString());
        int top = body.TryGetProperty("top", out var topValue) ? topValue.GetInt32() : 1;
        var entries = JsonDocument.Parse(File.ReadAllText(kbFile)).RootElement.EnumerateArray().ToList();
        var answers = entries
            .Select((entry, i) =>
            {
                string[] questions = entry.GetProperty("questions").EnumerateArray().Select(q => q.GetString()).ToArray();
                return new
                {
                    questions,
                    answer = entry.GetProperty("answer").GetString(),
                    score = questions.Max(q => Score(asked, Words(q))),
                    id = i + 1,
                    source = entry.GetProperty("source").GetString(),
                    metadata = new string[0]
                };
            })
            .Where(a => a.score > 0)
            .OrderByDescending(a => a.score)
            .Take(top);
        // If no entry scores above 0, answers is empty, whereas the real service returns one
        // default answer with id -1.
        byte[] reply = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(new { answers }));
        context.Response.ContentType = "application/json";
        context.Response.OutputStream.Write(reply, 0, reply.Length);
    }

    static string[] Words(string text)
    {
        return new string(text.ToLowerInvariant().Select(c => char.IsLetterOrDigit(c) ? c : ' ').ToArray())
            .Split(' ', StringSplitOptions.RemoveEmptyEntries).Distinct().ToArray();
    }

    static double Score(string[] asked, string[] question)
    {
        return asked.Length == 0 ? 0 : Math.Round(100.0 * asked.Count(question.Contains) / asked.Length, 2);
    }
}
