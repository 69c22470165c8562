// Stand-in for Spyn Doctor Games' OnlineDataSyncManager (namespace SpynDoctor), a third-party component that
// exchanged score tables between consoles over Xbox LIVE: not served anywhere, and a game's network service. With no
// other console to reach, it only keeps its running state and calls the after-stop delegate when it stops.
using Microsoft.Xna.Framework;

namespace SpynDoctor
{
    public delegate void AfterStopDelegate();

    public class OnlineDataSyncManager : GameComponent
    {
        public bool IsRunning { get; private set; }

        public OnlineDataSyncManager(int version, Game game) : base(game)
        {
        }

        public void Start()
        {
            IsRunning = true;
        }

        public void Stop(AfterStopDelegate afterStop, bool waitForStop)
        {
            IsRunning = false;
            if (afterStop != null)
                afterStop();
        }
    }
}
