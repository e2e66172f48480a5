/*
 * Chooses and plays the dialog shown in the lift between floors. OnEnable records which local
 * heroes were in the exit room. GetSelectedStory returns a story whose next step those heroes can
 * play or, failing that, a stat dialog whose condition matches the run. TriggerStory and
 * TriggerStatDialog each build a list of sentences paired with the speaking lift hero's transform,
 * and DisplayDialog shows one sentence per call. Story steps also record progress in the user
 * profile and can queue a murder, permanent descriptors and VFX.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class StoryDialogManager : MonoBehaviour
{
	private StoryDialogPanel dialogPanel;

	/// <summary>
	/// Each sentence paired with the transform of the lift hero who says it; every trigger rebuilds
	/// this list.
	/// </summary>
	private List<KeyValuePair<StorySentenceConfig, Transform>> dialogSequence;

	private int currentDialogIndex;

	/// <summary>
	/// Heroes that were in the exit room at exit time. TriggerStatDialog uses their positions as
	/// indexes into lift.LiftHeroes.
	/// </summary>
	private List<Hero> heroesInLift;

	private Dungeon dungeon;

	private Lift lift;

	private Camera liftCamera;

	public string LastStoryPlayed
	{
		get;
		set;
	}

	public bool EnableDialog
	{
		get;
		set;
	}

	/// <summary>
	/// Dialog VFX prefabs, keyed by the lift hero transform they play on; emptied on each enable.
	/// </summary>
	public Dictionary<Transform, GameObject> VFXsToPlay
	{
		get;
		private set;
	}

	/// <summary>
	/// The key is the victim and the value is the murderer; both are null when no murder is queued.
	/// </summary>
	public KeyValuePair<LiftHero, LiftHero> MurderToPlay
	{
		get;
		private set;
	}

	private void Awake()
	{
		this.liftCamera = base.GetComponentInChildren<Camera>();
	}

	private void OnEnable()
	{
		// State from an earlier lift ride is dropped on each enable, so a queued murder or VFX
		// applies to one ride only.
		this.VFXsToPlay = new Dictionary<Transform, GameObject>();
		this.MurderToPlay = new KeyValuePair<LiftHero, LiftHero>(null, null);
		this.heroesInLift = new List<Hero>();
		for (int i = 0; i < Hero.LocalPlayerActiveRecruitedHeroes.Count; i++)
		{
			if (Hero.LocalPlayerActiveRecruitedHeroes[i].WasInExitRoomAtExitTime)
			{
				this.heroesInLift.Add(Hero.LocalPlayerActiveRecruitedHeroes[i]);
			}
		}
	}

	public IDatatableElement GetSelectedStory()
	{
		if (UserProfile.Data != null && UserProfile.Data.StoryStepStats != null)
		{
			if (this.lift == null)
			{
				this.lift = SingletonManager.Get<Lift>(true);
			}
			StoryDialogConfig[] dialogs = (from story in Databases.GetDatabase<StoryDialogConfig>(false).GetValues()
			where this.CanTriggerStory(story)
			select story).ToArray<StoryDialogConfig>();
			if (dialogs.Length > 0)
			{
				if (dialogs.Length > 1)
				{
					// Ties between eligible stories are broken by how often each story's next step
					// has been played, as read from the profile step stats. Example: counts A=2,
					// B=0 and C=0 keep B and C; if B was the last story played, only C remains.
					// The final pick is random among what is left.
					Dictionary<StoryDialogConfig, int> materialStoryIndexValue = dialogs.ToDictionary((StoryDialogConfig story) => story, (StoryDialogConfig story) => UserProfile.Data.StoryStepStats.FirstOrDefault((StoryStepSaveData step) => (Cyrotor.StaticString)step.StepName == story.Steps[story.CurrentStepIndex + 1].Name).OccurrenceCount);
					int minPlayCount = materialStoryIndexValue.Min((KeyValuePair<StoryDialogConfig, int> story) => story.Value);
					dialogs = (from story in materialStoryIndexValue
					where story.Value == minPlayCount
					select story.Key).ToArray<StoryDialogConfig>();
					if (dialogs.Length > 1 && !string.IsNullOrEmpty(this.LastStoryPlayed))
					{
						dialogs = (from story in dialogs
						where story.Name != (StaticString)this.LastStoryPlayed
						select story).ToArray<StoryDialogConfig>();
					}
				}
				return dialogs[RandomGenerator.RangeInt(0, dialogs.Length)];
			}
			// Reached only when no story qualifies; picks at random among the stat dialogs whose
			// condition holds.
			StatDialogConfig[] dialogs2 = (from dialog in Databases.GetDatabase<StatDialogConfig>(false).GetValues()
			where this.CanTriggerStatDialog(dialog)
			select dialog).ToArray<StatDialogConfig>();
			return dialogs2[RandomGenerator.RangeInt(0, dialogs2.Length)];
		}
		Diagnostics.LogError("StorySelection: user profile hasn't been loaded", new object[0]);
		return null;
	}

	public void TriggerStatDialog(StatDialogConfig chosenDialog)
	{
		Diagnostics.Log("Triggering stat dialog: " + (string)chosenDialog.Name, new object[0]);
		List<Hero> heroesCopy = new List<Hero>(this.heroesInLift);
		if (chosenDialog.Condition == StatDialogCondition.NewHero)
		{
			// For this condition, the speaker pool is limited to heroes whose recruitment floor
			// differs from the current level.
			heroesCopy = (from hero in heroesCopy
			where hero.FloorRecruited != this.dungeon.Level
			select hero).ToList<Hero>();
		}
		// The pick is mapped back to its position in heroesInLift, and that same index selects the
		// speaking lift hero, so both lists must share the same order.
		int chosenHeroIndex = this.heroesInLift.IndexOf(heroesCopy[RandomGenerator.RangeInt(0, heroesCopy.Count)]);
		// A hidden hero silences the whole dialog: no sequence is built and EnableDialog is left
		// unchanged.
		if (!this.heroesInLift[chosenHeroIndex].Config.IsHidden())
		{
			this.dialogSequence = new List<KeyValuePair<StorySentenceConfig, Transform>>();
			foreach (string sentence in chosenDialog.Sentences)
			{
				StorySentenceConfig storySentenceConfig = new StorySentenceConfig();
				storySentenceConfig.Text = AgeLocalizer.Instance.LocalizeString(sentence);
				this.dialogSequence.Add(new KeyValuePair<StorySentenceConfig, Transform>(storySentenceConfig, this.lift.LiftHeroes[chosenHeroIndex].transform));
			}
			this.EnableDialog = true;
			this.currentDialogIndex = 0;
			this.DisplayDialog();
		}
	}

	private bool CanTriggerStatDialog(StatDialogConfig dialog)
	{
		switch (dialog.Condition)
		{
		// Generic holds only on a quiet floor, where no hero was recruited and no hero was lost.
		case StatDialogCondition.Generic:
			return !this.HasRecruitedHeroThisFloor() && this.dungeon.Statistics.GetStat(DungeonStatistics.Stat_LostHeroesCurrentFloor) == 0f;
		case StatDialogCondition.OneFloor:
			return this.dungeon.Level == 1;
		case StatDialogCondition.EarlyFloors:
			return this.dungeon.Level < 5;
		case StatDialogCondition.LateFloors:
			return this.dungeon.Level > 10;
		case StatDialogCondition.OneHero:
			return this.heroesInLift.Count == 1;
		case StatDialogCondition.SeveralHeroes:
			return this.heroesInLift.Count > 1;
		case StatDialogCondition.TwoThreeHeroes:
			return this.heroesInLift.Count > 1 && this.heroesInLift.Count < 4;
		case StatDialogCondition.NewHero:
			return this.HasRecruitedHeroThisFloor();
		case StatDialogCondition.OneDeath:
			return this.dungeon.Statistics.GetStat(DungeonStatistics.Stat_LostHeroesCurrentFloor) == 1f;
		case StatDialogCondition.MultipleDeath:
			return this.dungeon.Statistics.GetStat(DungeonStatistics.Stat_LostHeroesCurrentFloor) > 1f;
		}
		Diagnostics.LogError("Unknown dialog condition: " + dialog.Condition, new object[0]);
		return false;
	}

	private bool HasRecruitedHeroThisFloor()
	{
		for (int i = 0; i < this.heroesInLift.Count; i++)
		{
			// Starting heroes never count as recruits, even when their FloorRecruited matches the
			// level.
			if (!this.heroesInLift[i].IsStartingHero && this.heroesInLift[i].FloorRecruited == this.dungeon.Level)
			{
				return true;
			}
		}
		return false;
	}

	public void TriggerStory(StoryDialogConfig story)
	{
		Diagnostics.Log("Triggering story: " + (string)story.Name, new object[0]);
		this.EnableDialog = true;
		this.LastStoryPlayed = (string)story.Name;
		this.PlayStoryStep(story);
	}

	private bool CanTriggerStory(StoryDialogConfig story)
	{
		if (this.dungeon == null)
		{
			// The dungeon is fetched lazily here, and the stat-dialog methods read the cached
			// field.
			this.dungeon = SingletonManager.Get<Dungeon>(true);
		}
		// CurrentStepIndex is the last step played, so index + 1 must still be a valid step.
		if (story.CurrentStepIndex < story.Steps.Length - 1)
		{
			List<string> storyHeroNames = story.Heroes.ToList<string>();
			Hero[] storyHeroes = (from hero in this.heroesInLift
			where storyHeroNames.Contains((string)hero.Config.Name)
			select hero).ToArray<Hero>();
			if (storyHeroNames.Count == storyHeroes.Length)
			{
				StoryDialogStepConfig storyStepConfig = story.Steps[story.CurrentStepIndex + 1];
				// The floor count includes the current floor. Recruits from floors 2 and 4 at
				// level 6 give a max of 3, and 6 - 3 = 3 meets a MinFloorTogether of 3.
				int maxHeroFloor = (from hero in storyHeroes
				select hero.FloorRecruited - 1).Max();
				return this.dungeon.Level - maxHeroFloor >= storyStepConfig.MinFloorTogether;
			}
		}
		return false;
	}

	private void PlayStoryStep(StoryDialogConfig story)
	{
		// The pre-increment advances the story's stored step index, so each call plays the next
		// step and CanTriggerStory afterwards looks one step further.
		StoryDialogStepConfig step = story.Steps[++story.CurrentStepIndex];
		List<string> storyHeroesNames = new List<string>(story.Heroes);
		Diagnostics.Log("Playing story step: " + (string)step.Name, new object[0]);
		this.dialogSequence = new List<KeyValuePair<StorySentenceConfig, Transform>>();
		foreach (StorySentenceConfig sentence in step.Sentences)
		{
			// Speakers are looked up by their position in story.Heroes, and that position indexes
			// lift.LiftHeroes, so the lift heroes must be ordered like the story's hero list. An
			// unknown speaker is logged and skipped.
			int speakerIndex = storyHeroesNames.IndexOf(sentence.Speaker);
			if (speakerIndex == -1)
			{
				Diagnostics.LogError("StoryDialog: {0} is speaking but is not in the story {1}", new object[]
				{
					sentence.Speaker,
					story.Name
				});
			}
			else
			{
				this.dialogSequence.Add(new KeyValuePair<StorySentenceConfig, Transform>(sentence, this.lift.LiftHeroes[speakerIndex].transform));
			}
		}
		if (step.BackstoriesUnlocked != null && UserProfile.Data.BackstoriesUnlocked != null && story.Name != (StaticString)null)
		{
			foreach (BackstoryConfig backstoryConfig in step.BackstoriesUnlocked)
			{
				if (backstoryConfig != null)
				{
					// A backstory is unlocked once per story, step index and hero. When no saved
					// entry matches, the default entry with an empty StoryName is filled in and
					// added.
					BackstoryData backstory = UserProfile.Data.BackstoriesUnlocked.FirstOrDefault((BackstoryData backstoryData) => backstoryData.StoryName != null && (StaticString)backstoryData.StoryName == story.Name && backstoryData.StepIndex == story.CurrentStepIndex && backstoryData.HeroName == backstoryConfig.Hero);
					if (string.IsNullOrEmpty(backstory.StoryName))
					{
						backstory.StoryName = (string)story.Name;
						backstory.StepIndex = story.CurrentStepIndex;
						backstory.HeroName = backstoryConfig.Hero;
						backstory.Text = backstoryConfig.Text;
						UserProfile.Data.BackstoriesUnlocked.Add(backstory);
						this.lift.UnlockedBackstories = true;
						Diagnostics.Log("{0} unlocked backstory {1} - {2}", new object[]
						{
							backstory.HeroName,
							backstory.StoryName,
							backstory.StepIndex
						});
					}
				}
			}
		}
		if (step.Murder != null)
		{
			// When Random is set, the two names swap half the time, so either hero can end up as
			// the victim.
			bool swapHeroesForMurder = step.Murder.Random && RandomGenerator.RangeInt(0, 2) == 0;
			string hero1Name = (!swapHeroesForMurder) ? step.Murder.Hero1 : step.Murder.Hero2;
			string hero2Name = (!swapHeroesForMurder) ? step.Murder.Hero2 : step.Murder.Hero1;
			LiftHero victim = this.lift.LiftHeroes.FirstOrDefault((LiftHero liftHero) => liftHero.HeroName == hero1Name);
			LiftHero murderer = this.lift.LiftHeroes.FirstOrDefault((LiftHero liftHero) => liftHero.HeroName == hero2Name);
			Diagnostics.Assert(victim != null && murderer != null);
			this.MurderToPlay = new KeyValuePair<LiftHero, LiftHero>(victim, murderer);
		}
		if (step.NewDescriptors != null)
		{
			foreach (DialogGameplayAddDescriptorConfig newDescriptorConfig in step.NewDescriptors)
			{
				Hero hero2 = this.heroesInLift.FirstOrDefault((Hero h) => h.Config.Name == (StaticString)newDescriptorConfig.Hero);
				Diagnostics.Assert(hero2 != null);
				// A hero queued as murderer in MurderToPlay is skipped and gets no descriptor or
				// VFX.
				if (!(this.MurderToPlay.Value != null) || !((StaticString)this.MurderToPlay.Value.HeroName == hero2.Config.Name))
				{
					hero2.AddPermanentDescriptor(newDescriptorConfig.Descriptor);
					SkillConfig skillConfig = Databases.GetDatabase<SkillConfig>(false).GetValue((StaticString)newDescriptorConfig.Descriptor);
					if (skillConfig != null && !string.IsNullOrEmpty(skillConfig.DialogVFXPath))
					{
						int heroIndex = storyHeroesNames.IndexOf(newDescriptorConfig.Hero);
						Transform transform = this.lift.LiftHeroes[heroIndex].transform;
						GameObject vfxGameObject = Resources.Load<GameObject>(skillConfig.DialogVFXPath);
						if (vfxGameObject != null)
						{
							// Dictionary.Add throws if the same hero transform already has a VFX
							// queued during this enable.
							this.VFXsToPlay.Add(transform, vfxGameObject);
						}
						else
						{
							Diagnostics.LogError("Can't find VFX at:" + skillConfig.DialogVFXPath, new object[0]);
						}
					}
				}
			}
		}
		if (UserProfile.Data != null && UserProfile.Data.StoryStepStats != null)
		{
			StoryStepSaveData storyStepData = UserProfile.Data.StoryStepStats.FirstOrDefault((StoryStepSaveData stepData) => (StaticString)stepData.StepName == step.Name);
			// A matched entry is removed and re-added with its count raised, while a first play
			// adds a new entry with a count of 1. These counts drive the tie-break in
			// GetSelectedStory.
			if (!string.IsNullOrEmpty(storyStepData.StepName))
			{
				UserProfile.Data.StoryStepStats.Remove(storyStepData);
				storyStepData.OccurrenceCount++;
			}
			else
			{
				storyStepData.StepName = (string)step.Name;
				storyStepData.OccurrenceCount = 1;
			}
			UserProfile.Data.StoryStepStats.Add(storyStepData);
		}
		else
		{
			Diagnostics.LogError("StoryStep: user profile hasn't been loaded", new object[0]);
		}
		// True only when the step just played is the story's last one.
		this.lift.TriggerStoryCompletedAchievement = (story.CurrentStepIndex == story.Steps.Length - 1);
		this.currentDialogIndex = 0;
		this.DisplayDialog();
	}

	public void DisplayDialog()
	{
		// Calls past the end of the sequence do nothing.
		if (this.dialogSequence != null && this.currentDialogIndex < this.dialogSequence.Count)
		{
			if (this.dialogPanel == null)
			{
				this.dialogPanel = SingletonManager.Get<StoryDialogPanel>(true);
			}
			KeyValuePair<StorySentenceConfig, Transform> sentenceTransform = this.dialogSequence[this.currentDialogIndex++];
			this.dialogPanel.Display(AgeLocalizer.Instance.LocalizeString(sentenceTransform.Key.Text), sentenceTransform.Value, this.liftCamera, -1f);
			// EnableDialog turns off when the last sentence is shown: with 3 sentences, the third
			// call shows index 2 and clears it.
			if (this.currentDialogIndex >= this.dialogSequence.Count)
			{
				Diagnostics.Log("End of dialog sequence", new object[0]);
				this.EnableDialog = false;
			}
		}
	}
}
