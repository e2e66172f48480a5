// Replacement for the framework's game service: the GameManager instantiates the game prefab, runs its creation and releases it.
using System;
using System.Collections;
using Cyrotor.Unity.Framework;
using UnityEngine;

namespace Cyrotor.Unity.Game
{
	public interface IGame
	{
	}

	public interface IGameService
	{
		event EventHandler<CreateGameCompleteEventArgs> CreateGameComplete;

		event EventHandler<CreateGameProgressChangeEventArgs> CreateGameProgressChange;

		event EventHandler<GameChangeEventArgs> GameChange;

		void CreateGame();

		void ReleaseGame();
	}

	public enum GameChangeAction
	{
		Created,
		Deleted,
		Disposed,
	}

	public class GameChangeEventArgs : EventArgs
	{
		public GameChangeEventArgs(GameChangeAction action, Game game)
		{
			this.Action = action;
			this.Game = game;
		}

		public GameChangeAction Action { get; private set; }

		public Game Game { get; private set; }
	}

	public class CreateGameCompleteEventArgs : EventArgs
	{
		public CreateGameCompleteEventArgs(IGame game)
		{
			this.Game = game;
		}

		public bool Cancelled { get; private set; }

		public Exception Exception { get; private set; }

		public IGame Game { get; private set; }
	}

	public class CreateGameProgressChangeEventArgs : EventArgs
	{
	}

	public class GameException : Exception
	{
		public GameException(string message) : base(message)
		{
		}
	}

	public class Game : MonoBehaviour, IGame
	{
		protected virtual void OnRelease()
		{
		}

		internal void Release()
		{
			this.OnRelease();
		}
	}

	public class GameManager : Manager, IGameService
	{
		[SerializeField]
		private GameObject gamePrefab;

		public event EventHandler<CreateGameCompleteEventArgs> CreateGameComplete;

		public event EventHandler<CreateGameProgressChangeEventArgs> CreateGameProgressChange;

		public event EventHandler<GameChangeEventArgs> GameChange;

		public IGame Game { get; private set; }

		public override IEnumerator BindServices()
		{
			yield return base.BindServices();
			Services.AddService<IGameService>(this);
		}

		public void CreateGame()
		{
			base.StartCoroutine(this.CreateGameAsync());
		}

		public virtual void ReleaseGame()
		{
			Game game = this.Game as Game;
			if (game == null)
			{
				return;
			}
			game.Release();
			this.Game = null;
			if (this.GameChange != null)
			{
				this.GameChange(this, new GameChangeEventArgs(GameChangeAction.Deleted, game));
			}
			UnityEngine.Object.Destroy(game.gameObject);
		}

		protected virtual IEnumerator OnCreateGameAsync()
		{
			GameObject instance = UnityEngine.Object.Instantiate(this.gamePrefab) as GameObject;
			Game game = instance.GetComponent<Game>();
			this.Game = game;
			if (this.GameChange != null)
			{
				this.GameChange(this, new GameChangeEventArgs(GameChangeAction.Created, game));
			}
			yield break;
		}

		private IEnumerator CreateGameAsync()
		{
			if (this.Game != null)
			{
				this.ReleaseGame();
			}
			if (this.CreateGameProgressChange != null)
			{
				this.CreateGameProgressChange(this, new CreateGameProgressChangeEventArgs());
			}
			yield return this.OnCreateGameAsync();
			if (this.CreateGameComplete != null)
			{
				this.CreateGameComplete(this, new CreateGameCompleteEventArgs(this.Game));
			}
		}
	}

	public class PlayerController
	{
		public string PlayerID { get; private set; }
	}
}
