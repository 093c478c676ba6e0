using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight.Command;

namespace BRARIBEX.Common.Controls
{
    /// <summary>Class for rearrange page view model. The "Key" of the ViewModel must be REARRANGEPAGE.dat.</summary>
    public abstract class RearrangePageViewModel : PageViewModelBase
    {
        private string appName;
        private string title;
        private List<RearrangePageItemContext> items;
        private List<int> rearrangeIndex;
        private bool isDoneEnabled;

        /// <summary>
        /// The state key is fixed, so all rearrange pages share one saved-state file and only one
        /// page's state can be kept at a time.
        /// </summary>
        protected RearrangePageViewModel() : base(string.Format("{0}\\REARRANGEPAGE.dat", PageStateManager.PAGE_STATE_FILES_DIRECTORY))
        {
        }
        /// <summary>Display text of the AppName</summary>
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
        /// <summary>Display text of the Title</summary>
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
        /// <summary>Item collection to be displayed to rearrange</summary>
        public System.Collections.Generic.ICollection<RearrangePageItemContext> Items
        {
            get { return items; }
            protected set
            {
                if (value != items)
                {
                    // The incoming collection is copied, so callers cannot change the displayed
                    // list after assignment; a null value gives an empty list rather than null.
                    items = new List<RearrangePageItemContext>();
                    if (value != null)
                    {
                        foreach (RearrangePageItemContext item in value)
                        {
                            items.Add(item);
                        }
                    }
                    RaisePropertyChanged("Items");

                    // Reset RearrangeIndex
                    List<int> index = new List<int>();
                    if (value != null)
                    {
                        for (int i = 0; i < value.Count; i++)
                        {
                            index.Add(i);
                        }
                    }
                    RearrangeIndex = index;
                }
            }
        }
        /// <summary>The rearranged position indices</summary>
        public System.Collections.Generic.ICollection<int> RearrangeIndex
        {
            get { return rearrangeIndex; }
            protected set
            {
                // The comparison skips the copy and change notification when the contents match,
                // so re-sending the same order raises no RearrangeIndex change.
                if (!IsEqualCollection(rearrangeIndex, value))
                {
                    rearrangeIndex = new List<int>();
                    if (value != null)
                    {
                        foreach (var index in value)
                        {
                            rearrangeIndex.Add(index);
                        }
                    }
                    RaisePropertyChanged("RearrangeIndex");
                }
            }
        }
        /// <summary>Whether Done button is enabled.</summary>
        public bool IsDoneEnabled
        {
            get { return isDoneEnabled; }
            protected set
            {
                if (value != isDoneEnabled)
                {
                    isDoneEnabled = value;
                    RaisePropertyChanged("IsDoneEnabled");
                }
            }
        }
        /// <summary>Command to execute Done event on the view model.</summary>
        public RelayCommand<RearrangeEventArgs> Done { get; private set; }
        /// <summary>Command to execute Canceled event on the view model.</summary>
        public RelayCommand Canceled { get; private set; }
        /// <summary>Command to execute Editing event on the view model.</summary>
        public RelayCommand<RearrangeEventArgs> Editing { get; private set; }

        /// <summary>Invoked when tap Done button</summary>
        /// <param name="arg">Arguments from Done command, includes rearranged index of items</param>
        protected virtual void OnDone(RearrangeEventArgs arg) { }
        /// <summary>Invoked when tap Canceled button</summary>
        protected virtual void OnCanceled() { }
        /// <summary>Invoked when start editing or drop rearrange</summary>
        /// <param name="arg">Arguments from Editing command, includes rearranged index of items</param>
        protected virtual void OnEditing(RearrangeEventArgs arg) { }

        protected sealed override void InitProperty()
        {
            // Backing fields are set directly so no change notifications fire during
            // initialization; InitProperty is sealed so inheritors cannot skip creating the
            // commands.
            appName = string.Empty;
            title = string.Empty;
            items = null;
            rearrangeIndex = null;
            isDoneEnabled = false;

            Done = new RelayCommand<RearrangeEventArgs>(arg => { OnDone(arg); });
            Canceled = new RelayCommand(() => { OnCanceled(); });
            Editing = new RelayCommand<RearrangeEventArgs>(arg =>
            {
                // The view reports whether the order differs from the original; Done is only
                // enabled while it does, and cancelling a rearrangement back to the original order
                // disables it again.
                IsDoneEnabled = arg.IsRearranged;
                // The setter copies the sequence, so later changes to the caller's list do not
                // reach this view model.
                RearrangeIndex = arg.RearrangeIndex;
                OnEditing(arg);
            });
        }

        protected sealed override void OnSavePageState(PrimitiveSerializer serializer)
        {
            // Save basic param: IsDoneEnabled & RearrangeIndex
            serializer.Serialize(IsDoneEnabled);
            if (RearrangeIndex != null)
            {
                serializer.Serialize(RearrangeIndex.Count);
                foreach (int index in RearrangeIndex)
                {
                    serializer.Serialize(index);
                }
            }
            else
            {
                // Writing zero for a null index keeps the stream layout fixed (a bool, then a
                // count) so restore always reads the same fields in the same order.
                serializer.Serialize(0);
            }

            // Let inheritor continue saving its own state
            PageStateMessenger<RearrangePageSavePageStateMessage, RearrangePageRestorePageStateMessage>.Send(new RearrangePageSavePageStateMessage(serializer));
        }
        protected sealed override void OnRestorePageState(PrimitiveDeserializer deserializer)
        {
            // Restore basic param: IsDoneEnabled & RearrangeIndex
            IsDoneEnabled = deserializer.DeserializeBoolean();
            // A count of zero means either nothing was saved or the list was empty; in both cases
            // Items and RearrangeIndex keep their current values.
            int rearrangeIndexCount = deserializer.DeserializeInt();
            if (rearrangeIndexCount > 0)
            {
                List<RearrangePageItemContext> newItems = new List<RearrangePageItemContext>();
                List<int> newRearrangeIndex = new List<int>();
                for (int i = 0; i < rearrangeIndexCount; i++)
                {
                    int index = deserializer.DeserializeInt();
                    // Each saved index selects from the current items, so items must already hold
                    // the original list in its original order before restore, and every index must
                    // be below its count or ElementAt throws.
                    newItems.Add(items.ElementAt(index));
                    newRearrangeIndex.Add(index);
                }
                // Setting Items resets RearrangeIndex to 0..n-1 for the new order, so the saved
                // indices are assigned again on the next line to keep the mapping to the original
                // positions.
                Items = newItems;
                RearrangeIndex = newRearrangeIndex;
            }

            // Let inheritor continue restoring its own state
            PageStateMessenger<RearrangePageSavePageStateMessage, RearrangePageRestorePageStateMessage>.Send(new RearrangePageRestorePageStateMessage(deserializer));
        }
    }
}
