/// <summary>
/// Screen shape that GameData.Awake reads off the camera's aspect.
/// </summary>
public enum DeviceType
{
    Iphone6, Ipad, IphoneX
}
