// Replacement for the framework's GUI: how a panel or screen loads, shows and hides (its coroutines, its state and the "shown:"/"hidden:" log line).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Cyrotor.Unity.Gui
{
	internal sealed class GuiLifecycle
	{
		private bool isLoading;

		private int transition;

		private GuiLifecycle(MonoBehaviour owner)
		{
			this.Owner = owner;
		}

		public MonoBehaviour Owner { get; private set; }

		public bool IsLoaded { get; private set; }

		public bool IsVisible { get; private set; }

		public bool IsShowing { get; private set; }

		public bool IsHiding { get; private set; }

		public static GuiLifecycle Of(MonoBehaviour owner, ref GuiLifecycle lifecycle)
		{
			if (lifecycle == null || lifecycle.Owner != owner)
			{
				lifecycle = new GuiLifecycle(owner);
			}
			return lifecycle;
		}

		public static void Run(MonoBehaviour owner, IEnumerator routine)
		{
			IEnumerator steps = GuiLifecycle.Flatten(routine);
			try
			{
				if (!steps.MoveNext())
				{
					return;
				}
			}
			catch (Exception exception)
			{
				Debug.LogError(exception);
				return;
			}
			owner.StartCoroutine(GuiLifecycle.Resume(steps));
		}

		public void Load(IEnumerator onLoad, Action loaded)
		{
			if (!this.IsLoaded && !this.isLoading)
			{
				this.isLoading = true;
				GuiLifecycle.Run(this.Owner, this.LoadRoutine(onLoad, loaded));
			}
		}

		public void Unload()
		{
			this.IsLoaded = false;
		}

		public void Show(IEnumerator onShow, Action shown)
		{
			int step = ++this.transition;
			if (!this.IsVisible || this.IsHiding)
			{
				Diagnostics.Log("shown: {0}", this.Owner.name);
			}
			this.IsVisible = true;
			this.IsShowing = true;
			this.IsHiding = false;
			AgeUtils.Require<AgeTransform>(this.Owner).Visible = true;
			GuiLifecycle.Run(this.Owner, this.ShowRoutine(step, onShow, shown));
		}

		public void Hide(IEnumerator onHide, Action hidden)
		{
			if (this.IsVisible && !this.IsHiding)
			{
				int step = ++this.transition;
				this.IsShowing = false;
				this.IsHiding = true;
				GuiLifecycle.Run(this.Owner, this.HideRoutine(step, onHide, hidden));
			}
		}

		private static IEnumerator Flatten(IEnumerator routine)
		{
			Stack<IEnumerator> stack = new Stack<IEnumerator>();
			stack.Push(routine);
			while (stack.Count > 0)
			{
				IEnumerator current = stack.Peek();
				if (!current.MoveNext())
				{
					stack.Pop();
				}
				else if (current.Current is IEnumerator)
				{
					stack.Push((IEnumerator)current.Current);
				}
				else
				{
					yield return current.Current;
				}
			}
		}

		private static IEnumerator Resume(IEnumerator steps)
		{
			do
			{
				yield return steps.Current;
			}
			while (steps.MoveNext());
		}

		private IEnumerator LoadRoutine(IEnumerator onLoad, Action loaded)
		{
			yield return onLoad;
			this.isLoading = false;
			this.IsLoaded = true;
			if (loaded != null)
			{
				loaded();
			}
		}

		private IEnumerator ShowRoutine(int step, IEnumerator onShow, Action shown)
		{
			while (!this.IsLoaded)
			{
				yield return null;
			}
			yield return onShow;
			if (step == this.transition)
			{
				this.IsShowing = false;
				if (shown != null)
				{
					shown();
				}
			}
		}

		private IEnumerator HideRoutine(int step, IEnumerator onHide, Action hidden)
		{
			yield return onHide;
			if (step == this.transition)
			{
				this.IsHiding = false;
				this.IsVisible = false;
				AgeUtils.Require<AgeTransform>(this.Owner).Visible = false;
				Diagnostics.Log("hidden: {0}", this.Owner.name);
				if (hidden != null)
				{
					hidden();
				}
			}
		}
	}
}
