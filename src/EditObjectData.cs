using UnityEngine;

public class EditObjectData
{
    public Sprite sprite;
    public int poolIndex, objectindex;
    public string name, category;
}
