using Galmevex.Log4View.LogEmiter.FrameworkWrapper;

namespace Galmevex.Log4View.LogEmiter
{
    /// <summary>
    /// Steps through a fixed cycle of states and logs each change on the state logger.
    /// </summary>
    class StateMachine
    {
        private static readonly ILogger Logger = LogManager.GetLogger("StateLogger");
        private static readonly string[] States = { "Idle", "Starting", "Running", "Stopping" };
        private int _state;

        public void SetNextState()
        {
            var next = (_state + 1) % States.Length;
            Logger.Info("State changed from {0} to {1}", States[_state], States[next]);
            _state = next;
            LogEmiterForm.MsgCount++;
        }
    }
}
