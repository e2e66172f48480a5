// Replacement for the framework's GUI: screens (shown by name through the GUI service) and the features of tooltip panels (shown by the tooltip service).
using System.Collections;
using Cyrotor.Unity.Framework;
using UnityEngine;

namespace Cyrotor.Unity.Gui
{
	public class GuiScreen : MonoBehaviour
	{
		private GuiLifecycle lifecycle;

		public bool IsLoaded
		{
			get { return this.Lifecycle.IsLoaded; }
		}

		public bool IsVisible
		{
			get { return this.Lifecycle.IsVisible; }
		}

		private GuiLifecycle Lifecycle
		{
			get { return GuiLifecycle.Of(this, ref this.lifecycle); }
		}

		public void Load()
		{
			this.Lifecycle.Load(this.OnLoad(), null);
		}

		public void Show(params object[] parameters)
		{
			if (!this.IsLoaded)
			{
				this.Load();
			}
			this.Lifecycle.Show(this.OnShow(parameters), null);
		}

		public void Hide()
		{
			this.Lifecycle.Hide(this.OnHide(false), null);
		}

		protected virtual void Awake()
		{
			AgeUtils.Require<AgeTransform>(this).Visible = false;
		}

		protected virtual IEnumerator OnLoad()
		{
			yield break;
		}

		protected virtual IEnumerator OnShow(params object[] parameters)
		{
			yield break;
		}

		protected virtual IEnumerator OnHide(bool instant)
		{
			yield break;
		}
	}

	public class GuiPanelFeature : MonoBehaviour
	{
		private GuiLifecycle lifecycle;

		public string content { get; private set; }

		public object context { get; private set; }

		public virtual StaticString InternalName { get; protected set; }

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

		public void Enable()
		{
			this.enabled = true;
		}

		// The tooltip service shows the feature with a tooltip's content and context; it loads the first time.
		public void Show(string content, object context)
		{
			this.content = content;
			this.context = context;
			this.Lifecycle.Load(this.OnLoad(), null);
			this.Lifecycle.Show(this.OnShow(), null);
		}

		public void Hide(bool instant)
		{
			this.Lifecycle.Hide(this.OnHide(instant), null);
		}

		protected virtual void Awake()
		{
			this.AgeTransform.Visible = false;
		}

		protected virtual IEnumerator OnLoad()
		{
			yield break;
		}

		protected virtual IEnumerator OnShow(params object[] parameters)
		{
			yield break;
		}

		protected virtual IEnumerator OnHide(bool instant)
		{
			yield break;
		}
	}
}
