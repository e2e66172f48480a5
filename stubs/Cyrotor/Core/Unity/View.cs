// Replacement for the framework's views and cursor: views loaded and focused by the ViewManager, a cursor raycasting onto CursorTargets.
using System;
using System.Collections;
using Cyrotor.Unity.Framework;
using UnityEngine;

namespace Cyrotor.Unity.View
{
	public enum MouseButton
	{
		Secondary = 1,
		Right = Secondary,
	}

	public interface IViewService
	{
		void PostViewChange(Type type);
	}

	public interface ICursorService
	{
		bool IsActive { get; set; }
	}

	public class View : MonoBehaviour
	{
		public bool IsFocused { get; private set; }

		public bool Static { get; set; }

		internal bool IsLoaded { get; set; }

		public virtual void Focus(bool focused)
		{
			this.IsFocused = focused;
		}

		protected virtual IEnumerator Load()
		{
			yield break;
		}

		internal IEnumerator LoadView()
		{
			return this.Load();
		}
	}

	public class ViewManager : Manager, IViewService
	{
		private View[] views = new View[0];

		private Type nextViewType;

		private View currentView;

		public override IEnumerator BindServices()
		{
			yield return base.BindServices();
			this.views = UnityEngine.Object.FindObjectsOfType<View>();
			for (int i = 0; i < this.views.Length; i++)
			{
				yield return this.views[i].LoadView();
				this.views[i].IsLoaded = true;
			}
			Services.AddService<IViewService>(this);
		}

		public void PostViewChange(Type type)
		{
			this.nextViewType = type;
		}

		private void Update()
		{
			if (this.nextViewType == null)
			{
				return;
			}
			View next = Array.Find(this.views, view => this.nextViewType.IsInstanceOfType(view));
			if (next == null)
			{
				Diagnostics.LogError("[ViewManager] No view of type {0}.", this.nextViewType);
				this.nextViewType = null;
				return;
			}
			this.nextViewType = null;
			if (this.currentView != null && this.currentView != next)
			{
				this.currentView.Focus(false);
			}
			Diagnostics.Log("[ViewManager] Focusing {0}.", next.GetType().Name);
			this.currentView = next;
			next.Focus(true);
		}
	}

	public class CameraManager : Manager
	{
	}

	public class Cursor
	{
		public bool TraverseAll { get; set; }

		public LayerMask LayerMask { get; set; }
	}

	public class CursorTarget : MonoBehaviour
	{
		protected virtual void Awake()
		{
		}

		protected virtual void OnCursorEnter()
		{
		}

		protected virtual void OnCursorExit()
		{
		}

		protected virtual void OnCursorDown(MouseButton mouseButton)
		{
		}

		internal void CursorEnter()
		{
			this.OnCursorEnter();
		}

		internal void CursorExit()
		{
			this.OnCursorExit();
		}

		internal void CursorDown(MouseButton mouseButton)
		{
			this.OnCursorDown(mouseButton);
		}
	}

	public class CursorManager : Manager, ICursorService
	{
		private Cursor cursor;

		private CursorTarget[] hovered = new CursorTarget[0];

		public bool IsActive { get; set; } = true;

		public override IEnumerator BindServices()
		{
			yield return base.BindServices();
			Services.AddService<ICursorService>(this);
		}

		public void ChangeCursor(Type cursorType)
		{
			this.cursor = (Cursor)Activator.CreateInstance(cursorType);
		}

		protected virtual bool ShouldUpdate()
		{
			return this.IsActive && this.cursor != null;
		}

		private void Update()
		{
			CursorTarget[] targets = new CursorTarget[0];
			if (this.ShouldUpdate())
			{
				Camera camera = Array.Find(UnityEngine.Object.FindObjectsOfType<Camera>(), candidate => candidate.enabled);
				if (camera != null)
				{
					RaycastHit[] hits = Physics.RaycastAll(camera.ScreenPointToRay(Input.mousePosition), float.PositiveInfinity, this.cursor.LayerMask);
					Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));
					targets = Array.ConvertAll(hits, hit => hit.collider.GetComponentInParent<CursorTarget>());
					targets = Array.FindAll(targets, target => target != null);
					if (!this.cursor.TraverseAll && targets.Length > 1)
					{
						targets = new CursorTarget[] { targets[0] };
					}
				}
			}
			foreach (CursorTarget target in this.hovered)
			{
				if (target != null && Array.IndexOf(targets, target) < 0)
				{
					target.CursorExit();
				}
			}
			foreach (CursorTarget target in targets)
			{
				if (Array.IndexOf(this.hovered, target) < 0)
				{
					target.CursorEnter();
				}
				for (int button = 0; button < 3; button++)
				{
					if (Input.GetMouseButtonDown(button))
					{
						target.CursorDown((MouseButton)button);
					}
				}
			}
			this.hovered = targets;
		}
	}
}
