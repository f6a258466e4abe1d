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
            // Owned_ is true only when this call created the mutex, which marks the first running
            // copy.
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

        internal bool Wait(int msecs_)
        {
            return ProcessSync_.WaitOne(msecs_, false);
        }

        /// <summary>
        /// Only the creating copy closes the mutex; other copies leave their handle open.
        /// </summary>
        private void Release()
        {
            if (Owned_)
            {
                ProcessSync_.Close();
                Owned_ = false;
            }
        }


        #region IDisposable
        public void Dispose()
        {
            Release();
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
