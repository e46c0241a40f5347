/*
 * Tracks frames per second from frame durations given in seconds, with 1/deltaTime as the current
 * rate. Every half second, AverageFramesPerSecond becomes the mean of the rates sampled in that
 * window, and ActualizeCount goes up by one.
 */
using Microsoft.Xna.Framework;

namespace SyreVel
{
    public class FrameCounter
    {
        public int AverageFramesPerSecond { get; private set; }

        public double CurrentFramesPerSecond { get; private set; }

        public void Update(double deltaTime)
        {
            if (deltaTime <= 0.0)
            {
                return;
            }
            this.CurrentFramesPerSecond = 1.0 / deltaTime;
            this._timer += deltaTime;
            this._avgTime += this.CurrentFramesPerSecond;
            this._avgCounter++;
            if (this._timer >= 0.5)
            {
                this.AverageFramesPerSecond = (int)(this._avgTime / (double)this._avgCounter);
                this._avgTime = 0.0;
                this._avgCounter = 0;
                this._timer -= 0.5;
                // A frame longer than a whole window would leave the timer above 0.5, and
                // resetting it prevents updates on consecutive calls.
                if (this._timer > 0.5)
                {
                    this._timer = 0.0;
                }
                this.ActualizeCount++;
            }
        }

        public int ActualizeCount;

        private double _timer;

        private int _avgCounter;

        private double _avgTime;

        private const double _updateDelay = 0.5;
    }
}
