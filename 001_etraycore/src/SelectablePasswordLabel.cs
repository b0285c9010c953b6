/*
 * Lets the user enter a fixed-length code one character at a time. nextValue and prevValue cycle
 * through digits and uppercase letters, and acceptValue confirms each character. startInput clears
 * the previous entry and restarts at the first position. A two-second timer controls whether the
 * current candidate character is visible; when it runs out, that position shows as an asterisk.
 * After the last position is accepted, inputFinished is raised and the entered characters can be
 * read through InputPin.
 */
using System;
using System.Windows.Forms;

namespace etray_core
{
    internal class SelectablePasswordLabel : SelectableTextLabel
    {
        private Timer timer;
        public event EventHandler<EventArgs> inputFinished;

        private RingBuffer<char> rb = new RingBuffer<char>(new char[]{
            '0', '1', '2', '3', '4', '5', '6', '7', '8', '9',
            'A', 'B', 'C', 'D', 'E', 'F', 'G', 'H', 'I', 'J', 'K', 'L', 'M', 'N', 'O', 'P', 'Q', 'R', 'S', 'T', 'U', 'V',
            'W', 'X', 'Y', 'Z'});

        private int pos;

        private char[] inputPin;

        public SelectablePasswordLabel() : this(4)
        {
        }

        public SelectablePasswordLabel(int length)
        {
            timer = new Timer();
            timer.Tick += processTick;
            timer.Interval = 2000;
            inputPin = new char[length];
        }

        void processTick(Object sender, EventArgs ea)
        {
            timer.Enabled = false;
            update();
        }

        public void startInput()
        {
            inputPin = new char[inputPin.Length];
            timer.Enabled = true;
            pos = 0;
            update();
        }

        public void nextValue()
        {

            // Disabling and then re-enabling restarts the two-second countdown, so the candidate
            // stays visible while the user keeps cycling.
            timer.Enabled = false;
            rb.next();
            timer.Enabled = true;
            update();
        }

        public void prevValue()
        {
            timer.Enabled = false;
            rb.prev();
            timer.Enabled = true;
            update();
        }

        public void acceptValue()
        {
            timer.Enabled = false;
            inputPin[pos] = rb.Current;
            // With the default length of 4, accepting at pos 3 fills the last slot and raises
            // inputFinished instead of advancing.
            if (pos + 1 < inputPin.Length)
            {
                timer.Enabled = true;
                pos++;
                update();
            }
            else{
                inputFinishedEvent();
            }
        }

        private void update()
        {
            string chrs = "";
            for (int i=0; i<pos; i++)
            {
                chrs += "*";
            }
            chrs += timer.Enabled ? rb.Current : '*';
            Text = chrs;
            Invalidate();
        }

        public void inputFinishedEvent()
        {
            if (inputFinished != null)
            {
                EventArgs eventArgs = new EventArgs();
                inputFinished(this, eventArgs);
            }
        }

        public char[] InputPin { get { return inputPin; } }
    }
}
