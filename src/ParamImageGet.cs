using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A picture request: whose picture, and the row's image and mask to put it on. It travels as
/// JSON through DBData.DataRequest; the engine references go as instance ids and come back as the
/// same objects.
/// </summary>
[System.Serializable]
public class ParamImageGet
{
    public string playerId;
    public RawImage imgHolder;
    public GameObject imgMask;
    public bool gamePic;
    public string urlId;
}
