using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.View;

public class RuntimeState_OutGame : RuntimeState
{
	private bool outGameViewPosted;

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);

		this.outGameViewPosted = false;
		this.PostOutGameView();
	}

	public override void Run()
	{
		base.Run();

		// The view service may bind after the runtime has started.
		if (!this.outGameViewPosted)
		{
			this.PostOutGameView();
		}
	}

	private void PostOutGameView()
	{
		IViewService viewService = Services.GetService<IViewService>();
		if (viewService != null)
		{
			Diagnostics.Log("Display out-game view");
			viewService.PostViewChange(typeof(OutGameView));
			this.outGameViewPosted = true;
		}
	}
}
