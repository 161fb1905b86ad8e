using System.Runtime.CompilerServices;

namespace Tools.AsyncProcessing.Service
{
    /// <summary>
    /// A plain message has a zero run state and is delivered to Heartbeat as args. A nonzero state
    /// marks a run state change.
    /// </summary>
    public class ServiceMessage
    {
        private int state;
        private object o;
        public ServiceMessage(RunState State, object args)
        {
            this.state = (int)State;
            this.o = args;
        }
        /// <summary>
        /// Carries no args, so the loop invokes no heartbeat for this message.
        /// </summary>
        public ServiceMessage(RunState State)
        {
            this.state = (int)State;
        }
        public ServiceMessage(object args)
        {
            this.o = args;
        }
        public int ChangeToRunState
        {
            get { return this.state; }
        }

        public object Args
        {
            get { return this.o; }
        }
    }
}
