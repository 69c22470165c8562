/*
 * Holds one player's game state (score, bonus, ball counters, name) plus a private snapshot of
 * table light states, so a multiplayer game can swap the table's lights when turns change.
 * PushLights replaces the snapshot with new TableLight objects built from the table's lights, then
 * stores certain drop-target, subway and left-ramp lights as Off if they were flickering.
 * PopLights does the reverse: it refills the caller's dictionary from the snapshot and mirrors the
 * ten hardboiled lights onto the score display. Name comes from the gamertag signed in on this
 * player's controller index, or a numbered fallback.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Pinball;

namespace Pinball360.Base
{
    public class Player
    {
        public string Name { get; set; }
        public long Score { get; set; }
        public long Bonus { get; set; }
        public int BonusMultiplier { get; set; }
        public int BallNumber { get; set; }
        public int BallCount { get; set; }
        public bool Active { get; set; }
        public PlayerIndex PlayerIndex { get; private set; }

        /// <summary>
        /// PlayerIndex.Four, and any other value, falls into the default branch and yields 4.
        /// </summary>
        public int PlayerNumber
        {
            get
            {
                switch (PlayerIndex)
                {
                    case PlayerIndex.One: return 1;
                    case PlayerIndex.Two: return 2;
                    case PlayerIndex.Three: return 3;
                    default: return 4;
                }
            }
        }

        /// <summary>
        /// Keyed by table light id; it is emptied and rebuilt on every PushLights call.
        /// </summary>
        public Dictionary<int, TableLight> Lights;

        /// <summary>
        /// Each entry becomes a new TableLight, so the snapshot holds different objects from the
        /// table's. The indexer lookups below throw KeyNotFoundException if any listed id is
        /// missing from the incoming dictionary.
        /// </summary>
        public void PushLights(Dictionary<int, TableLight> lights)
        {
            Lights.Clear();

            lights.
                ForEach(x =>
                {
                    Lights.Add(x.Key, new TableLight(x.Value));
                });

            // A flickering light is stored as Off, so the player sees it unlit on their next turn
            // rather than still flickering.
            if (Lights[PinballTable_Silo.LightDrop1B].State == TableLightState.Flicker)
            {
                Lights[PinballTable_Silo.LightDrop1B].State = TableLightState.Off;
            }

            if (Lights[PinballTable_Silo.LightDrop1C].State == TableLightState.Flicker)
            {
                Lights[PinballTable_Silo.LightDrop1C].State = TableLightState.Off;
            }

            if (Lights[PinballTable_Silo.LightDrop2A].State == TableLightState.Flicker)
            {
                Lights[PinballTable_Silo.LightDrop2A].State = TableLightState.Off;
            }

            if (Lights[PinballTable_Silo.LightDrop2B].State == TableLightState.Flicker)
            {
                Lights[PinballTable_Silo.LightDrop2B].State = TableLightState.Off;
            }

            if (Lights[PinballTable_Silo.LightDrop2C].State == TableLightState.Flicker)
            {
                Lights[PinballTable_Silo.LightDrop2C].State = TableLightState.Off;
            }

            if (Lights[PinballTable_Silo.LightDrop2D].State == TableLightState.Flicker)
            {
                Lights[PinballTable_Silo.LightDrop2D].State = TableLightState.Off;
            }

            if (Lights[PinballTable_Silo.LightDrop3A].State == TableLightState.Flicker)
            {
                Lights[PinballTable_Silo.LightDrop3A].State = TableLightState.Off;
            }

            if (Lights[PinballTable_Silo.LightDrop3B].State == TableLightState.Flicker)
            {
                Lights[PinballTable_Silo.LightDrop3B].State = TableLightState.Off;
            }

            if (Lights[PinballTable_Silo.LightDrop3C].State == TableLightState.Flicker)
            {
                Lights[PinballTable_Silo.LightDrop3C].State = TableLightState.Off;
            }

            if (Lights[PinballTable_Silo.LightDrop3D].State == TableLightState.Flicker)
            {
                Lights[PinballTable_Silo.LightDrop3D].State = TableLightState.Off;
            }

            if (Lights[PinballTable_Silo.LightSubway].State == TableLightState.Flicker)
            {
                Lights[PinballTable_Silo.LightSubway].State = TableLightState.Off;
            }

            if (Lights[PinballTable_Silo.LightLeftRamp].State == TableLightState.Flicker)
            {
                Lights[PinballTable_Silo.LightLeftRamp].State = TableLightState.Off;
            }
        }

        /// <summary>
        /// The caller's dictionary is cleared and refilled with new TableLight objects, so the
        /// table and this snapshot never hold the same instances.
        /// </summary>
        public void PopLights(ref Dictionary<int, TableLight> lights, ScoreDisplay display)
        {
            lights.Clear();
            foreach (var light in Lights)
            {
                lights.Add(light.Key, new TableLight(light.Value));
            }

            // Ids are consecutive from LightHardboiled1. For example, i = 3 reads LightHardboiled1
            // + 3 and lights display slot 3 unless that light is Off. Calling this before any
            // PushLights throws here, because the snapshot is still empty.
            for (int i = 0; i < 10; i++)
            {
                display.SetHardboiled(i, Lights[PinballTable_Silo.LightHardboiled1 + i].State != TableLightState.Off);
            }
        }

        public int SideLane;
        public int RightRamp;

        /// <summary>
        /// The gamertag is uppercased. If no gamer is signed in on this index, or the gamertag is
        /// null, the name becomes, for example, "PLAYER 2" for PlayerIndex.Two.
        /// </summary>
        public void UpdateGamerTag()
        {
            if (Gamer.SignedInGamers[PlayerIndex] != null)
            {
                if (Gamer.SignedInGamers[PlayerIndex].Gamertag != null)
                {
                    Name = Gamer.SignedInGamers[PlayerIndex].Gamertag.ToUpper();
                    return;
                }
            }

            Name = "PLAYER " + PlayerNumber;
        }

        /// <summary>
        /// Players start inactive, with an empty light snapshot and a name resolved immediately.
        /// </summary>
        public Player(PlayerIndex index)
        {
            PlayerIndex = index;
            Active = false;
            Lights = new Dictionary<int, TableLight>();
            UpdateGamerTag();
        }
    }
}
