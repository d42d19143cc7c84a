namespace Kart
{
    /// <summary>
    /// Takes a colour id of a TrailColorCollection.
    /// </summary>
    public interface ITrailColorReceiver
    {
        void ApplyColorFromCollection(string _idColor);
    }
}
