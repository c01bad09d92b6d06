namespace ZalveZo
{
    /// <summary>Race standings for one craft (player or AI).</summary>
    public class RacerState
    {
        public HoverCraft Craft;
        public bool IsPlayer;

        /// <summary>Latest track-distance reading, including lap multiples.</summary>
        public float Progress;
        public int Lap;
        public float LapStart;
        public float LastLap;
        /// <summary>
        /// MaxValue until a lap is completed; the HUD treats it as no best yet.
        /// </summary>
        public float BestLap = float.MaxValue;
        public bool Finished;
        public float FinishTime;

        /// <summary>
        /// Set when FinishTime is estimated rather than measured at the line.
        /// </summary>
        public bool FinishEstimated;

        public int Position;
        public float WrongWayTimer;
        public float OffTrackTimer;

        /// <summary>Reaction time off the GO light, or -1 until one is measured.</summary>
        public float Reaction = -1f;
        public bool JumpStart;

        /// <summary>
        /// -1 until an index is assigned.
        /// </summary>
        public int Index = -1;
        public float Lateral;

        /// <summary>When the start light was released for this craft, or -1 if it never was.</summary>
        public float ReleaseAt = -1f;
        public float TrapSpeed;
    }
}
