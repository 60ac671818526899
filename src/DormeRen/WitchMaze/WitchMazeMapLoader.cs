using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using X_UniTMX;

namespace DormeRen.WitchMaze
{
    /// <summary>
    /// Loads the maps Resources/Maps/Map1.tmx, Map2.tmx, ... and builds the current map's objects: each
    /// object of the map's object group gets the component of its type and a BoxCollider2D on its cell.
    /// </summary>
    public class WitchMazeMapLoader : MonoBehaviour {
        public WitchMazeGame game; // set by the game before it loads the first map
        public PlayerController player;
        public int CurrentMap = 0; // the map's index; the level is CurrentMap + 1
        public List<Portal> listPortal = new List<Portal> (); // in zone order

        Map map;
        List<GameObject> mapObjects = new List<GameObject> ();
        Dictionary<Tile, Gate> gates = new Dictionary<Tile, Gate> (); // by their tile on layer "Gate"

        static string MapPath (int index) {
            return Path.Combine (AppContext.BaseDirectory, "Resources", "Maps", "Map" + (index + 1) + ".tmx");
        }

        // Reads the current map on first use, so the player can place itself before LoadMap runs.
        public Map GetMap () {
            if (map == null) map = new Map (MapPath (CurrentMap));
            return map;
        }

        public void LoadMap () {
            map = new Map (MapPath (CurrentMap));
            foreach (GameObject obj in mapObjects) Destroy (obj);
            mapObjects.Clear ();
            listPortal.Clear ();
            gates.Clear ();
            if (player == null) player = FindObjectOfType<PlayerController> ();

            foreach (MapObject mapObject in map.Objects) {
                if (mapObject.Type == "Start") {
                    player.cellX = mapObject.X;
                    player.cellY = mapObject.Y;
                    continue;
                }
                GameObject obj = new GameObject (mapObject.Type);
                obj.transform.position = map.TiledPositionToWorldPoint (mapObject.X, mapObject.Y) + new Vector2 (0.5f, 0);
                obj.AddComponent<BoxCollider2D> ();
                mapObjects.Add (obj);

                Component item = obj.AddComponent (Type.GetType ("DormeRen.WitchMaze." + mapObject.Type));
                if (item is Portal portal) {
                    portal.zone = int.Parse (mapObject.Properties["zone"]);
                    portal.cellX = mapObject.X;
                    portal.cellY = mapObject.Y;
                    listPortal.Add (portal);
                } else if (item is Gate gate) {
                    gate.isHorizontal = bool.Parse (mapObject.Properties["isHorizontal"]);
                    gate.isOpenState = bool.Parse (mapObject.Properties["isOpenState"]);
                    gates[map.GetTileLayer ("Gate").Tiles[mapObject.X, mapObject.Y]] = gate;
                } else if (item is GateTrigger trigger) {
                    trigger.cellX = mapObject.X;
                    trigger.cellY = mapObject.Y;
                }
            }
            listPortal.Sort ((a, b) => a.zone.CompareTo (b.zone));

            player.Start ();
            game.UpdateLevelText (CurrentMap + 1);
        }

        // The next map, the first after the last, with the witch started afresh.
        public void NextMap () {
            CurrentMap++;
            if (!File.Exists (MapPath (CurrentMap))) CurrentMap = 0;
            LoadMap ();
            player.Reset ();
        }

        public Gate FindGate (Tile tile) {
            gates.TryGetValue (tile, out Gate gate);
            return gate;
        }
    }
}
