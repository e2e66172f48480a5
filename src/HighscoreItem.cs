/*
 * One row of the highscore list: Bind stores a HighscoreData, RefreshContent fills score,
 * difficulty, result image, floor, ship background and hero portraits from it, and Unbind resets
 * the latest-score glow and drops the data.
 */
using Cyrotor;
using UnityEngine;

public class HighscoreItem : MonoBehaviour
{
    [SerializeField]
    private AgePrimitiveLabel scoreLabel;

    [SerializeField]
    private AgePrimitiveLabel difficultyLabel;

    [SerializeField]
    private AgePrimitiveImage resultImage;

    [SerializeField]
    private AgePrimitiveImage shipBackground;

    [SerializeField]
    private Texture2D winningGameImage;

    [SerializeField]
    private Texture2D lostGameImage;

    [SerializeField]
    private AgePrimitiveLabel floorLabel;

    [SerializeField]
    private AgeTransform heroTable;

    [SerializeField]
    private Transform heroPortraitPfb;

    [SerializeField]
    private Color winGameTextColor;

    [SerializeField]
    private AgeModifier latestHSGlow;

    private HighscoreData data;

    /// <summary>
    /// RefreshContent reads the data stored here, so Bind comes first.
    /// </summary>
    public void Bind(HighscoreData data)
    {
        this.data = data;
    }

    public void Unbind()
    {
        this.latestHSGlow.Reset();
        this.data = null;
    }

    public void RefreshContent()
    {
        // The custom format puts a space before the last three digits: 12345 becomes "12 345".
        this.scoreLabel.Text = this.data.Score.ToString("### ###");
        ((AgePrimitive)this.scoreLabel).TintColor = ((!this.data.Victory) ? Color.white : this.winGameTextColor);
        // The difficulty value is placed inside a localization key between %Difficulty and Title.
        this.difficultyLabel.Text = "%Difficulty" + this.data.Difficulty.ToString() + "Title";
        this.resultImage.Image = ((!this.data.Victory) ? this.lostGameImage : this.winningGameImage);
        this.floorLabel.Text = this.data.Floor.ToString();
        // The floor reached is shown only for lost games.
        this.floorLabel.AgeTransform.Visible = !this.data.Victory;
        this.shipBackground.Image = AgeManager.Instance.FindDynamicTexture("GUI/DynamicBitmaps/LeaderBoard/" + this.data.ShipName, false);
        // The glow plays only for the entry whose nonzero Time equals the panel's latest highscore
        // time.
        if (this.data.Time != 0.0 && this.data.Time == SingletonManager.Get<HighscoresPanel>(true).LatestHighscoreTime)
        {
            this.latestHSGlow.StartAnimation();
        }
        // One portrait row per hero name used in the run.
        this.heroTable.ReserveChildren(this.data.HeroesUsed.Length, this.heroPortraitPfb, "Item");
        this.heroTable.RefreshChildrenArray<StaticString>(this.data.HeroesUsed, new AgeTransform.RefreshTableItem<StaticString>(this.RefreshHeroPortraits), true, false);
        this.heroTable.ArrangeChildren();
    }

    private void RefreshHeroPortraits(AgeTransform tableItem, StaticString heroName, int index)
    {
        HeroHighScorePortraitPanel component = tableItem.GetComponent<HeroHighScorePortraitPanel>();
        component.Bind(heroName);
        component.RefreshContent();
    }
}
