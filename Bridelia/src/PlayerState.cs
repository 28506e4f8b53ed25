using System.Collections.Generic;
using OpenTK;

namespace Bridelia
{
    /// <summary>
    /// What Navigation last steered by, for the debug window.
    /// </summary>
    class PlayerState
    {
        /// <summary>
        /// The steering direction scaled by the car's speed.
        /// </summary>
        public Vector2d Direction { get; set; }

        public Vector2d Position { get; set; }

        /// <summary>
        /// The planned tiles, the next one on top.
        /// </summary>
        public Stack<TilePos> Path { get; set; }
    }
}
