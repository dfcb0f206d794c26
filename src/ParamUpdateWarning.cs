/// <summary>
/// The updateGameWarning parameters.
/// </summary>
[System.Serializable]
public class ParamUpdateWarning
{
    public string challengeId;
    public int warning;
}
