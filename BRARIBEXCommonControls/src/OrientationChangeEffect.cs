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
    /// Screen-turn transition for a Canvas layout: snapshots the root, fades the snapshot out and
    /// fades the sub root in while the root rotates back to zero degrees. A Grid layout has no sub
    /// root to fade, so only the snapshot fade and the root rotation are animated.
    /// </summary>
    public class OrientationChangeEffect
    {
        WriteableBitmap wbCpatureScreen;
        Image imgScreen;
        Storyboard sbImageBG;
        DoubleAnimation daRootRotate,daRootOpacity,daImageOpacity;
        RotateTransform rtRoot;
        readonly double OpacityTime = 470;
        readonly double RotateTime = 500;
        DevOri devOri = DevOri.right;
        Panel tmp_root;
        Canvas tmp_sub_root;

        /// <summary>
        /// One shared instance, so the last landscape side seen in devOri carries over between
        /// calls.
        /// </summary>
        static OrientationChangeEffect instance = null;

        public static OrientationChangeEffect GetInstance()
        {
            if (instance == null)
            {
                instance = new OrientationChangeEffect();
            }

            return instance;
        }

        private OrientationChangeEffect()
        {
        }

        /// <summary>
        /// Orientation is compared against "LandscapeRight" and "LandscapeLeft"; any other string
        /// is handled as a turn back to portrait.
        /// </summary>
        public void StartEffect(Panel root, Canvas subroot, string orientation)
        {
            tmp_root = root;
            tmp_sub_root = subroot;

            // The snapshot from an earlier run may still be on screen if that run did not finish;
            // it is removed first so it is not captured into the new snapshot, the sub root is
            // made fully visible again and that run's storyboard is stopped.
            if (root.Children.Contains(imgScreen))
            {
                root.Children.Remove(imgScreen);
                if (subroot != null)
                    subroot.Opacity = 1;
                // The unfinished storyboard is stopped and unhooked, so its Completed cannot
                // remove the new snapshot or stop the new storyboard.
                sbImageBG.Completed -= sbImageBG_Completed;
                sbImageBG.Stop();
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
                // A 480x800 image moved by (160, -160) is centred on the same point as an 800x480
                // area: 160 + 240 = 400 and -160 + 400 = 240.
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
                // Portrait carries no side, so the rotation direction comes from the last
                // landscape side seen, turning back the opposite way.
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

            // Completed is attached after Begin on each call; with 500 ms of animation still to
            // run, the handler is in place before the storyboard ends.
            sbImageBG.Begin();
            sbImageBG.Completed += sbImageBG_Completed;
         
        }

        /// <summary>
        /// The Grid variant: the rotation pivots at a quarter of the width and half of the height,
        /// not at the default top-left corner, and Canvas.Left and Canvas.Top are set on the
        /// snapshot even though its parent is a Grid.
        /// </summary>
        public void StartEffect(Grid root, string orientation)
        {
            root.RenderTransformOrigin = new Point(0.25, 0.5);
            StartEffect(root, null, orientation);
        }

        // add a parameter for controlling animation
        public void StartEffect(Canvas root, Canvas subroot, string orientation,bool IsAnimationEnable)
        {
            if (IsAnimationEnable)
            {
                tmp_root = root;
                tmp_sub_root = subroot;

                if (root.Children.Contains(imgScreen))
                {
                    root.Children.Remove(imgScreen);
                    subroot.Opacity = 1;
                    sbImageBG.Completed -= sbImageBG_Completed;
                    sbImageBG.Stop();
                }

                TransInitial();

                // reset
                if (orientation == "LandscapeRight")
                {
                    devOri = DevOri.right;
                    SetRootRotation(90, 0);
                    SetImageSize(480, 800);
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
                    if (devOri == DevOri.right)
                    {
                        DebugUtil.LogInfo("devOri == DevOri.right");
                        SetRootRotation(-90, 0);
                    }
                    else
                    {
                        DebugUtil.LogInfo("devOri != DevOri.right");
                        SetRootRotation(90, 0);
                    }

                    SetImageSize(800, 480);
                    SetImageLeftTopValue(-160, 160);
                }

                SetStoryboard();
                AddToStoryboard();

                sbImageBG.Begin();
                sbImageBG.Completed += sbImageBG_Completed;
            }
            else
            {
                // Portrait leaves devOri unchanged, as in the animated path.
                if (orientation == "LandscapeRight")
                {
                    devOri = DevOri.right;
                }
                else if(orientation =="LandscapeLeft")
                {
                    devOri = DevOri.left;
                }
            }
        }

        /// <summary>
        /// Removes the snapshot and empties the storyboard after a single run; a new storyboard is
        /// built on the next call.
        /// </summary>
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
            imgScreen.SetValue(Canvas.LeftProperty, left);
            imgScreen.SetValue(Canvas.TopProperty, top);
        }

        private void TransInitial()
        {
            imgScreen = new Image();
            imgScreen.Stretch = Stretch.None;
            imgScreen.Visibility = Visibility.Visible;
            // The snapshot of the root is taken while it still shows the previous layout, before
            // the image is added and before any animation starts.
            wbCpatureScreen = new WriteableBitmap(tmp_root, null);
            imgScreen.Source = wbCpatureScreen;
          
            rtRoot = new RotateTransform();
            // Replaces any transform already on the root; the rotation pivots on the default
            // origin for a Canvas, and on the origin the Grid variant set.
            tmp_root.RenderTransform = rtRoot;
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

        /// <summary>
        /// Only the rotation is eased; both fades stay linear.
        /// </summary>
        private void SetEasingFunction()
        {
            SineEase EasingFunction = new SineEase();
            EasingFunction.EasingMode = EasingMode.EaseOut;
            daRootRotate.EasingFunction = EasingFunction;
        }

        private void SetStoryboard()
        {
            SetImageOpacity(1, 0);
            // The sub root starts fully transparent and fades in while the snapshot fades out over
            // the same 470 ms.
            SetRootOpacity(0, 1);
            SetEasingFunction();

            // A failure to set a target is only logged; the storyboard is still built and started.
            try{
            Storyboard.SetTarget(daImageOpacity, imgScreen);
            Storyboard.SetTargetProperty(daImageOpacity, new PropertyPath(Image.OpacityProperty));

            if (tmp_sub_root != null)
            {
            Storyboard.SetTarget(daRootOpacity, tmp_sub_root);
            Storyboard.SetTargetProperty(daRootOpacity, new PropertyPath(Canvas.OpacityProperty));
            }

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
            if (tmp_sub_root != null)
                sbImageBG.Children.Add(daRootOpacity);
            sbImageBG.Children.Add(daRootRotate);
        }
    }
}
