/*
 * Hover target that swaps the GUI cursor texture on cursor enter and restores the default on exit,
 * but only while IsActive allows it. Subclasses override IsActive to tie a target to a game mode,
 * and GetHoverCursorTexture to pick a texture. The GUI service is fetched once in Awake and used
 * by both handlers.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class CursorTarget : Cyrotor.Unity.View.CursorTarget
{
    /// <summary>
    /// Texture set in the inspector; when null, enter leaves the cursor unchanged and exit does not
    /// reset it.
    /// </summary>
    [SerializeField]
    protected Texture2D hoverCursorTexture;

    protected IGuiService guiManager;
	
    protected override void Awake()
    {
        base.Awake();
        
        this.guiManager = Services.GetService<IGuiService>();
    }

    protected virtual bool IsActive()
    {
        return true;
    }

    protected virtual Texture2D GetHoverCursorTexture()
    {
        return this.hoverCursorTexture;
    }

    protected override void OnCursorEnter()
    {
    	// When inactive, the base enter handling is skipped as well as the texture change.
    	if (!IsActive())
    	{
    		return;
    	}
    	
        base.OnCursorEnter();
				
		Texture2D hoverTexture = this.GetHoverCursorTexture();
        if (hoverTexture != null)
        {
            this.guiManager.ChangeCursor(hoverTexture, CursorMode.Auto);
        }
    }

    protected override void OnCursorExit()
    {
    	if (!IsActive())
    	{
    		return;
    	}
    	
        base.OnCursorExit();
				
        // The default cursor is restored only if a hover texture exists, mirroring enter, so a
        // target without a texture leaves the current cursor as it is.
        if (this.GetHoverCursorTexture() != null)
        {
            this.guiManager.ChangeCursorToDefault();
        }
	}
}
