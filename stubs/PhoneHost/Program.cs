// Stand-in for the phone starting AttentivePhone: it reads the first page from the app's
// WMAppManifest.xml, creates App, raises Launching, navigates the root frame, runs the dispatcher,
// prints the screen as text (the visible texts and each check box with its state) and takes typed
// lines for what a person does with the phone. Options describe the stand-in device.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Linq;
using AttentivePhone;
using Microsoft.Phone.Controls;
using WindowsPhone.StandIn;

namespace WindowsPhone.StandIn.Host
{
    internal static class Program
    {
        private const string USAGE = "usage: PhoneHost [--keyboard] [--dual-speaker]";
        private const string COMMANDS =
            "commands: tap <text> | slide out | slide in | deactivate | activate | close";

        private static App s_app;

        private static int Main(string[] args)
        {
            DEVICE_INFO_STRUCTURE device = new DEVICE_INFO_STRUCTURE();
            foreach (string arg in args)
            {
                if (arg == "--keyboard")
                {
                    device.iHasKeyboard = 1;
                }
                else if (arg == "--dual-speaker")
                {
                    device.iHasDualSpeaker = 1;
                }
                else
                {
                    Console.Error.WriteLine(USAGE);
                    return 2;
                }
            }
            GetInterface.MyBRARIBEXSensorSetting.DeviceInfo = device;
            Phone.MessageShown += text => Console.WriteLine("[message] " + text);

            string firstPage = ReadFirstPage(Path.Combine(AppContext.BaseDirectory, "Properties", "WMAppManifest.xml"));
            s_app = new App();
            Lifetime.Launch();
            s_app.RootFrame.Navigate(new Uri("/" + firstPage, UriKind.Relative));
            Pump();
            PrintScreen();
            Console.WriteLine(COMMANDS);

            string line;
            while (!Phone.HasExited && (line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0)
                {
                    continue;
                }
                if (!Run(line))
                {
                    Console.WriteLine(COMMANDS);
                    continue;
                }
                if (Phone.HasExited)
                {
                    break;
                }
                if (line.ToLowerInvariant() == "deactivate")
                {
                    Console.WriteLine("(the app is in the background)");
                    continue;
                }
                PrintScreen();
            }
            // The end of the typed input leaves the app as Back does.
            if (!Phone.HasExited)
            {
                Lifetime.Close();
                Pump();
            }
            return 0;
        }

        /// <summary>The page the manifest's default task opens, e.g. "MainPage.xaml".</summary>
        private static string ReadFirstPage(string manifestPath)
        {
            XElement task = XDocument.Load(manifestPath).Descendants()
                .First(e => e.Name.LocalName == "DefaultTask");
            return (string)task.Attribute("NavigationPage");
        }

        private static bool Run(string line)
        {
            switch (line.ToLowerInvariant())
            {
                case "slide out":
                    GetInterface.MyBRARIBEXSensorSetting.SlideOut = true;
                    PumpFromDevice();
                    return true;
                case "slide in":
                    GetInterface.MyBRARIBEXSensorSetting.SlideOut = false;
                    PumpFromDevice();
                    return true;
                case "deactivate":
                    Lifetime.Deactivate();
                    Pump();
                    return true;
                case "activate":
                    Lifetime.Activate();
                    Pump();
                    return true;
                case "close":
                    Lifetime.Close();
                    Pump();
                    Console.WriteLine("(closed)");
                    return true;
            }
            if (line.StartsWith("tap ", StringComparison.OrdinalIgnoreCase))
            {
                string text = line.Substring(4).Trim();
                FrameworkElement target = FindTappable(text);
                if (target == null)
                {
                    Console.WriteLine("nothing on the screen reads \"" + text + "\"");
                    return true;
                }
                TouchScreen.Tap(target);
                Pump();
                return true;
            }
            return false;
        }

        private static void Pump()
        {
            Phone.DoEvents();
        }

        // A slide change reaches the app on its listening thread, which hands it to the
        // dispatcher; give it a moment to arrive.
        private static void PumpFromDevice()
        {
            Phone.WaitForWork(TimeSpan.FromMilliseconds(500));
            Pump();
        }

