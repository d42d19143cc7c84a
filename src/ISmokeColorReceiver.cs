/// <summary>
/// Takes a colour id of a SmokeColorCollection.
/// </summary>
public interface ISmokeColorReceiver
{
    void ApplyColorFromCollection(string _colorId);
}
