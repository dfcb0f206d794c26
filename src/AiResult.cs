namespace Numfeud.Ai
{
    /// <summary>
    /// The move engine's answer: the hand tile's Id, its field as column X and row Y (board index
    /// Y * 10 + X), and the tile itself as "id-color-number".
    /// </summary>
    public class AiResult
    {
        public int Id;
        public int X;
        public int Y;
        public string NumberString = string.Empty;
    }
}
