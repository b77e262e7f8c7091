using System;
using System.Security.Permissions;
using System.Windows;
using System.Threading;

namespace CrossTalkWPF
{
    /// <summary>
    /// Helper class that starts/end an STA thread.
    /// Single threaded apartment model is preferred for WPF, because
    /// WPF makes use of re-entrancy.
    ///<param name="background">Specifies the value of the Thread.IsBackground property.</param>
    /// </summary>
    public class STAThread{
        /// <summary>
        /// Null until Start runs, so calling Join before Start throws a NullReferenceException.
        /// </summary>
        private Thread mThread;
        
        
        /// <summary>
        /// Occurs when the Thread.Start() method has been run on the worker thread.
        /// </summary>
        public event EventHandler Run;

        /// <summary>
        /// Starts a thread with the single threaded apartment state property and triggers the Run event.
        /// </summary>
        public void Start(bool background){
            mThread = new Thread(new ThreadStart(ThreadStart));

            // specify whether the thread should be a background thread or not
            mThread.IsBackground = background;

            // The apartment state must be set before Start; once the thread runs it can no longer
            // be changed.
            mThread.SetApartmentState(ApartmentState.STA);
            mThread.Start();
        }

        /// <summary>
        /// If the Run event is defined, it is invoked and is passed event arguments.
        /// </summary>
        private void ThreadStart(){
            // With no handler attached the worker thread exits at once and does nothing.
            if(Run != null){
                Run(this, new EventArgs());
            }
        }

        /// <summary>
        /// Join thread.
        /// </summary>
        public void Join() {
            // Blocks the caller until the Run handlers return, which for a dispatcher loop is when
            // it shuts down.
            mThread.Join();
        }

    }
}
