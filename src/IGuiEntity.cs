/*
 * Marks an object that exposes its GuiElement through Gui.
 */
using Cyrotor.Unity.Gui;

public interface IGuiEntity
{	
    GuiElement Gui { get; }
}
