/*
 * Backs a page that shows a list of strings and tracks which one the user picked. Subclasses fill
 * AppName, Title and Items through protected setters. The Selected command records the chosen
 * index and then calls the OnSelected hook. Saving page state writes only the selected index and
 * then broadcasts a message carrying the same serializer. Restoring reads the index back in that
 * order before broadcasting the matching restore message.
 */
using System;
using System.Collections.Generic;
using GalaSoft.MvvmLight.Command;

namespace BRARIBEX.Common.Controls
{
    public abstract class SimpleSelectPageViewModel : PageViewModelBase
    {
        /// <summary>
        /// The page state file name is built under the state directory constant and handed to the
        /// base constructor.
        /// </summary>
        protected SimpleSelectPageViewModel() : base(string.Format("{0}\\SIMPLESELECTPAGE.dat", PageStateManager.PAGE_STATE_FILES_DIRECTORY))
        {
        }

        private string appName = null;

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

        private string title = null;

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

        private List<string> items = null;
        public ICollection<string> Items
        {
            get { return items; }
            protected set
            {
                if (value != items)
                {
                    // The incoming collection is copied into a fresh list, so later changes to the
                    // caller's collection are not seen here, and a null value yields an empty list
                    // rather than null.
                    items = new List<string>();

                    if (value != null)
                    {
                        foreach (var item in value)
                        {
                            items.Add(item);
                        }
                    }

                    RaisePropertyChanged("Items");

                    //SelectedIndex may be invalid now so reset to -1
                    SelectedIndex = -1;
                }
            }
        }

        private int selectedIndex;
        public int SelectedIndex {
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


        public RelayCommand<SimpleSelectEventArgs> Selected { get; private set; }

        protected virtual void OnSelected(SimpleSelectEventArgs arg)
        {
        }

        protected sealed override void InitProperty()
        {
            // Backing fields are set directly, so no change notifications are raised during
            // initialization.
            appName = string.Empty;
            title = string.Empty;
            items = null;
            selectedIndex = -1;

            // SelectedIndex is updated before OnSelected runs, so an override already reads the
            // new index; a null argument would fail on the property access.
            Selected = new RelayCommand<SimpleSelectEventArgs>((arg) =>
            {
                SelectedIndex = arg.SelectedIndex;

                OnSelected(arg);
            });
        }

        protected sealed override void OnSavePageState(PrimitiveSerializer serializer)
        {
            serializer.Serialize(SelectedIndex);

            PageStateMessenger<SimpleSelectPageSavePageStateMessage, SimpleSelectPageRestorePageStateMessage>.Send(new SimpleSelectPageSavePageStateMessage(serializer));
        }

        protected sealed override void OnRestorePageState(PrimitiveDeserializer deserializer)
        {
            // The int must be read before the restore message is sent, mirroring the save order,
            // so listeners find the stream positioned at their own data.
            SelectedIndex = deserializer.DeserializeInt();

            PageStateMessenger<SimpleSelectPageSavePageStateMessage, SimpleSelectPageRestorePageStateMessage>.Send(new SimpleSelectPageRestorePageStateMessage(deserializer));
        }
    }
}
