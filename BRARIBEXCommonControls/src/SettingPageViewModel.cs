/*
 * Base view model for a settings page: it exposes an app name, a title and an icon with change
 * notification, and keeps its page state in a fixed file under the page-state directory. The state
 * itself is not written or read here. The sealed overrides wrap the serializer or deserializer in
 * a message and broadcast it, and whoever receives the message writes or reads its own fields.
 * Derived classes can set the three properties but cannot replace the init, save or restore steps.
 */
using System.Windows.Media;
using GalaSoft.MvvmLight;

namespace BRARIBEX.Common.Controls
{
    /// <summary>
    /// Carries the serializer to save receivers; having separate message types lets receivers tell
    /// saving from restoring.
    /// </summary>
    class SettingPageSavePageStateMessage
    {
        public SettingPageSavePageStateMessage(PrimitiveSerializer serializer)
        {
            this.Serializer = serializer;
        }

        public PrimitiveSerializer Serializer { get; private set; }
    }

    class SettingPageRestorePageStateMessage
    {
        public SettingPageRestorePageStateMessage(PrimitiveDeserializer deserializer)
        {
            this.Deserializer = deserializer;
        }

        public PrimitiveDeserializer Deserializer { get; private set; }
    }

    /// <summary>
    /// Closes the generic messenger over this page's two message types and adds no members.
    /// </summary>
    class SettingPageMessenger : PageStateMessenger<SettingPageSavePageStateMessage, SettingPageRestorePageStateMessage>
    {
    }

    public abstract class SettingPageViewModel : PageViewModelBase
    {
        private string appName;
        private string title;
        private ImageSource appIcon;

        /// <summary>
        /// The state file path is the directory constant followed by a backslash and
        /// SETTINGPAGE.dat.
        /// </summary>
        protected SettingPageViewModel() : base(string.Format("{0}\\SETTINGPAGE.dat", PageStateManager.PAGE_STATE_FILES_DIRECTORY))
        {
        }

        /// <summary>
        /// 以下ProcpertyChanged是框架支持部份
        /// </summary>
        #region ProcpertyChanged


        /// <summary>
        /// 應用程式名稱
        /// </summary>
        public string AppName
        {
            get
            {
                return this.appName;
            }
            protected set
            {
                // The value is stored and announced only when it differs. For strings this
                // compares text, so assigning an equal string raises no event.
                if (value != this.appName)
                {
                    this.appName = value;
                    this.RaisePropertyChanged("AppName");
                }
            }
        }

        /// <summary>
        /// 標題
        /// </summary>
        public string Title
        {
            get
            {
                return this.title;
            }
            protected set
            {
                if (value != this.title)
                {
                    this.title = value;
                    this.RaisePropertyChanged("Title");
                }
            }
        }
        
        /// <summary>
        /// Application Icon.
        /// </summary>
        public ImageSource AppIcon
        {
            get
            {
                return this.appIcon;
            }
            protected set
            {
                // This compares references, so a different ImageSource instance showing the same
                // picture still counts as a change and raises the event.
                if (value != this.appIcon)
                {
                    this.appIcon = value;
                    this.RaisePropertyChanged("AppIcon");
                }
            }
        }
        #endregion

        /// <summary>
        /// 初始化上層所有ViewModel的属性,在Base頁面的建構子中被呼叫
        /// </summary>
        protected sealed override void InitProperty()
        {
            // The fields are assigned directly, so no PropertyChanged events are raised during
            // initialization.
            this.appName = string.Empty;
            this.title = string.Empty;
            this.appIcon = null;
        }

        protected sealed override void OnSavePageState(PrimitiveSerializer serializer)
        {
            // All receivers of this message write through the same serializer, so the order in
            // which they write must match the order in which their restore handlers read.
            PageStateMessenger<SettingPageSavePageStateMessage, SettingPageRestorePageStateMessage>.Send(new SettingPageSavePageStateMessage(serializer));
        }

        protected sealed override void OnRestorePageState(PrimitiveDeserializer deserializer)
        {
            PageStateMessenger<SettingPageSavePageStateMessage, SettingPageRestorePageStateMessage>.Send(new SettingPageRestorePageStateMessage(deserializer));
        }
    }
}
