/*
 * Supplies the data and logic behind a selectable list page. SelectPageItemContext wraps one row's
 * text, optional subtext and icon, and exposes derived visibility and column values for binding.
 * SelectPageViewModel holds the app name, title, row list and selected index. Taps arrive through
 * the two relay commands, which record the index and then call an overridable hook. On page-state
 * save and restore the view model writes or reads the selected index first, then broadcasts a
 * message carrying the same serializer, so listeners append or read their data after it in the
 * same order.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using GalaSoft.MvvmLight.Command;

namespace BRARIBEX.Common.Controls
{
    /// <summary>
    /// Carries the tapped row index from the view into the Selected and IconSelected commands.
    /// </summary>
    public class SelectEventArgs : EventArgs
    {
        public SelectEventArgs(int selectedIndex)
        {
            SelectedIndex = selectedIndex;
        }

        public int SelectedIndex { get; private set; }
    }

    public class SelectPageItemContext
    {
        /// <summary>
        /// Shared by every item; it decides which icon IconSource returns when both a dark and a
        /// light icon are set.
        /// </summary>
        internal static PhoneTheme PhoneTheme { get; set; }

        /// <summary>
        /// The shorter constructors chain to the five-argument one, passing null for missing values
        /// and IA_RIGHT for alignment; a single icon always lands in the dark slot.
        /// </summary>
        public SelectPageItemContext(string text)
            : this(text, null, null, null, SelectPageIconAlignment.IA_RIGHT)
        {
        }

        public SelectPageItemContext(string text, string subText)
            : this(text, subText, null, null, SelectPageIconAlignment.IA_RIGHT)
        {
        }

        public SelectPageItemContext(string text, string subText, ImageSource iconSource)
            : this(text, subText, iconSource, null, SelectPageIconAlignment.IA_RIGHT)
        {
        }

        public SelectPageItemContext(string text, string subText, ImageSource iconSource, SelectPageIconAlignment iconAlignment)
            : this(text, subText, iconSource, null, iconAlignment)
        {
        }

        public SelectPageItemContext(string text, string subText, ImageSource iconSourceDark, ImageSource iconSourceLight, SelectPageIconAlignment iconAlignment)
        {
            Text = text;
            SubText = subText;
            IconSourceDark = iconSourceDark;
            IconSourceLight = iconSourceLight;
            IconAlignment = iconAlignment;
        }

        public string Text { get; set; }

        public string SubText { get; set; }

        public ImageSource IconSource
        {
            get
            {
                // When both icons exist, the theme picks one: PT_DARK gives the dark icon, any
                // other theme the light one. Otherwise the dark slot is returned as it stands,
                // which may be null.
                if (IconSourceDark != null  && IconSourceLight != null)
                {
                    if (PhoneTheme == PhoneTheme.PT_DARK)
                        return IconSourceDark;
                    else
                        return IconSourceLight;
                }
                else
                {
                    return IconSourceDark;
                }
            }
        }
        internal ImageSource IconSourceLight { get; set; }

        internal ImageSource IconSourceDark { get; set; }

        public SelectPageIconAlignment IconAlignment { get; set; }
        public Visibility SubTextVisibility
        {
            get { return string.IsNullOrEmpty(SubText) ? Visibility.Collapsed : Visibility.Visible; }
        }
        public Visibility IconVisibility
        {
            // Follows IconSource, so a null icon collapses the icon element.
            get { return IconSource == null ? Visibility.Collapsed : Visibility.Visible; }
        }

        public int IconColumn
        {
            // IA_RIGHT yields 3 and every other alignment yields 1.
            get { return IconAlignment == SelectPageIconAlignment.IA_RIGHT ? 3 : 1; }
        }
    }

    public abstract class SelectPageViewModel : PageViewModelBase
    {
        private string appName;
        private string title;
        private List<SelectPageItemContext> items;
        private int selectedIndex;

        /// <summary>
        /// Page state is kept in SELECTPAGE.dat under the page-state directory, one path used by
        /// every subclass.
        /// </summary>
        protected SelectPageViewModel() : base(string.Format("{0}\\SELECTPAGE.dat", PageStateManager.PAGE_STATE_FILES_DIRECTORY))
        {
        }

        public string AppName
        {
            get { return appName; }
            protected set
            {
                if (value != appName)
                {
                    appName = value;
                    RaisePropertyChanged("AppName");
                }
            }
        }

        public string Title
        {
            get { return title; }
            protected set
            {
                if (value != title)
                {
                    title = value;
                    RaisePropertyChanged("Title");
                }
            }
        }

        public ICollection<SelectPageItemContext> Items
        {
            get { return items; }
            protected set
            {
                // Only a different reference is taken. The items are copied into a fresh list,
                // null gives an empty list rather than null, and the selection is reset to -1
                // after Items is announced. Until first set, Items returns null (see
                // InitProperty).
                if (value != items)
                {
                    items = new List<SelectPageItemContext>();

                    if (value != null)
                    {
                        foreach (SelectPageItemContext item in value)
                        {
                            items.Add(item);
                        }
                    }

                    RaisePropertyChanged("Items");

                    SelectedIndex = -1;
                }
            }
        }

        public int SelectedIndex
        {
            get { return selectedIndex; }
            protected set
            {
                if (value != selectedIndex)
                {
                    selectedIndex = value;
                    RaisePropertyChanged("SelectedIndex");
                }
            }
        }

        public RelayCommand<SelectEventArgs> Selected { get; private set; }
        public RelayCommand<SelectEventArgs> IconSelected { get; private set; }        
        protected virtual void OnSelected(SelectEventArgs arg)
        {
        }
        protected virtual void OnIconSelected(SelectEventArgs arg)
        {
        }

        protected sealed override void InitProperty()
        {
            // Fields are reset directly rather than through the setters, so no change
            // notifications are raised here.
            appName = string.Empty;
            title = string.Empty;
            items = null;
            selectedIndex = -1;

            // Initializes command object.
            Selected = new RelayCommand<SelectEventArgs>((arg) =>
            {
                // The index is stored before the hook runs so overrides see the new SelectedIndex;
                // arg must not be null because its index is read.
                SelectedIndex = arg.SelectedIndex;

                OnSelected(arg);
            });
            IconSelected = new RelayCommand<SelectEventArgs>((arg) =>
            {
                SelectedIndex = arg.SelectedIndex;

                OnIconSelected(arg);
            });
        }

        protected sealed override void OnSavePageState(PrimitiveSerializer serializer)
        {
            // The selected index is written before the message is sent, and OnRestorePageState
            // reads it back first; changing either order shifts every value that follows.
            serializer.Serialize(SelectedIndex);

            SelectPageMessenger.Send(new SelectPageSavePageStateMessage(serializer));
        }

        protected sealed override void OnRestorePageState(PrimitiveDeserializer deserializer)
        {
            SelectedIndex = deserializer.DeserializeInt();

            SelectPageMessenger.Send(new SelectPageRestorePageStateMessage(deserializer));
        }
    }
}
