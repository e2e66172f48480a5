/*
 * State that runs the Dungeon singleton's fill routine as a coroutine begun in Begin and advanced
 * one step per Run, then posts GameClientState_DungeonFilled once it is done. The coroutine exists
 * only between Begin and End, so Run must not be reached outside that span.
 */
using System.Collections;
using Cyrotor;


public class GameClientState_AllDungeonsPreFilled : GameClientState
{
    #region Fields

    private Coroutine coroutine;

    #endregion Fields

    #region Constructors & Destructors

    public GameClientState_AllDungeonsPreFilled(GameClient gameClient)
        : base(gameClient)
    {
    }

    #endregion Constructors & Destructors

    #region Methods

    public override void Begin(params object[] parameters)
    {
        base.Begin(parameters);

        this.coroutine = Coroutine.StartCoroutine(this.RunAsync());
    }

    public override void Run()
    {
        base.Run();

        this.coroutine.Run();

        if (this.coroutine.IsFinished)
        {
            this.GameClient.PostStateChange(typeof(GameClientState_DungeonFilled));
        }
    }

    private IEnumerator RunAsync()
    {
        Dungeon dungeon = SingletonManager.Get<Dungeon>();
        yield return dungeon.FillDungeonAsync();
    }

    public override void End(bool abort)
    {
        this.coroutine = null;
        base.End(abort);
    }

    #endregion Methods
}
