/// <summary>
/// One of the 100 board fields; owner "0" is nobody.
/// </summary>
[System.Serializable]
public class BoardField
{
    public int id;
    public string color;
    public int number;
    public string owner;
    public bool locked;
    public bool combi;
}
