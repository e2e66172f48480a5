/*
 * Shows a hero, and optionally a tamed mob, on a numbered lift slot, and plays its attack and
 * death animations. BindAndShow records the hero's identity, loads its clips, faces it forward and
 * enables the light manager. Hide stops both animations and disables the light manager. Attack
 * turns toward the victim only for slot pairs 0–1 and 2–3.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteAnimationRuntime2))]
public class LiftHero : MonoBehaviour {

    [SerializeField]
    private SpriteAnimationRuntime2 tamedMobSpriteAnimation;

    private SpriteRendererToLightManager spriteRendererToLightManager;

    public SpriteAnimationRuntime2 SpriteAnimation { get; private set; }
    public string HeroName { get; private set; }
    public int HeroLiftNumber { get; private set; }
    public ulong OwnerPlayerId { get; private set; }

    void Awake()
    {
        SpriteAnimation = GetComponent<SpriteAnimationRuntime2>();

        spriteRendererToLightManager = GetComponent<SpriteRendererToLightManager>();
    }

    public void BindAndShow(string heroName, int heroLiftNumber, ulong ownerId, string tamedMobName)
    {
		HeroName = heroName;
		HeroLiftNumber = heroLiftNumber;
		OwnerPlayerId = ownerId;

        // Strips the prefix from the clip path: "Hero_X" loads "SpriteAnimations/Hero/X".
        SpriteAnimation.OverrideClipsFromPath("SpriteAnimations/Hero/" + heroName.Replace("Hero_", string.Empty));
        SpriteAnimation.SetAnimDirection(Vector3.forward);
        SpriteAnimation.Play();

        if (!string.IsNullOrEmpty(tamedMobName))
        {
            // "Mob_X" loads "SpriteAnimations/Mob/X".
            tamedMobSpriteAnimation.OverrideClipsFromPath("SpriteAnimations/Mob/" + tamedMobName.Replace("Mob_", string.Empty));
            tamedMobSpriteAnimation.SetAnimDirection(Vector3.forward);
            tamedMobSpriteAnimation.Play();
        }

        // Activate the black light manager because it is disabled during design time 
        if (spriteRendererToLightManager != null)
            spriteRendererToLightManager.enabled = true;
    }

    public void Attack(int victimLiftNumber)
    {
        Vector3 dir = Vector3.zero;
        // Hero 0 attacking victim 1 faces left, and 3 attacking 2 faces forward. Slots 1 and 2
        // also differ by one but match no case, so dir stays zero.
        if (Mathf.Abs(HeroLiftNumber - victimLiftNumber) == 1)
        {
            if (HeroLiftNumber == 0 && victimLiftNumber == 1)
                dir = Vector3.left;
            else if (HeroLiftNumber == 1 && victimLiftNumber == 0)
                dir = Vector3.right;
            else if (HeroLiftNumber == 2 && victimLiftNumber == 3)
                dir = Vector3.back;
            else if (HeroLiftNumber == 3 && victimLiftNumber == 2)
                dir = Vector3.forward;
        }
        // For an unsupported pair, a warning is logged and the previous facing is kept; the attack
        // trigger below still fires.
        if (dir == Vector3.zero)
        {
            Cyrotor.Diagnostics.LogWarning("Unsupported dialog murder positions: {0} shooting at {1}", HeroLiftNumber, victimLiftNumber );
        }
        else
        {
            SpriteAnimation.SetAnimDirection(dir);
        }
        SpriteAnimation.Trigger(SpriteAnimationTrigger.OnAttack);
    }

    public void Die()
    {
        SpriteAnimation.Trigger(SpriteAnimationTrigger.OnDeath);
    }

    public void Hide()
    {
        SpriteAnimation.Stop();
        // The tamed mob animation is hidden even when no mob was bound.
        tamedMobSpriteAnimation.Hide();

        // Disable the black light manager because it is enabled during design time 
        if (spriteRendererToLightManager != null)
            spriteRendererToLightManager.enabled = false;
    }

}
