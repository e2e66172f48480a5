// Replacement for the framework's GUI: panels (load, game load, show and hide through their coroutines) and modal panels stacked by the modal manager.
using System.Collections;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using UnityEngine;

namespace Cyrotor.Unity.Gui
{
	public class GuiPanel : MonoBehaviour
	{
		private GuiLifecycle lifecycle;

		private object[] showWhenHidden;

		private bool hideWhenShown;

		private bool hideWhenShownInstant;

		private bool gameLoaded;

		public bool IsLoaded
		{
			get { return this.Lifecycle.IsLoaded; }
		}

		public bool IsVisible
		{
			get { return this.Lifecycle.IsVisible; }
		}

		public bool IsShowing
		{
			get { return this.Lifecycle.IsShowing; }
		}

		public bool IsHiding
		{
			get { return this.Lifecycle.IsHiding; }
		}

		public AgeTransform AgeTransform
		{
			get { return AgeUtils.Require<AgeTransform>(this); }
		}

		public IGuiService GuiService
		{
			get { return Services.GetService<IGuiService>(); }
		}

		private GuiLifecycle Lifecycle
		{
			get { return GuiLifecycle.Of(this, ref this.lifecycle); }
		}

		public virtual void Initialize()
		{
		}

		public virtual void Load()
		{
			this.Lifecycle.Load(this.OnLoad(), this.Loaded);
		}

		public virtual void Unload()
		{
			if (this.IsLoaded)
			{
				IGameService gameService = Services.GetService<IGameService>();
				if (gameService != null)
				{
					gameService.GameChange -= this.GameService_GameChange;
				}
				this.Lifecycle.Unload();
				this.OnUnload();
			}
		}

		public virtual void Show(params object[] parameters)
		{
			if (!this.IsLoaded)
			{
				this.Load();
			}
			this.Lifecycle.Show(this.OnShow(parameters), this.Shown);
		}

		public virtual void Hide(bool instant = false)
		{
			if (!this.IsLoaded && this.gameObject.activeInHierarchy)
			{
				// A panel hidden before it was ever shown loads a frame later, once the scene's panels have started, ready for its first use.
				this.StartCoroutine(this.LoadLater());
			}
			this.Lifecycle.Hide(this.OnHide(instant), this.Hidden);
		}

		private IEnumerator LoadLater()
		{
			yield return null;
			this.Load();
		}

		public void ShowWhenFinishedHiding(params object[] parameters)
		{
			if (this.IsHiding)
			{
				this.showWhenHidden = parameters;
			}
			else
			{
				this.Show(parameters);
			}
		}

		public void HideWhenFinishedShowing(bool instant)
		{
			if (this.IsShowing)
			{
				this.hideWhenShown = true;
				this.hideWhenShownInstant = instant;
			}
			else
			{
				this.Hide(instant);
			}
		}

		public virtual void RefreshContent()
		{
		}

		protected virtual void Awake()
		{
			// The scene's panels start hidden; a panel copied from a prefab keeps the prefab's visibility, as in Unity.
			this.AgeTransform.Visible = this.AgeTransform.Visible && this.name.EndsWith("(Clone)");
		}

		protected virtual IEnumerator Start()
		{
			yield break;
		}

		protected virtual IEnumerator OnLoad()
		{
			yield break;
		}

		protected virtual void OnUnload()
		{
		}

		protected virtual IEnumerator OnLoadGame()
		{
			yield break;
		}

		protected virtual void OnUnloadGame(IGame game)
		{
		}

		protected virtual IEnumerator OnShow(params object[] parameters)
		{
			yield break;
		}

		protected virtual IEnumerator OnHide(bool instant)
		{
			yield break;
		}

		private void Loaded()
		{
			IGameService gameService = Services.GetService<IGameService>();
			if (gameService != null)
			{
				gameService.GameChange += this.GameService_GameChange;
				GameManager gameManager = gameService as GameManager;
				if (gameManager != null && gameManager.Game != null)
				{
					this.gameLoaded = true;
					GuiLifecycle.Run(this, this.OnLoadGame());
				}
			}
		}

		private void GameService_GameChange(object sender, GameChangeEventArgs e)
		{
			if (e.Action == GameChangeAction.Created && !this.gameLoaded)
			{
				this.gameLoaded = true;
				GuiLifecycle.Run(this, this.OnLoadGame());
			}
			else if (e.Action != GameChangeAction.Created && this.gameLoaded)
			{
				this.gameLoaded = false;
				this.OnUnloadGame(e.Game as IGame);
			}
		}

		private void Shown()
		{
			if (this.hideWhenShown)
			{
				this.hideWhenShown = false;
				this.Hide(this.hideWhenShownInstant);
			}
		}

		private void Hidden()
		{
			if (this.showWhenHidden != null)
			{
				object[] parameters = this.showWhenHidden;
				this.showWhenHidden = null;
				this.Show(parameters);
			}
		}
	}

	public class GuiModalPanel : GuiPanel
	{
		public static GuiModalManager GuiModalManager { get; set; }

		public override void Show(params object[] parameters)
		{
			if (GuiModalPanel.GuiModalManager != null)
			{
				GuiModalPanel.GuiModalManager.Push(this);
			}
			base.Show(parameters);
		}

		public override void Hide(bool instant = false)
		{
			if (GuiModalPanel.GuiModalManager != null)
			{
				GuiModalPanel.GuiModalManager.Remove(this);
			}
			base.Hide(instant);
		}
	}

	public class GuiModalManager
	{
		private readonly List<GuiModalPanel> stack = new List<GuiModalPanel>();

		private MonoBehaviour[] blurComponents = new MonoBehaviour[0];

		public void Init(MonoBehaviour[] blurComponents)
		{
			this.blurComponents = blurComponents ?? new MonoBehaviour[0];
			this.Blur();
		}

		internal void Push(GuiModalPanel panel)
		{
			this.stack.Remove(panel);
			this.stack.Add(panel);
			this.Blur();
		}

		internal void Remove(GuiModalPanel panel)
		{
			this.stack.Remove(panel);
			this.Blur();
		}

		private void Blur()
		{
			foreach (MonoBehaviour blurComponent in this.blurComponents)
			{
				if (blurComponent != null)
				{
					blurComponent.enabled = this.stack.Count > 0;
				}
			}
		}
	}
}
