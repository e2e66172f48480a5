public class ClickUpInfo
{
    public ClickUpInfo(ClickDownInfo clickDownInfo, bool dragged)
    {
        this.ClickDownInfo = clickDownInfo;
        this.Dragged = dragged;
    }

    public ClickDownInfo ClickDownInfo { get; private set; }
    public bool Dragged { get; private set; }
}
