using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Animation;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Windows.Controls;

using BRARIBEX.Common.Controls.Utils;

namespace BRARIBEX.Common.Controls
{
    /// <summary>
    /// Grid-based variant of the transition: there is no sub root to fade, so only the snapshot
    /// fade and the root rotation are animated.
    /// </summary>
    public class OrientationChangeEffect2
    {
        WriteableBitmap wbCpatureScreen;
        Image imgScreen;
        Storyboard sbImageBG;
        DoubleAnimation daRootRotate,daRootOpacity,daImageOpacity;
        RotateTransform rtRoot;
        readonly double OpacityTime = 470;
        readonly double RotateTime = 500;
        DevOri devOri = DevOri.right;
        Grid tmp_root;

        /// <summary>
        /// One shared instance, so devOri keeps the last landscape side seen across calls.
        /// </summary>
        static OrientationChangeEffect2 instance = null;

        public static OrientationChangeEffect2 GetInstance()
        {
            if (instance == null)
            {
                instance = new OrientationChangeEffect2();
            }

            return instance;
        }

        private OrientationChangeEffect2()
        {
        }

        /// <summary>
        /// Any orientation string other than "LandscapeRight" or "LandscapeLeft" is handled as a
        /// turn back to portrait.
        /// </summary>
        public void StartEffect(Grid root, string orientation)
        {
            tmp_root = root;

            // Clears a snapshot left by an unfinished earlier run so it is not captured again.
            if (root.Children.Contains(imgScreen))
            {
                root.Children.Remove(imgScreen);
            }

            // Must run before the orientation branch, because the size and position setters write
            // to the new image it creates.
            TransInitial();

            // reset
            if (orientation == "LandscapeRight")
            {
                devOri = DevOri.right;
                SetRootRotation(90, 0);
                SetImageSize(480, 800);
                // A 480x800 image at (160, -160) has its centre at (400, 240), the same centre as
                // an 800x480 area.
                SetImageLeftTopValue(160, -160);
            }
            else if (orientation == "LandscapeLeft")
            {
                devOri = DevOri.left;
                SetRootRotation(-90, 0);
                SetImageSize(480, 800);
                SetImageLeftTopValue(160, -160);
            }
            else
            {
                // Portrait turns back opposite to the last landscape side recorded.
                if(devOri == DevOri.right)
                {
                    SetRootRotation(-90, 0);
                }else
                {
                    SetRootRotation(90, 0);
                }
                
                SetImageSize(800, 480);
                SetImageLeftTopValue(-160, 160);
            }

            SetStoryboard();
            AddToStoryboard();

            // The handler is attached after Begin; it still fires, because the animation runs for
            // 500 ms.
            sbImageBG.Begin();
            sbImageBG.Completed += sbImageBG_Completed;
         
        }

        void sbImageBG_Completed(object sender, EventArgs e)
        {

            tmp_root.Children.Remove(imgScreen);
            sbImageBG.Stop();
            sbImageBG.Children.Clear();
        }

        private void SetImageSize(double width,double height)
        {
            imgScreen.Width = width;
            imgScreen.Height = height;
        }

        private void SetImageLeftTopValue(double left, double top)
        {
            // Canvas.Left and Canvas.Top are set here even though the parent is a Grid.
            imgScreen.SetValue(Canvas.LeftProperty, left);
            imgScreen.SetValue(Canvas.TopProperty, top);
        }

        private void TransInitial()
        {
            imgScreen = new Image();
            imgScreen.Stretch = Stretch.None;
            imgScreen.Visibility = Visibility.Visible;
            wbCpatureScreen = new WriteableBitmap(tmp_root, null);
            imgScreen.Source = wbCpatureScreen;
          
            rtRoot = new RotateTransform();
            tmp_root.RenderTransform = rtRoot;
            // The rotation pivots at a quarter of the width and half of the height, not at the
            // default top-left corner.
            tmp_root.RenderTransformOrigin = new Point(0.25, 0.5);
            sbImageBG = new Storyboard();
            tmp_root.Children.Add(imgScreen);
        }

        private DoubleAnimation ObjectOpacity(double from, double to)
        {
            DoubleAnimation da = new DoubleAnimation();
            da.From = from;
            da.To = to;
            da.Duration = TimeSpan.FromMilliseconds(OpacityTime);
            return da;
        }

        private DoubleAnimation ObjectRotation(double from, double to)
        {
            DoubleAnimation da = new DoubleAnimation();
            da.From = from;
            da.To = to;
            da.Duration = TimeSpan.FromMilliseconds(RotateTime);
            return da;
        }

        private void SetImageOpacity(double from, double to)
        {
            daImageOpacity = ObjectOpacity(from, to);
        }

        private void SetRootOpacity(double from, double to)
        {
            daRootOpacity = ObjectOpacity(from, to);
        }

        private void SetRootRotation(double from, double to)
        {
            daRootRotate = ObjectRotation(from, to);
        }

        private void SetEasingFunction()
        {
            SineEase EasingFunction = new SineEase();
            EasingFunction.EasingMode = EasingMode.EaseOut;
            daRootRotate.EasingFunction = EasingFunction;
        }

        private void SetStoryboard()
        {
            SetImageOpacity(1, 0);
            // This animation is created but never given a target or added to the storyboard, so
            // the root's opacity is not changed.
            SetRootOpacity(0, 1);
            SetEasingFunction();

            try{
            Storyboard.SetTarget(daImageOpacity, imgScreen);
            Storyboard.SetTargetProperty(daImageOpacity, new PropertyPath(Image.OpacityProperty));

            Storyboard.SetTarget(daRootRotate, rtRoot);
            Storyboard.SetTargetProperty(daRootRotate, new PropertyPath("Angle"));
            }catch(Exception e)
            {
                DebugUtil.LogError("[OrientationChangeEffect] SetStoryboard exception raised: {0}, {1})",e.Message,e.StackTrace);
            }
        }

        private void AddToStoryboard()
        {
            sbImageBG.Children.Add(daImageOpacity);
            sbImageBG.Children.Add(daRootRotate);
        }


    }
}
