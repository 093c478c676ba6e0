using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using BRARIBEX.Common.Controls;
using Microsoft.Phone.Controls;
using WindowsPhone.StandIn;
using Xunit;

namespace AttentivePhone.Tests
{
    /// <summary>
    /// The library's consent page, about box with its support pages, shadow text and smooth list
    /// wrapper as a caller uses them: shown by the phone, worked through the touch screen.
    /// </summary>
    [Collection("Device")]
    public class AboutConsentTests
    {
        public AboutConsentTests()
        {
            TestTree.Launch();
        }

        // ---- ConsentPage ----

        /// <summary>A consent view model; the page's events go to its commands, which call these hooks.</summary>
        private class ConsentModel : ConsentPageViewModel
        {
            public readonly List<string> Calls = new List<string>();

            protected override void OnAllowed()
            {
                Calls.Add("Allowed");
            }

            protected override void OnCanceled()
            {
                Calls.Add("Canceled");
            }

            protected override void OnLinkClicked()
            {
                Calls.Add("LinkClicked");
            }
        }

        private static ConsentPage ShowConsentPage(ConsentModel model, List<string> raised)
        {
            ConsentPage page = new ConsentPage();
            TestTree.Bind(page, model, "ConsentTitle", "APConsentContent", "ConsentContent", "ConsentLink");
            page.Allowed += (s, e) => { raised.Add("Allowed"); model.Allowed.Execute(null); };
            page.Canceled += (s, e) => { raised.Add("Canceled"); model.Canceled.Execute(null); };
            page.LinkClicked += (s, e) => { raised.Add("LinkClicked"); model.LinkClicked.Execute(null); };
            TestTree.Show(page);
            return page;
        }

        [Fact]
        public void ConsentPageShowsTheTextsAndTheAppsConsentOnlyOnceSet()
        {
            ConsentModel model = new ConsentModel();
            model.ConsentTitle = "Location";
            model.ConsentContent = "This app uses your location.";
            model.ConsentLink = "Privacy statement";
            ConsentPage page = ShowConsentPage(model, new List<string>());

            Assert.Equal(new[] { "Allow", "Cancel", "Location", "This app uses your location.", "Privacy statement" }, TestTree.ShownTexts(page));

            model.APConsentContent = "It also keeps your last place.";

            Assert.Equal(new[] { "Allow", "Cancel", "Location", "It also keeps your last place.", "This app uses your location.", "Privacy statement" }, TestTree.ShownTexts(page));
        }

        [Fact]
        public void ConsentPageAllowCancelAndLinkRaiseTheirEventsAndTheCommandsFollow()
        {
            ConsentModel model = new ConsentModel();
            model.ConsentLink = "Privacy statement";
            List<string> raised = new List<string>();
            ConsentPage page = ShowConsentPage(model, raised);

            TestTree.Tap(TestTree.Find<Button>(page).Single(b => (string)b.Content == "Allow"));
            TestTree.Tap(TestTree.Find<Button>(page).Single(b => (string)b.Content == "Cancel"));
            TestTree.Tap(TestTree.Find<TextBlock>(page).Single(t => t.Text == "Privacy statement"));

            Assert.Equal(new[] { "Allowed", "Canceled", "LinkClicked" }, raised);
            Assert.Equal(new[] { "Allowed", "Canceled", "LinkClicked" }, model.Calls);
        }

        // ---- BRARIBEXVersionInfo and its support pages ----

        /// <summary>The about box on the app's page, shown by the phone in its frame.</summary>
        private static BRARIBEXVersionInfo ShowVersionInfo(PhoneApplicationFrame frame)
        {
            BRARIBEXVersionInfo info = new BRARIBEXVersionInfo();
            info.SetProgramName("Attentive");
            info.SetVersion(1, 3);
            info.SetBuildNumber("42");
            info.SetCopyRight(2010, 2011);
            frame.Content = new PhoneApplicationPage { Content = info };
            Application.Current.RootVisual = frame;
            // The phone shows the app's page again (as when the app comes back to it), which gives
            // the page its frame's navigation; the tests have no XAML page for the frame to open.
            Lifetime.Activate();
            Phone.DoEvents();
            return info;
        }

