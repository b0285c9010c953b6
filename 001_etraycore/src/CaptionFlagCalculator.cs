/*
 * Finds free positions for caption flags inside an area of the given size and keeps every placed
 * flag and every blocked area in one list, so each later placement avoids all earlier ones.
 * nextCaptionFlag picks rows by the vertical orientation bits and tests each with possible, which
 * applies the rectangle overlap test against the list. reset drops flags of a layer and below, and
 * addAreaForNothingDraw blocks an area without placing a flag.
 */
using System.Collections.Generic;
using System.Drawing;

namespace etray_core
{
    public class CaptionFlagCalculator
    {
        protected Size size;
        protected List<FlagPosition> flags = new List<FlagPosition>();

        public CaptionFlagCalculator(Size size)
        {
            this.size = size;
        }

        /// <summary>
        /// Bit flags combined into the int orientation argument; nextCaptionFlag reads only the Y
        /// bits, Y_AUTOMATIC taking precedence over Y_NEAR, then Y_FAR.
        /// </summary>
        public enum Orientation
        {
            X_NEAR   = (0x01 << 0),
            X_CENTER = (0x01 << 1),
            X_FAR    = (0x01 << 2),
            X_AUTOMATIC = (0x01 << 3),
            Y_NEAR   = (0x01 << 4),
            Y_CENTER = (0x01 << 5),
            Y_FAR    = (0x01 << 6),
            Y_AUTOMATIC = (0x01 << 7),
            AUTOMATIC = X_AUTOMATIC | Y_AUTOMATIC
        }

        public virtual void nextCaptionFlag(int layer, int x, int width, int height, out int drawStartX, out int drawStartY, ElementTyp typ, int orientation)
        {
            // Rows are height + 3 px apart; height must not be 0. With an area height of 100 and
            // flags 20 high, nr_of_rows is 5.
            int nr_of_rows = size.Height / height;

            int myY = -1;
            FlagPosition fp = new FlagPosition();

            #region Y_AUTOMATIC
            if (((int)Orientation.Y_AUTOMATIC & orientation) == (int)Orientation.Y_AUTOMATIC)
            {
                for (int oben__unten_oben__unten__etc = 0; oben__unten_oben__unten__etc < nr_of_rows; oben__unten_oben__unten__etc++)
                {
                    // Alternates between top and bottom and works inward: with 5 rows the first
                    // three passes try rows 0 and 4, then 3 and 1, then 2 twice.
                    int row = oben__unten_oben__unten__etc % 2 == 0 ? oben__unten_oben__unten__etc : nr_of_rows - 1 - oben__unten_oben__unten__etc;
                    int myPosY = row * height + row * 3;
                    if (possible(x, myPosY, width, height))
                    {
                        // In this branch the row's y position and the row index are recorded.
                        fp.y = myPosY;
                        myY = row;
                        break;
                    }

                    row = oben__unten_oben__unten__etc % 2 == 0 ? nr_of_rows - 1 - oben__unten_oben__unten__etc : oben__unten_oben__unten__etc;
                    myPosY = row * height + row * 3;
                    if (possible(x, myPosY, width, height))
                    {
                        fp.y = myPosY;
                        myY = row;
                        break;
                    }
                }
            }
            #endregion Y_AUTOMATIC
            else
            #region Y_NEAR
            if (((int)Orientation.Y_NEAR & orientation) == (int)Orientation.Y_NEAR)
            {
                for (int row = 0; row < nr_of_rows; row++)
                {
                    int myPosY = row * height + row * 3;
                    if (possible(x, myPosY, width, height))
                    {
                        fp.y = myPosY;
                        myY = row;
                        break;
                    }
                }
            }
            #endregion Y_NEAR
            else
            #region Y_FAR
            if (((int)Orientation.Y_FAR & orientation) == (int)Orientation.Y_FAR)
            {
                for (int row = 0; row < nr_of_rows; row++)
                {
                    // Y_FAR counts rows up from the bottom: row 0 puts the flag's bottom on the
                    // area's bottom edge.
                    int myPosY = size.Height - height - row * height - row * 3;
                    if (possible(x, myPosY, width, height))
                    {
                        fp.y = myPosY;
                        myY = row;
                        break;
                    }
                }
            }
            #endregion Y_FAR
            
            // If no tried row is free, or no Y bit is set, fp.y keeps the struct default 0 and the
            // flag is still recorded there.
            if (myY == -1)
            {
                myY = nr_of_rows / 2;
            }

            fp.x = x;
            fp.width = width;
            fp.height = height;
            fp.layer = layer;
            flags.Add(fp);

            drawStartX = fp.x;
            drawStartY = fp.y;
        }
        /// <summary>
        /// A placed flag or blocked area; being a struct, the list stores copies.
        /// </summary>
        protected struct FlagPosition
        {
            public int layer;
            public int x;
            public int y;
            public int width;
            public int height;
        }

        /// <summary>
        /// determines, if at x position at y exsits elements with this size in
        /// flags member
        /// </summary>
        /// <param name="x">x position</param>
        /// <param name="y">y position</param>
        /// <param name="width">width of element at x,y</param>
        /// <param name="height">height of element at x,y</param>
        protected bool possible(int x, int y, int width, int height)
        {
            // The candidate is widened by 5 px on the right, so a recorded rectangle must start at
            // least 5 px after the candidate's end; heights get no padding.
            width += 5;
            foreach (FlagPosition fp in flags)
            {
                if (overlap(x, y, width, height, fp))
                {
                    return false;
                }
            }
            return true;
        }
        
        /// <summary>
        /// determines if one of the elements of flag
        /// cross the element at x,y
        /// </summary>
        /// <param name="x">x position</param>
        /// <param name="y">y position</param>
        /// <param name="width">width of element at x,y</param>
        /// <param name="height">height of element at x,y</param>
        private bool overlap(int x, int y, int width, int height, FlagPosition fp)
        {

            // x,y oben links
            // xx,yy unten rechts
            bool overlapX = overlap(x, width, fp.x, fp.width);
            // Two rectangles overlap only when both their x ranges and their y ranges overlap.
            bool overlapY = overlap(y, height, fp.y, fp.height);

            if (overlapX)
            {
                return overlapY;
            }
            return overlapX;
        }

        private bool overlap(int start1, int width1, int start2, int width2)
        {
            int start = start1 < start2 ? start1 : start2;
            int end = start1 + width1 < start2 + width2 ? start2 + width2 : start1 + width1;
            // The combined span minus both lengths is negative only when the ranges share a point:
            // ranges 0+10 and 8+5 span 13, and 13 - 15 = -2 is an overlap; 0+10 and 10+5 give 0,
            // so touching ranges do not overlap.
            int overlapping = end - start - width1 - width2;
            return overlapping < 0;
        }

        public void reset(int layer)
        {
            if (flags == null)
            {
                return;
            }
            List<FlagPosition> newFlags = new List<FlagPosition>();
            foreach (FlagPosition fp in flags)
            {
                // Only flags on a higher layer than the given one survive; reset(0) keeps layers 1
                // and up.
                if (fp.layer > layer)
                {
                    newFlags.Add(fp);
                }
            }
            flags = newFlags;
        }

        /// <summary>
        /// Blocks an area on a layer so later placements avoid it, without returning a position.
        /// </summary>
        public void addAreaForNothingDraw(int x, int y, int width, int height, int layer)
        {
            FlagPosition fp = new FlagPosition();
            fp.x = x;
            fp.y = y;
            fp.width = width;
            fp.height = height;
            fp.layer = layer;
            flags.Add(fp);
        }
    }
}
