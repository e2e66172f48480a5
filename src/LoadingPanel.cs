/*
 * Loading screen: Show stretches the level image to the panel and loads a texture chosen by the
 * current tileset, and hides the progress and waiting labels until their setters are called.
 */
using UnityEngine;

public class LoadingPanel : GuiPanel
{
	[SerializeField]
	private AgePrimitiveLabel progressLabel = null;
	
	[SerializeField]
	private AgePrimitiveLabel waitingForOtherPlayersLabel = null;
	
	[SerializeField]
	private AgePrimitiveImage levelImage = null;

	[SerializeField]
	private string levelImagesPath = null;
	
	public override void Show(params object[] parameters)
	{
		base.Show(parameters);
		
		DynamicTextureLoader dynamicTextureLoader = levelImage.GetComponent<DynamicTextureLoader>();

		this.levelImage.AgeTransform.Width = this.AgeTransform.Width;
		this.levelImage.AgeTransform.Height = this.AgeTransform.Height;
		// The texture path is levelImagesPath followed by the tileset's name.
		dynamicTextureLoader.Load(this.levelImagesPath + GameConfig.GetGameConfig().GetTileset().ToString(), true);
		this.progressLabel.AgeTransform.Visible = false;
		this.waitingForOtherPlayersLabel.AgeTransform.Visible = false;
	}

	public void SetLoadingProgress(float progress)
	{
		// Example: progress 0.456 gives 45.6, rounded to 46, shown as "46%"; 0.125 gives 12.5,
		// rounded away from zero to 13.
		this.progressLabel.Text = Extensions.RoundHalfAwayFromZero(100f * progress) + "%";
		this.progressLabel.AgeTransform.Visible = true;
	}

	public void DisplayWaitingForOtherPlayersLabel()
	{
		this.waitingForOtherPlayersLabel.AgeTransform.Visible = true;
	}
}
