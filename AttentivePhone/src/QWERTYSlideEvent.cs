using System;
using AttentivePhone;

using System.Threading;


namespace AttentivePhone
{
    /// <summary>
    /// Carries the raw slide value from the native wait. 1 means slid out, and other values are
    /// passed through unchanged.
    /// </summary>
    public class QWERTYEventArgs : EventArgs
    {
        int m_iIsQWERTYSlideOut;

        public QWERTYEventArgs(int iIsQWERTYslideOut)
        {
            this.m_iIsQWERTYSlideOut = iIsQWERTYslideOut;
        }

        public int IsQWERTYSlideOut
        {
            get { return m_iIsQWERTYSlideOut; }
        }
    }

    public class QWERTYSlideEvents
    {
        public delegate void QWERTYEventHandler(Object sender, QWERTYEventArgs e);

        public event QWERTYEventHandler eventQWERTYSlideEventHandler;

        public  const int RESULT_SUCCESS = 0;
        public  const int RESULT_FAILED = 1;
        public  const int QWERTY_SLIDE_IN = 0;
        public  const int QWERTY_SLIDE_OUT = 1;


        /// <summary>
        /// The single shared instance. StopListening clears it, so the next GetInst after a stop
        /// creates a new one.
        /// </summary>
        private static QWERTYSlideEvents m_hInstance;

        private QWERTYSlideEvents.QWERTYEventHandler m_QWERTYEventHandler;
        private Thread m_Thread_QWERTY;

        #region Init and Log in
        /// Function name   : GetInst
        /// Description     : Get the shared instance of QWERTYSlideEvents.
        /// Return type     : QWERTYSlideEvents
        /// Argument        : None
        public static QWERTYSlideEvents GetInst()
        {
            if (m_hInstance == null)
            {
                m_hInstance = new QWERTYSlideEvents();
            }
            return m_hInstance;
        }

        /// <summary>
        /// Each call adds the handler to the event again. Only the first call starts a thread,
        /// because InitThread does nothing while a thread reference is held.
        /// </summary>
        public void StartListening(QWERTYSlideEvents.QWERTYEventHandler SlideEvents)
        {
            GetInterface.comInterface.DebugLog("[AttentivePhone]StartListening");
            m_QWERTYEventHandler = SlideEvents;
            eventQWERTYSlideEventHandler += m_QWERTYEventHandler;
            InitThread();
        }       

        public void StopListening()
        {
            if (m_QWERTYEventHandler != null)
            {
                eventQWERTYSlideEventHandler -= m_QWERTYEventHandler;
                // Clearing the instance and the thread reference is what ends the listening loop
                // after its next wait returns. The thread itself is not joined.
                m_hInstance = null;
                m_QWERTYEventHandler = null;
            }

            if (m_Thread_QWERTY!=null)
            {
                m_Thread_QWERTY = null;
            }

        }
        #endregion

        // OnQWERTYSlideEvent is invoked when the keyboard slide state changes.
        protected virtual void OnQWERTYSlideEvent(Object sender, QWERTYEventArgs e)
        {
            if (eventQWERTYSlideEventHandler != null)
            {
                eventQWERTYSlideEventHandler(sender, e);
            }
        }
        /// <summary>
        /// To create thread to listen slide isQWERTYSlideOut status
        /// </summary>
        private void InitThread()
        {
            // Ensures at most one listening thread per instance while the reference is held.
            if (m_Thread_QWERTY == null)
            {
                // A background thread, so that a wait still blocked does not keep the app's
                // process alive once it closes.
                m_Thread_QWERTY = new Thread(Thread_QWERTY);
                m_Thread_QWERTY.IsBackground = true;
                m_Thread_QWERTY.Start();
            }
        }
        /// Function name   : Thread_QWERTY
        /// Description     : Wait for keyboard slide events and pass each one on
        ///                   until waiting fails or listening is stopped.
        /// Return type     : void
        /// Argument        : void
        #region QWERTYThread Event
        private void Thread_QWERTY()
        {
            int iResultCode = 0;
            int iIsQWERTYSlideOut = 0;

            //call asynchronous event
            GetInterface.comInterface.DebugLog("[AttentivePhone]Thread_QWERTY...");
            GetInterface.comInterface.StartEvent(out iResultCode);

            // A failed start is only logged. The loop still runs and ends at the first failed
            // wait.
            if (iResultCode != RESULT_SUCCESS)
                GetInterface.comInterface.DebugLog("[AttentivePhone]Thread_QWERTY StartEvent...Failed");
            while(true)	   
            {
		        
                // Blocks until the native side reports a slide change. Events are raised on this
                // thread, not the UI thread.
                GetInterface.comInterface.WaitEvent_QWERTY(out iResultCode, out iIsQWERTYSlideOut);
                if (iResultCode != RESULT_SUCCESS)
                    return;
                if (m_Thread_QWERTY == null)
                    return;
		        //call back event and pass data
                QWERTYEventArgs e = new QWERTYEventArgs(iIsQWERTYSlideOut);
                OnQWERTYSlideEvent(this, e);
            }

        }
        #endregion

    }
}
