/*
 * Keeps two independent counters behind one shared lock, so reads and updates from different
 * threads never interleave. Each Increment or Decrement, normal or HiRes, returns the value after
 * the change; for example, Increment from 0 returns 1.
 */
namespace SydaZo
{
    public class ReferenceCount
    {
        long count = 0;
        long hiresCount = 0;

        /// <summary>
        /// Both counters use this single lock, so a HiRes call waits on a normal call and the
        /// reverse.
        /// </summary>
        object lockObj = new object();

        public long IncrementHiRes()
        {
            lock (lockObj)
            {
                return ++hiresCount;
            }
        }
        public long DecrementHiRes()
        {
            lock (lockObj)
            {
                return --hiresCount;
            }
        }

        public long Increment()
        {
            lock (lockObj)
            {
                return ++count;
            }
        }
        /// <summary>
        /// Nothing stops a counter going below zero, so Decrement from 0 returns -1.
        /// </summary>
        public long Decrement()
        {
            lock (lockObj)
            {
                return --count;
            }
        }

        public long Read()
        {
            lock (lockObj)

                return count;
        }
        public long ReadHiRes()
        {
            lock (lockObj)

                return hiresCount;
        }

    }
}
