// Stand-in for Silverlight's System.Windows.* types of the phone SDK: only the types and members
// that the app uses, with XAML loading, {Binding}, Loaded, the Dispatcher and MessageBox.
using System.Collections;
using System.Reflection;
using System.Windows.Resources;
using System.Xml.Linq;

namespace System.Windows
{
    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);
    public class RoutedEventArgs : EventArgs { }
    public class ApplicationUnhandledExceptionEventArgs : EventArgs { }
    public enum Visibility { Visible, Collapsed }

    public class DependencyObject
    {
        static readonly Threading.Dispatcher dispatcher = new();
        public Threading.Dispatcher Dispatcher => dispatcher;
    }

    public class UIElement : DependencyObject
    {
        public Visibility Visibility { get; set; }
    }

    public class FrameworkElement : UIElement
    {
        object dataContext;
        internal readonly List<(PropertyInfo Target, string Path)> Bindings = new();
        public string Name { get; set; }
        public FrameworkElement Parent { get; private set; }
        public List<FrameworkElement> Children { get; } = new();
        public event RoutedEventHandler Loaded;

        // Inherited from the parent, as in Silverlight; setting it applies the bindings below.
        public object DataContext
        {
            get => dataContext ?? Parent?.DataContext;
            set
            {
                dataContext = value;
                // Bindings are applied only when some ancestor's DataContext is set, and the
                // values are turned into strings; Silverlight bindings also follow
                // INotifyPropertyChanged and convert to the target type.
                foreach (var element in Descendants())
                    foreach (var (target, path) in element.Bindings)
                        target.SetValue(element, element.DataContext?.GetType().GetProperty(path)?.GetValue(element.DataContext)?.ToString());
            }
        }

        public IEnumerable<FrameworkElement> Descendants() => Children.SelectMany(c => c.Descendants()).Prepend(this);
        public object FindName(string name) => Descendants().FirstOrDefault(e => e.Name == name);
        internal void Add(FrameworkElement child) { child.Parent = this; Children.Add(child); }
        internal void OnLoaded() => Loaded?.Invoke(this, new RoutedEventArgs());
    }

    public interface IApplicationLifetimeAware
    {
        void Started();
        void Exiting();
    }

    public class Application
    {
        internal static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";
        public static Application Current { get; private set; }
        public Interop.SilverlightHost Host { get; } = new();
        public List<object> ApplicationLifetimeObjects { get; } = new();
        public UIElement RootVisual { get; set; }
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        internal readonly System.Threading.Thread Thread = System.Threading.Thread.CurrentThread;
        public Application() { Current = this; }

        // The app package's stand-in: the file at the uri's path, relative to the working folder
        // or absolute; null when there is none.
        public static StreamResourceInfo GetResourceStream(Uri uriResource)
        {
            var path = uriResource.IsAbsoluteUri ? uriResource.LocalPath : uriResource.OriginalString;
            return File.Exists(path) ? new StreamResourceInfo(File.OpenRead(path), null) : null;
        }

        internal static XElement Xaml(Assembly assembly, Uri uri) =>
            XElement.Load(assembly.GetManifestResourceStream(uri.OriginalString.Split('/').Last()));

        // Builds the element tree of the embedded XAML; its root element is the component itself.
        public static void LoadComponent(object component, Uri resourceLocator) =>
            Build(Xaml(component.GetType().Assembly, resourceLocator), component, component);

        static object Build(XElement xaml, object target, object component)
        {
            var ns = xaml.Name.NamespaceName;
            target ??= Activator.CreateInstance(typeof(Application).Assembly.GetType((ns.StartsWith("clr-namespace:")
                ? ns.Substring(14).Split(';')[0] : "System.Windows.Controls") + "." + xaml.Name.LocalName, true));
            var type = target.GetType();
            foreach (var attribute in xaml.Attributes().Where(a => !a.IsNamespaceDeclaration))
            {
                string name = attribute.Name.LocalName, value = attribute.Value;
                if (attribute.Name == X + "Name")
                    ((FrameworkElement)target).Name = value;
                else if (attribute.Name.Namespace != XNamespace.None)
                    continue;
                else if (type.GetEvent(name) is EventInfo e)
                    e.AddEventHandler(target, component.GetType()
                        .GetMethod(value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                        .CreateDelegate(e.EventHandlerType, component));
                else if (type.GetProperty(name) is PropertyInfo p && p.CanWrite)
                {
                    if (value.StartsWith("{Binding "))
                        ((FrameworkElement)target).Bindings.Add((p, value.Substring(9).TrimEnd('}').Trim()));
                    // Markup extensions are never resolved here, apart from recording {Binding
                    // ...}, unlike Silverlight, which resolves them.
                    if (value.StartsWith("{"))
                        continue;
                    var t = Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType;
                    // Only enum, bool and string attribute values are set; others, such as
                    // numbers, are dropped, whereas Silverlight's XAML parser converts them.
                    if (t.IsEnum || t == typeof(bool) || t.IsAssignableFrom(typeof(string)))
                        p.SetValue(target, t.IsEnum ? Enum.Parse(t, value) : t == typeof(bool) ? bool.Parse(value) : value);
                }
            }
            foreach (var child in xaml.Elements())
            {
                if (child.Name.LocalName == "Application.ApplicationLifetimeObjects")
                    ((Application)target).ApplicationLifetimeObjects.AddRange(child.Elements().Select(c => Build(c, null, component)));
                else if (!child.Name.LocalName.Contains('.'))
                    ((FrameworkElement)target).Add((FrameworkElement)Build(child, null, component));
            }
            return target;
        }
    }

    public static class MessageBox
    {
        // The phone shows the text until it is dismissed; here it is printed. Only the UI thread may
        // show it.
        public static void Show(string messageBoxText)
        {
            // Returns void in this stub, where Silverlight's MessageBox.Show returns a
            // MessageBoxResult.
            if (System.Threading.Thread.CurrentThread != Application.Current.Thread)
                throw new UnauthorizedAccessException("Invalid cross-thread access.");
            Console.WriteLine("MessageBox: " + messageBoxText);
        }
    }
}

