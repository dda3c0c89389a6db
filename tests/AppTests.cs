using System.Windows;
using System.Windows.Threading;
using FacebookApi_Welvetia;
using Microsoft.Extensions.Hosting;
using Microsoft.Phone.Controls;
using Xunit;

// Drives App the way example/ does, against the Graph stand-in started here on a free loopback port.
public class AppTests
{
    static readonly string graph;
    readonly StringWriter output = new();
    App app;

    static AppTests()
    {
        var server = GraphServer.Build(new[] { "--urls", "http://127.0.0.1:0" });
        server.Start();
        graph = server.Urls.First() + "/";
        Environment.SetEnvironmentVariable("FACEBOOK_URL", graph);
    }

    public AppTests()
    {
        // App keeps its login state in statics, which would otherwise carry over from one test to
        // the next.
        App._loggedIn = false;
        App._accessToken = null;
        // Phone prints its screens here and MessageBox prints its messages here, so both can be
        // asserted on.
        Console.SetOut(output);
    }

    // Starts the app, gives it the lines and returns the last screen.
    string Run(params string[] lines)
    {
        // One app per test instance; later Run calls in the same test continue where the earlier
        // ones stopped.
        app ??= Phone.Start();
        foreach (var line in lines)
            Phone.Input(app, line);
        // Every screen starts with "====", so the last one runs to the end of the output; with no
        // lines given, that is the screen Start printed.
        return output.ToString().Substring(output.ToString().LastIndexOf("===="));
    }

    // Gives the lines, then taps Publish: the message shows and the Graph stand-in keeps nothing.
    void PublishIsRefused(string message, Func<int> sent, params string[] lines)
    {
        Run(lines);
        // Measured after the setup lines, so only the Publish tap counts; cutting at shown keeps
        // an earlier identical message from passing the check.
        var before = sent();
        var shown = output.ToString().Length;
        Run("tap btn_postPublish");
        Assert.Contains("MessageBox: " + message, output.ToString().Substring(shown));
        Assert.Equal(before, sent());
    }

    // The browser on page_Login lands on the redirect with these parameters.
    void Redirect(string parameters)
    {
        var browser = (WebBrowser)((FrameworkElement)app.RootFrame.Content).FindName("web_Browser");
        browser.Navigate(new Uri(graph + "connect/login_success.html" + parameters));
        // Runs the queued work here, as Phone.Show would, because this navigation does not go
        // through Phone.Input.
        Dispatcher.Run();
    }

    static void ExpireToken()
    {
        // Locked because the server's request handlers lock Tokens from their own threads.
        lock (GraphServer.Tokens)
            GraphServer.Tokens.Remove(App._accessToken);
    }

    static string WriteFile(int size)
    {
        var path = Path.GetTempFileName();
        // Bytes are 0, 7, 14 and so on, wrapping at 256 (i = 37 gives 259, stored as 3).
        File.WriteAllBytes(path, Enumerable.Range(0, size).Select(i => (byte)(i * 7)).ToArray());
        return path;
    }

    [Fact]
    public void StartShowsMainPageLoggedOut()
    {
        var screen = Run();
        Assert.StartsWith("==== MainPage", screen);
        Assert.Contains("Please log in.\n[Login]\n[Publish post] disabled\n[Publish image] disabled\n", screen);
    }

    [Fact]
    public void LoginKeepsTheTokenAndListsTheReplyOfMe()
    {
        var screen = Run("tap btn_login");
        Assert.True(App._loggedIn);
        Assert.Contains(App._accessToken, GraphServer.Tokens);
        Assert.StartsWith("==== page_Login", screen);
        Assert.Contains("#access_token=" + App._accessToken + "&", screen);
        Assert.Contains("[gender, female]", screen);
    }

    [Fact]
    public void BackShowsTheProfile()
    {
        var screen = Run("tap btn_login", "back");
        Assert.StartsWith("==== MainPage", screen);
        Assert.DoesNotContain("Please log in.", screen);
        Assert.Contains("[Login] disabled\n[Publish post]\n[Publish image]\n", screen);
        Assert.Contains("image_avatar: https://graph.facebook.com/100001234567890/picture\nHello Ada Lovelace!\n100001234567890\n", screen);
        Assert.Contains("[first_name, Ada]\n  [last_name, Lovelace]\n  [picture, ", screen);
        Assert.DoesNotContain("[gender", screen);
    }

