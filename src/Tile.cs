/// <summary>
/// A hand or bag tile. number is a string, since jokers and thieves carry "J" and "T".
/// </summary>
[System.Serializable]
public class Tile
{
    public int id;
    public string color;
    public string number;
}
