using System.Collections.Generic;
using HelperLib;

namespace ForwardCalculationLib
{
    public class ResistivityModel
    {
        /// <summary>
        /// X: resistivity of the layer in ohm-m, Y: depth of its bottom in m (0 for the bottom half-space).
        /// </summary>
        public List<Point> Layers { get; } = new List<Point>();

        /// <summary>
        /// Layers are kept in call order. The half-space, with Y of 0, goes last.
        /// </summary>
        public void AddLayer(Point layer)
        {
            Layers.Add(layer);
        }
    }
}
