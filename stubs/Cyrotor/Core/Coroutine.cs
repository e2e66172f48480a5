// Replacement for the framework's Coroutine: an IEnumerator stepped by hand (Run), nested enumerators included.
using System.Collections;
using System.Collections.Generic;

namespace Cyrotor
{
	public class Coroutine
	{
		private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();

		private Coroutine(IEnumerator routine)
		{
			this.stack.Push(routine);
		}

		public bool IsFinished
		{
			get
			{
				return this.stack.Count == 0;
			}
		}

		public static Coroutine StartCoroutine(IEnumerator routine)
		{
			Coroutine coroutine = new Coroutine(routine);
			coroutine.Run();
			return coroutine;
		}

		public static object WaitForNumberOfFrames(uint frames)
		{
			return Coroutine.WaitFrames(frames);
		}

		private static IEnumerator WaitFrames(uint frames)
		{
			for (uint i = 0; i < frames; i++)
			{
				yield return null;
			}
		}

		public void Run()
		{
			while (this.stack.Count > 0)
			{
				IEnumerator top = this.stack.Peek();
				if (!top.MoveNext())
				{
					this.stack.Pop();
					continue;
				}
				IEnumerator nested = top.Current as IEnumerator;
				if (nested == null)
				{
					return;
				}
				this.stack.Push(nested);
			}
		}
	}
}
