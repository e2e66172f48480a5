using UnityEngine;

public class XBoxOneAudio : MonoBehaviour
{
    [SerializeField]
    private XBoxOneAudioClip[] clips;

    private AudioSource source;
    private XBoxOneAudioClipType currentClipType;

    private void Awake()
    {
        source = GetComponent<AudioSource>();
    }

    public void Play(XBoxOneAudioClipType clipType)
    {
        if (clipType == currentClipType)
            return;

        source.Stop();

        AudioClip randomClip = null;

        for (int i = 0; i < clips.Length; ++i)
        {
            if (clips[i].Type == clipType && clips[i].Clips.Length > 0)
            {
                randomClip = clips[i].Clips.GetRandom();
                break;
            }
        }

        if (randomClip != null)
        {
            source.clip = randomClip;
            source.Play();
            currentClipType = clipType;
        }
    }
}
