// Stand-in for the game engine's 2D rendering, physics and animation components (UnityEngine):
// only the state the scripts read and write; nothing is drawn or simulated.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Texture2D : Object
    {
        public int width, height;
        public Texture2D(int width, int height) { this.width = width; this.height = height; }

        /// <summary>Takes the image's size from its PNG header; false for anything else.</summary>
        public bool LoadImage(byte[] data)
        {
            // Unity's LoadImage also accepts JPG data and loads the pixels; here no pixels are
            // kept.
            if (data == null || data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') return false;
            width = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
            height = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
            return true;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        /// <summary>
        /// The pivot is dropped here; Unity keeps it on the sprite.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) =>
            new Sprite { texture = texture, rect = rect, name = texture.name };
    }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
        public int sortingOrder;
        public Color color = Color.white;

        /// <summary>The sprite's rectangle at 100 pixels a unit, centred on the object.</summary>
        public Bounds bounds
        {
            get
            {
                // Centred whatever the sprite's pivot, unlike Unity, which places the bounds by
                // the pivot.
                var half = sprite ? new Vector3(sprite.rect.width, sprite.rect.height) * 0.005f : Vector3.zero;
                return new Bounds { min = transform.position - half, max = transform.position + half };
            }
        }
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger;
    }

    public class Rigidbody2D : Component
    {
        public Vector2 position { get => transform.position; set => transform.position = new Vector3(value.x, value.y, transform.position.z); }
        /// <summary>
        /// Moves at once here; Unity applies MovePosition during the next physics step.
        /// </summary>
        public void MovePosition(Vector2 position) => this.position = position;
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> parameters = new();
        public void SetFloat(string name, float value) => parameters[name] = value;
        public void SetBool(string name, bool value) => parameters[name] = value;
        public float GetFloat(string name) => parameters.TryGetValue(name, out var v) ? (float)v : 0f;
        public bool GetBool(string name) => parameters.TryGetValue(name, out var v) && (bool)v;
    }

    public struct LayerMask
    {
        internal static readonly Dictionary<string, int> names = new();
        public int value;
        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };

        /// <summary>Each new layer name gets the next free index from 8.</summary>
        public static int NameToLayer(string name)
        {
            // An unknown name gets a new layer here, where Unity returns -1.
            if (!names.TryGetValue(name, out var layer)) names[name] = layer = 8 + names.Count;
            return layer;
        }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (var n in layerNames) mask |= 1 << NameToLayer(n);
            return mask;
        }
    }
}

namespace UnityEngine.Tilemaps
{
    public class TileBase : ScriptableObject { }

    public class Tile : TileBase
    {
        public Sprite sprite;
    }

    public class Tilemap : Behaviour
    {
        readonly Dictionary<Vector3Int, TileBase> cells = new();
        public Vector3 cellSize = new Vector3(1, 1, 0);
        public void SetTile(Vector3Int position, TileBase tile) { if (tile) cells[position] = tile; else cells.Remove(position); }
        public TileBase GetTile(Vector3Int position) => cells.TryGetValue(position, out var t) ? t : null;
        public void ClearAllTiles() => cells.Clear();
        public Vector3Int WorldToCell(Vector3 p) => new Vector3Int(Mathf.FloorToInt(p.x / cellSize.x), Mathf.FloorToInt(p.y / cellSize.y), 0);
    }
}
