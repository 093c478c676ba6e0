// Stand-in for Microsoft.Phone.Controls.PhoneApplicationPage: a page of the app, shown by the
// frame. Setting SupportedOrientations turns the page to an orientation it allows (portrait
// pages to PortraitUp, landscape pages to LandscapeLeft) and raises OrientationChanged.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace Microsoft.Phone.Controls
{
    public enum PageOrientation
    {
        None = 0,
        Portrait = 1,
        Landscape = 2,
        PortraitUp = 5,
        PortraitDown = 9,
        LandscapeLeft = 18,
        LandscapeRight = 34,
    }

    public enum SupportedPageOrientation
    {
        Portrait = 1,
        Landscape = 2,
        PortraitOrLandscape = 3,
    }

    public class OrientationChangedEventArgs : EventArgs
    {
        public OrientationChangedEventArgs(PageOrientation orientation)
        {
            Orientation = orientation;
        }

        public PageOrientation Orientation { get; private set; }
    }

    public class PhoneApplicationPage : UserControl
    {
        public static readonly DependencyProperty SupportedOrientationsProperty =
            DependencyProperty.Register("SupportedOrientations", typeof(SupportedPageOrientation), typeof(PhoneApplicationPage),
                new PropertyMetadata(SupportedPageOrientation.Portrait, OnSupportedOrientationsChanged));

        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register("Orientation", typeof(PageOrientation), typeof(PhoneApplicationPage),
                new PropertyMetadata(PageOrientation.PortraitUp));

        public PhoneApplicationPage()
        {
        }

        public SupportedPageOrientation SupportedOrientations
        {
            get { return (SupportedPageOrientation)GetValue(SupportedOrientationsProperty); }
            set { SetValue(SupportedOrientationsProperty, value); }
        }

        /// <summary>The orientation the page is shown in (PortraitUp until turned).</summary>
        public PageOrientation Orientation
        {
            get { return (PageOrientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        /// <summary>The frame's navigation, once the frame shows the page; null before.</summary>
        public NavigationService NavigationService { get; internal set; }

        public event EventHandler<OrientationChangedEventArgs> OrientationChanged;

        protected virtual void OnNavigatedTo(NavigationEventArgs e)
        {
        }

        protected virtual void OnNavigatedFrom(NavigationEventArgs e)
        {
        }

        protected virtual void OnOrientationChanged(OrientationChangedEventArgs e)
        {
            EventHandler<OrientationChangedEventArgs> handler = OrientationChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        internal void NavigatedTo(NavigationEventArgs e)
        {
            OnNavigatedTo(e);
        }

        internal void NavigatedFrom(NavigationEventArgs e)
        {
            OnNavigatedFrom(e);
        }

        /// <summary>Turns the page to an orientation SupportedOrientations allows, if it is in another.</summary>
        internal void TurnToSupported()
        {
            // Unlike the phone, which turns the page to follow how the device is held, this stub
            // turns the page only when its orientation lies outside the allowed set: PortraitUp
            // (5) & Landscape (2) is 0, so the page turns to LandscapeLeft, while
            // PortraitOrLandscape (3) lets every orientation pass.
            if (((int)Orientation & (int)SupportedOrientations) != 0)
            {
                return;
            }
            PageOrientation turned = SupportedOrientations == SupportedPageOrientation.Landscape
                ? PageOrientation.LandscapeLeft
                : PageOrientation.PortraitUp;
            Orientation = turned;
            OnOrientationChanged(new OrientationChangedEventArgs(turned));
        }

        private static void OnSupportedOrientationsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PhoneApplicationPage)d).TurnToSupported();
        }
    }
}
