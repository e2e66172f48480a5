/*
 * Shows one album picture as locked or unlocked by tinting its sprites. On the first unlocked
 * display it records its name in the profile's seen list, then fades the sprites from the locked
 * tint to white while the text fades in, driven frame by frame in Update.
 */
using UnityEngine;

public class PictureAchievementUnlock : MonoBehaviour
{
    [SerializeField]
    private AchievementName unlockingAchievement;

    [SerializeField]
    private bool ignoreForCollectorAchivement;

    [SerializeField]
    private float fadeSpeed = 0.6f;

    private SpriteRenderer[] pictures;
    private TextMesh[] texts;

    [SerializeField]
    private Color lockedColor = new Color(0f, 0f, 0f, 0.4f);

    /// <summary>
    /// Negative means no fade is running; Update animates only while this is zero or more.
    /// </summary>
    private float currentFade = -1f;

    public AchievementName UnlockingAchievement
    {
        get { return unlockingAchievement; }
    }

    public bool IgnoreForCollectorAchivement
    {
        get { return ignoreForCollectorAchivement; }
    }

    void Awake()
    {
        pictures = GetComponentsInChildren<SpriteRenderer>();
        texts = GetComponentsInChildren<TextMesh>();
    }

    public bool Show(bool show)
    {
        bool isNew = false;

        // Show unlocked state
        foreach (SpriteRenderer each in pictures)
        {
            each.color = show ? Color.white : lockedColor;
        }

        // Show animation
        if (show == true && !UserProfile.Data.SeenAlbumPictures.Contains(name))
        {
            UserProfile.Data.SeenAlbumPictures.Add(name);
            currentFade = 0f;
            isNew = true;

            // Start the new picture at the locked tint so the fade begins there.
            foreach (SpriteRenderer each in pictures)
            {
                each.color = lockedColor;
            }
        }

        // Hide text 
        foreach (TextMesh each in texts)
        {
            each.color = new Color(each.color.r, each.color.g, each.color.b, isNew || !show ? 0f : 1f);
        }

        return isNew;
    }

    void Update()
    {
        if (currentFade >= 0f)
        {
            // With fadeSpeed 0.6, the fade passes 1 after about 1.7 seconds of real time.
            currentFade += DungeonsApplication.GetRealtimeDelta() * fadeSpeed;
            foreach (SpriteRenderer each in pictures)
            {
                each.color = Color.Lerp(lockedColor, Color.white, currentFade);
            }

            foreach (TextMesh each in texts)
            {
                each.color = new Color(each.color.r, each.color.g, each.color.b, Mathf.Lerp(0f, 1f, currentFade));
            }

            // Color.Lerp clamps its factor, so the last frame has already set full white before
            // the fade stops.
            if (currentFade > 1f)
            {
                currentFade = -1f;
            }
        }
    }

    // Whatever, this way is safer.
    void OnDisable()
    {
        currentFade = -1f;        
    } 
}
