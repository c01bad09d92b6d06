// Stand-in for the Unity engine: not Unity's code. The event an OnGUI call handles: Layout, then Repaint.
// The mouse rests where the Input System starts it, at the screen's bottom left; its position is in GUI space
// (top left 0,0) and follows GUI.matrix, as Unity maps it through the GUI matrix.
namespace UnityEngine
{
    public enum EventType
    {
        MouseDown = 0,
        Repaint = 7,
        Layout = 8,
        Used = 12,
    }

    public class Event
    {
        public static Event current { get; internal set; }

        public EventType type { get; set; }

        public Vector2 mousePosition => GUI.matrix.inverse.MultiplyPoint3x4(new Vector3(0f, Screen.height, 0f));

        /// <summary>Marks the event handled: scripts behind the one that used it see EventType.Used.</summary>
        public void Use() => type = EventType.Used;
    }
}
