/*
 * Turns joystick and boost input into four named mouse-style events carrying a Vector2. The events
 * go through a strange EventDispatcher to listeners registered with On, and InputEventCallbackCls
 * adapts each dispatcher IEvent back to a plain Vector2 callback. The constructor registers with
 * currentGame.network, so the network must exist before InputManager is built.
 */
using strange.extensions.dispatcher.eventdispatcher.api;
using strange.extensions.dispatcher.eventdispatcher.impl;
using UnityEngine;

namespace Next.Input
{
    public class InputEventCallbackCls
    {
        private InputEventCallback callback;
        public InputEventCallbackCls(InputEventCallback callback)
        {
            this.callback = callback;
        }
        public void OnCallback(IEvent data)
        {
            // Unboxes the event payload; Emit always dispatches a Vector2.
            var position = (Vector2)data.data;
            callback(position);
        }
    }

    public class InputManager
    {
        public static string EVENT_MOUSE_DOWN = "mouseDown";
        public static string EVENT_MOUSE_UP = "mouseUp";
        public static string EVENT_MOUSE_MOVED = "mouseMoved";
        public static string EVENT_MOUSE_MOVED_WHILE_DOWN = "mouseMovedWhileDown";

        private EventDispatcher dispatcher;
        private Vector2 mousePosition = new Vector2(0, 0);
        private bool mouseDown;
        private bool mouseRightDown;
        private bool enabled;

        private float curX;
        private float curY;

        public InputManager()
        {
            dispatcher = new EventDispatcher();
            Game.Game.currentGame.network.AddEnterWorldHandler(OnEnterWorld);
        }

        private void OnEnterWorld(Packets.EnterWorldRespond data)
        {
            if (data.allowed == 0)
            {
                return;
            }

            // Enabled only by an allowed enter-world reply.
            setEnable(true);
        }

        public void setEnable(bool enable)
        {
            this.enabled = enable;
        }

        public bool getEnable()
        {
            return this.enabled;
        }

        public void Emit(string eventName, Vector2 position)
        {
            dispatcher.Dispatch(eventName, position);
        }

        public void On(string eventName, InputEventCallback callback)
        {
            // Each registration gets its own adapter wrapping the callback.
            dispatcher.AddListener(eventName, new InputEventCallbackCls(callback).OnCallback);
        }
        public void OnJotstickMove(float x, float y, bool isBoosting)
        {
            // Remembered so the parameterless boost calls reuse the last stick position.
            curX = x;
            curY = y;

            // Boosting picks the moved-while-down event; otherwise a plain move is sent.
            if (isBoosting)
            {
                Emit(EVENT_MOUSE_MOVED_WHILE_DOWN, new Vector2(x, y));
            }
            else
            {
                Emit(EVENT_MOUSE_MOVED, new Vector2(x, y));
            }
        }

        public void OnBeginBoost(float x, float y)
        {
            Emit(EVENT_MOUSE_DOWN, new Vector2(x, y));
        }

        public void OnBeginBoost()
        {
            Emit(EVENT_MOUSE_DOWN, new Vector2(curX, curY));
        }

        public void OnEndBoost(float x, float y)
        {
            Emit(EVENT_MOUSE_UP, new Vector2(x, y));
        }

        public void OnEndBoost()
        {
            Emit(EVENT_MOUSE_UP, new Vector2(curX, curY));
        }
    }
}
