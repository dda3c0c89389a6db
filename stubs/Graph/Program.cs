// Stand-in for Facebook's Graph API and login dialog: a program on loopback, by default on
// http://127.0.0.1:5080. It keeps the tokens it issues, the posts and the photos in memory.
using System.Text.Json.Nodes;

GraphServer.Build(args).Run();

public static class GraphServer
{
    public static readonly HashSet<string> Tokens = new();
    public static readonly List<string> Posts = new();
    public static readonly List<(string Album, string FileName, byte[] Bytes, string Message)> Photos = new();

    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
        var app = builder.Build();
        if (app.Configuration["urls"] == null)
            app.Urls.Add("http://127.0.0.1:5080");

        // The login dialog: the user counts as signed in and agreeing.
        app.MapGet("/dialog/oauth", (string redirect_uri) =>
        {
            var token = Guid.NewGuid().ToString("N");
            lock (Tokens)
                Tokens.Add(token);
            return Results.Redirect(redirect_uri + "#access_token=" + token + "&expires_in=0");
        });
        app.MapGet("/connect/login_success.html", () => Results.Content("", "text/html"));

        app.MapGet("/me", (string access_token, string fields) =>
        {
            if (!Issued(access_token))
                return Refused();
            var me = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "me.json"))).AsObject();
            if (fields != null)
                foreach (var field in me.Select(p => p.Key).Except(fields.Split(',')).ToList())
                    me.Remove(field);
            return Results.Json(me);
        });

        app.MapPost("/me/feed", async (HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            if (!Issued(form["access_token"]))
                return Refused();
            lock (Posts)
                Posts.Add(form["message"]);
            Console.WriteLine("Graph: posted to me/feed: " + form["message"]);
            return Results.Json(new { id = Guid.NewGuid().ToString("N") });
        });

        app.MapPost("/{album}/photos", async (string album, HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            if (!Issued(form["access_token"]))
                return Refused();
            var file = form.Files["source"];
            var bytes = new MemoryStream();
            await file.CopyToAsync(bytes);
            lock (Photos)
                Photos.Add((album, file.FileName, bytes.ToArray(), form["message"]));
            Console.WriteLine($"Graph: photo in album {album}: {file.FileName}, {bytes.Length} bytes, message: {form["message"]}");
            return Results.Json(new { id = Guid.NewGuid().ToString("N") });
        });
        return app;
    }

    static bool Issued(string token)
    {
        lock (Tokens)
            return token != null && Tokens.Contains(token);
    }

    /// <summary>
    /// The error carries only message and type, without the numeric code that Graph API errors
    /// include (190 for an invalid token).
    /// </summary>
    static IResult Refused() =>
        Results.Json(new { error = new { message = "Invalid OAuth access token.", type = "OAuthException" } }, statusCode: 400);
}
