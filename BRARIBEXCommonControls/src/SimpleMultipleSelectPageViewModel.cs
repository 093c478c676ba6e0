using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight.Command;

namespace BRARIBEX.Common.Controls
{
    #region Utilities

    #region Page Messenger

    /// <summary>
    /// Sent after the view model has written its selection, so subscribers append their own data
    /// after it on the same serializer.
    /// </summary>
    class SimpleMultipleSelectPageSavePageStateMessage
    {
        public SimpleMultipleSelectPageSavePageStateMessage(PrimitiveSerializer serializer)
        {
            Serializer = serializer;
        }

        public PrimitiveSerializer Serializer { get; private set; }
    }

    /// <summary>
    /// Sent after the view model has read its selection, so subscribers must read back in the same
    /// order they wrote.
    /// </summary>
    class SimpleMultipleSelectPageRestorePageStateMessage
    {
        public SimpleMultipleSelectPageRestorePageStateMessage(PrimitiveDeserializer deserializer)
        {
            Deserializer = deserializer;
        }

        public PrimitiveDeserializer Deserializer { get; private set; }
    }

    /// <summary>
    /// Pairs the save and restore messages of the multiple select page.
    /// </summary>
    class SimpleMultipleSelectPageMessenger : PageStateMessenger<SimpleMultipleSelectPageSavePageStateMessage, SimpleMultipleSelectPageRestorePageStateMessage>
    {
    }

    #endregion

    #endregion

    #region Event Argument

    /// <summary>
    /// Provides information about <see cref="CompCtrlSimpleMultipleSelect.SelectionChanged"/> event.
    /// </summary>
    public class SimpleMultipleSelectEventArgs : EventArgs
    {
        /// <summary>
        /// The indexes are positions in the page's Items list.
        /// </summary>
        public SimpleMultipleSelectEventArgs(ICollection<Int32> selectedIndex)
        {
            SelectedIndex = selectedIndex;
        }

        public ICollection<Int32> SelectedIndex { get; private set; }
    }

    #endregion

    #region Page ItemContext

    /// <summary>
    /// Represents an item of the multiple select page.
    /// </summary>
    public class SimpleMultipleSelectPageItemContext
    {
        public SimpleMultipleSelectPageItemContext(String text)
            : this(text, false)
        {
        }

        public SimpleMultipleSelectPageItemContext(String text, Boolean selected)
        {
            this.Text = text;
            this.Selected = selected;
        }

        /// <summary>
        /// Gets or sets the text of the item.
        /// </summary>
        public String Text { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the item is selected.
        /// </summary>
        public Boolean Selected { get; set; }
    }

    #endregion

    #region Page ViewModel

    public abstract class SimpleMultipleSelectPageViewModel : PageViewModelBase
    {
        /// <summary>
        /// Every derived page shares one storage path:
        /// "BRARIBEX_COMMON_CONTROLS\SIMPLEMULTIPLESELECTPAGE.dat".
        /// </summary>
        protected SimpleMultipleSelectPageViewModel()
            : base(String.Format("{0}\\SIMPLEMULTIPLESELECTPAGE.dat", PageStateManager.PAGE_STATE_FILES_DIRECTORY))
        {
        }


        #region Members

        /// <summary>
        /// The backing field for the application name.
        /// </summary>
        private String appName;

        /// <summary>
        /// The backing field for <see cref="Title" />.
        /// </summary>
        private String title;

        /// <summary>
        /// The backing field for <see cref="Items" />.
        /// </summary>
        private List<SimpleMultipleSelectPageItemContext> items;

        /// <summary>
        /// The backing field for the selected index.
        /// </summary>
        private ICollection<Int32> selectedIndex;

        #endregion


        #region Properties

        /// <summary>
        /// Gets or sets the name of the application.
        /// </summary>
        /// <value>The name of the application.</value>
        public String AppName
        {
            get
            {
                return this.appName;
            }

            protected set
            {
                if (value != this.appName)
                {
                    this.appName = value;
                    this.RaisePropertyChanged("AppName");
                }
            }
        }

        /// <summary>
        /// Gets or sets the title of the page.
        /// </summary>
        /// <value>The title of the page.</value>
        public String Title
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
        /// Gets or sets the collection of the items.
        /// </summary>
        /// <value>The collection of items.</value>
        public ICollection<SimpleMultipleSelectPageItemContext> Items
        {
            get
            {
                return this.items;
            }

            protected set
            {
                // This compares references, so a different collection with the same contents still
                // rebuilds the list. The list is copied, so later changes to the caller's
                // collection do not reach Items, but the item objects themselves are shared.
                if (value != this.items)
                {
                    this.items = new List<SimpleMultipleSelectPageItemContext>();
                    if (null != value)
                    {
                        foreach (var item in value)
                        {
                            this.items.Add(item);
                        }
                    }
                    // Items is raised before SelectedIndex, so the view already has the items when
                    // the selection arrives.
                    this.RaisePropertyChanged("Items");

                    // The selection is rebuilt from the items' Selected flags. For example, flags
                    // false, true, true give [1, 2].
                    var selectedIndex = new List<Int32>();
                    if (null != value)
                    {
                        Int32 index = 0;
                        foreach (var item in value)
                        {
                            if (item.Selected)
                            {
                                selectedIndex.Add(index);
                            }
                            index++;
                        }
                    }
                    this.SelectedIndex = selectedIndex;
                }
            }
        }

