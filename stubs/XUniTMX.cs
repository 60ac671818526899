// Stand-in for X-UniTMX, the Tiled map reader: a small reader of Tiled map files (orthogonal, CSV-encoded
// tile layers, one object group) with only the members that the game calls. A tile is one world unit;
// TiledPositionToWorldPoint gives a tile's top-left corner, and map rows run down the screen.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;

namespace X_UniTMX
{
    // A cell's tile; an empty cell has none.
    public class Tile { }

    public class TileGrid
    {
        readonly Tile[,] tiles;
        internal TileGrid (int width, int height) { tiles = new Tile[width, height]; }
        public Tile this[int x, int y] { get => tiles[x, y]; internal set => tiles[x, y] = value; }
    }

    public class TileLayer
    {
        public TileGrid Tiles { get; internal set; }
    }

    // An object of the object group, on the tile under its top-left corner.
    public class MapObject
    {
        public string Type;
        public int X, Y;
        public Dictionary<string, string> Properties;
    }

    public class Map
    {
        public int Width, Height;
        public List<MapObject> Objects;
        readonly Dictionary<string, TileLayer> layers = new Dictionary<string, TileLayer>();

        public Map (string path)
        {
            XElement map = XDocument.Load(path).Root;
            Width = (int)map.Attribute("width");
            Height = (int)map.Attribute("height");
            foreach (XElement layer in map.Elements("layer")) {
                string[] gids = layer.Element("data").Value.Split(',');
                TileGrid grid = new TileGrid(Width, Height);
                for (int i = 0; i < gids.Length; i++)
                    if (int.Parse(gids[i]) != 0) grid[i % Width, i / Width] = new Tile();
                layers[(string)layer.Attribute("name")] = new TileLayer { Tiles = grid };
            }
            Objects = map.Elements("objectgroup").Elements("object").Select(o => new MapObject {
                Type = (string)o.Attribute("type"),
                X = (int)((float)o.Attribute("x") / (int)map.Attribute("tilewidth")),
                Y = (int)((float)o.Attribute("y") / (int)map.Attribute("tileheight")),
                Properties = o.Descendants("property").ToDictionary(p => (string)p.Attribute("name"), p => (string)p.Attribute("value"))
            }).ToList();
        }

        public TileLayer GetTileLayer (string name) => layers[name];
        public Vector2 TiledPositionToWorldPoint (float x, float y) => new Vector2(x, -y);
        public Vector2 WorldPointToTileIndex (Vector2 point) => new Vector2((float)Math.Floor(point.x), (float)Math.Floor(-point.y));
    }
}
