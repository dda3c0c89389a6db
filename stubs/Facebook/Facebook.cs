// Stand-in for the Facebook C# SDK: the members that the app uses, doing real HTTP to the Graph API
// at https://graph.facebook.com/ and the login dialog at https://www.facebook.com/, both replaced
// by the setting FACEBOOK_URL when it is set.
using System.ComponentModel;
using System.Net.Http.Headers;
using System.Text.Json;

namespace Facebook
{
    public class FacebookClient
    {
        readonly string accessToken;

        public FacebookClient() { }
        public FacebookClient(string accessToken) { this.accessToken = accessToken; }

        // Raised off the calling thread, as the SDK does, but before GetAsync or PostAsync returns.
        public event EventHandler<FacebookApiEventArgs> GetCompleted;
        public event EventHandler<FacebookApiEventArgs> PostCompleted;

        internal static string Url(string real) => Environment.GetEnvironmentVariable("FACEBOOK_URL") ?? real;

        internal static string Query(IEnumerable<KeyValuePair<string, object>> parameters) =>
            string.Join("&", parameters.Select(p => p.Key + "=" + Uri.EscapeDataString(Convert.ToString(p.Value))));

        public void GetAsync(string path) => GetAsync(path, new Dictionary<string, object>());

        public void GetAsync(string path, IDictionary<string, object> parameters) =>
            Raise(GetCompleted, Send(new HttpRequestMessage(HttpMethod.Get, Graph(path) + "?" + Query(WithToken(parameters)))));

        // A FacebookMediaObject among the parameters makes the form multipart.
        public void PostAsync(string path, IDictionary<string, object> parameters)
        {
            var all = WithToken(parameters);
            HttpContent content;
            if (all.Values.Any(v => v is FacebookMediaObject))
            {
                var form = new MultipartFormDataContent();
                foreach (var p in all)
                    if (p.Value is FacebookMediaObject media)
                    {
                        var file = new ByteArrayContent(media.GetValue());
                        file.Headers.ContentType = MediaTypeHeaderValue.Parse(media.ContentType);
                        form.Add(file, p.Key, media.FileName);
                    }
                    else
                        form.Add(new StringContent(Convert.ToString(p.Value)), p.Key);
                content = form;
            }
            else
                content = new FormUrlEncodedContent(all.Select(p => KeyValuePair.Create(p.Key, Convert.ToString(p.Value))));
            Raise(PostCompleted, Send(new HttpRequestMessage(HttpMethod.Post, Graph(path)) { Content = content }));
        }

        // A thread of its own raises the event, and the call waits for it.
        void Raise(EventHandler<FacebookApiEventArgs> completed, FacebookApiEventArgs e) =>
            Task.Factory.StartNew(() => completed?.Invoke(this, e), CancellationToken.None,
                TaskCreationOptions.LongRunning, TaskScheduler.Default).GetAwaiter().GetResult();

        static string Graph(string path) => Url("https://graph.facebook.com/") + path.TrimStart('/');

        Dictionary<string, object> WithToken(IDictionary<string, object> parameters)
        {
            var all = new Dictionary<string, object>(parameters);
            if (accessToken != null)
                all.TryAdd("access_token", accessToken);
            return all;
        }

        // A Graph error reply {"error":{"message":...}} becomes Error with that message.
        static FacebookApiEventArgs Send(HttpRequestMessage request)
        {
            using var http = new HttpClient();
            var reply = JsonSerializer.Deserialize<Dictionary<string, object>>(http.Send(request).Content.ReadAsStream());
            return reply.TryGetValue("error", out var error)
                ? new FacebookApiEventArgs(new Exception(((JsonElement)error).GetProperty("message").GetString()), null)
                : new FacebookApiEventArgs(null, reply);
        }
    }

    public class FacebookApiEventArgs : AsyncCompletedEventArgs
    {
        readonly object result;
        public FacebookApiEventArgs(Exception error, object result) : base(error, false, null) { this.result = result; }
        public object GetResultData() => result;
    }

    public class FacebookOAuthClient
    {
        // Without redirectUri the dialog returns to connect/login_success.html.
        public static Uri GetLoginUrl(string appId, Uri redirectUri, string[] extendedPermissions, IDictionary<string, object> parameters)
        {
            var dialog = FacebookClient.Url("https://www.facebook.com/");
            var query = new Dictionary<string, object>(parameters)
            {
                ["client_id"] = appId,
                ["redirect_uri"] = redirectUri ?? new Uri(dialog + "connect/login_success.html"),
                ["scope"] = string.Join(",", extendedPermissions)
            };
            return new Uri(dialog + "dialog/oauth?" + FacebookClient.Query(query));
        }
    }

    public class FacebookOAuthResult
    {
        public bool IsSuccess { get; private set; }
        public string AccessToken { get; private set; }
        public string ErrorDescription { get; private set; }

        // Succeeds on a uri whose fragment or query carries access_token or error.
        public static bool TryParse(Uri uri, out FacebookOAuthResult result)
        {
            var values = (uri.Query.TrimStart('?') + "&" + uri.Fragment.TrimStart('#')).Split('&')
                .Select(p => p.Split('=', 2)).Where(p => p.Length == 2)
                .ToLookup(p => p[0], p => Uri.UnescapeDataString(p[1].Replace('+', ' ')));
            string token = values["access_token"].FirstOrDefault(), error = values["error"].FirstOrDefault();
            result = token == null && error == null ? null : new FacebookOAuthResult
            {
                IsSuccess = error == null,
                AccessToken = token,
                ErrorDescription = values["error_description"].FirstOrDefault()
            };
            return result != null;
        }
    }

    public class FacebookMediaObject
    {
        byte[] value;
        public string FileName { get; set; }
        public string ContentType { get; set; }
        public FacebookMediaObject SetValue(byte[] value) { this.value = value; return this; }
        public byte[] GetValue() => value;
    }
}
