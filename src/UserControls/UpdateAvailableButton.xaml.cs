/*
 * A user control for an update notice: dependency properties hold the update state, the two
 * versions and a release-notes command, and two computed read-only properties derive from them and
 * are announced through INotifyPropertyChanged. The constructor points the inner grid's
 * DataContext at the control so its XAML binds to these properties. A click on the button raises
 * change notices for both computed properties so bindings re-read them, then opens the popup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EvmeVia.WpfTools.UserControls
{
    /// <summary>
    /// Interaction logic for UpdateAvailableButton.xaml
    /// </summary>
    [System.Windows.Markup.ContentProperty("MainContent")]
    public partial class UpdateAvailableButton : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Target of the ContentProperty attribute, so child content written inside the element in
        /// XAML is stored here.
        /// </summary>
        public static readonly DependencyProperty MainContentProperty = DependencyProperty.Register("MainContent", typeof(object), typeof(UpdateAvailableButton));

        public object MainContent
        {
            get => this.GetValue(MainContentProperty);
            set => this.SetValue(MainContentProperty, value);
        }

        /// <summary>
        /// The identifiers here are static auto-properties with private setters, each set once by
        /// Register when the type is initialized.
        /// </summary>
        public static DependencyProperty IsUpdateAvailableProperty
        {
            get; private set;
        } = DependencyProperty.Register("IsUpdateAvailable", typeof(bool), typeof(UpdateAvailableButton), new PropertyMetadata(false));

        public bool IsUpdateAvailable
        {
            get => (bool)GetValue(IsUpdateAvailableProperty);
            set
            {
                this.SetValue(IsUpdateAvailableProperty, value);
                // The change notice is raised only when this CLR setter is used, not when SetValue
                // is called on the property directly.
                this.NotifyPropertyChanged("IsReleaseNotesAvailable");
            }
        }

        public static DependencyProperty CanUserPostponeUpdateProperty
        {
            get; private set;
        } = DependencyProperty.Register("CanUserPostponeUpdate", typeof(bool), typeof(UpdateAvailableButton), new PropertyMetadata(true));

        public bool CanUserPostponeUpdate
        {
            get => (bool)GetValue(CanUserPostponeUpdateProperty);
            set
            {
                this.SetValue(CanUserPostponeUpdateProperty, value);
                this.NotifyPropertyChanged("IsReleaseNotesAvailable");
                this.NotifyPropertyChanged("IsPopupAvailable");
            }
        }

        public static DependencyProperty UpdateWithNextLaunchProperty
        {
            // BindsTwoWayByDefault makes a binding without an explicit Mode write changes made in
            // the control back to its source.
            get; private set;
        } = DependencyProperty.Register("UpdateWithNextLaunch", typeof(bool), typeof(UpdateAvailableButton), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public bool UpdateWithNextLaunch
        {
            get => (bool)GetValue(UpdateWithNextLaunchProperty);
            set
            {
                this.SetValue(UpdateWithNextLaunchProperty, value);
            }
        }

        public static DependencyProperty CurrentVersionProperty
        {
            // "N/A" is shown until a version is assigned; UpdateVersion uses the same default.
            get; private set;
        } = DependencyProperty.Register("CurrentVersion", typeof(string), typeof(UpdateAvailableButton), new PropertyMetadata("N/A"));

        public string CurrentVersion
        {
            get => (string)GetValue(CurrentVersionProperty);
            set => this.SetValue(CurrentVersionProperty, value);
        }

        public static DependencyProperty UpdateVersionProperty
        {
            get; private set;
        } = DependencyProperty.Register("UpdateVersion", typeof(string), typeof(UpdateAvailableButton), new PropertyMetadata("N/A"));

        public string UpdateVersion
        {
            get => (string)GetValue(UpdateVersionProperty);
            set => this.SetValue(UpdateVersionProperty, value);
        }

        public static DependencyProperty OpenReleaseNotesCommandProperty
        {
            get; private set;
        } = DependencyProperty.Register("OpenReleaseNotesCommand", typeof(System.Windows.Input.ICommand), typeof(UpdateAvailableButton), new PropertyMetadata(null));

        public System.Windows.Input.ICommand OpenReleaseNotesCommand
        {
            get => (System.Windows.Input.ICommand)GetValue(OpenReleaseNotesCommandProperty);
            set => this.SetValue(OpenReleaseNotesCommandProperty, value);
        }

        /// <summary>
        /// Computed from the command alone and not a dependency property, so bindings learn of
        /// changes only through PropertyChanged.
        /// </summary>
        public bool IsReleaseNotesAvailable
        {
            get => this.OpenReleaseNotesCommand != null;
        }

        public bool IsPopupAvailable
        {
            // Example: with no release-notes command and CanUserPostponeUpdate false this is
            // false; if either is true it is true.
            get => this.IsReleaseNotesAvailable || this.CanUserPostponeUpdate;
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling member's name when no argument is given; every
        /// call in this class passes a name explicitly.
        /// </summary>
        private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        public UpdateAvailableButton()
        {
            InitializeComponent();
            // Bindings in the XAML resolve against this control's own properties. Only the root
            // element's DataContext is set, so bindings set on this control from outside still
            // resolve against the inherited DataContext.
            this.rootGrid.DataContext = this;
        }

        private void updateAvailableBtn_Click(object sender, RoutedEventArgs e)
        {
            // Raised before the popup opens so its bindings re-read both computed values, picking
            // up a command set since the last notice.
            NotifyPropertyChanged("IsPopupAvailable");
            NotifyPropertyChanged("IsReleaseNotesAvailable");
            this.updatePopup.IsOpen = true;
        }
    }
}
