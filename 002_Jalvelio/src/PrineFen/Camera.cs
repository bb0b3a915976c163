using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace PrineFen
{
    /// <summary>
    /// Provide simplified interface to the operation of the camera.
    /// </summary>
    public class Camera
    {
        #region Location and Mobility
        /// <summary>
        /// ZoomIn and ZoomOut move between indexes 0 and 3 only; index 4 (2.0) is reached only
        /// through Pan.
        /// </summary>
        float[] zoomLevels = new float[] { 0.5f, 0.75f, 1.0f, 1.5f, 2.0f };
        int zoomLevelIndex;
        /// <summary>
        /// Starts at 1.0, which matches zoomLevelIndex 2 set in the constructor.
        /// </summary>
        Transition zoom = new Transition(1.0f);

        public float Zoom
        {
            get { return zoom.Value; }
        }
        public int rotation;

        /// <summary>
        /// Point at which the camera is currently focused.
        /// </summary>
        Point pointedLocation;

        /// <summary>
        /// Point in floating-point precision, necessary for slow and fast movement.
        /// </summary>
        Vector2 floatPointedLocation;

        /// <summary>
        /// Setting this jumps the camera at once. The target is reset too, so the next Update does
        /// not drift back toward the old target.
        /// </summary>
        public Point PointedLocation
        {
            get { return pointedLocation; }
            set
            {
                pointedLocation = value;
                floatPointedLocation = Iso.ToVector(value);
                targetLocation = pointedLocation;
            }
        }

        /// <summary>
        /// The location of the focused point, as used by the game window
        /// (by subtracting this value from the pointed location).
        /// </summary>
        public Point offset;

        /// <summary>
        /// The camera target. It is used when the Speed property is not Instant.
        /// </summary>
        Point targetLocation;

        /// <summary>
        /// Setting only the target starts a move that Update performs at the current speed.
        /// </summary>
        public Point TargetLocation
        {
            set { targetLocation = value; }
        }
   
        /// <summary>
        /// How fast does the camera focus on the new target after setting a new target. 
        /// </summary>
        public CameraSpeed speed = CameraSpeed.Fast;
        #endregion

        // Screen Parameters
        public Point screenCenter;

        /// <summary>
        /// Constructor that sets the screen center.
        /// </summary>
        /// <param name="screenCenter">The screen point that will remain at the focus on.</param>
        public Camera(Point screenCenter, Point initialPointedLocation)
        {
            this.screenCenter = screenCenter;

            pointedLocation = initialPointedLocation;
            targetLocation = initialPointedLocation;

            floatPointedLocation.X = pointedLocation.X;
            floatPointedLocation.Y = pointedLocation.Y;

            zoomLevelIndex = 2;

            // Example: pointed (800, 400), zoom 1 and screen centre (400, 240) give an offset of
            // (400, 160).
            offset.X = (int)(pointedLocation.X / Zoom - screenCenter.X);
            offset.Y = (int)(pointedLocation.Y / Zoom - screenCenter.Y);
        }

        /// <summary>
        /// Updates the camera.
        /// </summary>
        /// <param name="gameTime">Elapsed game time.</param>
        public void Update(GameTime gameTime)
        {
            float elapsedMilliseconds = (float)gameTime.ElapsedGameTime.TotalMilliseconds;

            switch (speed)
            {
                case CameraSpeed.Instant:
                    pointedLocation.X = targetLocation.X;
                    pointedLocation.Y = targetLocation.Y;
                    floatPointedLocation = Iso.ToVector(targetLocation);
                    break;
                case CameraSpeed.Slow:
                    // Each frame covers elapsed/300 of the limited remaining distance, about 5% at
                    // 16 ms. The float accumulator keeps small steps from being lost to integer
                    // rounding.
                    floatPointedLocation.X += (elapsedMilliseconds / 300) * Utils.LimitMagnitude(targetLocation.X - floatPointedLocation.X, 0, 100);
                    floatPointedLocation.Y += (elapsedMilliseconds / 300) * Utils.LimitMagnitude(targetLocation.Y - floatPointedLocation.Y, 0, 100);
                    pointedLocation.X = (int)Math.Round(floatPointedLocation.X, 0);
                    pointedLocation.Y = (int)Math.Round(floatPointedLocation.Y, 0);
                    break;
                case CameraSpeed.Fast:
                    // Each frame covers elapsed/200 of the remaining distance, about 8% at 16 ms,
                    // so the camera eases in.
                    floatPointedLocation.X += (elapsedMilliseconds / 200) * (targetLocation.X - floatPointedLocation.X);
                    floatPointedLocation.Y += (elapsedMilliseconds / 200) * (targetLocation.Y - floatPointedLocation.Y);
                    pointedLocation.X = (int)Math.Round(floatPointedLocation.X, 0);
                    pointedLocation.Y = (int)Math.Round(floatPointedLocation.Y, 0);
                    break;
            }

            // Zoom is advanced before the offset is recomputed, so the offset uses this frame's
            // zoom.
            zoom.Update(gameTime);

            offset.X = (int)(pointedLocation.X / Zoom - screenCenter.X);
            offset.Y = (int)(pointedLocation.Y / Zoom - screenCenter.Y);
        }

        public void ZoomIn()
        {
            zoomLevelIndex = Math.Max(zoomLevelIndex - 1, 0);
            zoom.Value = zoomLevels[zoomLevelIndex];
        }
        public void ZoomOut()
        {
            zoomLevelIndex = Math.Min(zoomLevelIndex + 1, 3);
            zoom.Value = zoomLevels[zoomLevelIndex];
        }
        /// <summary>
        /// The 2-second transition time stays set, so later ZoomIn and ZoomOut calls also use it.
        /// </summary>
        public void Pan()
        {
            zoom.transitionTime = TimeSpan.FromSeconds(2);
            zoom.Value = zoomLevels[4];
        }
        public void InstantSetZoom(float value)
        {
            zoom.Set(value);
        }
        public bool IsOnTarget()
        {
            // Compares integer points. In Slow and Fast mode this becomes true once the float
            // position rounds to the target.
            return targetLocation == pointedLocation;
        }
    }
}
