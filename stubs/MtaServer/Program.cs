// Stand-in for the MTA:SA game server's HTTP interface, which can't be had here.
// Usage: MtaServer <port>. Listens on 127.0.0.1 and answers GET /<resource>/<function>?json=<args>
// with a JSON array of the arguments it got, base64 strings decoded; any other request gets 400.
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

int port = int.Parse(args[0]);
var listener = new HttpListener();
listener.Prefixes.Add($"http://127.0.0.1:{port}/");
listener.Start();
Console.WriteLine($"MTA server stand-in listening on http://127.0.0.1:{port}/");

while (true)
{
    var context = listener.GetContext();
    string[] path = context.Request.Url!.AbsolutePath.Trim('/').Split('/');
    string? json = context.Request.QueryString["json"];
    string answer;
    try
    {
        if (context.Request.HttpMethod != "GET" || path.Length != 2 || path.Any(string.IsNullOrEmpty) || json == null)
        {
            throw new FormatException("expected GET /<resource>/<function>?json=<args>");
        }

        var result = new JsonArray();
        foreach (var value in JsonNode.Parse(json)!.AsArray())
        {
            result.Add(value?.GetValueKind() == JsonValueKind.String
                ? JsonValue.Create(Encoding.UTF8.GetString(Convert.FromBase64String(value.GetValue<string>())))
                : value?.DeepClone());
        }
        answer = result.ToJsonString();
        Console.WriteLine($"{path[0]}/{path[1]} {answer}");
    }
    catch (Exception e) when (e is FormatException or JsonException or InvalidOperationException or NullReferenceException)
    {
        context.Response.StatusCode = 400;
        answer = e.Message;
    }

    byte[] body = Encoding.UTF8.GetBytes(answer);
    context.Response.ContentType = "application/json";
    context.Response.OutputStream.Write(body);
    context.Response.Close();
}
