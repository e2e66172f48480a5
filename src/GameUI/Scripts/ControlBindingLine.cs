/*
 * Runs one row of the options screen for a single control. Its title comes from the last segment
 * of the control's registry path, and each text field shows one binding. When a field gains focus,
 * its binding is cleared and "???" is shown. Key presses build either a single key or a modifier
 * plus key, then focus is cleared. Losing focus hands the whole bindings list and the field index
 * to the parent OptionsPanel, which can call UpdateBindingText back. The bindings copy and
 * bindingIndex are the state shared along this path.
 */
namespace GameUI.Scripts
{
    using System;
    using System.Collections.Generic;
    using Cyrotor;
    using Cyrotor.Unity.Framework;
    using UnityEngine;

    public class ControlBindingLine : MonoBehaviour
    {
        #region Fields

        public AgePrimitiveLabel BindingTitle;

        public KeyBindingTextField[] BindingTextFields;

        private StaticString controlRegistryPath;

        /// <summary>
        /// One entry per text field; each holds a KeyCode name or two names joined by "+".
        /// </summary>
        private List<string> bindings;

        private OptionsPanel parent;

        /// <summary>
        /// Set when a field loses focus and read by UpdateBindingText, so that callback only makes
        /// sense after a focus loss.
        /// </summary>
        private int bindingIndex;

        private RequesterPanel requesterPanel;

        #endregion

        #region Methods

        public void RefreshContent(StaticString controlRegistryPath, List<string> bindings, OptionsPanel parent)
        {
            Diagnostics.Assert(!StaticString.IsNullOrEmpty(controlRegistryPath));
            Diagnostics.Assert(bindings != null);
            Diagnostics.Assert(bindings.Count == this.BindingTextFields.Length);
            this.controlRegistryPath = controlRegistryPath;
            // The list is copied, so edits made while capturing keys do not touch the caller's
            // list until the parent applies them.
            this.bindings = new List<string>(bindings);
            this.parent = parent;

            string[] bindingNameSegments = this.controlRegistryPath.ToString().Split('/');
            if (bindingNameSegments.Length == 0)
            {
                Diagnostics.LogError("The registry path {0} is empty", this.controlRegistryPath);
                return;
            }
            // The title is a localization key built from the last path segment; for example, a
            // path "Controls/Camera/Zoom" gives "%ControlBindingsZoom".
            this.BindingTitle.Text = "%ControlBindings" + bindingNameSegments[bindingNameSegments.Length - 1];
            for (int i = 0; i < this.bindings.Count; i++)
            {
                this.BindingTextFields[i].ReplaceInputText(this.LocalizeKeyCodeCombination(this.bindings[i]));
            }
        }

        private void OnBindingGainFocus(GameObject caller)
        {
            // The binding becomes "None" while the field waits for input; LocalizeKeyCode turns
            // "None" into an empty string if it is shown before a key arrives.
            int fieldIndex = Array.IndexOf<KeyBindingTextField>(this.BindingTextFields, caller.GetComponent<KeyBindingTextField>());
            this.bindings[fieldIndex] = KeyCode.None.ToString();
            this.BindingTextFields[fieldIndex].ReplaceInputText("???");
        }

        private void OnBindingLooseFocus(GameObject caller)
        {
            if (this.parent == null || this.BindingTextFields == null || this.BindingTextFields.Length == 0)
            {
                return;
            }
            this.bindingIndex = Array.IndexOf(this.BindingTextFields, caller.GetComponent<KeyBindingTextField>());
            // The field's position becomes bindingIndex, and the full list goes to the parent,
            // which decides whether to apply the change.
            this.parent.ChangeControlBinding(this.controlRegistryPath, this.bindings, this.bindingIndex, this);
        }

        public void UpdateBindingText(List<string> bindings)
        {
            // Reads the text from the list passed in, not from this row's own copy.
            this.BindingTextFields[this.bindingIndex].ReplaceInputText(this.LocalizeKeyCodeCombination(bindings[bindingIndex]));
        }

        private void OnBindingKeyDown(GameObject caller)
        {
            int index = Array.IndexOf(this.BindingTextFields, caller.GetComponent<KeyBindingTextField>());
            // At least one key must be pressed when this fires, since the first pressed key is
            // read before the count is checked.
            KeyCode keyCode = this.BindingTextFields[index].KeysCurrentlyPressed[0];
            if (this.BindingTextFields[index].KeysCurrentlyPressed.Count == 1)
            {
                switch (keyCode)
                {
                    // A lone modifier is stored and shown with "+???". Focus is kept, so the next
                    // key press can complete the combination.
                    case KeyCode.LeftControl:
                    case KeyCode.RightControl:
                    case KeyCode.LeftAlt:
                    case KeyCode.RightAlt:
                    case KeyCode.LeftCommand:
                    case KeyCode.RightCommand:
                        this.bindings[index] = keyCode.ToString();
                        this.BindingTextFields[index].ReplaceInputText(this.LocalizeKeyCode(this.bindings[index]) + "+???");
                        return;
                }
            }
            bool useSingleKey;
            if (this.BindingTextFields[index].KeysCurrentlyPressed.Count == 1)
            {
                useSingleKey = true;
            }
            else
            {
                int count = this.BindingTextFields[index].KeysCurrentlyPressed.Count;
                if (count == 2)
                {
                    // Two keys where the second is Escape still count as a single key, the first
                    // one.
                    useSingleKey = (this.BindingTextFields[index].KeysCurrentlyPressed[1] == KeyCode.Escape);
                }
                else
                {
                    useSingleKey = false;
                }
            }
            if (useSingleKey)
            {
                this.bindings[index] = keyCode.ToString();
            }
            else
            {
                KeyCode secondKeyCode = this.BindingTextFields[index].KeysCurrentlyPressed[1];
                // The second key is appended to the stored binding; for example, a stored
                // "LeftControl" becomes "LeftControl+S". Clearing focus below then fires
                // OnBindingLooseFocus.
                this.bindings[index] = this.bindings[index] + "+" + secondKeyCode;
            }
            AgeManager.Instance.FocusedControl = null;
        }

        /// <summary>
        /// Localizes each "+"-separated part and joins them with " + "; for example,
        /// "LeftControl+S" becomes the localized names of LeftControl and S with spaces around the
        /// plus sign.
        /// </summary>
        private string LocalizeKeyCodeCombination(string combinedKeyCodes)
        {
            string[] keyCodes = combinedKeyCodes.Split(new char[]
            {
                '+'
            });
            for (int i = 0; i < keyCodes.Length; i++)
            {
                keyCodes[i] = this.LocalizeKeyCode(keyCodes[i]);
            }
            return string.Join(" + ", keyCodes);
        }

        private string LocalizeKeyCode(string keyCode)
        {
            // Empty input and "None" both give an empty string.
            if (string.IsNullOrEmpty(keyCode) || keyCode.ToEnum<KeyCode>() == KeyCode.None)
            {
                return string.Empty;
            }
            string localizationKey = "%KeyCode" + keyCode;
            string localizedKeyCode = AgeLocalizer.Instance.LocalizeString(localizationKey);
            // The localizer hands back the key itself when it has no entry, so in that case the
            // raw KeyCode name is shown.
            if (localizedKeyCode != localizationKey)
            {
                return localizedKeyCode;
            }
            return keyCode;
        }

        #endregion
    }
}
