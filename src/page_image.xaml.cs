using Microsoft.Phone.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Resources;
using Microsoft.Phone.Tasks;
using System.IO;
using Facebook;
using System.Collections.Generic;
using System.Windows.Media.Imaging;

namespace FacebookApi_Welvetia
{
    public partial class page_image : PhoneApplicationPage
    {
        private FacebookClient fbClient;
        /// <summary>
        /// The chooser is created in the constructor so that Completed is attached again when the
        /// page is rebuilt on return from the camera.
        /// </summary>
        private CameraCaptureTask cameraTask;
        private string publishImage = "";
        private byte[] publishPhoto;
        
        public page_image()
        {
            InitializeComponent();
            //Create a client.

            fbClient = new FacebookClient(App._accessToken);

            //Create Image choose component.
            cameraTask = new CameraCaptureTask();
            cameraTask.Completed += new EventHandler<PhotoResult>(image_Completed);
            // The reply arrives off the UI thread, so its outcome is shown through the Dispatcher.
            fbClient.PostCompleted += (o, e) => Dispatcher.BeginInvoke(() => MessageBox.Show(e.Error == null
                ? "Image has been posted successfully.." : "Sorry, there's an error occured, please try again."));
        }

        private void btn_postPublish_Click(object sender, RoutedEventArgs e)
        {
            // If the box is unchecked and no photo has been taken, source stays empty.
            string source = "";
            //Determine source of image from imageSource altneratives 1 or 2.
            if (checkBox_imageSource_1.IsChecked == true)
                source = text_publishImageSource.Text;

            else if (checkBox_imageSource_1.IsChecked == false && publishImage != "")
                source = publishImage;

            string imageText = text_publishImageText.Text;

            StreamResourceInfo sri = null;
            try
            {
                Uri uri = new Uri(source, UriKind.RelativeOrAbsolute);

                // The camera's photo is not in the app package, so it is read from the bytes kept
                // when it was taken.
                sri = checkBox_imageSource_1.IsChecked == false && publishPhoto != null
                    ? new StreamResourceInfo(new MemoryStream(publishPhoto), null) : Application.GetResourceStream(uri);

                // The buffer is sized to the whole stream and filled by one Read. A length above
                // Int32.MaxValue makes Convert.ToInt32 throw, which the catch handles.
                byte[] data = new byte[sri.Stream.Length];

                sri.Stream.Read(data, 0, Convert.ToInt32(sri.Stream.Length));

                // FileName repeats the source path, and the content type is always image/jpg
                // whatever the file really is.
                var media = new FacebookMediaObject 
                {
                    FileName = source,
                    ContentType = "image/jpg"
                };

                //The image's source file.
                media.SetValue(data);

                var parameters = new Dictionary<string, object>();
                //Get the user's token
                parameters.Add("access_token", App._accessToken);
                //Upload image to the album
                parameters.Add("source", media);
                //Image's text.
                parameters.Add("message", imageText);

                // For example, album id 123 gives the path "/123/photos".
                fbClient.PostAsync("/" + App._albumId + "/photos", parameters);
                
            }
            catch (Exception ex)
            {
                MessageBox.Show("Sorry, there's an error occured, please try again.");
            }
            finally
            {
                if (sri != null)
                    sri.Stream.Close();
            }
        }

        private void btn_publishImageBrowse_Click(object sender, RoutedEventArgs e)
        {
            cameraTask.Show();
        }

        private void image_Completed(object sender, PhotoResult e)
        {
            if (e.TaskResult == TaskResult.OK)
            {
                //Create a bitmaap to show the image.
                BitmapImage image = new BitmapImage();
                image.SetSource(e.ChosenPhoto);
                // The photo's bytes are kept for publishing; its file name becomes the upload's.
                publishPhoto = new byte[e.ChosenPhoto.Length];
                e.ChosenPhoto.Position = 0;
                e.ChosenPhoto.Read(publishPhoto, 0, publishPhoto.Length);
                publishImage = e.OriginalFileName;
                // Unchecking the box makes the next publish use the camera photo instead of the
                // typed source.
                checkBox_imageSource_1.IsChecked = false;
                imageBox_1.Source = image;
            }
        }
    }
}
