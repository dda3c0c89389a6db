// Stand-in for the phone SDK's Microsoft.Phone.* types: the frame and its pages, the browser, the
// application service and the camera, with only the members that the app uses.
using System.ComponentModel;
using System.Windows;
using System.Windows.Navigation;

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationPage : FrameworkElement
    {
        public NavigationService NavigationService { get; internal set; }
        public event EventHandler<CancelEventArgs> BackKeyPress;
        public void OnBackKeyPress(CancelEventArgs e) => BackKeyPress?.Invoke(this, e);
    }

    public class PhoneApplicationFrame : FrameworkElement
    {
        readonly Stack<PhoneApplicationPage> backStack = new();
        readonly NavigationService navigationService;
        public PhoneApplicationFrame() { navigationService = new NavigationService(this); }
        public object Content { get; private set; }
        public bool CanGoBack => backStack.Count > 0;
        public event EventHandler<NavigationEventArgs> Navigated;
        public event EventHandler<NavigationFailedEventArgs> NavigationFailed;

        // Creates the page whose XAML the uri names and keeps the page it leaves on the back stack.
        public bool Navigate(Uri source)
        {
            // Navigation is synchronous in this stub: the page is created and Navigated and Loaded
            // run before Navigate returns, whereas the phone's frame navigates asynchronously.
            var assembly = Application.Current.GetType().Assembly;
            var type = Application.Xaml(assembly, source).Attribute(Application.X + "Class").Value;
            var page = (PhoneApplicationPage)Activator.CreateInstance(assembly.GetType(type, true));
            if (Content is PhoneApplicationPage current)
                backStack.Push(current);
            Show(page, source);
            return true;
        }

        /// <summary>
        /// Going back raises Navigated with a null Uri in this stub; the phone's frame gives the
        /// uri of the page it returns to.
        /// </summary>
        public void GoBack() => Show(backStack.Pop(), null);

        void Show(PhoneApplicationPage page, Uri source)
        {
            Content = page;
            page.NavigationService = navigationService;
            Navigated?.Invoke(this, new NavigationEventArgs(source));
            foreach (var element in page.Descendants().ToList())
                element.OnLoaded();
        }
    }

    public class WebBrowser : FrameworkElement
    {
        public Uri Source { get; private set; }
        public event EventHandler<NavigationEventArgs> Navigated;

        // GETs the uri, following redirects; Source becomes the page it lands on, fragment included.
        public void Navigate(Uri uri)
        {
            using var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
            HttpResponseMessage response;
            while ((int)(response = http.Send(new HttpRequestMessage(HttpMethod.Get, uri))).StatusCode / 100 == 3)
                uri = new Uri(uri, response.Headers.Location);
            Source = uri;
            Navigated?.Invoke(this, new NavigationEventArgs(uri));
        }
    }
}

namespace Microsoft.Phone.Shell
{
    public class LaunchingEventArgs : EventArgs { }
    public class ActivatedEventArgs : EventArgs { }
    public class DeactivatedEventArgs : EventArgs { }
    public class ClosingEventArgs : EventArgs { }

    public class PhoneApplicationService : IApplicationLifetimeAware
    {
        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ClosingEventArgs> Closing;
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;
        public void Started() => Launching?.Invoke(this, new LaunchingEventArgs());
        public void Exiting() => Closing?.Invoke(this, new ClosingEventArgs());
    }
}

namespace Microsoft.Phone.Tasks
{
    public enum TaskResult { None, OK, Cancel }

    public class PhotoResult : EventArgs
    {
        public TaskResult TaskResult { get; init; }
        public Stream ChosenPhoto { get; init; }
        public string OriginalFileName { get; init; }
    }

    public class CameraCaptureTask
    {
        public event EventHandler<PhotoResult> Completed;

        // The camera's stand-in: the photo is the file that the setting CAMERA_PHOTO names.
        public void Show()
        {
            var path = Environment.GetEnvironmentVariable("CAMERA_PHOTO");
            // Completed is raised before Show returns and no camera appears; on the phone, Show
            // opens the camera and Completed comes later.
            Completed?.Invoke(this, path == null ? new PhotoResult { TaskResult = TaskResult.Cancel }
                : new PhotoResult { TaskResult = TaskResult.OK, ChosenPhoto = File.OpenRead(path), OriginalFileName = path });
        }
    }
}
