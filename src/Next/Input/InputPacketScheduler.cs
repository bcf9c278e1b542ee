/*
 * Collects input into one reused InputRequest and sends it through the network adapter. Each
 * Schedule method fills its fields, sets needSendInput and sends at once. ResetInput then clears
 * every field, so the next packet carries only the next event. SendInput is also a renderer tick
 * callback, where it sends only if the flag is still set.
 */
using Next.Packets;
using Next.Renderer;
using Next.Util;
using UnityEngine;

namespace Next.Input
{
    public class InputPacketScheduler
    {
        private float msElapsedSinceInputSent;
        private InputRequest request;
        private bool needSendInput;
        private long lastSendTime;

        public InputPacketScheduler()
        {
            request = new InputRequest();
        }

        public void Start()
        {
            // The renderer must exist before Start.
            Next.Game.Game.currentGame.renderer.AddTickCallback(SendInput);
        }

        public void ScheduleMouseDown(uint yaw, uint worldX, uint worldY, uint distance)
        {
            request.mouseDown = yaw;
            request.worldX = worldX;
            request.worldY = worldY;
            request.distance = distance;
            needSendInput = true;

            SendInput(0);
        }

        public void ScheduleMouseMoved(uint yaw, uint worldX, uint worldY, uint distance)
        {
            request.mouseMoved = yaw;
            request.worldX = worldX;
            request.worldY = worldY;
            request.distance = distance;
            needSendInput = true;

            SendInput(0);
        }

        public void ScheduleMouseUp(uint worldX, uint worldY, uint distance)
        {
            // mouseUp carries 1 rather than a yaw.
            request.mouseUp = 1;
            request.worldX = worldX;
            request.worldY = worldY;
            request.distance = distance;
            needSendInput = true;

            SendInput(0);
        }

        public void ScheduleMouseMovedWhileDown(uint yaw, uint worldX, uint worldY, uint distance)
        {
            request.mouseMovedWhileDown = yaw;
            request.worldX = worldX;
            request.worldY = worldY;
            request.distance = distance;
            needSendInput = true;

            SendInput(0);
        }

        public void ScheculeRespawn(uint respwan)
        {
            // Respawn leaves the position fields as they are.
            request.respawn = respwan;
            needSendInput = true;

            SendInput(0);
        }

        public void SendInput(double delta)
        {
            if (!needSendInput)
            {
                return;
            }
            // Time since the previous send; on the first send lastSendTime is 0, so this equals
            // the current millisecond clock.
            msElapsedSinceInputSent = Util.Util.GetNowInMillsecond() - lastSendTime;
            Next.Game.Game.currentGame.network.SendInput(request);
            lastSendTime = Util.Util.GetNowInMillsecond();
            // Clearing follows the send, so each packet holds only the fields set since the last
            // one.
            ResetInput();
        }

        private void ResetInput()
        {
            request.mouseUp = null;
            request.mouseDown = null;
            request.mouseMoved = null;
            request.mouseMovedWhileDown = null;
            request.worldX = null;
            request.worldY = null;
            request.distance = null;
            request.respawn = null;
            needSendInput = false;
        }
    }

}
