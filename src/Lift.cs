using System;
using System.Collections.Generic;
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Framework;
using System.Linq;
using Cyrotor.Unity.Audio;

/// <summary>
/// Lift is the top object of displaying elements used after a level win
/// 
/// It's composed of a 3D model spinning and rising, different props, the lift crystal, and characters showing up.
/// </summary>
public class Lift : MonoBehaviour 
{
    // Heroes
    [SerializeField]
    private LiftHero[] liftHeroes = null;
    public LiftHero[] LiftHeroes { get { return liftHeroes; } }

    public bool UnlockedBackstories { get; set; }
    public bool TriggerStoryCompletedAchievement { get; set; }
    public List<Hero> WinningHeroes { get; private set; }

    // Lift props
    [SerializeField]
    private GameObject normalPropsHolder = null;
    [SerializeField]
    private GameObject finalPropsHolder = null;
	
	/// <summary>
	/// GameObject Props
	/// </summary>
    private GameObject currentPropsHolder;

    // Lift SFX
    public FMOD.Event LastLiftSFX { get; private set; }

    // Lift camera
    [SerializeField]
    private Camera liftCamera = null;
    public Camera LiftCamera { get { return liftCamera; } }

    // Lift particles
    private LiftCrystal liftCrystal;

    // Story dialog manager
    private StoryDialogManager storyDialogManager;
    private IAudioEventService audioEventManager;

    // End level panel
    private EndLevelPanel endLevelPanel;
    private StoryDialogPanel dialogPanel;

    // Dungeon facilities
    private Dungeon dungeon;
    private LightToLightManagerAdder newLightToLightManagerAdder;

    private void Awake()
    {
        LiftCamera.enabled = false;
        liftCrystal = GetComponentInChildren<LiftCrystal>();       
    }

    public void Show()
    {
        MainGameScreen mainGameScreen = SingletonManager.Get<MainGameScreen>();
        mainGameScreen.Hide();

        AlbumPanel albumPanel = SingletonManager.Get<AlbumPanel>();
        albumPanel.Hide();

        RequesterPanel requesterPanel = SingletonManager.Get<RequesterPanel>();
        requesterPanel.Hide();

        if (storyDialogManager == null)
        {
            storyDialogManager = SingletonManager.Get<StoryDialogManager>();
        }
        if (dungeon == null)
        {
            dungeon = SingletonManager.Get<Dungeon>();
        }
        if(audioEventManager == null)
        {
            audioEventManager = Services.GetService<IAudioEventService>();
        }
        
        storyDialogManager.enabled = true;        
        UnlockedBackstories = false;
        TriggerStoryCompletedAchievement = false;

        // Check if a story is played
        GameNetworkManager gameNetworkManager = SingletonManager.Get<GameNetworkManager>();
        IDatatableElement storyConfig = null;
        if (gameNetworkManager==null || !gameNetworkManager.IsMultiplayerSession())
            storyConfig = storyDialogManager.GetSelectedStory();

        // Fill heroes list with winning heroes
        WinningHeroes = Hero.GetLevelWinningHeroes();

        // These are the heroes from the premier act's scene.
        StoryDialogConfig storyDialogConfig = storyConfig as StoryDialogConfig;
        StatDialogConfig statDialogConfig = storyConfig as StatDialogConfig;

        if (storyDialogConfig != null)
        {
            List<string> storyHeroes = storyDialogConfig.Heroes.ToList();

            WinningHeroes = WinningHeroes.OrderBy(hero => storyHeroes.IndexOf(hero.Config.Name) != -1 ? storyHeroes.IndexOf(hero.Config.Name) : int.MaxValue).ToList();
        }

        // Clean props
        if(currentPropsHolder != null)
            Destroy(currentPropsHolder);

        // Instantiate props
        bool isDungeonLastLevel = dungeon.IsLastLevel();
        GameObject propsToInstantiate = isDungeonLastLevel ? finalPropsHolder : normalPropsHolder;
        currentPropsHolder = Instantiate(propsToInstantiate, transform.position, transform.rotation) as GameObject;
        currentPropsHolder.transform.parent = transform;
        currentPropsHolder.transform.localScale = propsToInstantiate.transform.localScale;

        // Prepare heroes on the lift
        int  i = 0;
        for (; i < WinningHeroes.Count; i++)
        {            
            liftHeroes[i].BindAndShow(
                WinningHeroes[i].Config.Name,
                i,
                WinningHeroes[i].NetSyncElement.OwnerPlayerID,
                WinningHeroes[i].TamedMob != null && !WinningHeroes[i].TamedMob.Config.Immobile ? WinningHeroes[i].TamedMob.Config.Name : null
            );
        }

        // Hide other heroes slots
        for (; i < liftHeroes.Length; i++)
        {
            liftHeroes[i].Hide();
        }

        // Prepare crystal
        liftCrystal.Show();   

        // Manage light if Lift is being on top of a new dungeon script folder
        // Graphic settings enabled
        if (!GameManager.Preferences.GameGraphicSettings.HxLightTotallyDeactivated)
        {
            newLightToLightManagerAdder = gameObject.GetComponent<LightToLightManagerAdder>();

            // If this script is note present, we have to find the script from default dungeon and call it.                            
            if (newLightToLightManagerAdder == null) // If not found, we copy the data from a prefab situated in the resources folder
            {
                GameObject lightToLightManagerAdderPrefab = Resources.Load("HxLight/PostGenerationDungeon") as GameObject;
                Diagnostics.Assert(lightToLightManagerAdderPrefab != null);

                LightToLightManagerAdder lightToLightManagerAdder = lightToLightManagerAdderPrefab.GetComponent<LightToLightManagerAdder>();
                newLightToLightManagerAdder = gameObject.AddComponent<LightToLightManagerAdder>();
                newLightToLightManagerAdder.LoadFrom(lightToLightManagerAdder);
            }

            newLightToLightManagerAdder.ConvertAllMaterialNow();
        }

        // Prepare camera
        SingletonManager.Get<IGameCameraService>().ActivateCamera(false);
        LiftCamera.enabled = true;

        // Open end level panel
        if (endLevelPanel == null)
        {
            endLevelPanel = SingletonManager.Get<EndLevelPanel>();
        }
        endLevelPanel.Show();

        // Display popin if a story was completed
        if (storyDialogConfig != null)
        {            
            this.audioEventManager.Play2DEvent(new StaticString("Master/Jingles/GlodDialog"));
            storyDialogManager.TriggerStory(storyDialogConfig);
        }
        else if (statDialogConfig != null)
        {
            storyDialogManager.TriggerStatDialog(statDialogConfig);
        }
        else
        {
            endLevelPanel.OnDialogFinished();
        }

        // Play Lift SFX
        if (isDungeonLastLevel)
        {
            LastLiftSFX = this.audioEventManager.Play2DEvent(new StaticString("Master/Events/Elevator_End"));
        }
    }

