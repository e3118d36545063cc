// Stand-in for the maker's licence and update services, used for local runs and tests.
// It listens on 127.0.0.1 only. The licence endpoint always refuses; it never grants anything.
using System.Net;
using System.Text;
using System.Text.Json;

int port = args.Length > 0 ? int.Parse(args[0]) : 5055;
string versionFile = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "version.json");

using var listener = new HttpListener();
listener.Prefixes.Add($"http://127.0.0.1:{port}/");
listener.Start();
Console.WriteLine($"listening on http://127.0.0.1:{port}/");

while (true)
{
    HttpListenerContext context = listener.GetContext();
    try
    {
        Handle(context.Request, context.Response);
    }
    catch (Exception ex)
    {
        Console.Error.WriteLine(ex.Message);
    }
    finally
    {
        context.Response.Close();
    }
}

void Handle(HttpListenerRequest request, HttpListenerResponse response)
{
    string path = request.Url?.AbsolutePath ?? "/";
    string method = request.HttpMethod;

    if (method == "POST" && path == "/activate")
    {
        // Read and discard the body: no email or key is ever accepted.
        using (var reader = new StreamReader(request.InputStream, request.ContentEncoding))
        {
            reader.ReadToEnd();
        }
        Write(response, 403, "application/json", JsonSerializer.Serialize(new { activated = false }));
    }
    else if (method == "GET" && path == "/appcast.json")
    {
        if (File.Exists(versionFile))
        {
            Write(response, 200, "application/json", File.ReadAllText(versionFile));
        }
        else
        {
            Write(response, 404, "text/plain", "Not found");
        }
    }
    else if (method == "GET" && path == "/download")
    {
        Write(response, 200, "text/html",
            "<!DOCTYPE html><html><head><title>DormeTia download</title></head><body>" +
            "<p>This is where the download of the new version of DormeTia would be.</p>" +
            "</body></html>");
    }
    else
    {
        Write(response, 404, "text/plain", "Not found");
    }
}

static void Write(HttpListenerResponse response, int status, string contentType, string body)
{
    byte[] bytes = Encoding.UTF8.GetBytes(body);
    response.StatusCode = status;
    response.ContentType = contentType + "; charset=utf-8";
    response.ContentLength64 = bytes.Length;
    response.OutputStream.Write(bytes, 0, bytes.Length);
}
