using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Microsoft.Phone.Controls;
using WindowsPhone.StandIn;
using Xunit;

namespace AttentivePhone.Tests
{
    /// <summary>
    /// What the tests of the library's pages and controls do alike as the phone and the caller:
    /// start the app, bind a page to its view model, show it on a phone page, find elements in the
    /// shown tree and tap what the screen shows.
    /// </summary>
    internal static class TestTree
    {
        /// <summary>A freshly launched app: no messages, no page state kept.</summary>
        public static void Launch()
        {
            Phone.Reset();
            new Application();
            Lifetime.Launch();
            Phone.DoEvents();
        }

        /// <summary>Binds each named property of the page to the view model's property of that name, as the XAML's {Binding Name} does.</summary>
        public static void Bind(FrameworkElement page, object model, params string[] names)
        {
            page.DataContext = model;
            foreach (string name in names)
            {
                DependencyProperty property = (DependencyProperty)page.GetType().GetField(name + "Property").GetValue(null);
                page.SetBinding(property, new Binding(name));
            }
        }

        /// <summary>The element on the caller's phone page, shown by the phone.</summary>
        public static PhoneApplicationPage Show(UIElement element)
        {
            PhoneApplicationPage owner = new PhoneApplicationPage { Content = element };
            Application.Current.RootVisual = owner;
            Phone.DoEvents();
            return owner;
        }

        /// <summary>A finger taps what the screen shows: the element and all that holds it are visible.</summary>
        public static void Tap(UIElement element)
        {
            Assert.True(IsShown(element));
            TouchScreen.Tap(element);
        }

        public static bool IsShown(UIElement element)
        {
            for (UIElement shown = element; shown != null; shown = ((FrameworkElement)shown).Parent as UIElement)
            {
                if (shown.Visibility != Visibility.Visible)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>The non-empty texts that the screen shows under the root, top of the markup first.</summary>
        public static List<string> ShownTexts(UIElement root)
        {
            return Find<TextBlock>(root).Where(t => IsShown(t) && !string.IsNullOrEmpty(t.Text)).Select(t => t.Text).ToList();
        }

        /// <summary>The elements of the type in the shown tree under the root, top of the markup first.</summary>
        public static List<T> Find<T>(DependencyObject root) where T : DependencyObject
        {
            List<T> found = new List<T>();
            int count = VisualTreeHelper.GetChildrenCount(root);
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(root, i);
                if (child is T)
                {
                    found.Add((T)child);
                }
                found.AddRange(Find<T>(child));
            }
            return found;
        }
    }
}
