using System.Windows;
using System.Windows.Controls;

namespace Obrotro.MetaInstaller.UI.Common.Controls
{
    /// <summary>
    /// Large tile button of the AutoRun window: shows its <see cref="ContentControl.Content"/> and, below it,
    /// <see cref="AdditionalContent"/> (e.g. a "more info" text with its popup). Look: Themes/Generic.xaml.
    /// </summary>
    public class LargeSlabButton3 : Button
    {
        public static readonly DependencyProperty AdditionalContentProperty = DependencyProperty.Register(
            "AdditionalContent",
            typeof(object),
            typeof(LargeSlabButton3),
            new FrameworkPropertyMetadata(null));

        static LargeSlabButton3()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(LargeSlabButton3), new FrameworkPropertyMetadata(typeof(LargeSlabButton3)));
        }

        public object AdditionalContent
        {
            get { return this.GetValue(AdditionalContentProperty); }
            set { this.SetValue(AdditionalContentProperty, value); }
        }
    }
}
