// Stand-in for TouchScript's TouchManager: the device's touch events, raised by the host.
using System;
using System.Collections.Generic;
using UnityEngine;
using TouchScript.Events;

namespace TouchScript
{
    public class TouchManager : MonoBehaviour
    {
        public static bool shuttingDown;

        private static TouchManager s_Instance;

        // The live TouchManager of the scene, or null when the host created none.
        public static TouchManager Instance
        {
            get { return s_Instance != null ? s_Instance : null; }
        }

        public event EventHandler<TouchEventArgs> TouchesBegan;
        public event EventHandler<TouchEventArgs> TouchesMoved;
        public event EventHandler<TouchEventArgs> TouchesEnded;
        public event EventHandler<TouchEventArgs> TouchesCancelled;

        private void Awake()
        {
            s_Instance = this;
        }

        private void OnDestroy()
        {
            if (s_Instance == this) s_Instance = null;
        }

        // Host side: a finger at these screen positions; the first one also moves Input.mousePosition, as on a device.
        public void RaiseTouchesBegan(params Vector2[] positions) { Raise(TouchesBegan, positions); }
        public void RaiseTouchesEnded(params Vector2[] positions) { Raise(TouchesEnded, positions); }

        private void Raise(EventHandler<TouchEventArgs> handler, Vector2[] positions)
        {
            if (positions.Length > 0) Input.mousePosition = positions[0];
            if (handler != null) handler(this, new TouchEventArgs(positions));
        }
    }
}

namespace TouchScript.Events
{
    public class TouchEventArgs : EventArgs
    {
        // Screen positions of the touches this event is about.
        public IList<Vector2> Touches { get; private set; }

        public TouchEventArgs(IList<Vector2> touches) { Touches = touches; }
    }
}
