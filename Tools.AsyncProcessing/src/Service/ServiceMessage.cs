/*
 * Holds a message for the service loop: an optional target run state, left 0 when none is given so
 * it is distinct from every RunState value, and an optional payload for Heartbeat.
 */
using System.Runtime.CompilerServices;

namespace Tools.AsyncProcessing.Service
{
    public class ServiceMessage
    {
        private int state;
        private object args;
        public ServiceMessage(RunState State, object args)
        {
            this.state = (int)State;
            this.args = args;
        }
        public ServiceMessage(RunState State)
        {
            this.state = (int)State;
        }
        public ServiceMessage(object args)
        {
            this.args = args;
        }
        public int ChangeToRunState
        {
            get { return this.state; }
        }

        public object Args
        {
            get { return this.args; }
        }
    }
}
