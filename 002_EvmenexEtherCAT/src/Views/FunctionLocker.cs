/*
 * Holds a lock flag and the id that set it; Lock records both, Unlock clears the flag and resets
 * the id to -1, and before any Lock the id is 0.
 */
namespace Evmenex.EtherCAT.Views
{
    public class FunctionLocker
    {
        private bool _lock;
        private int _id;
        public FunctionLocker()
        {
        }
        public void Lock(int id)
        {
            this._id = id;
            _lock = true;
        }
        public void Unlock()
        {
            _id = -1;
            _lock = false;
        }
        public bool IsLock
        {
            get
            {
                return _lock; 
            }
        }
        public int LockId
        {
            get 
            {
                return _id; 
            }
        }
    }
}
