using UnityEngine;

public class ObjPoolData : ScriptableObject
{
    public ObjectToPool[] objectsToPool;

    [System.Serializable]
    public class ObjectToPool
    {
        public GameObject obj;
        /// <summary>
        /// TilePlacement.Init adds this to a prop's random spawn position.
        /// </summary>
        public Vector2 offset;
    }
}
