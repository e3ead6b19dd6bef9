/// <summary>
/// Width and height of one board cell in world units.
/// </summary>
[System.Serializable]
public struct BlockSize
{
    public float width;
    public float height;
}