        /// <summary>
        /// Gets or sets the collection of the selected index.
        /// </summary>
        /// <value>The collection of selected index.</value>
        public ICollection<Int32> SelectedIndex
        {
            get
            {
                return this.selectedIndex;
            }

            protected set
            {
                // A notification is raised only when IsEqualCollection reports a difference. The
                // stored value is always a fresh copy, and null is stored as an empty list.
                if (false == PageViewModelBase.IsEqualCollection(this.selectedIndex, value))
                {
                    this.selectedIndex = new List<Int32>();
                    if (null != value)
                    {
                        foreach (var item in value)
                        {
                            this.selectedIndex.Add(item);
                        }
                    }
                    this.RaisePropertyChanged("SelectedIndex");
                }
            }
        }

        /// <summary>
        /// Gets the command that is invoked when a selection change event is occured.
        /// </summary>
        public RelayCommand<SimpleMultipleSelectEventArgs> SelectionChanged { get; private set; }

        #endregion


        #region Methods

        /// <summary>
        /// Called when [selection changed].
        /// </summary>
        /// <param name="selectedIndex">The selected index.</param>
        protected virtual void OnSelectionChanged(ICollection<Int32> selectedIndex)
        {

        }

        #endregion


        #region Implement Base

        /// <summary>
        /// Initializes the property of this instance.
        /// </summary>
        protected sealed override void InitProperty()
        {
            // The backing fields are set directly so that no PropertyChanged is raised during
            // initialisation.
            this.appName = String.Empty;
            this.title = String.Empty;
            this.items = null;
            this.selectedIndex = null;
            // SelectedIndex is updated before the hook runs, so overrides of OnSelectionChanged
            // already see the new selection.
            this.SelectionChanged = new RelayCommand<SimpleMultipleSelectEventArgs>(arg =>
                {
                    this.SelectedIndex = arg.SelectedIndex;
                    this.OnSelectionChanged(arg.SelectedIndex);
                });
        }

        /// <summary>
        /// Serializes the object graph to storage.
        /// </summary>
        protected sealed override void OnSavePageState(PrimitiveSerializer serializer)
        {
            // The format is the count followed by each index. For example, [0, 3] is written as 2,
            // 0, 3, and a null selection is written as a count of 0.
            if (null != this.SelectedIndex)
            {
                serializer.Serialize(this.SelectedIndex.Count);
                foreach (var selectedIndex in this.SelectedIndex)
                {
                    serializer.Serialize(selectedIndex);
                }
            }
            else
            {
                serializer.Serialize(0);
            }

            SimpleMultipleSelectPageMessenger.Send(new SimpleMultipleSelectPageSavePageStateMessage(serializer));
        }

        /// <summary>
        /// Deserializes the object graph from storage.
        /// </summary>
        protected sealed override void OnRestorePageState(PrimitiveDeserializer deserializer)
        {
            // The count and the indexes are read even when Items is not set yet, so the receivers
            // of the message start at their own data.
            var count = deserializer.DeserializeInt();

            // Deselect the item
            if (null != this.items)
            {
                // All flags are cleared first, so only the restored indexes end up selected, and a
                // saved empty selection empties SelectedIndex.
                foreach (var item in this.items)
                {
                    item.Selected = false;
                }

                var index = new List<Int32>();
                if (count > 0)
                {
                    for (Int32 i = 0; i < count; i++)
                    {
                        var selectedIndex = deserializer.DeserializeInt();

                        // Each saved index refers to the current Items, in the same order as when
                        // it was saved, so Items has to be set before restoring. An index past its
                        // end (the list shrank since the save) is dropped.
                        if (selectedIndex >= this.items.Count) continue;
                        this.items[selectedIndex].Selected = true;
                        index.Add(selectedIndex);
                    }
                }

                this.SelectedIndex = index;
            }
            else
            {
                for (Int32 i = 0; i < count; i++)
                {
                    deserializer.DeserializeInt();
                }
            }
            
            // This is sent after this class has read its own data, matching the order used when
            // saving.
            SimpleMultipleSelectPageMessenger.Send(new SimpleMultipleSelectPageRestorePageStateMessage(deserializer));
        }

        #endregion
    }
}
#endregion
