/*
 * A popup whose MaxWidth follows its PopupStyle property: 480 for Medium and 320 otherwise. The
 * constructor sets the starting width because the change callback does not run for the default
 * value.
 */
using System.Windows;
using System.Windows.Controls.Primitives;

namespace Obrotro.MetaInstaller.UI.Common.Controls
{
    /// <summary>
    /// Popup that shows a "more info" text; <see cref="PopupStyle"/> sets how wide it may grow.
    /// </summary>
    public class ObrotroPopup : Popup
    {
        public static readonly DependencyProperty PopupStyleProperty = DependencyProperty.Register(
            "PopupStyle",
            typeof(PopupStyle),
            typeof(ObrotroPopup),
            new FrameworkPropertyMetadata(PopupStyle.Small, OnPopupStyleChanged));

        public ObrotroPopup()
        {
            // The change callback never fires for the default Small. Without this line, MaxWidth
            // would keep the FrameworkElement default of infinity.
            this.MaxWidth = GetMaxWidth(PopupStyle.Small);
        }

        public PopupStyle PopupStyle
        {
            get { return (PopupStyle)this.GetValue(PopupStyleProperty); }
            set { this.SetValue(PopupStyleProperty, value); }
        }

        /// <summary>
        /// d is always an ObrotroPopup, because that is the owner type the property was registered
        /// with.
        /// </summary>
        private static void OnPopupStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ObrotroPopup)d).MaxWidth = GetMaxWidth((PopupStyle)e.NewValue);
        }

        private static double GetMaxWidth(PopupStyle style)
        {
            // Any style other than Medium, Small included, gets 320.
            return style == PopupStyle.Medium ? 480 : 320;
        }
    }
}
