using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace BRARIBEX.Common.Controls
{
    /// <summary>
    /// Base view model for the consent page. Derived classes react to the buttons and link by
    /// overriding OnAllowed, OnCanceled and OnLinkClicked.
    /// </summary>
    public class ConsentPageViewModel : ViewModelBase
    {
        public ConsentPageViewModel()
        {
            // The backing fields are set directly so that bindings start with "" rather than null,
            // and no PropertyChanged is raised during construction.
            this.consentTitle = string.Empty;
            this.apConsentContent = string.Empty;
            this.consentContent = string.Empty;
            this.consentLink = string.Empty;

            // The lambdas call the virtual methods only when executed, so derived overrides are
            // reached. No canExecute is given, so the commands are always enabled.
            this.Allowed = new RelayCommand(() => this.OnAllowed());
            this.Canceled = new RelayCommand(() => this.OnCanceled());
            this.LinkClicked = new RelayCommand(() => this.OnLinkClicked());
        }


        #region Members

        /// <summary>
        /// The backing field for <see cref="ConsentTitle" />.
        /// </summary>
        private string consentTitle;

        /// <summary>
        /// The backing field for <see cref="APConsentContent" />.
        /// </summary>
        private string apConsentContent;

        /// <summary>
        /// The backing field for <see cref="ConsentContent" />.
        /// </summary>
        private string consentContent;

        /// <summary>
        /// The backing field for <see cref="ConsentLink" />.
        /// </summary>
        private string consentLink;

        #endregion


        #region Properties

        /// <summary>
        /// Gets the command that is invoked when allowed to use.
        /// </summary>
        public RelayCommand Allowed { get; private set; }

        /// <summary>
        /// Gets the command that is invoked when canceled use.
        /// </summary>
        public RelayCommand Canceled { get; private set; }

        /// <summary>
        /// Gets the command that is invoked when link click.
        /// </summary>
        public RelayCommand LinkClicked { get; private set; }

        /// <summary>
        /// Gets or sets the title shown in this consent page.
        /// </summary>
        public string ConsentTitle
        {
            get
            {
                return this.consentTitle;
            }

            set
            {
                // String != compares by value, so assigning the same text raises no notification.
                if (value != this.consentTitle)
                {
                    this.consentTitle = value;
                    this.RaisePropertyChanged("ConsentTitle");
                }
            }
        }

        /// <summary>
        /// Gets or sets the consent content shown in this consent page when application is ActivePassive.
        /// </summary>
        public string APConsentContent
        {
            get
            {
                return this.apConsentContent;
            }

            set
            {
                if (value != this.apConsentContent)
                {
                    this.apConsentContent = value;
                    this.RaisePropertyChanged("APConsentContent");
                }
            }
        }

        /// <summary>
        /// Gets or sets the consent content shown in this consent page.
        /// </summary>
        public string ConsentContent
        {
            get
            {
                return this.consentContent;
            }

            set
            {
                if (value != this.consentContent)
                {
                    this.consentContent = value;
                    this.RaisePropertyChanged("ConsentContent");
                }
            }
        }

        /// <summary>
        /// Gets or sets the consent link shown in this consent page.
        /// </summary>
        public string ConsentLink
        {
            get
            {
                return this.consentLink;
            }

            set
            {
                if (value != this.consentLink)
                {
                    this.consentLink = value;
                    this.RaisePropertyChanged("ConsentLink");
                }
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// When overridden in a derived class, this function invoked when allowed to use.
        /// </summary>
        protected virtual void OnAllowed()
        {
        }

        /// <summary>
        /// When overridden in a derived class, this function invoked when canceled use.
        /// </summary>
        protected virtual void OnCanceled()
        {

        }

        /// <summary>
        /// When overridden in a derived class, this function invoked when an link is touched.
        /// </summary>
        protected virtual void OnLinkClicked()
        {

        }
        #endregion
    }
}
