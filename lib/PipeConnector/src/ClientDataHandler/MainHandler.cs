/*
 * Carries messages between the pipe client and the named handlers, and pairs answers with
 * requests. Each handler registers here and gets this instance as Main. The pipe's Received event
 * runs Dispatch, which gives a message to every handler whose Name matches it. If the message
 * carries a pending Id, Dispatch then releases the Request waiting on it, which blocks its caller
 * for up to five seconds.
 */
using System.Collections.Concurrent;
using PipeConnector.ErrorDataHandler;

namespace PipeConnector.ClientDataHandler
{
    /// <summary>
    /// Sends the handlers' requests through the PipeClient and hands each incoming message to the
    /// handler it names.
    /// </summary>
    public class MainHandler
    {
        private static readonly TimeSpan AnswerTimeout = TimeSpan.FromSeconds(5);
        private readonly PipeClient pipe;
        private readonly List<SpecificHandler> handlers = new List<SpecificHandler>();
        private readonly ConcurrentDictionary<int, TaskCompletionSource<Message>> pending = new ConcurrentDictionary<int, TaskCompletionSource<Message>>();
        /// <summary>
        /// Ids come from Interlocked.Increment, so they are unique and start at 1; an Id of 0 marks
        /// a message that answers no request.
        /// </summary>
        private int lastId;

        public MainHandler(PipeClient Pipe)
        {
            pipe = Pipe;
            pipe.Received += Dispatch;
            AssignSpecificHandler(new ErrorHandler());
        }

        public void AssignSpecificHandler(SpecificHandler Handler)
        {
            Handler.Main = this;
            lock (handlers)
            {
                handlers.Add(Handler);
            }
        }

        internal void Send(Message Message) => pipe.Send(Message);

        /// <summary>
        /// Sends and waits for the answer, after the handler it names has taken it in.
        /// </summary>
        internal Message Request(Message Message)
        {
            var answer = new TaskCompletionSource<Message>(TaskCreationOptions.RunContinuationsAsynchronously);
            Message.Id = Interlocked.Increment(ref lastId);
            // The entry is registered before sending, so an answer that comes back at once still
            // finds it.
            pending[Message.Id] = answer;
            Send(Message);
            if (!answer.Task.Wait(AnswerTimeout))
            {
                pending.TryRemove(Message.Id, out _);
                throw new TimeoutException("No answer from the connector to " + Message.Handler + " " + Message.Kind);
            }
            return answer.Task.Result;
        }

        private void Dispatch(Message Message)
        {
            SpecificHandler[] targets;
            lock (handlers)
            {
                // The list is copied under the lock, so handlers can be added while a message is
                // being handled.
                targets = handlers.Where(handler => handler.Name == Message.Handler).ToArray();
            }
            foreach (SpecificHandler handler in targets)
            {
                handler.Handle(Message);
            }
            // Completing only after the handlers have run means Request returns after they have
            // taken the message in.
            if (Message.Id != 0 && pending.TryRemove(Message.Id, out var answer))
            {
                answer.SetResult(Message);
            }
        }
    }
}
