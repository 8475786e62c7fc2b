namespace Obrotro.MetaInstaller.UI.Pages.Common.Views
{
    using System.Windows;
    using Obrotro.Console.CommonControls;
    using Obrotro.MetaInstaller.UI.Pages.Common.ViewModels;
    using System.IO;
    using System.Windows.Documents;
    using System.Windows.Threading;
    using System.Windows.Input;
    using System.Globalization;
    using System.Windows.Automation;
    using Obrotro.MetaInstaller.UI.Common.Converters;
    using Obrotro.MetaInstaller.UI.Resources;

    [DataTemplated(typeof(EulaPageViewModel))]
    public partial class EulaPageView
    {
        public EulaPageView()
        {
            this.InitializeComponent();

            this.Loaded += this.OnLoaded;

            // The Accept button's automation name carries the mandatory note whenever Accept is
            // not chosen.
            this.AcceptButton.Checked += delegate (object sender, RoutedEventArgs args)
            {
                AutomationProperties.SetName(this.AcceptButton, ScreenReaderTextConverter.GetCleanText(PageStrings.EulaPage_Radio_HeardAccept));
            };

            this.AcceptButton.Unchecked += delegate (object sender, RoutedEventArgs args)
            {
                string fullname = string.Format(CultureInfo.CurrentCulture, "{0} {1}", PageStrings.EulaPage_Radio_HeardAccept, PageStrings.EulaPage_Radio_HeardAccept_OptionIsMandetory);
                AutomationProperties.SetName(this.AcceptButton, ScreenReaderTextConverter.GetCleanText(fullname));
            };

            // Checking Reject updates the Accept button's name, not Reject's, so Accept announces
            // that it is mandatory.
            this.RejectButton.Checked += delegate (object sender, RoutedEventArgs args)
            {
                string fullname = string.Format(CultureInfo.CurrentCulture, "{0} {1}", PageStrings.EulaPage_Radio_HeardAccept, PageStrings.EulaPage_Radio_HeardAccept_OptionIsMandetory);
                AutomationProperties.SetName(this.AcceptButton, ScreenReaderTextConverter.GetCleanText(fullname));
            };
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            if (!(this.DataContext is EulaPageViewModel viewModel))
            {
                return;
            }

            // When the main window loses keyboard focus, focus returns to the printable version
            // button.
            viewModel.OnMainWindowsLostKeyboardFocus += (o, args) =>
            {
                this.PrintableVersionButton.Focus();
            };

            // This sets the Accept button's name to match the current Accept value as the page
            // loads.
            string fullname = viewModel.Accept ? PageStrings.EulaPage_Radio_HeardAccept : string.Format(CultureInfo.CurrentCulture, "{0} {1}", PageStrings.EulaPage_Radio_HeardAccept, PageStrings.EulaPage_Radio_HeardAccept_OptionIsMandetory);
            AutomationProperties.SetName(this.AcceptButton, ScreenReaderTextConverter.GetCleanText(fullname));
        }

        private void EulaTextLoaded(object sender, RoutedEventArgs e)
        {
            // This cast throws unless DataContext is an EulaPageViewModel.
            EulaPageViewModel viewModel = (EulaPageViewModel)this.DataContext;

            if (File.Exists(viewModel.EulaFileName))
            {
                using (var fileStream = new FileStream(viewModel.EulaFileName, FileMode.Open, FileAccess.Read))
                {
                    // The range spans the whole document, so loading replaces any existing content
                    // with the RTF file. The file is opened read-only.
                    var textRange = new TextRange(this.EulaText.Document.ContentStart, this.EulaText.Document.ContentEnd);
                    textRange.Load(fileStream, DataFormats.Rtf);
                }
            }
            else
            {
                // A missing file leaves the notice as the only text.
                this.EulaText.AppendText(PageStrings.EulaPage_NotFound);
            }
        }

        /// <summary>
        ///  How the EulaText responds to keys.
        ///  The EulaText needs to handle keystrokes and page navigation keys by eating the keys rather than letting the main windows see it, because otherwise that would cause page back and forward.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EulaTextPreviewKeyDown(object sender, KeyEventArgs e)
        {
            this.TestKey(e, true);
        }

        /// <summary>
        /// How the EulaText responds to keys.
        /// The EulaText needs to handle keystrokes and page navigation keys by eating the keys rather than letting the main windows see it, because otherwise that would cause page back and forward.
        /// This needs to stop page nav happening if the person keeps holding down for more than a standard repeat.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EulaTextPreviewKeyUp(object sender, KeyEventArgs e)
        {
            this.TestKey(e, false);
        }

        /// <summary>
        /// This needs to stop page nav happening if the person keeps holding down for more than a standard repeat.
        /// </summary>
        /// <param name="e"></param>
        /// <param name="needsRepeat"></param>
        private void TestKey(KeyEventArgs e, bool needsRepeat)
        {
            // ignore insert key if text reader is enabled
            if ((ScreenReader.Enabled == true) && (e.Key == Key.Insert) && (e.IsDown == true))
            {
                return;
            }

            // Key-down is acted on only for auto-repeats and key-up only for non-repeats. A single
            // press therefore scrolls once, on release. A held key scrolls on each repeat and
            // again on release.
            if (e.IsRepeat != needsRepeat)
            {
                // pass the key on if it's not a repeat
                return;
            }

            // Paging and Home/End scroll the EULA regardless of which part of it has focus.
            switch (e.Key)
            {
                case Key.PageUp:
                    this.EulaText.PageUp();
                    e.Handled = true;
                    break;

                case Key.PageDown:
                    this.EulaText.PageDown();
                    e.Handled = true;
                    break;

                case Key.Home:
                    this.EulaText.ScrollToHome();
                    e.Handled = true;
                    break;

                case Key.End:
                    this.EulaText.ScrollToEnd();
                    e.Handled = true;
                    break;

                default:
                    // Up and Down scroll by line only when EulaText itself is focused. Otherwise
                    // they pass through unhandled.
                    if (this.EulaText.IsFocused && e.Key == Key.Up)
                    {
                        this.EulaText.LineUp();
                        e.Handled = true;
                    }
                    else if (this.EulaText.IsFocused && e.Key == Key.Down)
                    {
                        this.EulaText.LineDown();
                        e.Handled = true;
                    }

                    break;
            }
        }
    }
}
