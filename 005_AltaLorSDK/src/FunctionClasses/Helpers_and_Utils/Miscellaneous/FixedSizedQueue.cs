/*
 * Keeps only the newest items pushed into a concurrent queue, discarding the oldest once the count
 * passes Limit. It also holds a self-check class that feeds a fixed list into a six-slot queue and
 * compares the queue with the matching tail of that list after every push.
 */
using System.Collections.Concurrent;

namespace AltaLor.SDK.FunctionClasses.Helpers_and_Utils.Miscellaneous
{
    public class FixedSizedQueue<T>
    {
        ConcurrentQueue<T> q = new ConcurrentQueue<T>();
        object lockObject = new object();

        public int Limit { get; set; }
        public List<T> Data => q.ToList();
        public FixedSizedQueue(int capacity)
        {
            if (capacity <= 0)
                throw new ArgumentException();
            this.Limit = capacity;
        }

        public void Enqueue(T obj)
        {
            q.Enqueue(obj);
            // The enqueue happens outside the lock, but only one caller trims at a time, and it
            // removes the oldest items until Count is no more than Limit.
            lock (lockObject)
            {
                T overflow;
                while (q.Count > Limit && q.TryDequeue(out overflow)) ;
            }
        }
    }

    public class FixedSizedQueue_HowToUse
    {
        static int BufferCapacity = 6;
        static List<int> inputStream = new List<int> { 12, 13, 11, 5, 6, 345, 7, 5321, 9, 10, 123, 513 };
        FixedSizedQueue<int> data;

        int counter = 0;

        public FixedSizedQueue_HowToUse()
        {
            counter = 0;
            data = new FixedSizedQueue<int>(BufferCapacity);
            inputStream.ForEach(ProcessInput);
        }

        private void ProcessInput(int dataPoint)
        {
            data.Enqueue(dataPoint);
            counter++;
            TestCorrect();
        }

        private void TestCorrect()
        {
            // After the 8th input, start is 8-6=2 and size is 6, so the queue must equal list
            // items 2..7: 11, 5, 6, 345, 7, 5321.
            int startOfLimArray = Math.Max(0, counter - BufferCapacity);

            int sizeArray = Math.Min(counter, BufferCapacity);

            List<int> qvals = data.Data;
            List<int> arrayvals = inputStream.GetRange(startOfLimArray, sizeArray);

            if (!qvals.SequenceEqual(arrayvals))
                throw new Exception("Fixed sized queue incorrect implementation?");
        }
    }
}
