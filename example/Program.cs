// The phone's part: creates App as the phone does, takes a command a line from standard input
// (tap NAME, type NAME TEXT, back) and prints the screen after each.
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using FacebookApi_Welvetia;
using Microsoft.Phone.Controls;

var app = Phone.Start();
string line;
// Each line is one command. Input returns false only after it has already run Close, so return
// leaves without reaching the Close below, which runs only when standard input ends.
while ((line = Console.ReadLine()) != null)
    if (!Phone.Input(app, line))
        return;
Phone.Close(app);

public static class Phone
{
    public static App Start()
    {
        var app = new App();
        // Each service gets Started, raising Launching, before the first page is created, as on
        // the phone.
        foreach (IApplicationLifetimeAware service in app.ApplicationLifetimeObjects)
            service.Started();
        app.RootFrame.Navigate(new Uri("/MainPage.xaml", UriKind.Relative));
        Show(app);
        return app;
    }

    // Returns false once the app has closed: the Back key on the first page closes it.
    public static bool Input(App app, string line)
    {
        var page = (PhoneApplicationPage)app.RootFrame.Content;
        // Split into at most three parts, so typed text keeps its spaces: "type text_publishPost
        // Hello from the phone" gives type, text_publishPost and "Hello from the phone".
        var words = line.Split(' ', 3);
        var element = words.Length > 1 ? page.FindName(words[1]) : null;
        // An unknown command or name, a disabled button or a control of another kind matches no
        // branch and only reprints the screen. A checkbox tap treats null as unchecked, and "type
        // NAME" with no text empties the box.
        if (words[0] == "tap" && element is Button button && button.IsEnabled)
            button.OnClick();
        else if (words[0] == "tap" && element is CheckBox box)
            box.IsChecked = box.IsChecked != true;
        else if (words[0] == "type" && element is TextBox text)
            text.Text = words.Length > 2 ? words[2] : "";
        else if (words[0] == "back")
        {
            // Handlers of the page's BackKeyPress may set Cancel to stay on the page.
            var args = new CancelEventArgs();
            page.OnBackKeyPress(args);
            if (!args.Cancel)
            {
                if (!app.RootFrame.CanGoBack)
                {
                    Close(app);
                    return false;
                }
                // GoBack pops the previous page and shows it again, so its Loaded handlers run
                // once more.
                app.RootFrame.GoBack();
            }
        }
        Show(app);
        return true;
    }

    public static void Close(App app)
    {
        foreach (IApplicationLifetimeAware service in app.ApplicationLifetimeObjects)
            service.Exiting();
    }

    // Runs the dispatcher's queue, then prints what RootVisual shows.
    static void Show(App app)
    {
        // Runs the queued work first, so whatever handlers passed to BeginInvoke during the input
        // is on screen before it is printed.
        Dispatcher.Run();
        var page = (FrameworkElement)((PhoneApplicationFrame)app.RootVisual).Content;
        Console.WriteLine("==== " + page.GetType().Name);
        Print(page);
    }

    /// <summary>
    /// Prints depth first, each element before its children and at most one line per element. A
    /// Collapsed element hides its whole subtree, while an empty TextBlock or a ListBox without
    /// items still lets its children print.
    /// </summary>
    static void Print(FrameworkElement element)
    {
        if (element.Visibility == Visibility.Collapsed)
            return;
        if (element is TextBlock block && !string.IsNullOrEmpty(block.Text))
            Console.WriteLine(block.Text);
        else if (element is TextBox text)
            Console.WriteLine(text.Name + ": " + text.Text);
        else if (element is Button button)
            Console.WriteLine("[" + button.Content + "]" + (button.IsEnabled ? "" : " disabled"));
        else if (element is CheckBox box)
            Console.WriteLine((box.IsChecked == true ? "[x] " : "[ ] ") + box.Name);
        else if (element is Image image && image.Source != null)
            Console.WriteLine(image.Name + ": " + image.Source);
        else if (element is ListBox list && list.ItemsSource != null)
            foreach (var item in list.ItemsSource)
                Console.WriteLine("  " + item);
        else if (element is WebBrowser browser)
            Console.WriteLine("browser: " + browser.Source);
        foreach (var child in element.Children)
            Print(child);
    }
}
