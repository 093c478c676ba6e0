// Stand-in for what Silverlight's layout pass gives the project: where an element is and how big,
// worked out when asked, without a layout engine or text measurement. An element's size is its set
// Width/Height; without one it stretches over the room its parent gives it (a Grid cell, a content
// holder, the width of a vertical StackPanel), else it is as big as its children's set sizes. Its
// place comes from Canvas.Left/Top, Margin, the stacking of the set heights of a StackPanel's
// children and of a list's rows, less the list's scroll offset, and the Grid's rows and columns.
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace System.Windows
{
    internal static class Layout
    {
        /// <summary>The size of the phone's screen, given to a shown root without a set size.</summary>
        private static readonly Size Screen = new Size(480, 800);

        private static FrameworkElement ParentOf(UIElement element)
        {
            return (element as FrameworkElement)?.Parent as FrameworkElement;
        }

        internal static UIElement RootOf(UIElement element)
        {
            UIElement root = element;
            for (FrameworkElement parent = ParentOf(element); parent != null; parent = ParentOf(parent))
            {
                root = parent;
            }
            return root;
        }

        private static bool IsCollapsed(UIElement element)
        {
            return element.Visibility == Visibility.Collapsed;
        }

        private static Thickness MarginOf(UIElement element)
        {
            FrameworkElement framework = element as FrameworkElement;
            return framework == null ? new Thickness() : framework.Margin;
        }

        /// <summary>The element's top-left corner in the coordinates of its tree's root (the host's).</summary>
        internal static Point PositionInRoot(UIElement element)
        {
            double x = 0, y = 0;
            for (UIElement current = element; ParentOf(current) != null; current = ParentOf(current))
            {
                Point offset = OffsetInParent((FrameworkElement)current);
                x += offset.X;
                y += offset.Y;
            }
            return new Point(x, y);
        }

        internal static Rect Bounds(UIElement element)
        {
            return new Rect(PositionInRoot(element), new Size(Width(element), Height(element)));
        }

        internal static bool Contains(UIElement element, Point hostPoint)
        {
            return Bounds(element).Contains(hostPoint);
        }

        // ---- sizes

        /// <summary>The element's width where it stands.</summary>
        internal static double Width(UIElement element)
        {
            return Length(element, true);
        }

        /// <summary>The element's height where it stands.</summary>
        internal static double Height(UIElement element)
        {
            return Length(element, false);
        }

        private static double Length(UIElement element, bool horizontal)
        {
            FrameworkElement framework = element as FrameworkElement;
            if (framework == null || IsCollapsed(element))
            {
                return 0;
            }
            double set = horizontal ? framework.Width : framework.Height;
            if (!double.IsNaN(set))
            {
                return set;
            }
            FrameworkElement parent = framework.Parent as FrameworkElement;
            if (parent == null)
            {
                if (element == LoadedTracker.Root)
                {
                    return horizontal ? Screen.Width : Screen.Height;
                }
                return Intrinsic(element, horizontal);
            }
            bool stretch = horizontal ? framework.HorizontalAlignment == HorizontalAlignment.Stretch : framework.VerticalAlignment == VerticalAlignment.Stretch;
            double room = stretch ? Room(parent, framework, horizontal) : double.NaN;
            if (double.IsNaN(room))
            {
                return Intrinsic(element, horizontal);
            }
            Thickness margin = framework.Margin;
            return Math.Max(0, room - (horizontal ? margin.Left + margin.Right : margin.Top + margin.Bottom));
        }

        /// <summary>The room the parent gives the child to stretch over, or NaN (none: the child keeps its own size).</summary>
        private static double Room(FrameworkElement parent, FrameworkElement child, bool horizontal)
        {
            if (parent is Canvas)
            {
                return double.NaN;
            }
            StackPanel stack = parent as StackPanel;
            if (stack != null)
            {
                bool along = (stack.Orientation == Orientation.Vertical) != horizontal;
                return along ? double.NaN : Length(parent, horizontal);
            }
            if (parent is ScrollViewer && !horizontal)
            {
                return double.NaN;
            }
            Grid grid = parent as Grid;
            if (grid != null)
            {
                double[] tracks = Tracks(grid, horizontal, true);
                return tracks[Math.Max(0, Math.Min(TrackOf(child, horizontal), tracks.Length - 1))];
            }
            double length = Length(parent, horizontal);
            return length > 0 ? length : double.NaN;
        }

        /// <summary>The element's size from its set size or its children's, without its parent's room.</summary>
        private static double Intrinsic(UIElement element, bool horizontal)
        {
            FrameworkElement framework = element as FrameworkElement;
            if (framework == null || IsCollapsed(element))
            {
                return 0;
            }
            double set = horizontal ? framework.Width : framework.Height;
            if (!double.IsNaN(set))
            {
                return set;
            }
            if (element is Canvas)
            {
                return 0;
            }
            StackPanel stack = element as StackPanel;
            if (stack != null)
            {
                bool along = (stack.Orientation == Orientation.Vertical) != horizontal;
                double total = 0;
                foreach (UIElement child in stack.Children)
                {
                    double length = Outer(child, horizontal);
                    total = along ? total + length : Math.Max(total, length);
                }
                return total;
            }
            Grid grid = element as Grid;
            if (grid != null)
            {
                double total = 0;
                foreach (double track in Tracks(grid, horizontal, false))
                {
                    total += track;
                }
                return total;
            }
            double largest = 0;
            foreach (UIElement child in element.VisualChildren)
            {
                largest = Math.Max(largest, Outer(child, horizontal));
            }
            return largest;
        }

        /// <summary>The child's own size with its margins: what it takes in a stack.</summary>
        private static double Outer(UIElement child, bool horizontal)
        {
            if (IsCollapsed(child))
            {
                return 0;
            }
            Thickness margin = MarginOf(child);
            return Intrinsic(child, horizontal) + (horizontal ? margin.Left + margin.Right : margin.Top + margin.Bottom);
        }

        private static int TrackOf(FrameworkElement child, bool horizontal)
        {
            return horizontal ? Grid.GetColumn(child) : Grid.GetRow(child);
        }

        /// <summary>
        /// The lengths of the grid's columns (or rows): pixels as set; Auto as the largest child in
        /// it; star ones share what is left of the grid's length (when laid out and known), else as
        /// Auto.
        /// </summary>
        private static double[] Tracks(Grid grid, bool horizontal, bool laidOut)
        {
            List<GridLength> definitions = new List<GridLength>();
            if (horizontal)
            {
                foreach (ColumnDefinition column in grid.ColumnDefinitions)
                {
                    definitions.Add(column.Width);
                }
            }
            else
            {
                foreach (RowDefinition row in grid.RowDefinitions)
                {
                    definitions.Add(row.Height);
                }
            }
            if (definitions.Count == 0)
            {
                definitions.Add(new GridLength(1.0, GridUnitType.Star));
            }
            double[] tracks = new double[definitions.Count];
            double[] largest = new double[definitions.Count];
            foreach (UIElement child in grid.Children)
            {
                int index = Math.Max(0, Math.Min(TrackOf((FrameworkElement)child, horizontal), tracks.Length - 1));
                largest[index] = Math.Max(largest[index], Outer(child, horizontal));
            }
            double used = 0, stars = 0;
            for (int i = 0; i < tracks.Length; i++)
            {
                GridLength definition = definitions[i];
                if (definition.IsAbsolute)
                {
                    tracks[i] = definition.Value;
                    used += tracks[i];
                }
                else if (definition.IsAuto)
                {
                    tracks[i] = largest[i];
                    used += tracks[i];
                }
                else
                {
                    stars += definition.Value;
                }
            }
            double length = laidOut ? Length(grid, horizontal) : double.NaN;
            bool known = laidOut && length > 0;
            for (int i = 0; i < tracks.Length; i++)
            {
                if (definitions[i].IsStar)
                {
                    tracks[i] = known ? Math.Max(0, length - used) * definitions[i].Value / stars : largest[i];
                }
            }
            return tracks;
        }

        // ---- places

        /// <summary>Where the element's top-left corner is inside its parent.</summary>
        internal static Point OffsetInParent(FrameworkElement element)
        {
            FrameworkElement parent = element.Parent as FrameworkElement;
            Thickness margin = element.Margin;
            if (parent is Canvas)
            {
                return new Point(Canvas.GetLeft(element) + margin.Left, Canvas.GetTop(element) + margin.Top);
            }
            StackPanel stack = parent as StackPanel;
            if (stack != null)
            {
                bool vertical = stack.Orientation == Orientation.Vertical;
                double before = 0;
                foreach (UIElement sibling in stack.Children)
                {
                    if (sibling == element)
                    {
                        break;
                    }
                    before += Outer(sibling, !vertical);
                }
                return vertical
                    ? new Point(Align(element, Length(parent, true), true), before + margin.Top)
                    : new Point(before + margin.Left, Align(element, Length(parent, false), false));
            }
            Grid grid = parent as Grid;
            if (grid != null)
            {
                double[] columns = Tracks(grid, true, true);
                double[] rows = Tracks(grid, false, true);
                int column = Math.Max(0, Math.Min(Grid.GetColumn(element), columns.Length - 1));
                int row = Math.Max(0, Math.Min(Grid.GetRow(element), rows.Length - 1));
                double x = 0, y = 0;
                for (int i = 0; i < column; i++)
                {
                    x += columns[i];
                }
                for (int i = 0; i < row; i++)
                {
                    y += rows[i];
                }
                return new Point(x + Align(element, columns[column], true), y + Align(element, rows[row], false));
            }
            ScrollViewer viewer = parent as ScrollViewer;
            if (viewer != null)
            {
                return new Point(margin.Left, margin.Top - ScrolledPixels(viewer));
            }
            if (parent == null)
            {
                return new Point();
            }
            return new Point(Align(element, Length(parent, true), true), Align(element, Length(parent, false), false));
        }

        /// <summary>The child's offset inside a slot of the given length, by its alignment and margins.</summary>
        private static double Align(FrameworkElement element, double slot, bool horizontal)
        {
            Thickness margin = element.Margin;
            double before = horizontal ? margin.Left : margin.Top;
            double after = horizontal ? margin.Right : margin.Bottom;
            double length = Length(element, horizontal);
            int alignment = horizontal ? (int)element.HorizontalAlignment : (int)element.VerticalAlignment;
            bool stretch = alignment == 3;
            if (stretch && double.IsNaN(horizontal ? element.Width : element.Height))
            {
                return before;
            }
            if (slot <= 0 || double.IsNaN(slot))
            {
                return before;
            }
            switch (stretch ? 1 : alignment)
            {
                case 1:
                    return before + (slot - before - after - length) / 2;
                case 2:
                    return slot - after - length;
                default:
                    return before;
            }
        }

        // ---- scrolling

        /// <summary>The heights of a list's rows (with margins), top to bottom.</summary>
        private static double[] RowHeights(ItemsControl list)
        {
            UIElementCollection rows = list.ItemsHost.Children;
            double[] heights = new double[rows.Count];
            for (int i = 0; i < heights.Length; i++)
            {
                heights[i] = Outer(rows[i], false);
            }
            return heights;
        }

        /// <summary>How many pixels of the viewer's content are scrolled out above it.</summary>
        private static double ScrolledPixels(ScrollViewer viewer)
        {
            double offset = viewer.VerticalOffset;
            if (viewer.ItemsOwner == null)
            {
                return offset;
            }
            double[] heights = RowHeights(viewer.ItemsOwner);
            double pixels = 0;
            int whole = (int)Math.Floor(offset);
            for (int i = 0; i < whole && i < heights.Length; i++)
            {
                pixels += heights[i];
            }
            if (whole < heights.Length)
            {
                pixels += (offset - whole) * heights[whole];
            }
            return pixels;
        }

        /// <summary>The largest offset of the viewer: rows (a list) or pixels that do not fit in it.</summary>
        internal static double ScrollableHeight(ScrollViewer viewer)
        {
            double viewport = Height(viewer);
            if (viewer.ItemsOwner == null)
            {
                UIElement content = viewer.Content as UIElement;
                double extent = content == null ? 0 : Outer(content, false);
                return viewport > 0 ? Math.Max(0, extent - viewport) : 0;
            }
            if (viewport <= 0)
            {
                return 0;
            }
            double[] heights = RowHeights(viewer.ItemsOwner);
            return FirstRowFitting(heights, heights.Length - 1, viewport);
        }

        /// <summary>The first row of the view that ends with the given row.</summary>
        internal static int FirstRowToShow(ScrollViewer viewer, int lastRow)
        {
            if (viewer.ItemsOwner == null)
            {
                return lastRow;
            }
            double viewport = Height(viewer);
            if (viewport <= 0)
            {
                return 0;
            }
            return FirstRowFitting(RowHeights(viewer.ItemsOwner), lastRow, viewport);
        }

        private static int FirstRowFitting(double[] heights, int lastRow, double viewport)
        {
            int first = lastRow + 1;
            double total = 0;
            while (first > 0 && total + heights[first - 1] <= viewport)
            {
                first--;
                total += heights[first];
            }
            return Math.Min(first, Math.Max(lastRow, 0));
        }

        /// <summary>Scrolls the viewer's content by the pixels (positive: the content moves up).</summary>
        internal static void ScrollByPixels(ScrollViewer viewer, double pixels)
        {
            if (viewer.ItemsOwner == null)
            {
                viewer.ScrollToVerticalOffset(viewer.VerticalOffset + pixels);
                return;
            }
            double[] heights = RowHeights(viewer.ItemsOwner);
            double target = Math.Max(0, ScrolledPixels(viewer) + pixels);
            double offset = 0;
            for (int i = 0; i < heights.Length; i++)
            {
                if (target < heights[i] || i == heights.Length - 1)
                {
                    offset += heights[i] > 0 ? Math.Min(1.0, target / heights[i]) : 0;
                    break;
                }
                target -= heights[i];
                offset += 1;
            }
            viewer.ScrollToVerticalOffset(offset);
        }

        // ---- hit testing

        /// <summary>
        /// The elements of the subtree under the point (host coordinates), topmost first: each hit
        /// element and the ancestors holding it. Hidden elements and those not hit-test visible
        /// (with their children) are left out; a scroll viewer clips its content.
        /// </summary>
        internal static List<UIElement> HitTest(Point hostPoint, UIElement subtree)
        {
            List<UIElement> hits = new List<UIElement>();
            if (subtree != null)
            {
                Visit(subtree, PositionInRoot(subtree), hostPoint, hits);
            }
            return hits;
        }

        private static bool Visit(UIElement element, Point origin, Point point, List<UIElement> hits)
        {
            if (IsCollapsed(element) || !element.IsHitTestVisible)
            {
                return false;
            }
            Rect bounds = new Rect(origin, new Size(Width(element), Height(element)));
            bool hit = false;
            bool clipped = element is ScrollViewer && bounds.Height > 0 && !bounds.Contains(point);
            if (!clipped)
            {
                IList<UIElement> children = element.VisualChildren;
                for (int i = children.Count - 1; i >= 0; i--)
                {
                    FrameworkElement child = children[i] as FrameworkElement;
                    if (child == null || child.Parent != element)
                    {
                        continue;
                    }
                    Point offset = OffsetInParent(child);
                    hit |= Visit(child, new Point(origin.X + offset.X, origin.Y + offset.Y), point, hits);
                }
            }
            if (hit || (HitsItself(element) && bounds.Contains(point)))
            {
                hits.Add(element);
                return true;
            }
            return false;
        }

        /// <summary>Whether the element itself takes touches over its area (not only its children).</summary>
        internal static bool HitsItself(UIElement element)
        {
            Panel panel = element as Panel;
            if (panel != null)
            {
                return panel.Background != null;
            }
            Border border = element as Border;
            if (border != null)
            {
                return border.Background != null;
            }
            Shape shape = element as Shape;
            if (shape != null)
            {
                return shape.Fill != null;
            }
            return !(element is UserControl) && !(element is ContentPresenter);
        }

        /// <summary>The topmost element under the point that takes the touch itself, or null.</summary>
        internal static UIElement TopmostAt(Point hostPoint, UIElement root)
        {
            foreach (UIElement element in HitTest(hostPoint, root))
            {
                if (HitsItself(element) && Contains(element, hostPoint))
                {
                    return element;
                }
            }
            return null;
        }

        /// <summary>The list that a container of the list's items belongs to, or null.</summary>
        internal static ItemsControl OwnerOfContainer(UIElement container)
        {
            FrameworkElement host = ParentOf(container);
            for (FrameworkElement current = ParentOf(host); current != null; current = ParentOf(current))
            {
                ItemsControl list = current as ItemsControl;
                if (list != null)
                {
                    return list.ItemsHost == host ? list : null;
                }
            }
            return null;
        }
    }
}
