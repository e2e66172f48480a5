/*
 * One step of a story dialog, read from XML. It holds the sentences and the gameplay results:
 * unlocked backstories, new descriptors and an optional murder. It also holds a threshold on
 * floors spent together.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public class StoryDialogStepConfig : IDatatableElement {

  [XmlIgnore] public StaticString Name { get; private set; }
  [XmlAttribute("Name")] public string XmlSerializableName { get { return (string)Name; } set { Name = value; } }
  /// <summary>
  /// Integer threshold taken from the MinFloorTogether attribute.
  /// </summary>
  [XmlAttribute("MinFloorTogether")] public int MinFloorTogether { get; private set; }
  [XmlArray("Sentences"), XmlArrayItem(typeof(StorySentenceConfig), ElementName = "Sentence")]
  public StorySentenceConfig[] Sentences { get; set; }
  [XmlArray("BackstoriesUnlocked"), XmlArrayItem(typeof(BackstoryConfig), ElementName = "Backstory")]
  public BackstoryConfig[] BackstoriesUnlocked { get; private set; }
  [XmlArray("NewDescriptors"), XmlArrayItem(typeof(DialogGameplayAddDescriptorConfig), ElementName = "NewDescriptor")]
  public DialogGameplayAddDescriptorConfig[] NewDescriptors { get; private set; }
  /// <summary>
  /// This is a single element, not an array, so the serializer leaves it null when the step has no
  /// Murder element.
  /// </summary>
  [XmlElement(typeof(DialogGameplayMurderConfig), ElementName = "Murder")]
  public DialogGameplayMurderConfig Murder { get; private set; }
}
