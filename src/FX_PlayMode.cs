/// <summary>
/// How FX_Manager.PlayFX plays an entry. Final plays a visual effect one-shot, released after the
/// entry's fallBackLifeTime.
/// </summary>
public enum FX_PlayMode
{
    Play,
    Final
}
