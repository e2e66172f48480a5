/*
 * An optional dungeon-level window. A negative LevelMin or LevelMax, such as the default -1,
 * leaves that side unbounded.
 */
using System.Xml.Serialization;

public class LevelRangeConfig
{
    [XmlAttribute("LevelMin")]
    public int LevelMin { get; private set; }

    [XmlAttribute("LevelMax")]
    public int LevelMax { get; private set; }

    public LevelRangeConfig()
    {
        this.LevelMin = -1;
        this.LevelMax = -1;
    }

    /// <summary>
    /// For example, with LevelMin 3 and LevelMax -1, level 2 fails and level 10 passes.
    /// </summary>
    public virtual bool IsMatching(int dungeonLevel)
    {
        if (this.LevelMin >= 0 && this.LevelMin > dungeonLevel)
            return false;

        if (this.LevelMax >= 0 && dungeonLevel > this.LevelMax)
            return false;

        return true;
    }

    /// <summary>
    /// Clamps the range to from &gt;= 0 and to &gt;= from, and equal ends fall back to the
    /// single-level test. For example, with Min 5 and Max 8, the range 2..6 passes the final test
    /// and 9..12 fails because 9 &gt; 8.
    /// </summary>
    public virtual bool IsMatching(int dungeonLevelFrom, int dungeonLevelTo)
    {
        if (dungeonLevelFrom < 0)
            dungeonLevelFrom = 0;

        if (dungeonLevelTo < dungeonLevelFrom)
            dungeonLevelTo = dungeonLevelFrom;

        if (dungeonLevelFrom == dungeonLevelTo)
            return this.IsMatching(dungeonLevelFrom);

        if ((this.LevelMin < 0 || this.LevelMin < dungeonLevelFrom) && (this.LevelMax < 0 || dungeonLevelFrom < this.LevelMax))
            return true;

        if ((this.LevelMin >= 0 && this.LevelMin > dungeonLevelTo) || (this.LevelMax >= 0 && dungeonLevelFrom > this.LevelMax))
            return false;

        return true;
    }
}
