/*
 * Puts the localized locKey text into the sibling TextMesh. When maxLineLength is positive, it
 * wraps the text on spaces. It can also be run from the context menu.
 */
using Cyrotor.Unity.Localization;
using UnityEngine;

public class TextMeshModifier : MonoBehaviour
{
  [SerializeField]
  private string locKey;
  [SerializeField]
  private int maxLineLength = -1;
  private TextMesh textMesh;

  [ContextMenu("Format text")]
  public void FormatText()
  {
    this.textMesh = this.GetComponent<TextMesh>();
    this.textMesh.text = AgeLocalizer.Instance.LocalizeString(this.locKey);
    if (this.maxLineLength <= 0)
      return;
    char ch1 = ' ';
    char ch2 = '\n';
    string[] strArray = this.textMesh.text.Split(new char[1]
    {
      ch1
    });
    this.textMesh.text = string.Empty;
    string str = string.Empty;
    foreach (string text in strArray)
    {
      // A new line starts when the next word would push the current line past the limit. With a
      // limit of 10, "aa bbbb cccccc" becomes "aa bbbb \ncccccc \n": lines keep a trailing space
      // and the text ends with a newline.
      if (str.Length + text.Length > this.maxLineLength)
      {
        this.textMesh.text = this.textMesh.text + str + ch2;
        str = string.Empty;
      }
      str = str + text + ch1;
    }
    this.textMesh.text = this.textMesh.text + str + ch2;
  }
}
