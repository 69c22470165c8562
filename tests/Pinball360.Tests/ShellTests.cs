/*
 * Checks the error screen by running the test assembly as a separate dotnet process, and checks
 * TimerManager and the shared score list directly in this process.
 */
using System;
using System.Diagnostics;
using Xunit;

namespace Pinball360.Tests
{
    public class ShellTests
    {
        [Fact]
        public void AnExceptionInTheGameIsShownUntilEscape()
        {
            // dotnet runs the assembly's entry point, ErrorScreenProgram.Main. ReadToEnd returns
            // only once the child has closed its output.
            var start = new ProcessStartInfo("dotnet", typeof(ErrorScreenProgram).Assembly.Location) { RedirectStandardOutput = true };
            using (var process = Process.Start(start))
            {
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.Contains("ExceptionGame shows: the table broke", output);
                Assert.Contains("closed", output);
            }
        }

        [Fact]
        public void TimersRunOnceCanBeCancelledAndMayBeAddedWhileTimersRun()
        {
            var timers = new TimerManager();
            int runs = 0, chained = 0;
            timers.Add(1f, () => { runs++; timers.Add(0.5f, () => chained++); });
            var cancelled = timers.Add(1f, () => runs += 100);
            cancelled.Cancel();

            // Updates land at 0.6, 1.2, 1.8 and 2.4 s. The 1 s timer fires at 1.2 and adds a 0.5 s
            // timer, which fires at 1.8.
            timers.Update(0.6f);
            Assert.Equal(0, runs);
            timers.Update(0.6f);
            Assert.Equal(1, runs);
            Assert.Equal(0, chained);
            timers.Update(0.6f);
            timers.Update(0.6f);
            Assert.Equal(1, runs);
            Assert.Equal(1, chained);
        }
    
        [Fact]
        public void TheSharedListKeepsItsBestTwentyFiveInOrder()
        {
            var share = new ScoreSharing.ScoreShare(null);
            for (int i = 0; i < 30; i++)
                share.AddScore("P" + i, 1000000000L + (i * 7) % 30);
            Assert.Equal(25, share.Scores.Length);
            for (int i = 0; i < 25; i++)
                Assert.Equal(1000000029L - i, share.Scores[i]);
            Assert.Equal("P17", share.Names[0]);
        }
    }
}
