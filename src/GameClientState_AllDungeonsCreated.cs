/*
 * State that, on Begin, starts the Dungeon singleton's pre-fill routine as a coroutine, steps it
 * once per Run, and posts a change to GameClientState_DungeonPreFilled once it has finished. Run
 * relies on Begin having set the coroutine, and End clears it.
 */
using System.Collections;
using Cyrotor;


public class GameClientState_AllDungeonsCreated : GameClientState
{
    private Coroutine coroutine;

    public GameClientState_AllDungeonsCreated(GameClient gameClient)
        : base(gameClient)
    {
    }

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
            this.GameClient.PostStateChange(typeof(GameClientState_DungeonPreFilled));
        }
    }

    private IEnumerator RunAsync()
    {
        Dungeon dungeon = SingletonManager.Get<Dungeon>();
        yield return dungeon.PreFillDungeonAsync();
    }

    public override void End(bool abort)
    {
        this.coroutine = null;
        base.End(abort);
    }
}
