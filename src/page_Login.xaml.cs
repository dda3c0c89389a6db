using Facebook;
using Microsoft.Phone.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.ComponentModel;
using System.Collections.Generic;

namespace FacebookApi_Welvetia
{
    public partial class page_Login : PhoneApplicationPage
    {
        /// <summary>
        /// The token-less client made in the constructor is replaced once a token arrives, so only
        /// the replacement can make authorised requests.
        /// </summary>
        private FacebookClient fbClient;

        public page_Login()
        {
            InitializeComponent();
            fbClient = new FacebookClient();

            //When Web_Browser is loaded, it will control the URI.
            web_Browser.Loaded += new RoutedEventHandler(login_Loaded);
        }

        /// <summary>
        /// Load page after it has refrshed. If user has not loged in, then execute login(). If already loged in then go to the main page.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void login_Loaded(object sender, RoutedEventArgs e)
        {
            if (!App._loggedIn)
                login();
            else
                NavigationService.Navigate(new Uri("/MainPage.xaml", UriKind.Relative));
        }

        /// <summary>
        /// Refresh the Browser and let user log in using Facebook Login Service.
        /// </summary>
        private void login()
        {
            var parameters = new Dictionary<string, object>();
            // Asking for "token" makes the login service return the access token directly in the
            // redirect URI, which web_Browser_Navigated reads back.
            parameters["response_type"] = "token";

            Uri loginUrl = FacebookOAuthClient.GetLoginUrl(App._appId, null, App._permissions, parameters);
            web_Browser.Navigate(loginUrl);
        }

        /// <summary>
        /// When login is completed, get token and user id.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void web_Browser_Navigated(object sender, NavigationEventArgs e)
        {
            FacebookOAuthResult oauthResult;
            // Navigated fires for every page the browser loads, including the login form itself.
            // TryParse only succeeds on the final redirect, so other pages are ignored.
            if (FacebookOAuthResult.TryParse(e.Uri, out oauthResult))
            {
                if (oauthResult.IsSuccess)
                {
                    App._accessToken = oauthResult.AccessToken;

                    fbClient = new FacebookClient(oauthResult.AccessToken);
                    // The flag is set before loginOk so that MainPage enables its publish buttons
                    // the next time it loads.
                    App._loggedIn = true;
                    loginOk();
                }
                else
                {
                    App._loggedIn = false;
                    MessageBox.Show(oauthResult.ErrorDescription);
                }
            }
        }

        private void loginOk()
        {
            // A new handler is attached on each call, so calling loginOk twice on this client
            // would run the handler twice for one reply.
            fbClient.GetCompleted += (o, e) =>
            {
                if (e.Error == null)
                {
                    IDictionary<string, object> result = (IDictionary<string, object>)e.GetResultData();
                    // The list is filled through the Dispatcher because the reply can arrive off
                    // the UI thread.
                    Dispatcher.BeginInvoke(() =>
                    {
                        MyData.ItemsSource = result;
                    });
                }
                else
                    Dispatcher.BeginInvoke(() => MessageBox.Show(e.Error.Message));
            };
            fbClient.GetAsync("/me");
        }

        private void PhoneApplicationPage_BackKeyPress(object sender, CancelEventArgs e)
        {
        }
    }
}
