/*
 * Places caption flags for the text view in rows stacked away from its horizontal middle line:
 * fault, cable end and zero point captions go below it, all others above, each taking the first
 * row that the inherited possible check finds free.
 */
using System.Drawing;

namespace etray_core
{
    public class CaptionFalgCalculatorTextView : CaptionFlagCalculator
    {
        public CaptionFalgCalculatorTextView(Size size)
            : base(size)
        {
        }

        public override void nextCaptionFlag(int layer, int x, int width, int height, out int drawStartX, out int drawStartY, ElementTyp typ, int orientation)
        {
            // Shifts the flag left so its right edge stays 5 px inside the view.
            if (x + width > size.Width - 5)
            {
                x = size.Width - 5 - width ;
            }

            int nr_of_rows = 0;

            while (true)
            {
                int y2 = size.Height / 2;
                
                if (typ == ElementTyp.FAULT || 
                    typ == ElementTyp.CABLEEND ||
                    typ == ElementTyp.ZEROPOINT)
                {
                    // Rows are height + 3 apart; in a view 200 high with flags 20 high, row 0
                    // starts at 125 and row 1 at 148.
                    int myPosY = y2 + 25 + nr_of_rows * height + nr_of_rows * 3;
                    if (possible(x, myPosY, width, height))
                    {
                        drawStartX = x;
                        drawStartY = myPosY;
                        break;
                    }
                }
                else
                {
                    int myPosY = y2 - height - 25 - nr_of_rows * height - nr_of_rows * 3;
                    if (possible(x, myPosY, width, height))
                    {
                        drawStartX = x;
                        drawStartY = myPosY;
                        break;
                    }
                }

                nr_of_rows++;
            }

            FlagPosition fp = new FlagPosition();
            fp.x = drawStartX;
            fp.width = width;
            fp.y = drawStartY;
            fp.height = height;
            // The layer and orientation arguments are not used here: the flag is recorded with
            // layer 0, so reset(0) already removes it.
            fp.layer = 0;
            flags.Add(fp);
        }

    }
}