        // ---- the screen as text ----

        private static void PrintScreen()
        {
            PhoneApplicationPage page = s_app.RootFrame.Content as PhoneApplicationPage;
            Console.WriteLine();
            Console.WriteLine("+--- " + (page != null ? page.Orientation.ToString() : "no page") + " ---");
            if (s_app.RootVisual != null)
            {
                foreach (string line in ScreenLines(s_app.RootVisual))
                {
                    Console.WriteLine("| " + line);
                }
            }
            Console.WriteLine("+---");
        }

        private static IEnumerable<string> ScreenLines(DependencyObject element)
        {
            UIElement ui = element as UIElement;
            // Only Collapsed hides an element here, so an element with Opacity 0, or one clipped
            // or placed off the screen, still prints its text, though the phone would show nothing
            // there.
            if (ui != null && ui.Visibility == Visibility.Collapsed)
            {
                yield break;
            }
            CheckBox box = element as CheckBox;
            if (box != null)
            {
                // IsChecked is a nullable bool, and only true prints as checked: an indeterminate
                // (null) box prints as "[ ] ", while the real CheckBox draws a separate
                // indeterminate mark.
                yield return (box.IsChecked == true ? "[x] " : "[ ] ") + TextOf(box);
                yield break;
            }
            TextBlock text = element as TextBlock;
            if (text != null)
            {
                if (!string.IsNullOrEmpty(text.Text))
                {
                    yield return text.Text;
                }
                yield break;
            }
            foreach (DependencyObject child in Children(element))
            {
                foreach (string line in ScreenLines(child))
                {
                    yield return line;
                }
            }
        }

        // Children in the order they appear on the screen: a canvas's children by their top.
        private static IEnumerable<DependencyObject> Children(DependencyObject element)
        {
            List<DependencyObject> children = new List<DependencyObject>();
            int count = VisualTreeHelper.GetChildrenCount(element);
            for (int i = 0; i < count; i++)
            {
                children.Add(VisualTreeHelper.GetChild(element, i));
            }
            if (element is Canvas)
            {
                // A real Canvas draws each child at its own position and stacks overlapping
                // children by their order and z-index. This listing only sorts by Canvas.Top, so
                // children with the same top keep their child order, and their left positions do
                // not matter.
                return children.OrderBy(c => c is UIElement ? Top((UIElement)c) : 0).ToList();
            }
            return children;
        }

        private static double Top(UIElement element)
        {
            double top = Canvas.GetTop(element);
            return double.IsNaN(top) ? 0 : top;
        }

        private static string TextOf(DependencyObject element)
        {
            return string.Join(" ", ScreenLines(element is ContentControl ? ContentOf((ContentControl)element) : element));
        }

        private static DependencyObject ContentOf(ContentControl control)
        {
            DependencyObject content = control.Content as DependencyObject;
            if (content != null)
            {
                return content;
            }
            TextBlock text = new TextBlock();
            text.Text = control.Content == null ? "" : control.Content.ToString();
            return text;
        }

        // The check box whose text reads as typed (or the text itself when no check box holds it).
        private static FrameworkElement FindTappable(string typed)
        {
            List<FrameworkElement> found = new List<FrameworkElement>();
            Collect(s_app.RootVisual, found);
            FrameworkElement match = found.FirstOrDefault(e => string.Equals(Label(e), typed, StringComparison.OrdinalIgnoreCase))
                ?? found.FirstOrDefault(e => Label(e).IndexOf(typed, StringComparison.OrdinalIgnoreCase) >= 0);
            return match;
        }

        private static void Collect(DependencyObject element, List<FrameworkElement> found)
        {
            if (element == null)
            {
                return;
            }
            if (element is CheckBox || element is TextBlock)
            {
                found.Add((FrameworkElement)element);
                if (element is CheckBox)
                {
                    return;
                }
            }
            foreach (DependencyObject child in Children(element))
            {
                Collect(child, found);
            }
        }

        private static string Label(FrameworkElement element)
        {
            CheckBox box = element as CheckBox;
            return box != null ? TextOf(box) : ((TextBlock)element).Text ?? "";
        }
    }
}
