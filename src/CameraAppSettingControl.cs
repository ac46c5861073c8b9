/*
 * A templated on/off setting row whose look comes from a style keyed by its own type;
 * OnApplyTemplate finds three named buttons in that template and hooks their Click events. The
 * enable toggle flips IsOn and then runs OnCommand or OffCommand according to the new value, while
 * either expand button flips IsExpanded. All state lives in dependency properties, so bindings,
 * the template and the click handlers all read and write the same values.
 */
using System.Windows;

namespace EvmeVia.WpfTools
{
    /// <summary>
    /// Represents a control with an on/off toggle button and optional expand behavior.
    /// </summary>
    /// <remarks>CameraAppSettingControl is typically used to provide a compact, expandable settings panel, such as
    /// for camera or device configuration UIs. The control supports optional commands for 'on' and 'off' actions, and
    /// can display additional content when expanded. This control is intended for scenarios where space efficiency and a
    /// quick on/off toggle are required.</remarks>    
    [System.Windows.Markup.ContentProperty("MainContent")]
    public sealed class CameraAppSettingControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Dependency properties to support data binding
        /// </summary>
        public static readonly DependencyProperty IsOnProperty =
            DependencyProperty.Register("IsOn", typeof(bool), typeof(CameraAppSettingControl), new PropertyMetadata(false));

        /// <summary>
        /// Toggled by both expand buttons; the default of false means the control starts collapsed.
        /// </summary>
        public static readonly DependencyProperty IsExpandedProperty =
            DependencyProperty.Register("IsExpanded", typeof(bool), typeof(CameraAppSettingControl), new PropertyMetadata(false));

        /// <summary>
        /// Nothing in this class reads IsExpandable; it is held only for bindings and the template
        /// to use.
        /// </summary>
        public static readonly DependencyProperty IsExpandableProperty =
            DependencyProperty.Register("IsExpandable", typeof(bool), typeof(CameraAppSettingControl), new PropertyMetadata(false));

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(CameraAppSettingControl), new PropertyMetadata(null));



      /// <summary>
      /// Defaults to null, like Text, so nothing is shown until a value is set or bound.
      /// </summary>
      public static readonly DependencyProperty AnnotationProperty =
            DependencyProperty.Register("Annotation", typeof(string), typeof(CameraAppSettingControl), new PropertyMetadata(null));


        /// <summary>
        /// Target of the ContentProperty attribute, so child content written inside the element in
        /// XAML is stored here; with no metadata given, the default is null.
        /// </summary>
        public static readonly DependencyProperty MainContentProperty =
            DependencyProperty.Register("MainContent", typeof(object), typeof(CameraAppSettingControl));
        /// <summary>
        /// No metadata is given, so the default is null; the click handler uses null-conditional
        /// calls, so a missing command just means nothing runs.
        /// </summary>
        public static DependencyProperty OnCommandProperty =
           DependencyProperty.Register("OnCommand", typeof(System.Windows.Input.ICommand), typeof(CameraAppSettingControl));

        public static DependencyProperty OffCommandProperty =
           DependencyProperty.Register("OffCommand", typeof(System.Windows.Input.ICommand), typeof(CameraAppSettingControl));


        /// <summary>
        /// Template parts cached by OnApplyTemplate; they stay null until a template has been
        /// applied.
        /// </summary>
        System.Windows.Controls.Primitives.ToggleButton EnableButton;
        System.Windows.Controls.Primitives.ToggleButton SmallExpandButton;
        System.Windows.Controls.Button ExpandButton;
        public CameraAppSettingControl()
        {
            // Style lookup is keyed by this type, so the style found must supply a Template with
            // parts named EnableButton, SmallExpandButton and ExpandButton for OnApplyTemplate to
            // find.
            DefaultStyleKey = typeof(CameraAppSettingControl);
        }

        public bool IsOn
        {
            get { return (bool)GetValue(IsOnProperty); }
            set { SetValue(IsOnProperty, value); }
        }
        public bool IsExpanded
        {
            get { return (bool)GetValue(IsExpandedProperty); }
            set { SetValue(IsExpandedProperty, value); }
        }
        public bool IsExpandable
        {
            get { return (bool)GetValue(IsExpandableProperty); }
            set { SetValue(IsExpandableProperty, value); }
        }
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
        public string Annotation
        {
            get { return (string)GetValue(AnnotationProperty); }
            set { SetValue(AnnotationProperty, value); }
        }
        public object MainContent
        {
            get { return GetValue(MainContentProperty); }
            set { SetValue(MainContentProperty, value); }
        }
        public System.Windows.Input.ICommand OnCommand
        {
            get { return (System.Windows.Input.ICommand)GetValue(OnCommandProperty); }
            set { SetValue(OnCommandProperty, value); }
        }
        public System.Windows.Input.ICommand OffCommand
        {
            get { return (System.Windows.Input.ICommand)GetValue(OffCommandProperty); }
            set { SetValue(OffCommandProperty, value); }
        }
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (Template != null)
            {

                // The found part is compared with the cached field so that re-applying a template
                // holding the same button instance does not attach a second Click handler; a
                // different instance is cached and gets its own handler.
                System.Windows.Controls.Primitives.ToggleButton enableButton = Template.FindName("EnableButton", this) as System.Windows.Controls.Primitives.ToggleButton;
                if (EnableButton != enableButton)
                {
                    EnableButton = enableButton;
                    EnableButton.Click += new RoutedEventHandler(EnableButton_Click);
                }
                System.Windows.Controls.Primitives.ToggleButton smallExpandButton = Template.FindName("SmallExpandButton", this) as System.Windows.Controls.Primitives.ToggleButton;
                if (SmallExpandButton != smallExpandButton)
                {
                    SmallExpandButton = smallExpandButton;
                    SmallExpandButton.Click += new RoutedEventHandler(SmallExpandButton_Click);
                }

                System.Windows.Controls.Button expandButton = Template.FindName("ExpandButton", this) as System.Windows.Controls.Button;
                if (ExpandButton != expandButton)
                {
                    ExpandButton = expandButton;
                    ExpandButton.Click += new RoutedEventHandler(ExpandButton_Click);
                }
            }
        }
        private void SmallExpandButton_Click(object sender, RoutedEventArgs e)
        {
            // Both expand buttons share the same toggle, so either one opens or closes the panel.
            IsExpanded = !IsExpanded;
        }
        private void ExpandButton_Click(object sender, RoutedEventArgs e)
        {
            IsExpanded = !IsExpanded;
        }
        private void EnableButton_Click(object sender, RoutedEventArgs e)
        {
            // IsOn is flipped before the branch, so the branch tests the new state: a click when
            // IsOn is false sets it to true and takes the OnCommand path.
            IsOn = !IsOn;

            if (IsOn)
            {
                // A new object is passed as the parameter to both CanExecute and Execute, and
                // Execute runs only when CanExecute returns true; a null command yields null,
                // which is not equal to true, so it is skipped. IsOn stays flipped whether or not
                // a command runs.
                if (OnCommand?.CanExecute(new object()) == true)
                    OnCommand.Execute(new object());
            }
            else
            {
                if (OffCommand?.CanExecute(new object()) == true)
                    OffCommand.Execute(new object());
            }
        }
    }
}
