/*
 * Code-behind for the logging configuration page, registered as the template for
 * SRLoggingConfigPageViewModel. It limits the database name box to 123 characters and routes that
 * box's typing, key and paste events to static validators on
 * SRDatabaseAndServerConfigPageViewModel. It keeps the scroll viewer pinned to the end as its
 * content grows. When a screen reader is active, it moves focus to the instance error message
 * whenever that message appears.
 */
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using Obrotro.Console.CommonControls;
using System.Windows.Controls.Primitives;
using Obrotro.MetaInstaller.UI.Pages.SR.ViewModels;
using Obrotro.Console.CommonControls.Text;

namespace Obrotro.MetaInstaller.UI.Pages.SR.Views
{
    /// <summary>
    /// Interaction logic for SRLoggingConfigPageView.xaml.
    /// </summary>
    [DataTemplated(typeof(SRLoggingConfigPageViewModel))]
    public partial class SRLoggingConfigPageView
    {
        private double _scrollViewerHeight;

        

        public SRLoggingConfigPageView()
        {
            InitializeComponent();
            _scrollViewerHeight = 0;
            DatabaseNameTextBox.MaxLength = 123;
            // Pasted text does not raise the text-input event, so it gets its own handler through
            // DataObject's pasting event.
            DataObject.AddPastingHandler(DatabaseNameTextBox, DatabaseNameTextBoxPasteValidate);

            // Without a screen reader, the focus hook below is never attached.
            if (!ScreenReader.Enabled)
            {
                return;
            }
            InstanceErrorMessage.IsVisibleChanged += (sender, args) =>
            {
                // Acts only when the message becomes visible; hiding it does nothing.
                if ((bool)args.NewValue)
                {
                    InstanceErrorMessage.Focus();
                }
            };
        }

        private void SRLoggingViewer_OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            //Note: Every time the length of SRLoggingViewer content is changed, the ScrollChanged gets fired

            if (_scrollViewerHeight != SRLoggingViewer.ScrollableHeight)
            {
                // Reached only when the scrollable height differs from the last value seen. Plain
                // user scrolling raises this event with an unchanged height and is left alone.
                _scrollViewerHeight = SRLoggingViewer.ScrollableHeight;
                SRLoggingViewer.ScrollToEnd();
            }
        }

        /// <summary>
        /// Moves the caret after the last character of the box's text.
        /// </summary>
        public void DatabaseTextBox_Focus(object sender, ScrollChangedEventArgs e)
        {
            (sender as TextBox).CaretIndex = (sender as TextBox).Text.Length;
        }

        /// <summary>
        /// These three handlers only forward to static validators, so the database name rules live
        /// in SRDatabaseAndServerConfigPageViewModel.
        /// </summary>
        public void DatabaseNameTextBoxTextValidate(object sender, TextCompositionEventArgs e)
        {
            SRDatabaseAndServerConfigPageViewModel.DatabaseNameTextBoxTextValidate(sender, e);
        }

        public void DatabaseNameTextBoxKeyValidate(object sender, KeyEventArgs e)
        {
            SRDatabaseAndServerConfigPageViewModel.DatabaseNameTextBoxKeyValidate(sender, e);
        }
        
        public void DatabaseNameTextBoxPasteValidate(object sender, DataObjectPastingEventArgs e)
        {
            SRDatabaseAndServerConfigPageViewModel.DatabaseNameTextBoxPasteValidate(sender, e);
        }
    }
}