    public void Hide()
    {
        LiftCamera.enabled = false;
        liftCrystal.Hide();

        foreach (var liftHero in liftHeroes)
            liftHero.Hide();

        // Destroy particules childs of Parirs Particle System
        ParticleSystem[] PariPS = LiftHeroes[0].transform.parent.transform.GetComponentsInChildren<ParticleSystem>();
        foreach (ParticleSystem PS in PariPS)
            Destroy(PS.gameObject);

        if(currentPropsHolder != null)
            Destroy(currentPropsHolder);

        Destroy(newLightToLightManagerAdder);
    }

    public void OnDialogFinished()
    {
        TriggerGameplayEffects();
        
        if (UnlockedBackstories)
            dungeon.EnqueueUnlockNotification(AgeLocalizer.Instance.LocalizeString("%NewBackstoriesUnlocked"), NotificationType.Backstory);

        if (TriggerStoryCompletedAchievement)
        {
            AchievementManagerDOTE achievementManager = SingletonManager.Get<AchievementManagerDOTE>();
            string completeStatisticName = "STORY_COMPLETED_" + storyDialogManager.LastStoryPlayed.Replace(' ', '_').ToUpper();

            try
            {
                StatisticName statisticEnum = completeStatisticName.ToEnum<StatisticName>();
                achievementManager.IncrementStatistic(statisticEnum);
            }
            catch
            {
                Diagnostics.LogError("Achievement for finished story is missing: " + completeStatisticName);
            }
        }
    }

    /// <summary>
    /// Manage VFXs and Murders to temper character displacement
    /// </summary>
    private void TriggerGameplayEffects()
    {
        // If a murder is to be triggered, let it take care of VFX trigger
        if (TriggerMurder() == false)
            // If not, trigger VFX directly
            TriggerVFXs();
    }

    private void TriggerVFXs()
    {
        // Play VFX for owner (if any)
        if (storyDialogManager != null && storyDialogManager.VFXsToPlay != null && storyDialogManager.VFXsToPlay.Count > 0)
        {
            audioEventManager.Play2DEvent(new StaticString("Master/Jingles/DialogBonus")); // Jingle

            foreach (var vfxEntry in storyDialogManager.VFXsToPlay)
            {
                GameObject vfx = (GameObject)Instantiate(vfxEntry.Value, vfxEntry.Key.position, Quaternion.identity);
                vfx.transform.parent = vfxEntry.Key;
                vfx.name = "LiftOwnerVFX";
            }
        }

        // Unregister murder event if any (triggered to handle the VFX at the right time)
        if (storyDialogManager.MurderToPlay.Value != null)
            storyDialogManager.MurderToPlay.Value.SpriteAnimation.UnmonitorAnimEvent("OnDeathEnd", TriggerVFXs);
    }

    private bool TriggerMurder()
    {
        if (storyDialogManager != null)
        {
            if (storyDialogManager.MurderToPlay.Key != null)
            {
                // Murder
                storyDialogManager.MurderToPlay.Key.Attack(storyDialogManager.MurderToPlay.Value.HeroLiftNumber);
                storyDialogManager.MurderToPlay.Key.SpriteAnimation.MonitorAnimEvent("OnAttackHit", TriggerDeath);
                audioEventManager.Play2DEvent(new StaticString("Master/Jingles/DialogMurder")); // Jingle
                return true;
            }
        }

        return false;
    }

    private void TriggerDeath()
    {
        if (storyDialogManager != null)
        {
            if (storyDialogManager.MurderToPlay.Key != null)
            {
                storyDialogManager.MurderToPlay.Key.SpriteAnimation.UnmonitorAnimEvent("OnAttackHit", TriggerDeath);

                // Death
                storyDialogManager.MurderToPlay.Value.Die();
                storyDialogManager.MurderToPlay.Value.SpriteAnimation.MonitorAnimEvent("OnDeathEnd", TriggerVFXs);
                
                // Remove killed hero from the player's recruited heroes
                var winningHero = Hero.LocalPlayerActiveRecruitedHeroes.FirstOrDefault(hero => hero.Config.Name == storyDialogManager.MurderToPlay.Value.HeroName);
                Diagnostics.Assert(winningHero != null && winningHero.HealthCpnt != null);
                winningHero.HealthCpnt.Kill();
            }
        }
    }
}