namespace System.Windows.Interop
{
    public class SilverlightHost
    {
        public Settings Settings { get; } = new();
    }

    public class Settings
    {
        public bool EnableFrameRateCounter { get; set; }
    }
}

namespace System.Windows.Resources
{
    public class StreamResourceInfo
    {
        /// <summary>
        /// contentType is dropped here; the real StreamResourceInfo keeps it as ContentType.
        /// </summary>
        public StreamResourceInfo(Stream stream, string contentType) { Stream = stream; }
        public Stream Stream { get; }
    }
}

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        static readonly Queue<Action> queue = new();
        /// <summary>
        /// Queued actions run only when Dispatcher.Run is called, on the caller's thread, from one
        /// static queue shared by every element; in Silverlight the UI thread runs them on its own.
        /// </summary>
        public void BeginInvoke(Action a) => queue.Enqueue(a);

        // Runs what was queued, as the phone's UI thread does after each input.
        public static void Run()
        {
            while (queue.TryDequeue(out var a))
                a();
        }
    }
}

namespace System.Windows.Navigation
{
    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(Uri uri) { Uri = uri; }
        public Uri Uri { get; }
    }

    public class NavigationFailedEventArgs : EventArgs { }

    public class NavigationService
    {
        readonly Microsoft.Phone.Controls.PhoneApplicationFrame frame;
        internal NavigationService(Microsoft.Phone.Controls.PhoneApplicationFrame frame) { this.frame = frame; }
        public bool Navigate(Uri source) => frame.Navigate(source);
    }
}

namespace System.Windows.Media
{
    public class ImageSource { }
}

namespace System.Windows.Media.Imaging
{
    public class BitmapImage : ImageSource
    {
        byte[] photo;
        public BitmapImage() { }
        public BitmapImage(Uri uriSource) { UriSource = uriSource; }
        public Uri UriSource { get; set; }
        public void SetSource(Stream streamSource) { var copy = new MemoryStream(); streamSource.CopyTo(copy); photo = copy.ToArray(); }
        public override string ToString() => UriSource?.ToString() ?? $"photo of {photo?.Length} bytes";
    }
}

namespace System.Windows.Controls
{
    public class Grid : FrameworkElement { }
    public class StackPanel : FrameworkElement { }
    public class TextBlock : FrameworkElement { public string Text { get; set; } }
    public class TextBox : FrameworkElement { public string Text { get; set; } = ""; }
    public class CheckBox : FrameworkElement { public bool? IsChecked { get; set; } = false; }
    public class Image : FrameworkElement { public Media.ImageSource Source { get; set; } }
    public class ListBox : FrameworkElement { public IEnumerable ItemsSource { get; set; } }

    public class Button : FrameworkElement
    {
        public object Content { get; set; }
        public bool IsEnabled { get; set; } = true;
        public event RoutedEventHandler Click;
        public void OnClick() => Click?.Invoke(this, new RoutedEventArgs());
    }
}
