/*
 * Uses a named system-wide Mutex as a marker that an id is held: whoever creates the mutex first
 * owns it, and any later opener learns another holder exists. Static helpers probe or take the two
 * predefined ids, and a lock lasts until Close or finalisation releases the handle.
 */
using System;
using System.Threading;

namespace EldaRix
{
    public class ApplicationLock
    {
        public static string EldaRixUSBDriverLockId = "{943CB5EF-E153-4618-93E0-89822D7CD0EE}";
        public static string EldaRixEasimapId= "{2E92D985-5752-4da0-A367-A2E713CBFC64}";

        protected Mutex m_mutex;
        protected bool m_creatednew;

        public ApplicationLock(string id)
        {
            if ((id == null) || (id == ""))
                throw new Exception("ApplicationLock() - You must supply an id.");
            // The calling thread owns the mutex only if this call created it; otherwise
            // m_creatednew is false and IsAnotherInstanceRunning reports true.
            m_mutex = new Mutex(true, id, out m_creatednew);
        }


        ~ApplicationLock()
        {
            Close();
        }

        public void Close()
        {
            if (m_mutex != null)
                m_mutex.Close();

            m_mutex = null;
        }

        public bool IsAnotherInstanceRunning
        {
            get
            {
                if (m_creatednew == false)
                    return true;

                return false;

            }
        }

        public static bool IsApplicationRunning(string id)
        {
            ApplicationLock a = new ApplicationLock(id);
            bool b = a.IsAnotherInstanceRunning;
            // Closing at once stops the probe itself from holding the name after it returns.
            a.Close();
            return b;
        }

        public static bool IsMBEUSBDriverBeingUsed()
        {
            return IsApplicationRunning(ApplicationLock.EldaRixUSBDriverLockId);
        }

        public static bool IsEasimapRunning()
        {
            return IsApplicationRunning(ApplicationLock.EldaRixEasimapId);
        }


        public static ApplicationLock LockMBEUSBDriver()
        {
            return new ApplicationLock(EldaRixUSBDriverLockId);
        }

    }
}