        [Fact]
        public void VersionInfoShowsNameVersionBuildAndCopyrightWithTheLabels()
        {
            BRARIBEXVersionInfo info = ShowVersionInfo(new PhoneApplicationFrame());
            Assert.Empty(TestTree.ShownTexts(info));

            info.Show();

            Assert.Equal(new[] { "All rights reserved.", "Copyright 2010 - 2011", "Technical support", "Version 1.3 (Build 42)", "Attentive" }, TestTree.ShownTexts(info));
        }

        /// <summary>
        /// Taps Technical support and runs the phone; what the support page showed when its browser
        /// started loading goes into loading.
        /// </summary>
        private static PhoneApplicationPage OpenSupport(PhoneApplicationFrame frame, BRARIBEXVersionInfo info, List<string> loading)
        {
            frame.Navigated += (s, e) =>
            {
                PhoneApplicationPage opened = (PhoneApplicationPage)e.Content;
                WebBrowser browser = (WebBrowser)opened.FindName("browser");
                ProgressBar bar = (ProgressBar)opened.FindName("progressBar");
                browser.Navigating += (s2, e2) => loading.Add("bar " + bar.Visibility + ", browser " + browser.Visibility);
            };
            TestTree.Tap(TestTree.Find<HyperlinkButton>(info).Single(b => (string)b.Content == "Technical support"));
            Phone.DoEvents();
            return (PhoneApplicationPage)frame.Content;
        }

        [Fact]
        public void VersionInfoTechnicalSupportOpensTheSupportPageWhichLoadsTheSupportAddress()
        {
            PhoneApplicationFrame frame = new PhoneApplicationFrame();
            BRARIBEXVersionInfo info = ShowVersionInfo(frame);
            info.Show();
            List<string> loading = new List<string>();

            PhoneApplicationPage support = OpenSupport(frame, info, loading);

            Assert.IsType<PageHTMLContent>(support);
            WebBrowser browser = (WebBrowser)support.FindName("browser");
            ProgressBar bar = (ProgressBar)support.FindName("progressBar");
            Assert.Equal(new Uri("http://www.support.example/www/CS_Mail.aspx"), browser.Source);
            // While it loads only the progress bar shows; the load ends (here it fails: no network)
            // and the browser shows instead.
            Assert.Equal(new[] { "bar Visible, browser Collapsed" }, loading);
            Assert.Equal(Visibility.Collapsed, bar.Visibility);
            Assert.False(bar.IsIndeterminate);
            Assert.Equal(Visibility.Visible, browser.Visibility);
        }

        [Fact]
        public void VersionInfoWithCustomizedOrientationOpensTheCustomizedPageThatTurnsItsBrowser()
        {
            PhoneApplicationFrame frame = new PhoneApplicationFrame();
            BRARIBEXVersionInfo info = ShowVersionInfo(frame);
            info.SetCustomizeOrientation(true);
            info.Show();
            List<string> loading = new List<string>();

            PhoneApplicationPage support = OpenSupport(frame, info, loading);
            support.SupportedOrientations = SupportedPageOrientation.Landscape;

            Assert.IsType<PageHTMLContent_Customized>(support);
            WebBrowser browser = (WebBrowser)support.FindName("browser");
            Assert.Equal(new Uri("http://www.support-portal.example/www/CS_Mail.aspx"), browser.Source);
            Assert.Equal(new[] { "bar Visible, browser Collapsed" }, loading);
            Assert.Equal(Visibility.Visible, browser.Visibility);
            // Turned to LandscapeLeft: the browser takes the long side across, rotated a quarter
            // turn and moved back onto the screen.
            Assert.Equal(800.0, browser.Width);
            Assert.Equal(480.0, browser.Height);
            TransformGroup turned = (TransformGroup)((FrameworkElement)support.FindName("LayoutRoot")).RenderTransform;
            Assert.Equal(90.0, ((RotateTransform)turned.Children[0]).Angle);
            Assert.Equal(480.0, ((TranslateTransform)turned.Children[1]).X);
        }

