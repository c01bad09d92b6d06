using System;
using System.Collections.Generic;
using UnityEngine;

namespace ZalveZo
{
    /// <summary>Where one car is and how far through the race it is</summary>
    [Serializable] public class RacerSnapshot
    {
        public string Name;
        public Vector3 Position;
        public Quaternion Rotation;
        public Vector3 Velocity;
        public float Progress;
        public int Index, Lap;
        public float LapStart, LastLap, BestLap;
        public float BoostEnergy;
        public bool Finished;
        public float FinishTime;
    }

    /// <summary>A race at one moment: the track seed, the lap count, where every car was and how far through it all.</summary>
    [Serializable] public class RaceSnapshot
    {
        public int CitySeed, Laps;
        public float RaceTime;
        public string SavedAt;
        public int PlayerPosition;
        public int PlayerLap;
        /// <summary>
        /// Version 1 marks this snapshot format.
        /// </summary>
        public int Version = 1;
        public List<RacerSnapshot> Racers = new List<RacerSnapshot>();
    }
}
