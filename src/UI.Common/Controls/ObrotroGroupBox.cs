using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;

namespace Obrotro.MetaInstaller.UI.Common.Controls
{
    /// <summary>
    /// Group box that can take keyboard focus, so that a screen reader announces it, and whose
    /// <see cref="GroupAutomationName"/> is the name the screen reader reads.
    /// </summary>
    public class ObrotroGroupBox : GroupBox
    {
        public static readonly DependencyProperty GroupAutomationNameProperty = DependencyProperty.Register(
            "GroupAutomationName",
            typeof(string),
            typeof(ObrotroGroupBox),
            new FrameworkPropertyMetadata(null, OnGroupAutomationNameChanged));

        static ObrotroGroupBox()
        {
            FocusableProperty.OverrideMetadata(typeof(ObrotroGroupBox), new FrameworkPropertyMetadata(true));
        }

        public string GroupAutomationName
        {
            get { return (string)this.GetValue(GroupAutomationNameProperty); }
            set { this.SetValue(GroupAutomationNameProperty, value); }
        }

        private static void OnGroupAutomationNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AutomationProperties.SetName(d, (string)e.NewValue ?? string.Empty);
        }
    }
}
