using ASLFileHandler;

using Microsoft.Win32;

using System;
using System.IO;
using System.Timers;
using System.Windows;
using System.Windows.Controls;

using MessageBox = System.Windows.MessageBox;

namespace Plugin_ASLQuickChoice
{
    /// <summary>
    /// Interaction logic for VR3Selector.xaml
    /// </summary>
    public partial class VR3Selector : UserControl
    {
        /// <summary>
        /// Every value written to VR3Src goes through OnCoerceVR3Src, and it starts as default_src.
        /// </summary>
        public static readonly DependencyProperty VR3SrcProperty =
                            DependencyProperty.Register("VR3Src", typeof(string), typeof(VR3Selector), new PropertyMetadata(default_src, null, OnCoerceVR3Src));



        private const string default_src = "Adult_Normal.vr3";

        [System.ComponentModel.Description("Binds to the Image Source")]
        [System.ComponentModel.Category("Brush")]
        public string VR3Src { get { return (string)GetValue(VR3SrcProperty); } set { SetValue(VR3SrcProperty, value); } }

        System.Timers.Timer update_waiter;
        public VR3Selector()
        {
            InitializeComponent();
            selector.DataContext = this;

            // One-shot one-second timer that is restarted each time coercion falls back to
            // default_src.
            update_waiter = new Timer(1000);
            update_waiter.Elapsed += Update_waiter_Elapsed;
            update_waiter.AutoReset = false;

            // The simulator install folder comes from the App Paths entry for PeltaBex.exe;
            // model files are looked up under its vars\scenarios folder.
            object p = Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\App Paths\\PeltaBex.exe").GetValue("PATH");
            Path = p.ToString();
        }

        string Path;

        void Update_waiter_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Elapsed runs on a thread-pool thread, so the dependency property is touched only
            // through the dispatcher.
            this.Dispatcher.BeginInvoke((Action)(() =>{
                // Reading returns the coerced default, and writing it back replaces the rejected
                // local value with that default.
                VR3Src = VR3Src;
            }));
        }

        static object OnCoerceVR3Src(DependencyObject sender, object data)
        {
            if (data == null)
            {
                (sender as VR3Selector).update_waiter.Start();
                return default_src;
            }

            VR3Selector sd = sender as VR3Selector;

            string file = (string)data;
            // The name is used as a search pattern, so wildcard characters in it would match other
            // files.
            if (Directory.GetFiles(sd.Path + "\\vars\\scenarios\\", file).Length == 0)
            {
                MessageBox.Show("The selected file isn't available", "WARNING", MessageBoxButton.OK);
                (sender as VR3Selector).update_waiter.Start();
                return default_src;
            }
            return data;
        }

        static void OnVR3SrcChange(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue == null)
            {
                (source as VR3Selector).VR3Src = default_src;
                return;
            }

            string file = (string)e.NewValue;
            if (Directory.GetFiles(PathHandler.Path + "\\vars\\scenarios\\", file).Length == 0)
            {
                MessageBox.Show("The selected file isn't available", "WARNING", MessageBoxButton.OK);
                (source as VR3Selector).VR3Src = default_src;

            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Configure open file dialog box
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.DefaultExt = ".vr3"; // Default file extension
            dlg.Filter = "Model Files|*.vr3; *.VR3"; // Filter files by extension

            // Show open file dialog box
            var result = dlg.ShowDialog();

            // Process open file dialog box results
            if (result == true)
            {
                // Splits at the last backslash, so "C:\models\a.vr3" gives dir "C:\models" and
                // filename "a.vr3".
                int index = dlg.FileName.LastIndexOf("\\");
                string dir = dlg.FileName.Substring(0, index);
                string filename = dlg.FileName.Substring(index + 1, dlg.FileName.Length - index - 1);
                // This is a case-insensitive string comparison with no trailing backslash, so a
                // path that differs only in form counts as another folder.
                if (!string.Equals(dir, Path + "\\vars\\scenarios", StringComparison.OrdinalIgnoreCase))
                {
                    // With the overwrite flag, a file of that name already in the scenarios
                    // folder is replaced by the selected one.
                    File.Copy(dlg.FileName, Path + "\\vars\\scenarios\\" + filename, true);
                }
                // Only the bare file name is stored, because coercion looks it up in the scenarios
                // folder.
                VR3Src = filename;
            }
        }
    }
}
