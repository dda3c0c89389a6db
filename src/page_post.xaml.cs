using Microsoft.Phone.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Tasks;
using Facebook;
using System.Collections.Generic;

namespace FacebookApi_Welvetia
{
    public partial class page_post : PhoneApplicationPage
    {
        private FacebookClient fbClient;
        public page_post()
        {
            InitializeComponent();
            fbClient = new FacebookClient(App._accessToken);
            // The reply arrives off the UI thread, so its outcome is shown through the Dispatcher.
            fbClient.PostCompleted += (o, e) => Dispatcher.BeginInvoke(() => MessageBox.Show(e.Error == null
                ? "Post has been posted successfully.." : "Sorry, there's an error occured, please try again."));
        }

        private void btn_postPublish_Click(object sender, RoutedEventArgs e)
        {
            //Fetch Message text.
            string msg = text_publishPost.Text;
            // Null or empty text is rejected before any request is built.
            if(!string.IsNullOrEmpty(msg))
            {
                try
                {
                    //Publish your post on your wall.
                    var parameters = new Dictionary<string, object>();
                    parameters.Add("access_token", App._accessToken);
                    parameters.Add("message", msg);
                    // PostAsync returns before the server replies, so the catch below only sees
                    // errors raised while the request is being started; PostCompleted shows the reply.
                    fbClient.PostAsync("/me/feed", parameters);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Sorry, there's an error occured, please try again.");
                }
            }
            else
            {
                MessageBox.Show("Message input can not be empty.");
            }
        }
    }
}
