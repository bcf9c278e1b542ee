/*
 * Listens to the four InputManager events and turns each stick vector into a yaw, a scaled
 * distance and a server-space world point, which it hands to InputPacketScheduler. SCALE converts
 * the stick vector into client drawing units, and the camera's centre is the origin for the world
 * point. Start must run after the InputManager exists, because binding reads it.
 */
using UnityEngine;
using Next.Util;
using Next.Game;

namespace Next.Input
{
    public class InputPacketCreator
    {
        private static uint SCALE = 300;
        private float sendMouseMoveChance = 1.0f;

        public void Start()
        {
            BindMouse();
        }
        private void BindMouse()
        {
            Next.Game.Game.currentGame.inputManager.On(InputManager.EVENT_MOUSE_DOWN, OnMouseDown);
            Next.Game.Game.currentGame.inputManager.On(InputManager.EVENT_MOUSE_UP, OnMouseUp);
            Next.Game.Game.currentGame.inputManager.On(InputManager.EVENT_MOUSE_MOVED, OnMouseMoved);
            Next.Game.Game.currentGame.inputManager.On(InputManager.EVENT_MOUSE_MOVED_WHILE_DOWN, OnMouseMovedWhileDown);
        }

        public void SetSendMouseMoveChance(float chance)
        {
            this.sendMouseMoveChance = chance;
        }

        public void OnMouseDown(Vector2 position)
        {
            var yaw = ScreenToYaw(position.x, position.y);
            var distance = DistanceToCenter(position.x, position.y);
            var worldPostion = ScreenToWorld(position.x, position.y);
            // The world point is cast to uint before scheduling.
            Next.Game.Game.currentGame.inputPacketScheduler.ScheduleMouseDown(yaw, (uint)worldPostion.x, (uint)worldPostion.y, distance);
        }

        public void OnMouseUp(Vector2 position)
        {
            var distance = DistanceToCenter(position.x, position.y);
            var worldPostion = ScreenToWorld(position.x, position.y);
            // Mouse up carries no yaw, only position and distance.
            Next.Game.Game.currentGame.inputPacketScheduler.ScheduleMouseUp((uint)worldPostion.x, (uint)worldPostion.y, distance);
        }

        public void OnMouseMovedWhileDown(Vector2 position)
        {
            var yaw = ScreenToYaw(position.x, position.y);
            var distance = DistanceToCenter(position.x, position.y);
            var worldPostion = ScreenToWorld(position.x, position.y);
            Next.Game.Game.currentGame.inputPacketScheduler.ScheduleMouseMovedWhileDown(yaw, (uint)worldPostion.x, (uint)worldPostion.y, distance);
        }

        public void OnMouseMoved(Vector2 position)
        {
            var yaw = ScreenToYaw(position.x, position.y);
            var distance = DistanceToCenter(position.x, position.y);
            var worldPostion = ScreenToWorld(position.x, position.y);
            Next.Game.Game.currentGame.inputPacketScheduler.ScheduleMouseMoved(yaw, (uint)worldPostion.x, (uint)worldPostion.y, distance);
        }

        private Vector2 ScreenToWorld(float x, float y)
        {
            // The camera centre is taken in world space, the stick offset is added in client
            // units, and the sum is converted with GetServerX/Y. With centre x 0 and stick x 0.5,
            // the offset is 150; with clientWidth 200 and world width 1000, that gives (0.75 +
            // 0.5) * 1000 = 1250.
            var mainCamPos = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width / 2, Screen.height / 2, 0));
            var worldX = Game.Game.GetServerX(mainCamPos.x + x * SCALE);
            var worldY = Game.Game.GetServerY(mainCamPos.y + y * SCALE);
            return new Vector2(worldX, worldY);
        }

        private uint DistanceToCenter(float x, float y)
        {
            // The length is scaled, then rounded. For example, a length of 0.7 gives 210.
            return (uint)(Mathf.Round(Mathf.Sqrt(x * x + y * y) * SCALE));
        }

        private uint ScreenToYaw(float x, float y)
        {
            var angle = Util.Util.angleTo(0, 0, x, y);
            // The rounded angle is wrapped so 360 becomes 0; for example, 359.6 rounds to 360 and
            // is sent as 0.
            return ((uint)Mathf.Round(angle)) % 360;
        }
    }

}
