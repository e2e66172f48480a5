/*
 * Situation dialog entry with a trigger probability. CheckSituationDialog rolls against it and, on
 * success, shows a random localized line for the speaking hero and queues it as a dungeon
 * notification.
 */
using Cyrotor;
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class DialogueSituationConfig : IDatatableElement
{
	public DialogueSituationConfig()
	{
	}

	[XmlIgnore]
	public StaticString Name { get; private set;}
	
	[XmlAttribute("Name")]
	public string XmlSerializableName
	{
		get
		{
			return this.Name;
		}
		set
		{
			this.Name = value;
		}
	}

	[XmlAttribute("Probabilty")]
	public float Probabilty {get; private set; }
    
    public void CheckSituationDialog(Hero speaker, float duration)
    {
        float chance = RandomGenerator.RangeFloat(0f, 1f);
        if (chance <= Probabilty)
        {
            if (speaker.Config != null)
            {
                if (speaker.Config.SituationDialogCount != null)
                {
                    // The hero's per-situation count bounds the variant, and adding 1 makes a draw
                    // of 0 select suffix 1.
                    int rand = RandomGenerator.RangeInt(0, speaker.Config.SituationDialogCount[Name]) + 1;

                    string localizationKey = "%" + speaker.Config.Name + "_SituationDialog_" + Name + rand.ToString();
                    string localized = AgeLocalizer.Instance.LocalizeString(localizationKey);

                    // The localizer returned the key unchanged, which is taken to mean there is no
                    // translation for this variant, so nothing is shown.
                    if (localized == localizationKey)
                    {
                        return;
                    }

                    speaker.DisplayDialogPanel(localized, duration);
                    SingletonManager.Get<Dungeon>(true).EnqueueDialogNotification(localized, speaker.Config.Name);
                }
            }
        }
    }
}
