/*
 * Sends and receives lobby chat through the current session and keeps a rolling history of
 * formatted lines, raising OnNewChatMessage after each line is added. Start waits for the session
 * and audio services and then subscribes to session changes; each session's LobbyChatMessage event
 * is routed into OnChatMessageReceived. Outgoing player text is tagged "PC:/" and carries the
 * selected hero's category and ID behind the "HCAT:/" and "HID:/" separators. Receivers split it
 * again, colour the line by sender and may show a speech bubble on the matching hero. Messages
 * tagged "LM:/" are shown in the notification colour.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Session;
using UnityEngine;

public class ChatManager : MonoBehaviour
{
    public ChatManager()
    {
    }

    public event EventHandler OnNewChatMessage;

    /// <summary>
    /// The wrapper is created once and is a live read-only view of chatLines, so later additions
    /// and removals show through it without being rebuilt.
    /// </summary>
    public ReadOnlyCollection<string> ChatLines
    {
        get
        {
            if (this.chatLinesReadOnly == null)
            {
                this.chatLinesReadOnly = this.chatLines.AsReadOnly();
            }
            return this.chatLinesReadOnly;
        }
    }

    /// <summary>
    /// The setter moves the LobbyChatMessage subscription from the old session to the new one, so
    /// only the current session feeds the chat and a replaced session cannot deliver messages
    /// twice.
    /// </summary>
    private Session Session
    {
        get
        {
            return this.session;
        }
        set
        {
            if (this.session != null)
            {
                this.session.LobbyChatMessage -= this.Session_LobbyChatMessage;
            }
            this.session = value;
            if (this.session != null)
            {
                this.session.LobbyChatMessage += this.Session_LobbyChatMessage;
            }
        }
    }

    /// <summary>
    /// Does nothing without a session. The hero tag is filled only while the main game screen or
    /// the end-level panel is visible and at least one hero is selected. Otherwise the category
    /// stays empty and the ID stays -1, which receivers treat as "no bubble".
    /// </summary>
    public void SendChatMessage(string message)
    {
        if (this.Session == null)
        {
            return;
        }
        // Both screens are looked up on first need and cached; either may still be null when it is
        // not in the scene, which the visibility check allows for.
        if (this.mainGameScreen == null)
        {
            this.mainGameScreen = SingletonManager.Get<MainGameScreen>(true);
        }
        if (this.endLevelPanel == null)
        {
            this.endLevelPanel = SingletonManager.Get<EndLevelPanel>(true);
        }
        string talkingHeroCategory = string.Empty;
        int talkingHeroID = -1;
        if ((this.mainGameScreen != null && this.mainGameScreen.IsVisible) || (this.endLevelPanel != null && this.endLevelPanel.IsVisible))
        {
            if (Hero.SelectedHeroes.Count > 0)
            {
                Hero hero = Hero.SelectedHeroes[0];
                if (hero != null)
                {
                    talkingHeroCategory = hero.UniqueID.GetCategory();
                    talkingHeroID = hero.UniqueID.ID;
                }
            }
        }
        // Example: "hi" with no hero selected becomes "PC:/hiHCAT:/HID:/-1". The parts are joined
        // without escaping, so chat text that itself contains a separator splits into more parts
        // on receipt and is dropped there with an error.
        message = "PC:/" + message;
        message = message + "HCAT:/" + talkingHeroCategory;
        message = message + "HID:/" + talkingHeroID;
        this.Session.SendLobbyChatMessage(message);
    }

    public void WriteLocalMessage(string message)
    {
        if (this.Session != null)
        {
            this.Session.SendLocalChatMessage("LM:/" + message);
        }
    }

    public void ClearHistory()
    {
        this.chatLines.Clear();
    }

    /// <summary>
    /// Coroutine that polls once per frame until each service is registered. The audio service has
    /// to be in place before a player message arrives, because OnChatMessageReceived plays its
    /// sound through it.
    /// </summary>
    protected IEnumerator Start()
    {
        this.gameNetManager = SingletonManager.Get<GameNetworkManager>(true);
        while (Services.GetService<ISessionService>() == null)
        {
            yield return null;
        }
        Services.GetService<ISessionService>().SessionChange += this.SessionManager_SessionChange;
        while (Services.GetService<IAudioEventService>() == null)
        {
            yield return null;
        }
        this.audioEventService = Services.GetService<IAudioEventService>();
        yield return null;
        yield break;
    }

    private void SessionManager_SessionChange(object sender, SessionChangeEventArgs e)
    {
        // A session of any other type casts to null, which unsubscribes from the previous session
        // and leaves chat inactive.
        this.Session = (e.Session as Session);
    }

    private void Session_LobbyChatMessage(object sender, LobbyChatMessageEventArgs e)
    {
        // A message without a Steam user is attributed to player ID 0.
        this.OnChatMessageReceived(e.Message, (e.SteamIDUser == null) ? 0UL : e.SteamIDUser.UInt64AccountID);
    }

    private void OnChatMessageReceived(string message, ulong playerID)
    {
        if (this.Session == null)
        {
            return;
        }

        if (this.mainGameScreen == null)
        {
            this.mainGameScreen = SingletonManager.Get<MainGameScreen>(true);
        }
        if (this.endLevelPanel == null)
        {
            this.endLevelPanel = SingletonManager.Get<EndLevelPanel>(true);
        }
        // After the prefix is stripped, splitting on both separators must give exactly three
        // parts: text, hero category and hero ID. Example: "hiHCAT:/HID:/-1" gives "hi", "" and
        // "-1".
        if (message.StartsWith("PC:/"))
        {
            message = message.Substring("PC:/".Length);
            string[] messageParts = message.Split(ChatManager.MessageSeparators, StringSplitOptions.None);
            if (messageParts.Length != ChatManager.MessageSeparators.Length + 1)
            {
                Diagnostics.LogError("The chat message {0} doesn't have {1} parts", new object[]
                {
                    message,
                    ChatManager.MessageSeparators.Length + 1
                });
                return;
            }
            string chatText = messageParts[0];
            string talkingHeroCategory = messageParts[1];
            int talkingHeroID = -1;
            int.TryParse(messageParts[2], out talkingHeroID);
            // The sender's own lines are grey and other players' lines are white; each line ends
            // with the revert tag so its colour does not spill into later text.
            if (this.Session.UserID == playerID)
            {
                this.AddChatLine(string.Concat(new string[]
				{
					"#BBBBBB#",
					this.gameNetManager.GetPlayerName(playerID),
					" > ",
					chatText,
					"#REVERT#"
				}));
            }
            else
            {
                this.AddChatLine(string.Concat(new string[]
				{
					"#FFFFFF#",
					this.gameNetManager.GetPlayerName(playerID),
					" > ",
					chatText,
					"#REVERT#"
				}));
            }
            // A hero ID of -1 from the sender skips the bubble, but the line is still added and
            // the sound still plays.
            if (talkingHeroID >= 0)
            {
                this.DisplayHeroBubble(chatText, talkingHeroCategory, talkingHeroID, playerID);
            }
            this.audioEventService.Play2DEvent("Master/GUI/Chat");
        }
        else
        {
            // Text with neither prefix is ignored entirely: no line is added and no event is
            // raised.
            if (!message.StartsWith("LM:/"))
            {
                return;
            }
            this.AddChatLine("#FFB43F#" + message.Substring("LM:/".Length) + "#REVERT#");
        }
        if (this.OnNewChatMessage != null)
        {
            this.OnNewChatMessage(this, new EventArgs());
        }
    }

    private void AddChatLine(string message)
    {
        if (this.chatLines.Count >= 50)
        {
            this.chatLines.RemoveAt(0);
        }
        this.chatLines.Add(message);
    }

    /// <summary>
    /// During play, the bubble goes on the first active recruited hero whose category and ID both
    /// match, for 6 seconds. While the end-level panel is visible, it goes on the lift hero owned
    /// by the sender whose sprite renderer is enabled, shown through the story dialog panel with
    /// the lift camera. When nothing matches, no bubble is shown.
    /// </summary>
    private void DisplayHeroBubble(string message, string talkingHeroCategory, int talkingHeroID, ulong playerID = 0uL)
    {
        if (!this.endLevelPanel.IsVisible)
        {
            List<Hero> allPlayersActiveRecruitedHeroes = Hero.GetAllPlayersActiveRecruitedHeroes();
            for (int i = 0; i < allPlayersActiveRecruitedHeroes.Count; i++)
            {
                if (allPlayersActiveRecruitedHeroes[i] != null)
                {
                    if (allPlayersActiveRecruitedHeroes[i].UniqueID.GetCategory() == talkingHeroCategory)
                    {
                        if (allPlayersActiveRecruitedHeroes[i].UniqueID.ID == talkingHeroID)
                        {
                            allPlayersActiveRecruitedHeroes[i].DisplayDialogPanel(message, 6f);
                            break;
                        }
                    }
                }
            }
        }
        else
        {
            if (this.lift == null)
            {
                this.lift = SingletonManager.Get<Lift>(true);
            }
            if (this.storyDialogPanel == null)
            {
                this.storyDialogPanel = SingletonManager.Get<StoryDialogPanel>(true);
            }
            LiftHero liftHero = this.lift.LiftHeroes.FirstOrDefault((LiftHero hero) => hero.OwnerPlayerId == playerID && hero.SpriteAnimation.GetComponent<Renderer>().enabled);
            if (liftHero != null)
            {
                storyDialogPanel.Display(message,
                    liftHero.transform,
                    this.lift.LiftCamera,
                    6f);
            }
        }
    }

    public const string PlayerChatMessagePrefix = "PC:/";

    public const string LocalMessagePrefix = "LM:/";

    public const string TalkingHeroCategoryPrefix = "HCAT:/";

    public const string TalkingHeroIDPrefix = "HID:/";

    public const string PlayerColor = "#BBBBBB#";

    public const string OthersColor = "#FFFFFF#";

    public const string NotificationColor = "#FFB43F#";

    public const int MaxLines = 50;

    public const int MaxHistory = 20;

    public const float ChatBubbleDuration = 6f;

    public static string[] MessageSeparators = new string[]
	{
		TalkingHeroCategoryPrefix,
		TalkingHeroIDPrefix
	};

    private List<string> chatLines = new List<string>();

    private ReadOnlyCollection<string> chatLinesReadOnly;

    private MainGameScreen mainGameScreen;

    private EndLevelPanel endLevelPanel;

    private GameNetworkManager gameNetManager;

    private IAudioEventService audioEventService;

    private Session session;

    private Lift lift;

    private StoryDialogPanel storyDialogPanel;
}
