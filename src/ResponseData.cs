using GameSparks.Core;

/// <summary>
/// What GSManager hands its events: the payload, or the backend's errors with hasErrors set.
/// </summary>
[System.Serializable]
public class ResponseData
{
    public object data;
    public GSData dataStringJson;
    public GSData errors;
    public bool hasErrors;
}
