// Stand-in for the grid-sensor package (MBaske.Sensors.Grid): not served by any registry here. Only
// the members that src/ calls: a buffer of channels, each width × height floats.
namespace MBaske.Sensors.Grid
{
    public class GridBuffer
    {
        readonly float[][] channels;
        readonly int width;

        public GridBuffer(int numChannels, int width, int height)
        {
            this.width = width;
            channels = new float[numChannels][];
            for (int i = 0; i < numChannels; i++)
                channels[i] = new float[width * height];
        }

        public void Clear()
        {
            foreach (var channel in channels)
                System.Array.Clear(channel, 0, channel.Length);
        }

        public void Write(int channel, int x, int y, float value) => channels[channel][y * width + x] = value;

        /// <summary>A copy of the channel in row order: index y × width + x.</summary>
        public float[] Read(int channel) => (float[])channels[channel].Clone();
    }

    public class ColorGridBuffer : GridBuffer
    {
        public ColorGridBuffer(int numChannels, int width, int height) : base(numChannels, width, height) { }
    }
}
