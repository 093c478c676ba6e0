// Stand-in: the phone's touch screen and keyboard, with which the host program and the tests work
// the app as a finger would - press, move and release at a point, tap an element, type text. It
// raises the events the phone raises (MouseEnter, MouseLeftButtonDown/MouseMove/MouseLeftButtonUp,
// ManipulationStarted/Delta/Completed, MouseLeave; KeyUp), bubbling from the touched element up
// its parents until handled; controls answer them (buttons click, check boxes toggle, lists
// select and scroll). Nothing of the real platform has this class.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WindowsPhone.StandIn
{
    public static class TouchScreen
    {
        /// <summary>How far (pixels) a finger may move during a tap.</summary>
        private const double TapMovement = 12.0;

        private static UIElement s_captured;
        private static UIElement s_pressed;
        private static Point s_pressPoint;
        private static Point s_last;
        private static bool s_down;
        private static List<UIElement> s_tapped;
        private static List<UIElement> s_entered = new List<UIElement>();
        private static ScrollViewer s_scrolled;

        /// <summary>The top-left corner of the element on the screen (the shown tree's coordinates).</summary>
        public static Point PositionOf(UIElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }
            return Layout.PositionInRoot(element);
        }

        /// <summary>The topmost element at the point of the shown tree that takes touches, or null.</summary>
        public static UIElement ElementAt(Point point)
        {
            return Layout.TopmostAt(point, LoadedTracker.Root);
        }

        /// <summary>Taps the element: a press and a release in its middle, on it.</summary>
        public static void Tap(UIElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }
            Rect bounds = Layout.Bounds(element);
            Point point = new Point(bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2);
            s_tapped = PathOf(element);
            try
            {
                PressOn(element, point);
                Release();
            }
            finally
            {
                s_tapped = null;
            }
        }

        /// <summary>Puts a finger on the screen at the point, on the topmost element there.</summary>
        public static void Press(Point point)
        {
            UIElement element = ElementAt(point);
            if (element == null)
            {
                throw new InvalidOperationException("Nothing on the screen at " + point + ".");
            }
            PressOn(element, point);
        }

        /// <summary>Moves the finger that is on the screen to the point.</summary>
        public static void Move(Point point)
        {
            if (!s_down)
            {
                throw new InvalidOperationException("No finger is on the screen.");
            }
            double dy = point.Y - s_last.Y;
            s_last = point;
            if (Math.Abs(point.X - s_pressPoint.X) > TapMovement || Math.Abs(point.Y - s_pressPoint.Y) > TapMovement)
            {
                foreach (UIElement element in PathOf(s_pressed))
                {
                    ListBoxItem item = element as ListBoxItem;
                    if (item != null)
                    {
                        item.CancelPress();
                    }
                }
            }
            UIElement source = s_captured ?? ElementAt(point) ?? s_pressed;
            UpdateEntered(PathOf(source), point);
            MouseEventArgs move = new MouseEventArgs(point);
            Bubble(source, element => element.OnMouseMove(move), null);
            ManipulationDeltaEventArgs delta = new ManipulationDeltaEventArgs();
            Bubble(s_pressed, element =>
            {
                element.RaiseManipulationDelta(delta);
                ScrollViewer viewer = element as ScrollViewer;
                if (!delta.Handled && viewer != null && s_captured == null && dy != 0 && viewer.ScrollableHeight > 0)
                {
                    // A finger moving over a list (or another scroll viewer) scrolls it.
                    s_scrolled = viewer;
                    viewer.GoToScrollState(true);
                    Layout.ScrollByPixels(viewer, -dy);
                    delta.Handled = true;
                }
            }, () => delta.Handled);
        }

        /// <summary>Lifts the finger from the screen where it is.</summary>
        public static void Release()
        {
            if (!s_down)
            {
                throw new InvalidOperationException("No finger is on the screen.");
            }
            Point point = s_last;
            UIElement source = s_captured ?? (s_tapped != null ? s_tapped[0] : null) ?? ElementAt(point) ?? s_pressed;
            MouseButtonEventArgs up = new MouseButtonEventArgs(point);
            Bubble(source, element => element.OnMouseLeftButtonUp(up), () => up.Handled);
            ManipulationCompletedEventArgs completed = new ManipulationCompletedEventArgs();
            Bubble(s_pressed, element => element.RaiseManipulationCompleted(completed), () => completed.Handled);
            s_down = false;
            s_captured = null;
            s_pressed = null;
            UpdateEntered(new List<UIElement>(), point);
            ScrollViewer scrolled = s_scrolled;
            s_scrolled = null;
            if (scrolled != null)
            {
                // No inertia here: the content is at rest once the finger lifts.
                scrolled.GoToScrollState(false);
            }
        }

        /// <summary>
        /// Types the text on the phone's keyboard into the text box or password box that has the
        /// focus (tap one first): each character goes in where the caret is, then KeyUp is raised;
        /// '\n' is the Enter key (KeyUp only) and '\b' deletes the character before the caret.
        /// </summary>
        public static void TypeText(string text)
        {
            if (text == null)
            {
                throw new ArgumentNullException("text");
            }
            Control focused = FocusTracker.Focused;
            TextBox textBox = focused as TextBox;
            PasswordBox passwordBox = focused as PasswordBox;
            if (textBox == null && passwordBox == null)
            {
                throw new InvalidOperationException("No text box has the focus.");
            }
            foreach (char c in text)
            {
                Key key = Key.Unknown;
                if (c == '\n')
                {
                    key = Key.Enter;
                }
                else if (c == '\b')
                {
                    if (textBox != null)
                    {
                        textBox.Backspace();
                    }
                    else
                    {
                        passwordBox.Backspace();
                    }
                }
                else if (textBox != null)
                {
                    textBox.Type(c);
                }
                else
                {
                    passwordBox.Type(c);
                }
                KeyEventArgs up = new KeyEventArgs(key);
                Bubble(focused, element => element.OnKeyUp(up), () => up.Handled);
            }
        }

        internal static bool Capture(UIElement element)
        {
            if (!s_down || (s_captured != null && s_captured != element))
            {
                return false;
            }
            s_captured = element;
            return true;
        }

        internal static void ReleaseCapture(UIElement element)
        {
            if (s_captured == element)
            {
                s_captured = null;
            }
        }

        /// <summary>Whether the point (host coordinates) is over the element: in its area, or on it by a tap.</summary>
        internal static bool IsOver(UIElement element, Point point)
        {
            return (s_tapped != null && s_tapped.Contains(element)) || Layout.Contains(element, point);
        }

        private static void PressOn(UIElement element, Point point)
        {
            if (s_down)
            {
                Release();
            }
            s_down = true;
            s_pressed = element;
            s_pressPoint = point;
            s_last = point;
            s_captured = null;
            UpdateEntered(PathOf(element), point);
            MouseButtonEventArgs down = new MouseButtonEventArgs(point);
            Bubble(element, e => e.OnMouseLeftButtonDown(down), () => down.Handled);
            ManipulationStartedEventArgs started = new ManipulationStartedEventArgs();
            Bubble(element, e => e.RaiseManipulationStarted(started), () => started.Handled);
        }

        private static List<UIElement> PathOf(UIElement element)
        {
            List<UIElement> path = new List<UIElement>();
            for (UIElement current = element; current != null; current = (current as FrameworkElement)?.Parent as UIElement)
            {
                path.Add(current);
            }
            return path;
        }

        // The finger is over the elements of the path: MouseLeave for those it left, MouseEnter for
        // those it came over (outermost first).
        private static void UpdateEntered(List<UIElement> path, Point point)
        {
            foreach (UIElement element in s_entered.ToArray())
            {
                if (!path.Contains(element))
                {
                    s_entered.Remove(element);
                    element.RaiseMouseLeave(new MouseEventArgs(point));
                }
            }
            for (int i = path.Count - 1; i >= 0; i--)
            {
                if (!s_entered.Contains(path[i]))
                {
                    s_entered.Add(path[i]);
                    path[i].RaiseMouseEnter(new MouseEventArgs(point));
                }
            }
        }

        private static void Bubble(UIElement source, Action<UIElement> raise, Func<bool> handled)
        {
            Routing.Bubble(source, raise, handled);
        }
    }
}
