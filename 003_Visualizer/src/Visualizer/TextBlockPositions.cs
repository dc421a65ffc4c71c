/*
 * Serializable set of optional X and Y coordinates for a bar code and a text block.
 */
using System;

namespace Visualizer
{
    [Serializable]
    public class TextBlockPositions
    {
        public double? barCodeX;
        public double? barCodeY;
        public double? textBlockX;
        public double? textBlockY;
    }
}
