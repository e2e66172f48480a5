/// <summary>
/// Parameterless callback raised when the audio volumes have changed.
/// </summary>
public delegate void OnAudioVolumesChangedEventHandler();
