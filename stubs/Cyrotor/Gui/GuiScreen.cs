// Replacement for the framework's GUI: screens (shown by name through the GUI service) and the features of tooltip panels.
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

		public void Enable()
		{
			this.enabled = true;
		}

		public void Hide(bool instant)
		{
			GuiLifecycle.Run(this, this.HideRoutine(instant));
		}

		protected virtual void Awake()
		{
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

		private IEnumerator HideRoutine(bool instant)
		{
			yield return this.OnHide(instant);
			this.AgeTransform.Visible = false;
		}
	}
}
