using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight;

namespace BRARIBEX.Common.Controls
{
    /// <summary>
    /// Base of the page view models. Notifications come from ViewModelBase; the page state is kept
    /// by PageStateManager under the key given to the constructor.
    /// </summary>
    public abstract class PageViewModelBase : ViewModelBase
    {
        private readonly string pageStateKey;

        /// <summary>
        /// The key is the page state "file name"; keys start with
        /// PageStateManager.PAGE_STATE_FILES_DIRECTORY so that ClearAllPageState clears them.
        /// </summary>
        protected PageViewModelBase(string pageStateKey)
        {
            this.pageStateKey = pageStateKey;
            this.InitProperty();
        }

        /// <summary>
        /// Called once, by the constructor.
        /// </summary>
        protected abstract void InitProperty();

        protected abstract void OnSavePageState(PrimitiveSerializer serializer);

        protected abstract void OnRestorePageState(PrimitiveDeserializer deserializer);

        /// <summary>
        /// The owner calls this when it navigates away from the page.
        /// </summary>
        public bool SavePageState()
        {
            return PageStateManager.SavePageState(this.pageStateKey, this.OnSavePageState, null);
        }

        /// <summary>
        /// The owner calls this when it navigates back to the page, after it has set Items, since
        /// the saved indexes point into them. A state is restored once.
        /// </summary>
        public bool RestorePageState()
        {
            return PageStateManager.RestorePageState(this.pageStateKey, this.OnRestorePageState, null);
        }

        /// <summary>
        /// True when both hold the same items in the same order, or both are null.
        /// </summary>
        public static bool IsEqualCollection<T>(ICollection<T> first, ICollection<T> second)
        {
            if (first == null || second == null)
            {
                return first == second;
            }

            return first.SequenceEqual(second);
        }
    }
}
