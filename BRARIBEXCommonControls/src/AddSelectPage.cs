/*
 * Backs a page where the user picks rows from a list and types keywords. An abstract view model
 * holds the page texts, the item rows and the indexes of the selected rows, and turns view
 * commands into virtual hooks that derived classes override. Assigning Items derives SelectedIndex
 * from each row's Selected flag, while the SelectionChanged command writes SelectedIndex directly.
 * On save, the selection is written as a count followed by the indexes, and a message then hands
 * the same serializer to derived classes. On restore, the same layout is read back, the selection
 * is applied to the rows on the UI dispatcher, and a message hands the deserializer on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using GalaSoft.MvvmLight.Command;
using BRARIBEX.Common.Controls.Utils;

namespace BRARIBEX.Common.Controls
{
    #region Messages

    /// <summary>
    /// Message sent when AddSelectPage state needs to be saved.
    /// </summary>
    internal class AddSelectPageSavePageStateMessage
    {
        /// <summary>
        /// Initializes a new instance of the AddSelectPageSavePageStateMessage class.
        /// </summary>
        /// <param name="serializer">Used to serialize the view's state.</param>
        public AddSelectPageSavePageStateMessage(PrimitiveSerializer serializer)
        {
            // Receivers get this serializer after the base view model has written the selection
            // into it, so anything they write follows the selection count and indexes.
            Serializer = serializer;
        }

        /// <summary>
        /// Gets the PrimitiveSerializer instance that should be used when serializing the AddSelectPage's state.
        /// </summary>
        /// <value>An instance of the PrimitiveSerializer class.</value>
        public PrimitiveSerializer Serializer { get; private set; }
    }

    /// <summary>
    /// Message sent when AddSelectPage state needs to be restored.
    /// </summary>
    internal class AddSelectPageRestorePageStateMessage
    {
        /// <summary>
        /// Initializes a new instance of the AddSelectPageRestorePageStateMessage class.
        /// </summary>
        /// <param name="deserializer">Used to deserialize back the view's state.</param>
        public AddSelectPageRestorePageStateMessage(PrimitiveDeserializer deserializer)
        {
            // By the time receivers get this deserializer, the selection count and its indexes
            // have already been read from it, so they read their own data from the position just
            // after those.
            Deserializer = deserializer;
        }

        /// <summary>
        /// Gets the PrimitiveSerializer instance that should be used when restoring the AddSelectPage's state.
        /// </summary>
        /// <value>An instance of the PrimitiveDeserializer class.</value>
        public PrimitiveDeserializer Deserializer { get; private set; }
    }

    /// <summary>
    /// Used to save & restore AddSelectPage state.
    /// </summary>
    /// <remarks>
    /// Do NOT create an AddSelectPageMessenger instance directly,
    /// instead create a ViewModel which inherits from AddSelectPageViewModel to apply your own logic.
    /// </remarks>
    internal class AddSelectPageMessenger : PageStateMessenger<AddSelectPageSavePageStateMessage, AddSelectPageRestorePageStateMessage>
    {
    }

    #endregion

    /// <summary>
    /// Provides data for the AddSelectPage events.
    /// </summary>
    public class AddSelectEventArgs : EventArgs
    {
        /// <summary>
        /// Used for selection changes; KeyWord is set to an empty string here rather than left
        /// null.
        /// </summary>
        public AddSelectEventArgs(ICollection<int> newSelectedIndex)
        {
            SelectedIndex = newSelectedIndex;
            KeyWord = string.Empty;
        }

        /// <summary>
        /// Used for the keyword commands; SelectedIndex is null for these arguments.
        /// </summary>
        public AddSelectEventArgs(string keyWord)
        {
            SelectedIndex = null;
            KeyWord = keyWord;
        }

        public ICollection<int> SelectedIndex { get; private set; }

        public string KeyWord { get; private set; }
    }

    /// <summary>
    /// One row of the list. Selected is read when Items is assigned, to build SelectedIndex, and
    /// each row's flag is rewritten when a saved selection is restored.
    /// </summary>
    public class AddSelectPageItemContext
    {
        public AddSelectPageItemContext(string text) : this(text, null, false)
        { }

        public AddSelectPageItemContext(string text, string subText) : this(text, subText, false)
        { }

        public AddSelectPageItemContext(string text, string subText, bool selected)
        {
            Text = text;
            SubText = subText;
            Selected = selected;
        }

        public string Text { get; set; }
        public string SubText { get; set; }
        public bool Selected { get; set; }
    }

    public abstract class AddSelectPageViewModel : PageViewModelBase
    {
        /// <summary>
        /// Every derived view model passes the same state file name, ADDSELECTPAGE.dat under the
        /// page state directory, to the base class.
        /// </summary>
        protected AddSelectPageViewModel()
            : base(string.Format("{0}\\ADDSELECTPAGE.dat", PageStateManager.PAGE_STATE_FILES_DIRECTORY))
        { }

        private string appName;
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

        private string title;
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

        private string hint;
        public string Hint
        {
            get { return hint; }
            set
            {
                if (value != hint)
                {
                    hint = value;
                    RaisePropertyChanged("Hint");
                }
            }
        }

        private string info;
        public string Info
        {
            get { return info; }
            set
            {
                if (value != info)
                {
                    info = value;
                    RaisePropertyChanged("Info");
                }
            }
        }

        private List<AddSelectPageItemContext> items;
        /// <summary>
        /// The setter stores its own copy of the given rows, so later changes to the caller's
        /// collection are not seen, and null becomes an empty list. The check is by reference, so
        /// assigning back the list returned by the getter does nothing.
        /// </summary>
        public ICollection<AddSelectPageItemContext> Items
        {
            get { return items; }
            protected set
            {
                if (value != items)
                {
                    items = new List<AddSelectPageItemContext>();
                    if (null != value)
                    {
                        foreach (var item in value)
                        {
                            items.Add(item);
                        }
                    }
                    RaisePropertyChanged("Items");

                    // SelectedIndex is rebuilt from the rows' Selected flags after the Items
                    // notification. Example: flags false, true, true give the indexes 1 and 2.
                    var newSelectedIndex = new List<int>();
                    if (null != value)
                    {
                        var tmpIndex = 0;
                        foreach (var item in value)
                        {
                            if (item.Selected)
                            {
                                newSelectedIndex.Add(tmpIndex);
                            }
                            tmpIndex++;
                        }
                    }
                    SelectedIndex = newSelectedIndex;
                }
            }
        }

        private ICollection<int> selectedIndex;
        /// <summary>
        /// Keeps its own copy of the indexes. Nothing is stored or raised when IsEqualCollection
        /// reports the old and new values as equal; a null value that passes the check is stored as
        /// an empty list.
        /// </summary>
        public ICollection<int> SelectedIndex
        {
            get { return selectedIndex; }
            protected set
            {
                if (!IsEqualCollection(selectedIndex, value))
                {
                    selectedIndex = new List<int>();
                    if (null != value)
                    {
                        foreach (var index in value)
                        {
                            selectedIndex.Add(index);
                        }
                    }
                    RaisePropertyChanged("SelectedIndex");
                }
            }
        }

        /// <summary>
        /// These commands are created only in InitProperty, so they are null until it has run.
        /// </summary>
        public RelayCommand<AddSelectEventArgs> SelectionChanged { get; private set; }

        public RelayCommand<AddSelectEventArgs> KeyWordChanged { get; private set; }
        public RelayCommand<AddSelectEventArgs> EnterKeyPressed { get; private set; }
        public RelayCommand<AddSelectEventArgs> SearchTriggered { get; private set; }

        protected virtual void OnSelectionChanged(ICollection<int> selectedIndex)
        { }

        protected virtual void OnKeyWordChanged(string keyWord)
        { }

        protected virtual void OnEnterKeyPressed(string keyWord)
        { }

        protected virtual void OnSearchTriggered(string keyWord)
        { }

        /// <summary>
        /// Sets the text backing fields directly, so no change notifications are raised, and leaves
        /// Items and SelectedIndex untouched. Being sealed, derived classes cannot replace this
        /// setup.
        /// </summary>
        protected sealed override void InitProperty()
        {
            appName = string.Empty;
            title = string.Empty;
            hint = string.Empty;
            info = string.Empty;

            SelectionChanged = new RelayCommand<AddSelectEventArgs>((arg) =>
                {
                    // SelectedIndex is updated before the hook runs, so OnSelectionChanged
                    // overrides already see the new selection through the property.
                    SelectedIndex = arg.SelectedIndex;
                    OnSelectionChanged(arg.SelectedIndex);
                });

            KeyWordChanged = new RelayCommand<AddSelectEventArgs>((arg) =>
                {
                    OnKeyWordChanged(arg.KeyWord);
                });

            EnterKeyPressed = new RelayCommand<AddSelectEventArgs>((arg) =>
                {
                    OnEnterKeyPressed(arg.KeyWord);
                });

            SearchTriggered = new RelayCommand<AddSelectEventArgs>((arg) =>
                {
                    OnSearchTriggered(arg.KeyWord);
                });
        }

        /// <summary>
        /// Writes a count and then each index; for the indexes 1 and 3 this writes 2, 1, 3. A null
        /// selection writes only 0, which the restore reads as no indexes.
        /// </summary>
        protected sealed override void OnSavePageState(PrimitiveSerializer serializer)
        {
            if (SelectedIndex != null)
            {
                serializer.Serialize(SelectedIndex.Count);
                foreach (var index in SelectedIndex)
                {
                    serializer.Serialize(index);
                }
            }
            else
            {
                serializer.Serialize(0);
            }

            // send to derived class (if any)
            AddSelectPageMessenger.Send(new AddSelectPageSavePageStateMessage(serializer));
        }

        protected sealed override void OnRestorePageState(PrimitiveDeserializer deserializer)
        {
            // Reads the layout written by OnSavePageState. A count of 0 or less reads no indexes
            // and leaves the current selection as it is.
            var numberOfSelectedIndexes = deserializer.DeserializeInt();
            if (numberOfSelectedIndexes > 0)
            {
                var newSelectedIndex = new List<int>();
                for (var i = 0; i < numberOfSelectedIndexes; i++)
                {
                    newSelectedIndex.Add(deserializer.DeserializeInt());
                }

                // Applying the selection to the rows is queued on the UI dispatcher and not
                // awaited, so the message below is sent without waiting for it.
                System.Windows.Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        // set to UI first
                        if (items != null)
                        {
                            // Every row is cleared first, so rows that were selected before the
                            // restore do not stay selected.
                            foreach (var item in items)
                            {
                                item.Selected = false;
                            }
                            // An index past the end of the current Items (the list shrank since
                            // the save) is dropped, so only rows that still exist are selected.
                            newSelectedIndex.RemoveAll(index => index >= items.Count);
                            foreach (var index in newSelectedIndex)
                            {
                                items[index].Selected = true;
                            }
                            // Example: with saved indexes 1 and 4 and three rows, only row 1 is
                            // selected and SelectedIndex becomes just 1. When items is null, this
                            // block is skipped and SelectedIndex keeps its value.
                            SelectedIndex = newSelectedIndex;
                        }
                    });
            }

            // send to derived class to get raw data from deserializer if has any data needs to restore
            AddSelectPageMessenger.Send(new AddSelectPageRestorePageStateMessage(deserializer));
        }
    }
}
