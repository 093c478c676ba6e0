using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Phone.Shell;
using BRARIBEX.Common.Controls.Utils;

namespace BRARIBEX.Common.Controls
{
    /// <summary>
    /// Saves, restores and clears page states kept in the phone application service state.
    /// </summary>
    public class PageStateManager
    {
        /// <summary>
        /// The name of directory which used to save page state files.
        /// The directory name is also used to prefix of all page state file names.
        /// </summary>
        public const string PAGE_STATE_FILES_DIRECTORY = "BRARIBEX_COMMON_CONTROLS";

        /// <summary>
        /// The max page state size
        /// </summary>
        private const int PAGE_STATE_SIZE_LIMIT = 512 * 1024;

        /// <summary>
        /// Initializes the <see cref="PageStateManager"/> class. 
        /// </summary>
        static PageStateManager()
        {
            
        }

        /// <summary>
        /// Check if need to restore page state or not.
        /// </summary>
        /// <param name="fileName">The page state file name.</param>
        /// <returns>
        /// <c>true</c> if need to restore page state; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsToRestorePageState(string fileName)
        {
            DebugUtil.LogReg("PageStateManager.IsToRestorePageState({0})", fileName);
            bool needRestore = false;
            try
            {
                object obj = null;
                // A key that was restored or cleared still exists but holds null, so a null value
                // counts as nothing to restore.
                needRestore = PhoneApplicationService.Current.State.TryGetValue(fileName, out obj) && (obj != null);
            }
            catch (Exception e)
            {
                DebugUtil.LogError("PageStateManager.IsToRestorePageState({0}) exception raised: {1}, stacktrace: {2}", fileName, e.Message, e.StackTrace);
            }

            return needRestore;
        }

        /// <summary>
        /// Serializes the page state.
        /// </summary>
        /// <param name="fileName">Name of the page state file.</param>
        /// <param name="handler">The save page state handler.</param>
        /// <param name="customHandler">The custom handler.</param>
        /// <returns>
        ///   <c>true</c> if successfully save page state; otherwise, <c>false</c>.
        /// </returns>
        public static bool SavePageState(string fileName, SavePageStateHandler handler, SavePageStateHandler customHandler)
        {
            DebugUtil.LogReg("PageStateManager.SavePageState({0})", fileName);
            bool isSaved = false;
            try
            {
                // The handler writes first and the custom handler second. RestorePageState calls
                // them in the same order.
                using (MemoryStream stream = new MemoryStream())
                {
                    using (BinaryWriter writer = new BinaryWriter(stream))
                    {
                        PrimitiveSerializer serializer = new PrimitiveSerializer(writer);

                        if (handler != null)
                        {
                            handler(serializer);
                        }

                        if (customHandler != null)
                        {
                            customHandler(serializer);
                        }

                        // ToArray returns only the bytes written, so the saved array and the
                        // size check both use the written length.
                        var bytes = stream.ToArray();
                        // The limit is 512 * 1024 = 524288 bytes. Larger state is dropped with
                        // only a warning, and the method returns false.
                        if (bytes.Length <= PAGE_STATE_SIZE_LIMIT)
                        {
                            PhoneApplicationService.Current.State[fileName] = bytes;
                            isSaved = true;
                        }
                        else
                        {
                            DebugUtil.LogWarning("page state size {0} exceed limit!!", bytes.Length);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                DebugUtil.LogError("PageStateManager.SavePageState({0}) exception raised: {1}, stacktrace: {2}", fileName, e.Message, e.StackTrace);
            }

            return isSaved;
        }

        /// <summary>
        /// Deserializes the page state.
        /// </summary>
        /// <param name="fileName">Name of the page state file.</param>
        /// <param name="handler">The restore page state handler.</param>
        /// <param name="customHandler">The custom handler.</param>
        /// <returns>
        ///   <c>true</c> if successfully restore page state; otherwise, <c>false</c>.
        /// </returns>
        public static bool RestorePageState(string fileName, RestorePageStateHandler handler, RestorePageStateHandler customHandler)
        {
            DebugUtil.LogReg("PageStateManager.RestorePageState({0})", fileName);
            bool isRestored = false;
            try
            {
                object obj = null;
                // The value is treated as a byte array. A non-byte value throws here, and the
                // exception is only logged.
                if (PhoneApplicationService.Current.State.TryGetValue(fileName, out obj))
                {
                    byte[] bytes = (byte[])obj;
                    if (bytes != null)
                    {
                        using (MemoryStream stream = new MemoryStream(bytes, false))
                        {
                            using (BinaryReader reader = new BinaryReader(stream))
                            {
                                PrimitiveDeserializer deserializer = new PrimitiveDeserializer(reader);

                                if (handler != null)
                                {
                                    handler(deserializer);
                                }

                                if (customHandler != null)
                                {
                                    customHandler(deserializer);
                                }

                                isRestored = true;
                            }
                        }
                    }

                    // The entry is nulled after a read so the state is restored only once. If a
                    // handler throws, this line is skipped and the entry stays in place.
                    PhoneApplicationService.Current.State[fileName] = null;
                }
            }
            catch (Exception e)
            {
                DebugUtil.LogError("PageStateManager.RestorePageState({0}) exception raised: {1}, stacktrace: {2}", fileName, e.Message, e.StackTrace);
            }

            return isRestored;
        }

        /// <summary>
        /// Clears the page state.
        /// </summary>
        /// <param name="fileName">Name of the page state file.</param>
        public static void ClearPageState(string fileName)
        {
            DebugUtil.LogReg("PageStateManager.ClearPageState({0})", fileName);
            try
            {
                // The entry is set to null rather than removed, and IsToRestorePageState treats a
                // null entry as absent.
                PhoneApplicationService.Current.State[fileName] = null;
            }
            catch (Exception e)
            {
                DebugUtil.LogError("PageStateManager.ClearPageState({0}) exception raised: {1}, stacktrace: {2}", fileName, e.Message, e.StackTrace);
            }
        }

        /// <summary>
        /// Clears all page states.
        /// </summary>
        public static void ClearAllPageState()
        {
            DebugUtil.LogReg("PageStateManager.ClearAllPageState()");
            try
            {
                // The keys are copied into an array first, because writing to the state dictionary
                // while looping over its live key collection could break the loop.
                string[] keys = new string[PhoneApplicationService.Current.State.Count];
                PhoneApplicationService.Current.State.Keys.CopyTo(keys, 0);
                foreach (string key in keys)
                {
                    // Only keys that start with the library's directory prefix are cleared, so
                    // state stored by the app under other keys is kept.
                    if (key.StartsWith(PageStateManager.PAGE_STATE_FILES_DIRECTORY))
                    {
                        PhoneApplicationService.Current.State[key] = null;
                    }
                }
            }
            catch (Exception e)
            {
                DebugUtil.LogError("PageStateManager.ClearAllPageState() exception raised: {0}, stacktrace: {1}", e.Message, e.StackTrace);
            }
        }

        /// <summary>
        /// Delegate for save page state
        /// </summary>
        /// <param name="serializer">The serializer</param>
        public delegate void SavePageStateHandler(PrimitiveSerializer serializer);

        /// <summary>
        /// Delegate for restore page state
        /// </summary>
        /// <param name="deserializer">The deserializer</param>
        public delegate void RestorePageStateHandler(PrimitiveDeserializer deserializer);
    }
}
