/*
 * Holds the state of a page where the user reorders and selects a list of items. Setting Items
 * copies the list and resets RearrangeIndex to the identity order and SelectIndex to the positions
 * of items marked Selected; the Editing command then replaces both index lists and the done flag
 * with what the view reports. Saving writes the done flag, then a count and the rearrange indexes,
 * then a count and the select indexes, and finally sends a message so other code can append more;
 * restoring reads in exactly that order, so both sides must change together.
 */
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using BRARIBEX.Common.Controls.Utils;

namespace BRARIBEX.Common.Controls
{
    /// <summary>
    /// Contains information about a <see cref="RearrangeSelectPageItemContext"/>.
    /// </summary>
    public abstract class RearrangeSelectPageViewModel : PageViewModelBase
    {
        private string appName;
        private string title;
        private List<RearrangeSelectPageItemContext> items;
        private List<int> rearrangeIndex;
        private List<int> selectIndex;
        private bool isDoneEnabled;

        /// <summary>
        /// The state name starts with PAGE_STATE_FILES_DIRECTORY, e.g.
        /// BRARIBEX_COMMON_CONTROLS\REARRANGESELECTPAGE.dat, so PageStateManager.ClearAllPageState,
        /// which clears keys with that prefix, also clears it.
        /// </summary>
        protected RearrangeSelectPageViewModel()
            : base(string.Format(@"{0}\REARRANGESELECTPAGE.dat", PageStateManager.PAGE_STATE_FILES_DIRECTORY))
        {

        }

        /// <summary>
        /// Gets the name of the application.
        /// </summary>
        /// <value>
        /// The name of the application.
        /// </value>
        public string AppName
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
        /// Gets the title.
        /// </summary>
        /// <value>
        /// The title.
        /// </value>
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
        /// Gets the items.
        /// </summary>
        /// <value>
        /// The items.
        /// </value>
        public ICollection<RearrangeSelectPageItemContext> Items
        {
            get
            {
                return this.items;
            }

            // The incoming collection is copied, and a null value gives an empty list. Example:
            // three items with only the second Selected give RearrangeIndex 0, 1, 2 and
            // SelectIndex 1.
            protected set
            {
                if (value != this.items)
                {
                    this.items = new List<RearrangeSelectPageItemContext>();
                    if (value != null)
                    {
                        foreach (var item in value)
                        {
                            this.items.Add(item);
                        }
                    }

                    this.RaisePropertyChanged("Items");

                    // reset RearrangeIndex and SelectIndex
                    List<int> newRearrangeIndex = new List<int>();
                    if (value != null)
                    {
                        for (int i = 0; i < value.Count; i++)
                        {
                            newRearrangeIndex.Add(i);
                        }
                    }

                    this.RearrangeIndex = newRearrangeIndex;

                    List<int> newSelectIndex = new List<int>();
                    if (value != null)
                    {
                        int index = 0;
                        foreach (var item in value)
                        {
                            if (item.Selected)
                            {
                                newSelectIndex.Add(index);
                            }

                            index++;
                        }
                    }

                    this.SelectIndex = newSelectIndex;
                }
            }
        }
        
        public ICollection<int> RearrangeIndex
        {
            get
            {
                return this.rearrangeIndex;
            }
            
            protected set 
            {
                // A change notification is raised only when IsEqualCollection reports a
                // difference; a null value stores an empty list, not null.
                if (!IsEqualCollection(this.rearrangeIndex, value))
                {
                    this.rearrangeIndex = new List<int>();
                    if (value != null)
                    {
                        foreach (var item in value)
                        {
                            this.rearrangeIndex.Add(item);
                        }
                    }

                    this.RaisePropertyChanged("RearrangeIndex");
                }
            }
        }

        public ICollection<int> SelectIndex
        {
            get
            {
                return this.selectIndex;
            }
            
            protected set
            {
                if (!IsEqualCollection(this.selectIndex, value))
                {
                    this.selectIndex = new List<int>();
                    if (value != null)
                    {
                        foreach (var item in value)
                        {
                            this.selectIndex.Add(item);
                        }
                    }

                    this.RaisePropertyChanged("SelectIndex");
                }
            }
        }

        /// <summary>
        /// Gets the property value to determine whether the done button is enabled or not.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this the done button is enabled; otherwise, <c>false</c>.
        /// </value>
        public bool IsDoneEnabled
        {
            get
            {
                return this.isDoneEnabled;
            }

            protected set
            {
                if (value != this.isDoneEnabled)
                {
                    this.isDoneEnabled = value;
                    this.RaisePropertyChanged("IsDoneEnabled");
                }
            }
        }

        public RelayCommand<RearrangeSelectEventArgs> Done { get; private set; }

        public RelayCommand Canceled { get; private set; }

        /// <summary>
        /// Editing carries the view's current order and selection while the user works; Done and
        /// Canceled only forward to the overridable hooks below.
        /// </summary>
        public RelayCommand<RearrangeSelectEventArgs> Editing { get; private set; }

