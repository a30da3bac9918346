// Stand-in for InControl, the input library: action sets, actions with default bindings, and
// PlayerAction.Press, the stand-in's own call by which the host presses a key or button for a frame.
using System.Collections.Generic;
using UnityEngine;

namespace InControl
{
    public enum Key { E }

    public enum InputControlType { Action4 }

    public abstract class PlayerActionSet
    {
        protected PlayerAction CreatePlayerAction(string name) => new PlayerAction(name, this);
    }

    public class PlayerAction
    {
        private static object pressed;
        private static int pressedFrame = -1;
        private readonly List<object> bindings = new List<object>();

        public PlayerAction(string name, PlayerActionSet owner) { }

        public void AddDefaultBinding(Key key) => bindings.Add(key);
        public void AddDefaultBinding(InputControlType control) => bindings.Add(control);

        public bool WasPressed => pressedFrame == Time.frameCount && bindings.Contains(pressed);

        /// <summary>Stand-in only: the key or button is down during the next frame.</summary>
        public static void Press(object input)
        {
            pressed = input;
            pressedFrame = Time.frameCount + 1;
        }
    }
}
