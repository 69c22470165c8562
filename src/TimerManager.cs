/*
 * Runs one-shot callbacks after a delay measured in frame time. TimerManager keeps a list of Timer
 * objects, and each Update subtracts dt from every timer. A timer fires its action once, when its
 * time reaches zero or below, and finished or cancelled timers are then dropped.
 */
using System;
using System.Collections.Generic;

namespace Pinball360
{
    public class Timer
    {
        private float timeLeft;
        private Action action;

        public bool IsDone { get; private set; }

        public Timer(float seconds, Action action)
        {
            timeLeft = seconds;
            this.action = action;
        }

        public void Cancel()
        {
            IsDone = true;
        }

        public void Update(float dt)
        {
            if (IsDone)
                return;
            timeLeft -= dt;
            if (timeLeft <= 0f)
            {
                IsDone = true;
                action();
            }
        }
    }

    public class TimerManager
    {
        private List<Timer> timers = new List<Timer>();

        public Timer Add(float seconds, Action action)
        {
            var timer = new Timer(seconds, action);
            timers.Add(timer);
            return timer;
        }

        public void Update(float dt)
        {
            // Iterating over a copy lets an action call Add during the loop. A timer added that
            // way is first updated on the next Update, and RemoveAll keeps it because it isn't
            // done.
            foreach (var timer in timers.ToArray())
                timer.Update(dt);
            timers.RemoveAll(t => t.IsDone);
        }
    }
}
