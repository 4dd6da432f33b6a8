/// <summary>Индекс в SoundsSO.sounds.</summary>
public enum SoundType { MUSIC, PUNCH, FOOTSTEP, SWING }
