using System.Collections.Concurrent;

namespace ASLServer.FunctionClasses.Helpers_and_Utils.Miscellaneous
{
    /// <summary>
    /// A queue with limited number of elements 
    /// </summary>
    public class FixedSizedQueue<T>
    {

        private readonly ConcurrentQueue<T> q = new ConcurrentQueue<T>();
        private readonly object lockObject = new object();

        /// <summary>
        /// Queue initilizatoin
        /// </summary>
        /// <param name="capacity">number of elements queue can hold.</param>
        public FixedSizedQueue(int capacity)
        {
            // Zero or negative capacity is rejected; Limit itself can still be set to any value
            // later.
            if (capacity <= 0) throw new ArgumentException();
            Limit = capacity;
        }

        /// <summary>
        /// returns the amount of elements the queue can hold
        /// </summary>
        public int Limit { get; set; }

        /// <summary>
        /// returns data in queue as list
        /// </summary>
        public List<T> Data
        {
            // Snapshot copy, oldest element first.
            get { return this.q.ToList(); }
        }

        /// <summary>
        /// Puts an element in the queue. If the queue is full, then oldest element will be removed.
        /// </summary>
        /// <param name="obj"></param>
        public void Enqueue(T obj)
        {
            // Enqueue happens outside the lock, so concurrent callers may briefly push Count above
            // Limit; the loop below trims back down.
            q.Enqueue(obj);
            lock (lockObject)
            {
                T overflow;
                // Removes oldest items until Count is at most Limit; e.g. Limit 6 and a seventh
                // item drops the first one.
                while (q.Count > Limit && q.TryDequeue(out overflow))
                {
                    //queue immedately removes oldest data when enqueued over limit, 
                    //use while instead of if to account for discrepencies
                }
            }
        }
    }

    /// <summary>
    /// Example usage and self-test of FixedSizedQueue
    /// </summary>
    public class FixedSizedQueue_HowToUse
    {
        private static int BufferCapacity = 6;

        private static List<int> inputStream = new List<int>()
        {
            12,13,11,5,6,345,7,5321,9,10,123,513
        };

        private FixedSizedQueue<int> data;
        private int counter = 0;

        public FixedSizedQueue_HowToUse()
        {
            this.counter = 0;
            this.data = new FixedSizedQueue<int>(BufferCapacity);
            inputStream.ForEach(this.ProcessInput);
        }

        private void ProcessInput(int dataPoint)
        {
            data.Enqueue(dataPoint);
            counter++;
            this.TestCorrect();
        }

        /// <summary>
        /// test to make sure methopd works
        /// </summary>
        private void TestCorrect()
        {
            // After n inputs the queue should hold the last min(n, 6) of them; at n = 8 that is
            // indices 2..7, i.e. 11 through 5321.
            int start_index = Math.Max(0, counter - BufferCapacity);
            int count = Math.Min(counter, BufferCapacity);
            List<int> actual = data.Data;
            List<int> expected = inputStream.GetRange(start_index, count);
            if (!actual.SequenceEqual(expected))
                throw new Exception("Fixed sized queue incorrect implementation?");
        }
    }
}   
