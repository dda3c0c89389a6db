using System.Windows;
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
        App._loggedIn = false;
        App._accessToken = null;
        Console.SetOut(output);
    }

    // Starts the app, gives it the lines and returns the last screen.
    string Run(params string[] lines)
    {
        app ??= Phone.Start();
        foreach (var line in lines)
            Phone.Input(app, line);
        return output.ToString().Substring(output.ToString().LastIndexOf("===="));
    }

    // Taps Publish on the page that the button opens, with nothing to send: the message shows and
    // the Graph stand-in gets nothing.
    void PublishingNothingIsRefused(string button, string message, Func<int> sent)
    {
        Run("tap btn_login", "back", "tap " + button);
        var before = sent();
        Run("tap btn_postPublish");
        Assert.Contains("MessageBox: " + message, output.ToString());
        Assert.Equal(before, sent());
    }

    static string WriteFile(int size)
    {
        var path = Path.GetTempFileName();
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
        var browser = (WebBrowser)((FrameworkElement)app.RootFrame.Content).FindName("web_Browser");
        browser.Navigate(new Uri(graph + "connect/login_success.html?error=access_denied&error_description=The+user+denied+your+request."));
        Assert.Contains("MessageBox: The user denied your request.", output.ToString());
        Assert.False(App._loggedIn);
    }

    [Fact]
    public void ATokenThatGraphDidNotIssueShowsItsError()
    {
        App._loggedIn = true;
        App._accessToken = "not-issued";
        Run();
        Assert.Contains("MessageBox: Invalid OAuth access token.", output.ToString());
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
        PublishingNothingIsRefused("btn_publishPost", "Message input can not be empty.", () => GraphServer.Posts.Count);

        Run("type text_publishPost Hello from the phone", "tap btn_postPublish");
        Assert.Contains("MessageBox: Post has been posted successfully..", output.ToString());
        Assert.Equal("Hello from the phone", GraphServer.Posts.Last());
    }

    [Fact]
    public void PublishImageUploadsTheTypedSourceAndRefusesOneThatNamesNoFile()
    {
        PublishingNothingIsRefused("btn_publishImage", "Sorry, there's an error occured, please try again.", () => GraphServer.Photos.Count);

        var path = WriteFile(3000);
        Run("type text_publishImageText A photo", "type text_publishImageSource " + path, "tap btn_postPublish");
        Assert.Contains("MessageBox: Image has been posted successfully..", output.ToString());
        var photo = GraphServer.Photos.Last();
        Assert.Equal(("YOUR_ALBUM_ID", path, "A photo"), (photo.Album, photo.FileName, photo.Message));
        Assert.Equal(File.ReadAllBytes(path), photo.Bytes);
    }

    [Fact]
    public void TakePhotoShowsTheCameraPhotoAndPublishUploadsIt()
    {
        var path = WriteFile(5000);
        Environment.SetEnvironmentVariable("CAMERA_PHOTO", path);
        var screen = Run("tap btn_login", "back", "tap btn_publishImage", "tap btn_publishImageBrowse");
        Environment.SetEnvironmentVariable("CAMERA_PHOTO", null);
        Assert.Contains("[ ] checkBox_imageSource_1\n", screen);
        Assert.Contains("imageBox_1: photo of 5000 bytes\n", screen);

        Run("tap btn_postPublish");
        Assert.Equal(File.ReadAllBytes(path), GraphServer.Photos.Last().Bytes);
    }
}
