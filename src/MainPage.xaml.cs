/*
 * Runs the app's main page. On each Loaded event it reads App's shared login flag and token to
 * enable either the login button or the two publish buttons. When logged in, it asks the Graph API
 * "/me" for the user's profile and keeps the fields it needs. The reply arrives off the UI thread,
 * so every screen update is queued on the Dispatcher. The buttons move to the login, post and
 * image pages.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Facebook;
using System.Collections.Generic;
using System.Windows.Media.Imaging;

namespace FacebookApi_Welvetia
{
    public partial class MainPage : PhoneApplicationPage
    {
        private FacebookClient fbClient; 
        private string userName;
        private string userId;
        private string userPicture;
        public string UserName { get { return userName; } set { userName = value; } }
        public string UserId { get { return userId; } set { userId = value; } }
        public string UserPicture { get { return userPicture; } set { userPicture = value; } }

        public MainPage()
        {
            InitializeComponent();
            fbClient = new FacebookClient();
        }

        private void btn_login_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new Uri("/page_Login.xaml", UriKind.Relative));
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            // App._loggedIn is set by the login page, so returning here after login swaps which
            // buttons can be pressed.
            btn_login.IsEnabled = !App._loggedIn;
            btn_publishImage.IsEnabled = App._loggedIn;
            btn_publishPost.IsEnabled = App._loggedIn; 
            
            if (App._loggedIn){
                
                // Loaded can fire again on every return to this page, and a fresh client each time
                // means the handler below stays attached to only that client.
                fbClient = new FacebookClient(App._accessToken);
                fbClient.GetCompleted += (o, arg) =>
                {
                    if (arg.Error == null)
                    {
                        IDictionary<string, object> result = (IDictionary<string, object>)arg.GetResultData();
                        userName = result["name"].ToString();
                        userId = result["id"].ToString();
                        userPicture = result["picture"].ToString();

                        // These queued actions run in order, so userAvatar only runs after
                        // userPicture has been filled above.
                        Dispatcher.BeginInvoke(() => DataContext = this);
                        Dispatcher.BeginInvoke(() => text_WelcomeMsg.Text = "Hello " + userName + "!");
                        Dispatcher.BeginInvoke(() => text_title.Visibility = Visibility.Collapsed);
                        Dispatcher.BeginInvoke(() => userAvatar());
                        Dispatcher.BeginInvoke(() =>
                        {
                            // The whole reply dictionary is listed, so each requested field shows
                            // as a key and value pair.
                            MyData.ItemsSource = result;
                        });
                    }
                    else
                        Dispatcher.BeginInvoke(() => MessageBox.Show(arg.Error.Message));
                };

                fbClient.GetAsync("/me", new Dictionary<string, object> 
                { 
                    { "fields", "id,name,first_name,last_name,picture" },
                    { "access_token", App._accessToken }
                });
            }
               
        }

        private void userAvatar()
        {
            // userPicture must hold an absolute URI, or this constructor throws on the UI thread.
            Uri uriImage = new Uri(userPicture, UriKind.Absolute);

            image_avatar.Source = new BitmapImage(uriImage);
        }

        private void btn_publishPost_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new Uri("/page_post.xaml", UriKind.Relative));
        }

        private void btn_publishImage_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new Uri("/page_image.xaml", UriKind.Relative));
        }
    }
}
