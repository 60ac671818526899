using X_UniTMX;

namespace DormeRen.WitchMaze
{
    public enum Direction { Left, Right, Up, Down }

    // A cell of the map and the layer's tile on it, null for an empty cell.
    public class TilePos {
        public int x, y;
        public Tile tile;
    }

    public static class MapExtensions {
        /// <summary>
        /// The next cell from (x, y) that way, with the layer's tile on it; null past the map's edge. Up is
        /// y + 1, as rows count in the map file.
        /// </summary>
        public static TilePos GetNeighborCellPos (this Map map, TileLayer layer, int x, int y, Direction direction) {
            if (direction == Direction.Left) x--;
            else if (direction == Direction.Right) x++;
            else if (direction == Direction.Up) y++;
            else y--;

            if (x < 0 || y < 0 || x >= map.Width || y >= map.Height) return null;
            return new TilePos { x = x, y = y, tile = layer.Tiles[x, y] };
        }
    }
}
