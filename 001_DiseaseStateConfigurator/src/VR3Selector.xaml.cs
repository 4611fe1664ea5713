/*
 * User control that holds a .vr3 file name in the VR3Src dependency property and lets the user
 * pick one with a file dialog. Picked files are copied into the scenarios folder under
 * PathHandler.Path, and coercion accepts only names found there, substituting Adult_Normal.vr3
 * otherwise. Each substitution starts a one-shot timer that sets the property again on the UI
 * thread a second later.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Timers;
using Microsoft.Win32;
using ASLFileHandler;
using System.IO;

namespace DiseaseStateConfigurator
{
    /// <summary>
    /// Interaction logic for VR3Selector.xaml
    /// </summary>
    public partial class VR3Selector : UserControl
    {
        private static string default_src = "Adult_Normal.vr3";

        /// <summary>
        /// Registered with default_src as its default and OnCoerceVR3Src as its coerce callback; no
        /// change callback is passed.
        /// </summary>
        public static readonly DependencyProperty VR3SrcProperty =
            DependencyProperty.Register(
                "VR3Src",
                typeof(string),
                typeof(VR3Selector),
                new PropertyMetadata(
                    default_src, null, new System.Windows.CoerceValueCallback(OnCoerceVR3Src)
                )
            );

        [System.ComponentModel.Category("Brush")]
        [System.ComponentModel.Description("Binds to the Image Source")]
        public String VR3Src
        {
            get { return (string)GetValue(VR3SrcProperty); }
            set { SetValue(VR3SrcProperty, value); }
        }

        private Timer update_waiter;

        public VR3Selector()
        {
            InitializeComponent();
            selector.DataContext = this;
            // One-shot 1000 ms timer: AutoReset is false, so each Start fires Elapsed once.
            update_waiter = new Timer(1000);
            update_waiter.Elapsed += Update_waiter_Elapsed;
            update_waiter.AutoReset = false;
        }

        /// <summary>
        /// Elapsed runs on a thread-pool thread, so the assignment is marshalled to the control's
        /// Dispatcher; it sets VR3Src to its own current value.
        /// </summary>
        private void Update_waiter_Elapsed(object sender, ElapsedEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() => {
                VR3Src = VR3Src;
            }));
        }

        /// <summary>
        /// Null becomes default_src without a message. A name with no match in the scenarios folder
        /// becomes default_src after a warning, while a name found there, such as Adult_Normal.vr3,
        /// is returned unchanged.
        /// </summary>
        private static object OnCoerceVR3Src(DependencyObject sender, object data)
        {
            if (data == null)
            {
                (sender as VR3Selector).update_waiter.Start();
                return default_src;
            }

            string cast_data = (string)data;
            string path = PathHandler.Path + @"\vars\scenarios\";
            // The name serves as the GetFiles search pattern and is checked in that folder only,
            // not in its subfolders.
            if (Directory.GetFiles(path, cast_data).Length == 0)
            {
                MessageBox.Show("The selected file isn't available","WARNING",MessageBoxButton.OK);
                (sender as VR3Selector).update_waiter.Start();
                return default_src;
            }
            
            return data;
        }

        private static void OnVR3SrcChange(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue == null)
            {
                (source as VR3Selector).VR3Src = default_src;
                return;
            }
            string cast_data = (string)e.NewValue;
            string path = PathHandler.Path + @"\vars\scenarios\";
            if (Directory.GetFiles(path, cast_data).Length == 0)
            {
                MessageBox.Show("The selected file isn't available", "WARNING", MessageBoxButton.OK);
                (source as VR3Selector).VR3Src = default_src;
            }
        }

        /// <summary>
        /// Splits the chosen path at its last backslash, so ...\models\Heart.vr3 gives folder
        /// ...\models and name Heart.vr3. Only the name is stored, so coercion looks it up in the
        /// scenarios folder.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.DefaultExt = ".vr3";
            ofd.Filter = "Model Files|*.vr3; *.VR3";

            bool? result = ofd.ShowDialog();

            if (result == true)
            {
                {
                    int pos = ofd.FileName.LastIndexOf(@"\");
                    string path = ofd.FileName.Substring(0, pos);
                    string file_name = ofd.FileName.Substring(pos + 1, ofd.FileName.Length - pos - 1);

                    // File.Copy replaces a file of that name already held in the scenarios folder.
                    if (!string.Equals(path, PathHandler.Path + @"\vars\scenarios", StringComparison.OrdinalIgnoreCase))
                        File.Copy(ofd.FileName, PathHandler.Path + @"\vars\scenarios\" + file_name, true);

                    VR3Src = file_name;
                }
            }
        }
    }
}
