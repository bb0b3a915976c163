/*
 * Static grid geometry helpers for an isometric tile map. The three toScreen methods first turn
 * map coordinates by a rotation from 0 to 3, then project them: X and Y give pixel positions and Z
 * gives a sort value. The other helpers work on grid Points for movement and targeting: Manhattan
 * distance, offsetting, the 4- and 8-neighbour rings, and mapping a pair of points to a 4- or
 * 8-way direction. RotateX and RotateY turn a relative offset by quarter turns.
 */
using System;
using Microsoft.Xna.Framework;
using ValsaRel;

namespace PrineFen
{
    class Iso
    {
        public static int toScreenX(double x, double y, double tileHeight, int rotation, int map_width, int map_height)
        {
            double x_temp, y_temp;
            // Rotation 1 maps (x, y) to (y, width-1-x), so with width 10 tile (2, 3) becomes (3,
            // 6). Any rotation other than 0, 1 or 2 takes the last branch.
            if (rotation == 0)
            {
                x_temp = x;
                y_temp = y;
            }
            else if (rotation == 1)
            {
                x_temp = y;
                y_temp = map_width - 1 - x;
            }
            else if (rotation == 2)
            {
                x_temp = map_width - 1 - x;
                y_temp = map_height - 1 - y;
            }
            else
            {
                x_temp = map_height - 1 - y;
                y_temp = x;
            }

            // One step along either rotated axis moves 50 pixels right, so tile (2, 3) at rotation
            // 0 lands at X 250.
            return (int)((x_temp * 50) + (y_temp * 50));
        }

        public static int toScreenY(double x, double y, double tileHeight, int rotation, int map_width, int map_height)
        {
            double x_temp, y_temp;
            if (rotation == 0)
            {
                x_temp = x;
                y_temp = y;
            }
            else if (rotation == 1)
            {
                x_temp = y;
                y_temp = map_width - 1 - x;
            }
            else if (rotation == 2)
            {
                x_temp = map_width - 1 - x;
                y_temp = map_height - 1 - y;
            }
            else
            {
                x_temp = map_height - 1 - y;
                y_temp = x;
            }

            // Each rotated step moves 25 pixels, down along y and up along x. The (width-1)*25
            // term puts tile (width-1, 0) at Y 0 at rotation 0, and tileHeight raises the tile by
            // HEIGHT_UNIT pixels per unit. With width 10, ground tile (0, 0) gives 225.
            return (int)((y_temp * 25) - (x_temp * 25) + ((map_width - 1) * 25) - (GameValues.HEIGHT_UNIT * tileHeight));
        }

        public static int toScreenZ(double x, double y, int rotation, int map_width, int map_height)
        {
            double x_temp, y_temp;
            if (rotation == 0)
            {
                x_temp = x;
                y_temp = y;
            }
            else if (rotation == 1)
            {
                x_temp = y;
                y_temp = map_width - 1 - x;
            }
            else if (rotation == 2)
            {
                x_temp = map_width - 1 - x;
                y_temp = map_height - 1 - y;
            }
            else
            {
                x_temp = map_height - 1 - y;
                y_temp = x;
            }

            // The value grows with the screen row, so tiles lower on screen get larger values. At
            // rotation 0 the offsets keep it non-negative, and adding x_temp separates tiles on
            // the same row: on a 10 by 10 map (0, 0) gives 450 and (1, 1) gives 451.
            return (int)((y_temp * 25) - (x_temp * 25) + ((map_width - 1) * 25) + ((map_height - 1) * 25) + x_temp);
        }

        public static Point ToPoint(Vector2 vector)
        {
            // The casts truncate toward zero, so (-0.5, 1.7) becomes (0, 1).
            return new Point((int)vector.X, (int)vector.Y);
        }

        public static Vector2 ToVector(Point point)
        {
            return new Vector2(point.X, point.Y);
        }

        public static double Distance(Point a, Point b)
        {
            // Manhattan distance: (0, 0) to (2, -3) is 5.
            return Math.Abs(a.X - b.X) + Math.Abs(a.Y - b.Y);
        }

        public static Point Add(Point A, Point B)
        {
            return new Point(A.X + B.X, A.Y + B.Y);
        }

