using System;

using System.Threading;

namespace PRIRETIA.ACE.CCC.Implementation 
{
    /// <summary>
    /// Holds a named mutex so only one copy of a component runs per system.
    /// </summary>
    internal sealed class SingleInstance : IDisposable
    {
        private Mutex ProcessSync_;
        private bool  Owned_;
        private string ComponentFullName_;

        internal SingleInstance(string componentFullName)
        {
            // Owned_ is true while this copy holds the mutex: the creating copy takes it here, and a
            // later copy when its Wait succeeds.
            ProcessSync_ = new Mutex(false, componentFullName, out Owned_);

            if (Owned_)
            {
                // The creator takes the lock so later copies block in Wait until it closes.
                ProcessSync_.WaitOne();
            }

            ComponentFullName_ = componentFullName;
        }

        ~SingleInstance()
        {
            Release();
        }

        internal bool IsSingleInstance
        {
            get
            {
                return Owned_;
            }
        }

        internal bool Wait(int msecs)
        {
            Owned_ = ProcessSync_.WaitOne(msecs, false);
            return Owned_;
        }

        /// <summary>
        /// Every copy closes its handle to the mutex.
        /// </summary>
        private void Release()
        {
            ProcessSync_.Close();
            Owned_ = false;
        }


        #region IDisposable
        public void Dispose()
        {
            if (Owned_)
            {
                // Only the holding thread may release the mutex, so the finalizer just closes it.
                ProcessSync_.ReleaseMutex();
            }
            Release();
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
