/*
 * Keeps a 25-entry global hiscore list of names and scores sorted from highest down, and stores it
 * in isolated storage as SharedScores.bin. The constructor loads any saved file. AddScore inserts
 * a score and marks the list changed, and SaveIfNecessary writes it only after such a change.
 * Start runs the sync manager only for a player signed in to LIVE, and IsRunning and Stop pass
 * through to that manager.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using SpynDoctor;
using Storage = System.IO.IsolatedStorage;

namespace Pinball360.ScoreSharing
{
    /// <summary>
    /// The shared (global) hiscore list, exchanged through the OnlineDataSyncManager while a LIVE gamer runs it.
    /// </summary>
    public class ScoreShare
    {
        private const int scoreCount = 25;
        private const string StorageFilename = "SharedScores.bin";

        private OnlineDataSyncManager syncManager;
        private bool changed;

        public string[] Names { get; private set; }
        public long[] Scores { get; private set; }
        public PlayerIndex PlayerIndex { get; private set; }

        public bool IsRunning
        {
            get { return syncManager.IsRunning; }
        }

        public ScoreShare(OnlineDataSyncManager syncManager)
        {
            this.syncManager = syncManager;
            Names = new string[scoreCount];
            Scores = new long[scoreCount];
            for (int i = 0; i < scoreCount; ++i)
                Names[i] = string.Empty;
            Load();
        }

        public bool CanPlayerShareScores(PlayerIndex playerIndex)
        {
            // The signed-in gamer list gives null for a controller with nobody signed in, which
            // counts as unable to share.
            var gamer = Gamer.SignedInGamers[playerIndex];
            return gamer != null && gamer.IsSignedInToLive;
        }

        public bool Start(PlayerIndex playerIndex)
        {
            if (!CanPlayerShareScores(playerIndex))
                return false;
            // The player index is recorded only when sharing actually starts.
            PlayerIndex = playerIndex;
            syncManager.Start();
            return true;
        }

        public void Stop(AfterStopDelegate afterStop, bool waitForStop)
        {
            syncManager.Stop(afterStop, waitForStop);
        }

        public void AddScore(string name, long score)
        {
            for (int i = 0; i < scoreCount; ++i)
            {
                // The strict comparison places a score that ties an existing entry below it, and a
                // score not above any entry, including 0 against empty slots, is dropped.
                if (score > Scores[i])
                {
                    // Shifts the rest down one, dropping the last entry: adding 70 to 100, 50 puts
                    // it at index 1 and moves 50 to index 2. Array.Copy handles the overlapping
                    // range correctly.
                    Array.Copy(Scores, i, Scores, i + 1, scoreCount - i - 1);
                    Array.Copy(Names, i, Names, i + 1, scoreCount - i - 1);
                    Scores[i] = score;
                    Names[i] = name;
                    changed = true;
                    return;
                }
            }
        }

        public void SaveIfNecessary()
        {
            if (changed)
                Save();
        }

        public void Save()
        {
            using var store = Storage.IsolatedStorageFile.GetUserStoreForApplication();
            // FileMode.Create replaces any earlier file with all 25 entries.
            using (var writer = new BinaryWriter(store.OpenFile(StorageFilename, FileMode.Create)))
            {
                for (int i = 0; i < scoreCount; ++i)
                {
                    writer.Write(Scores[i]);
                    // Each entry is an Int64 followed by a length-prefixed string, and Load reads
                    // them back in the same order.
                    writer.Write(Names[i]);
                }
            }
            changed = false;
        }

        private void Load()
        {
            using var store = Storage.IsolatedStorageFile.GetUserStoreForApplication();
            // Without a saved file, the empty list from the constructor stays.
            if (!store.FileExists(StorageFilename))
                return;
            using (var reader = new BinaryReader(store.OpenFile(StorageFilename, FileMode.Open)))
            {
                for (int i = 0; i < scoreCount; ++i)
                {
                    Scores[i] = reader.ReadInt64();
                    Names[i] = reader.ReadString();
                }
            }
        }

        public void ToDebug()
        {
            for (int i = 0; i < scoreCount; ++i)
                Debug.WriteLine("{0,2}. {1} {2}", i + 1, Names[i], Scores[i]);
        }
    }
}