        public static Direction GetDirection(Point a, Point b)
        {
            // Returns the side on which b lies as seen from a, along the axis with the larger gap.
            // Ties, including a equal to b, fall to Left or Right, and a smaller Y counts as Up.
            if (Math.Abs(a.X - b.X) >= Math.Abs(a.Y - b.Y))
            {
                if (a.X >= b.X)
                    return Direction.Left;
                else
                    return Direction.Right;
            }
            else
            {
                if (a.Y >= b.Y)
                    return Direction.Up;
                else
                    return Direction.Down;
            }
        }

        public static Point[] AdjacentPositions(Point a)
        {
            Point[] positions = new Point[4];
            positions[0] = new Point(a.X-1, a.Y);
            positions[1] = new Point(a.X+1, a.Y);
            positions[2] = new Point(a.X, a.Y-1);
            positions[3] = new Point(a.X, a.Y+1);
            return positions;
        }

        public static Point[] DistanceTwoPositions(Point a)
        {
            // Holds only the four straight points two steps away, in the order -X, +Y, +X, -Y.
            // Diagonal points such as (+1, +1), which are also at Manhattan distance 2, are not
            // included.
            Point[] positions = new Point[4];
            positions[0] = new Point(a.X - 2, a.Y);
            positions[1] = new Point(a.X, a.Y + 2);
            positions[2] = new Point(a.X + 2, a.Y);
            positions[3] = new Point(a.X, a.Y - 2);
            return positions;
        }

        public static Direction8 GetDirection8(Point a, Point b)
        {
            // Only exact straight or exact 45-degree offsets get a direction. a equal to b gives
            // Null, and an offset such as (2, 1) gives Random.
            if (a.X == b.X)
            {
                if (a.Y < b.Y)
                    return Direction8.Down;
                else if (a.Y > b.Y)
                    return Direction8.Up;
                else
                    return Direction8.Null;
            }
            else if (a.Y == b.Y)
            {
                if (a.X < b.X)
                    return Direction8.Right;
                else if (a.X > b.X)
                    return Direction8.Left;
                else
                    return Direction8.Null;
            }
            else if ((Math.Abs(a.X - b.X)) == (Math.Abs(a.Y - b.Y)))
            {
                if (a.X < b.X)
                {
                    if (a.Y > b.Y)
                        return Direction8.UpRight;
                    else if (a.Y < b.Y)
                        return Direction8.DownRight;
                }
                else if (a.X > b.X)
                {
                    if (a.Y > b.Y)
                        return Direction8.UpLeft;
                    else if (a.Y < b.Y)
                        return Direction8.DownLeft;
                }
            }
            return Direction8.Random;
        }

        public static Point[] AdjacentPositions8(Point a)
        {
            Point[] positions = new Point[8];
            // The first four entries match AdjacentPositions in order, and the diagonals follow.
            positions[0] = new Point(a.X - 1, a.Y);
            positions[1] = new Point(a.X + 1, a.Y);
            positions[2] = new Point(a.X, a.Y - 1);
            positions[3] = new Point(a.X, a.Y + 1);
            positions[4] = new Point(a.X - 1, a.Y - 1);
            positions[5] = new Point(a.X + 1, a.Y + 1);
            positions[6] = new Point(a.X + 1, a.Y - 1);
            positions[7] = new Point(a.X - 1, a.Y + 1);
            return positions;
        }

        public static Direction8 Dir4toDir8(Direction direction)
        {
            //This is useful for operations on map and tile objects
            switch (direction)
            {
                case Direction.Up:
                    return Direction8.Up;
                case Direction.Right:
                    return Direction8.Right;
                case Direction.Down:
                    return Direction8.Down;
                case Direction.Left:
                    return Direction8.Left;
                default:
                    return Direction8.Null;
            }
        }

        /// <summary>
        /// Together with RotateY this turns an offset by quarter turns. Orientation 1 maps (x, y)
        /// to (y, -x), so (1, 0) becomes (0, -1); 2 negates both; 3 maps to (-y, x). Unlike the
        /// toScreen methods, any other value leaves the offset unchanged.
        /// </summary>
        public static int RotateX(int x, int y, int orientation)
        {
            switch (orientation)
            {
                case 1:
                    return y;
                case 2:
                    return -x;
                case 3:
                    return -y;
                default:
                    return x;
            }
        }

        public static int RotateY(int x, int y, int orientation)
        {
            switch (orientation)
            {
                case 1:
                    return -x;
                case 2:
                    return -y;
                case 3:
                    return x;
                default:
                    return y;
            }
        }
    }
}