        /// <summary>
        /// Empty hooks for subclasses; the commands call them after any state update.
        /// </summary>
        protected virtual void OnDone(RearrangeSelectEventArgs arg)
        {

        }

        protected virtual void OnCanceled()
        {

        }

        protected virtual void OnEditing(RearrangeSelectEventArgs arg)
        {

        }

        /// <summary>
        /// This method is called only once when the instance is created.
        /// </summary>
        protected sealed override void InitProperty()
        {
            // Fields are set directly, so no change notifications are raised; the index lists
            // start as null, which OnSavePageState writes as a count of 0.
            this.appName = string.Empty;
            this.title = string.Empty;
            this.items = null;
            this.rearrangeIndex = null;
            this.selectIndex = null;
            this.isDoneEnabled = false;

            this.Done = new RelayCommand<RearrangeSelectEventArgs>(
                   (RearrangeSelectEventArgs arg) =>
                   {
                       this.OnDone(arg);
                   });

            this.Canceled = new RelayCommand(
                 () =>
                 {
                     this.OnCanceled();
                 });

            this.Editing = new RelayCommand<RearrangeSelectEventArgs>(
                (RearrangeSelectEventArgs arg) =>
                {
                    // Done is enabled once the view reports either a reordering or a selection.
                    this.IsDoneEnabled = (arg.IsRearranged || arg.IsSelectd);
                    this.RearrangeIndex = arg.RearrangeIndex;
                    this.SelectIndex = arg.SelectIndex;
                    this.OnEditing(arg);
                });
        }

        /// <summary>
        /// Save page state when navigate away.
        /// </summary>
        /// <param name="serializer">The serializer.</param>
        protected sealed override void OnSavePageState(PrimitiveSerializer serializer)
        {
            // Each list is written as a count followed by its values, e.g. order 2, 0, 1 is
            // written as 3, 2, 0, 1.
            serializer.Serialize(this.IsDoneEnabled);

            // save rearrange order
            if (this.RearrangeIndex != null)
            {
                serializer.Serialize(this.RearrangeIndex.Count);
                foreach (var value in this.RearrangeIndex)
                {
                    serializer.Serialize(value);
                }
            }
            else
            {
                // A null list still writes a count, so OnRestorePageState can always read one.
                serializer.Serialize(0);
            }

            // save select index
            if (this.SelectIndex != null)
            {
                serializer.Serialize(this.SelectIndex.Count);
                foreach (var value in this.SelectIndex)
                {
                    serializer.Serialize(value);
                }
            }
            else
            {
                serializer.Serialize(0);
            }

            // Sent after the built-in fields, so any data a receiver appends follows them in the
            // stream.
            PageStateMessenger<RearrangeSelectPageSavePageStateMessage, RearrangeSelectPageRestorePageStateMessage>.Send(
                new RearrangeSelectPageSavePageStateMessage(serializer));
        }

        /// <summary>
        /// Restore page state when navigate to.
        /// </summary>
        /// <param name="deserializer">The deserializer.</param>
        protected sealed override void OnRestorePageState(PrimitiveDeserializer deserializer)
        {
            this.IsDoneEnabled = deserializer.DeserializeBoolean();

            // restore rearrange order
            int count = deserializer.DeserializeInt();
            // With a positive count, items are rebuilt in the saved order and all deselected.
            // Example: items A, B, C with saved order 2, 0, 1 give C, A, B.
            if (count > 0)
            {
                List<RearrangeSelectPageItemContext> newItems = new List<RearrangeSelectPageItemContext>();
                List<int> newRearrangeIndex = new List<int>();
                for (int i = 0; i < count; i++)
                {
                    int index = deserializer.DeserializeInt();
                    var item = this.items.ElementAt(index);
                    item.Selected = false;

                    newItems.Add(item);
                    newRearrangeIndex.Add(index);
                }

                this.Items = newItems;
                // The Items setter has just reset RearrangeIndex to 0 to n-1 and SelectIndex to
                // empty, since every item was deselected; this puts the saved order back.
                this.RearrangeIndex = newRearrangeIndex;
            }

            // restore select index
            count = deserializer.DeserializeInt();
            if (count > 0)
            {
                List<int> newSelectIndex = new List<int>();
                for (int i = 0; i < count; i++)
                {
                    int index = deserializer.DeserializeInt();
                    // The index is applied to the items field, which is the reordered list when
                    // the rearrange count was positive and the old list otherwise.
                    items[index].Selected = true;
                    newSelectIndex.Add(index);
                }

                this.SelectIndex = newSelectIndex;
            }

            // Must mirror the save side so receivers read their data right after the built-in
            // fields.
            PageStateMessenger<RearrangeSelectPageSavePageStateMessage, RearrangeSelectPageRestorePageStateMessage>.Send(
                new RearrangeSelectPageRestorePageStateMessage(deserializer));
        }
    }
}
