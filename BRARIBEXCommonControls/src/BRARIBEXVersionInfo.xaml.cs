using BRARIBEX.Debug.Log;
using Microsoft.Phone.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace BRARIBEX.Common.Controls
{
    #region UC BRARIBEXVersionInfo
    public partial class BRARIBEXVersionInfo : UserControl
    {
        private const String m_strTechnicalSupportURIForCustomize = "/BRARIBEXCommonControls;component/PageHTMLContent_Customized.xaml";
        /// <summary>
        /// Page used by the support button while the orientation flag is false; the
        /// strTechnicalSupportURI property can replace it, but the customized path uses the
        /// constant above.
        /// </summary>
        private String m_strTechnicalSupportURI = "/BRARIBEXCommonControls;component/PageHTMLContent.xaml";
        private BRARIBEXLog m_log;
        private int m_nYearFrom = 2009;
        private int m_nYearTo = 2010;
        private String m_strProgramName;
        private String m_strBuildNumber;
        private String m_strVersion;
        private bool m_bIsCustomizeOrientation;

        /// Property
        public String strTechnicalSupportURI
        {
            get { return m_strTechnicalSupportURI; }
            set { m_strTechnicalSupportURI = value; }
        }

        #region Init
        public BRARIBEXVersionInfo()
        {
            InitializeComponent();

            Version.Text = LocalizedStrings.GetResourceString("AutoTranslated_IDS_VERSION");
            All_Rights_Reserved_.Text = LocalizedStrings.GetResourceString("AutoTranslated_IDS_ALL_RIGHTS_RESERVED");
            TechnicalSupport.Content = LocalizedStrings.GetResourceString("AutoTranslated_IDS_TECHNICALSUPPORT");

            m_log = new BRARIBEXLog("BRARIBEXVersionInfo", 1);

            this.Loaded += new RoutedEventHandler(BRARIBEXVersionInfo_Loaded);

            //Show assembly info
            System.Reflection.Assembly asm = System.Reflection.Assembly.GetExecutingAssembly();
            // Logs the assembly's full name once for each control instance.
            m_log.Reg(asm.FullName);
        }

        public void SetProgramName(String strProgramName)
        {
            m_strProgramName = strProgramName;
        }
        public void SetBuildNumber(String strBuildNumber)
        {
            m_strBuildNumber = strBuildNumber;
        }
        public void SetVersion(String strVersion)
        {
            m_strVersion = LocalizedStrings.GetResourceString("AutoTranslated_IDS_VERSION") + " " + strVersion;
        }
        public void SetVersion(int nMajorVersion, int nMinorVersion)
        {
            // SetVersion(1, 2) stores the localized version label, a space and 1.2.
            m_strVersion = LocalizedStrings.GetResourceString("AutoTranslated_IDS_VERSION") + " " + nMajorVersion.ToString() + "." + nMinorVersion.ToString();
        }
        public void SetCopyRight(int nYearFrom, int nYearTo)
        {
            m_nYearFrom = nYearFrom;
            m_nYearTo = nYearTo;
        }

        /// <summary>
        /// Logs only what the setters stored before the control loaded; strings that were never set
        /// come out empty in the concatenation.
        /// </summary>
        public void BRARIBEXVersionInfo_Loaded(object sender, EventArgs e)
        {
            m_log.Reg("ProgramName = " + m_strProgramName
                                               + ", Version = " + m_strVersion
                                               + ", BuildNumber = " + m_strBuildNumber
                                               + ", Copyright = " + m_nYearFrom + "-" + m_nYearTo);
        }
        #endregion

        #region Show
        public void Show()
        {
            ProgramName.Text = m_strProgramName;
            // Replaces the label set in the constructor. With SetVersion(1, 2) and build 345 this
            // reads as the label, 1.2, then (Build 345); without SetVersion the text starts
            // directly with (Build.
            Version.Text = m_strVersion + " (Build " + m_strBuildNumber + ")";
            Copyright.Text = "Copyright " + m_nYearFrom + " - " + m_nYearTo;

            LayoutRoot.Visibility = Visibility.Visible;
        }
        #endregion

        #region OrientationChanged
        public void OnOrientationChanged(object sender, OrientationChangedEventArgs e)
        {
            String str = e.Orientation.ToString();
            System.Diagnostics.Debug.WriteLine(str);
            // The state name is the orientation enum name, so the XAML needs states with those
            // names, and this runs only if a caller wires it to an orientation change event.
            VisualStateManager.GoToState(this, str, true);
        }
        #endregion

        public void SetCustomizeOrientation(bool bIsCustomizeOrientation)
        {
            m_bIsCustomizeOrientation = bIsCustomizeOrientation;
        }

        private void LayoutRoot_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            // Marking the event handled stops it bubbling to parent elements, so gestures on the
            // panel do not reach the page beneath; the handlers below do the same.
            e.Handled = true;
        }

        private void LayoutRoot_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            e.Handled = true;
        }

        private void LayoutRoot_ManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            e.Handled = true;
        }

        private void LayoutRoot_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        private void LayoutRoot_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        private void BRARIBEXContactInfo_Click(object sender, RoutedEventArgs e)
        {
            // Works only when the control sits directly in a page; nested inside another element,
            // Parent is not a page and the click does nothing.
            PhoneApplicationPage myPage = this.Parent as PhoneApplicationPage;
            if (myPage != null)
            {
                if (!m_bIsCustomizeOrientation)
                {
                    myPage.NavigationService.Navigate(new Uri(m_strTechnicalSupportURI, UriKind.Relative));
                }
                else
                {
                    myPage.NavigationService.Navigate(new Uri(m_strTechnicalSupportURIForCustomize, UriKind.Relative));
                }
            }
        }

    }
    #endregion
}