    [Fact]
    public void ARedirectWithAnErrorShowsItsDescriptionAndStaysLoggedOut()
    {
        Run("tap btn_login");
        // TryParse turns each + into a space and unescapes the value, which gives the sentence
        // asserted below.
        Redirect("?error=access_denied&error_description=The+user+denied+your+request.");
        Assert.Contains("MessageBox: The user denied your request.", output.ToString());
        Assert.False(App._loggedIn);
    }

    [Fact]
    public void ATokenThatGraphDidNotIssueShowsItsError()
    {
        Run("tap btn_login");
        Redirect("#access_token=not-issued&expires_in=0");
        Assert.Contains("MessageBox: Invalid OAuth access token.", output.ToString());

        Run("back");
        // The message is expected once more after Back; Split returns one more part than there are
        // occurrences.
        Assert.Equal(2, output.ToString().Split("MessageBox: Invalid OAuth access token.").Length - 1);
    }

    [Fact]
    public void LoginPageShownWhileLoggedInGoesOnToMainPage()
    {
        Run("tap btn_login", "back");
        app.RootFrame.Navigate(new Uri("/page_Login.xaml", UriKind.Relative));
        Assert.IsType<MainPage>(app.RootFrame.Content);
    }

    [Fact]
    public void PublishPostSendsTheTextAndRefusesAnEmptyOne()
    {
        Func<int> posts = () => GraphServer.Posts.Count;
        // Publishing with the post text box left empty must be refused before anything reaches
        // Graph.
        PublishIsRefused("Message input can not be empty.", posts, "tap btn_login", "back", "tap btn_publishPost");

        Run("type text_publishPost Hello from the phone", "tap btn_postPublish");
        Assert.Contains("MessageBox: Post has been posted successfully..", output.ToString());
        Assert.Equal("Hello from the phone", GraphServer.Posts.Last());

        // With the token removed the server refuses the request, and the app must show its general
        // error and store nothing.
        ExpireToken();
        PublishIsRefused("Sorry, there's an error occured, please try again.", posts);
    }

    [Fact]
    public void PublishImageUploadsTheTypedSourceAndRefusesOneThatNamesNoFile()
    {
        const string sorry = "Sorry, there's an error occured, please try again.";
        Func<int> photos = () => GraphServer.Photos.Count;
        PublishIsRefused(sorry, photos, "tap btn_login", "back", "tap btn_publishImage");
        // A typed source that names no existing file is refused the same way.
        PublishIsRefused(sorry, photos, "type text_publishImageSource http://my host/a.jpg");

        var path = WriteFile(3000);
        Run("type text_publishImageText A photo", "type text_publishImageSource " + path, "tap btn_postPublish");
        Assert.Contains("MessageBox: Image has been posted successfully..", output.ToString());
        var photo = GraphServer.Photos.Last();
        // The server records the multipart file name, here the typed path, together with the album
        // in the URL path.
        Assert.Equal(("YOUR_ALBUM_ID", path, "A photo"), (photo.Album, photo.FileName, photo.Message));
        Assert.Equal(File.ReadAllBytes(path), photo.Bytes);

        ExpireToken();
        PublishIsRefused(sorry, photos);
    }

    [Fact]
    public void TakePhotoShowsTheCameraPhotoAndPublishUploadsIt()
    {
        var path = WriteFile(5000);
        Environment.SetEnvironmentVariable("CAMERA_PHOTO", path);
        var screen = Run("tap btn_login", "back", "tap btn_publishImage", "tap btn_publishImageBrowse");
        Environment.SetEnvironmentVariable("CAMERA_PHOTO", null);
        Assert.Contains("[ ] checkBox_imageSource_1\n", screen);
        // A BitmapImage filled through SetSource prints its byte count, here the 5000 bytes
        // written above.
        Assert.Contains("imageBox_1: photo of 5000 bytes\n", screen);

        // The photo is not in the app package: publishing must not need its file.
        var bytes = File.ReadAllBytes(path);
        // Deleting the file before Publish shows that the upload uses bytes read at capture time,
        // not the file.
        File.Delete(path);
        Run("tap btn_postPublish");
        Assert.Equal(bytes, GraphServer.Photos.Last().Bytes);
    }
}