        // ---- ShadowTextBlock ----

        private static readonly Color Red = Color.FromArgb(255, 255, 0, 0);
        private static readonly Color Gray = Color.FromArgb(255, 128, 128, 128);

        [Fact]
        public void ShadowTextBlockTextAndFontReachTheTextAndItsShadow()
        {
            ShadowTextBlock text = new ShadowTextBlock();
            TestTree.Show(text);

            text.Text = "Quiet ring";
            text.FontFamily = new FontFamily("Segoe WP Semibold");
            text.FontSize = 32;
            text.LineHeight = 40;
            text.TextWrapping = TextWrapping.Wrap;
            text.Foreground = new SolidColorBrush(Red);
            text.ShadowColor = Gray;
            text.ShadowOffset = 2;

            List<TextBlock> blocks = TestTree.Find<TextBlock>(text);
            Assert.Equal(2, blocks.Count);
            foreach (TextBlock block in blocks)
            {
                Assert.Equal("Quiet ring", block.Text);
                Assert.Equal(new FontFamily("Segoe WP Semibold"), block.FontFamily);
                Assert.Equal(32.0, block.FontSize);
                Assert.Equal(40.0, block.LineHeight);
                Assert.Equal(TextWrapping.Wrap, block.TextWrapping);
            }
            // The shadow comes first (drawn beneath), in its own colour, moved right and down.
            Assert.Equal(Gray, ((SolidColorBrush)blocks[0].Foreground).Color);
            Assert.Equal(new Thickness(2, 2, 0, 0), blocks[0].Margin);
            Assert.Equal(Red, ((SolidColorBrush)blocks[1].Foreground).Color);
            Assert.Equal(new Thickness(0), blocks[1].Margin);
        }

        // ---- SmoothListBoxWrapper ----

        [Fact]
        public void SmoothListBoxWrapperHoldsEditsWhileTheListScrollsAndAppliesThemInOrder()
        {
            ObservableCollection<TextBlock> rows = new ObservableCollection<TextBlock>(Enumerable.Range(0, 20).Select(Row));
            ListBox list = new ListBox { Height = 300, ItemsSource = rows };
            TestTree.Show(list);
            SmoothListBoxWrapper<TextBlock> wrapper = new SmoothListBoxWrapper<TextBlock>();
            wrapper.Init(list);
            int flushed = 0;
            wrapper.OnCacheFlushed += () => flushed++;
            TextBlock inserted = Row(100), added = Row(101), before = Row(102);

            // A finger drags the list up; while it is on the screen the caller edits the list.
            Point start = TouchScreen.PositionOf(rows[2]);
            TouchScreen.Press(new Point(start.X + 10, start.Y + 36));
            TouchScreen.Move(new Point(start.X + 10, start.Y + 36 - 200));
            Assert.True(((ScrollViewer)VisualTreeHelper.GetChild(list, 0)).VerticalOffset > 0);
            wrapper.RemoveItem(0);
            // Edits by item hit that item where the edits queued before them have moved it.
            wrapper.RemoveItem(rows[5]);
            wrapper.InsertItem(rows[10], before);
            wrapper.InsertItem(0, inserted);
            wrapper.AddItemAndUpdate(added);
            wrapper.SetSelectionIndex(0);
            Assert.Equal(Enumerable.Range(0, 20).Select(i => "row " + i), rows.Select(r => r.Text));
            Assert.Equal(0, flushed);

            TouchScreen.Release();

            Assert.Equal(new[] { 100, 1, 2, 3, 4, 6, 7, 8, 9, 102 }.Concat(Enumerable.Range(10, 10)).Concat(new[] { 101 }).Select(i => "row " + i), rows.Select(r => r.Text));
            Assert.Equal(0, list.SelectedIndex);
            Assert.Equal(1, flushed);
        }

        private static TextBlock Row(int i)
        {
            return new TextBlock { Text = "row " + i, Height = 72 };
        }

        // ---- the screen ----

        /// <summary>The texts the screen shows under the element, top of the markup first.</summary>
    }

}
