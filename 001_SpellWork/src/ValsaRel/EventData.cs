/*
 * Describes one timed step of a sequence: when it fires, what type of action it is, whom it
 * targets, the condition it waits on, and type-specific details such as pose, movement, camera,
 * sound and text.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace ValsaRel
{
    public class EventData
    {
        public int time;

        [ContentSerializer(Optional = true)]
        public int turn;
        public EventTarget target;
        public EventCondition condition;
        public EventType type;

        [ContentSerializer(Optional = true)]
        public int id; // id of the sequence, of the animation, of an event, item, skill

        [ContentSerializer(Optional = true)]
        public string name;

        [ContentSerializer(Optional = true)]
        public EventPose pose;

        /// <summary>
        /// Optional; when omitted the struct is all zero, so rotation is Left and length, jump and
        /// duration are 0.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public EventMovement movement;

        [ContentSerializer(Optional = true)]
        public EventCameraMode cameraMode;

        [ContentSerializer(Optional = true)]
        public EventSoundCondition soundCondition;

        [ContentSerializer(Optional = true)]
        public EventCharacterIdentification characterIdentification;

        [ContentSerializer(Optional = true)]
        public string text;

        public EventData()
        {

        }
    }
}
