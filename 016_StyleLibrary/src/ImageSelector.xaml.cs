/*
 * Lets the user pick an image and exposes its relative path as the ImageSrc dependency property,
 * which defaults to default_src. Button_Click copies a picked file from outside startupPath's
 * Images folder into that folder and sets ImageSrc to "Images/<name>". Two static helpers check
 * that a path's file name exists in an Images folder; if it does not, they warn and fall back to
 * default_src. OnCoerceImageSrc also starts the one-shot update_waiter timer, whose handler writes
 * ImageSrc back to itself on the UI thread.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.IO;

using System.Timers;

namespace StyleLibrary
{
    /// <summary>
    /// Interaction logic for ImageSelector.xaml
    /// </summary>
    public partial class ImageSelector : UserControl
    {
        /// <summary>
        /// Relative path used as the registered default, and returned or assigned as the fallback
        /// by both checking helpers.
        /// </summary>
        private static string default_src = "Images/Picture.png";
        public static readonly DependencyProperty ImageSrcProperty =
            DependencyProperty.Register("ImageSrc", typeof(string), typeof(ImageSelector), new PropertyMetadata(default_src));
        [Description("Binds to the Image Source"), Category("Brush")]
        public string ImageSrc
        {
            get { return (string)GetValue(ImageSrcProperty); }
            set { SetValue(ImageSrcProperty, value); }
        }
        private string startupPath;
        public ImageSelector()
        {
            InitializeComponent();
            startupPath = Environment.CurrentDirectory;
            // When the last path segment is Debug, ten characters are cut: C:\App\bin\Debug loses
            // exactly \bin\Debug and becomes C:\App, the base for the Images folder.
            int pos = startupPath.LastIndexOf("\\");
            if (startupPath.Substring(pos + 1, startupPath.Length - pos - 1) == "Debug")
            {
                startupPath = startupPath.Substring(0, startupPath.Length - 10);
            }
            Selector.DataContext = this;
            // With AutoReset off, the timer fires once, one second after each Start.
            update_waiter = new System.Timers.Timer(1000);
            update_waiter.Elapsed += Update_waiter_Elapsed;
            update_waiter.AutoReset = false;
        }
        private void Update_waiter_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Elapsed arrives on a thread-pool thread, so the property is reached through the
            // Dispatcher, on the thread that owns the control.
            Dispatcher.BeginInvoke(
                new Action(
                    delegate ()
                    {
                        ImageSrc = ImageSrc;
                    }
                    )
                );
        }
        private static object OnCoerceImageSrc(DependencyObject sender, object data)
        {
            if (data == null)
            {
                (sender as ImageSelector).update_waiter.Start();
                return default_src;
            }
            string pth = Environment.CurrentDirectory;
            if (pth.Contains("C:\\Projects"))
            {
                return default_src;
            }
            int pos = pth.LastIndexOf("\\");
            string s = (string)data;
            // Keeps only the file name: "Images/Picture.png" has no backslash, so the slash at
            // index 6 is used and s becomes "Picture.png".
            pos = s.LastIndexOf("\\");
            if (pos == -1)
            {
                pos = s.LastIndexOf("/");
            } 
            s = s.Substring(pos + 1, s.Length - pos - 1);
            // The file is looked up under the untrimmed current directory, unlike
            // OnImageSrcChange, which first cuts a trailing \bin\Debug.
            if (Directory.GetFiles(pth + "\\Images", s).Length == 0)
            {
                MessageBox.Show("The selected file isn't available", "WARNING", MessageBoxButton.OK);
                (sender as ImageSelector).update_waiter.Start();
                return default_src;
            }
            return data;
        }
        private static void OnImageSrcChange(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            if(e.NewValue == null)
            {
                (source as ImageSelector).ImageSrc = default_src;
                return;
            }
            string pth = Environment.CurrentDirectory;
            int pos = pth.LastIndexOf("\\");
            if(pth.Substring(pos + 1, pth.Length - pos - 1) == "Debug")
            {
                pth = pth.Substring(0, pth.Length - 10);
            }
            string s = (string)e.NewValue;
            pos = s.LastIndexOf("\\");
            if(pos == -1)
            {
                pos = s.LastIndexOf("/");
            }
            s = s.Substring(pos + 1, s.Length - pos - 1);
            // Here a miss reassigns the property instead of returning a value.
            if (Directory.GetFiles(pth + "\\Images", s).Length == 0)
            {
                MessageBox.Show("The selected file isn't available", "WARNING", MessageBoxButton.OK);
                (source as ImageSelector).ImageSrc = default_src;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.DefaultExt = ".png";
            dlg.Filter = "Image Files|*.png; *.jpeg| PNG Files (*.png)|*.png|JPEG Files (*.jpeg)|*.jpeg|JPG Files (*.jpg)|*.jpg|GIF Files (*.gif)|*.gif";

            Nullable<bool> result = dlg.ShowDialog();
            if (result == true)
            {
                // Splits at the last backslash; the folder is compared to startupPath\Images as an
                // exact string, so only files from elsewhere are copied.
                int pos = dlg.FileName.LastIndexOf("\\");
                string fpath = dlg.FileName.Substring(0, pos);
                string fName = dlg.FileName.Substring(pos + 1, dlg.FileName.Length-pos-1);
                if (fpath != startupPath + "\\Images")
                {
                    // With the overwrite flag, a file of that name already in Images is replaced.
                    File.Copy(dlg.FileName, startupPath + "\\Images\\" + fName, true);
                }
                ImageSrc = "Images/" + fName;
            }
        }

        private System.Timers.Timer update_waiter;
    }
}
