/*
 * A localizable error made of a key and an optional subject. The static Add helpers append to a
 * list only when one is given. Messages are built by prefixing the key with "%", localizing it and
 * inserting the subject wherever "{0}" appears. Errors sort by key, then by subject.
 */
using System;
using System.Collections.Generic;

public struct GuiError : IComparable, IComparable<GuiError>
{
    public GuiError(string key, string subject)
    {
        this.Key = key;
        this.Subject = subject;
    }

    public GuiError(string key)
    {
        this.Key = key;
        this.Subject = string.Empty;
    }

    public static void Add(List<GuiError> guiErrors, string key)
    {
        if (guiErrors != null)
        {
            guiErrors.Add(new GuiError(key));
        }
    }

    public static void Add(List<GuiError> guiErrors, string key, string subject)
    {
        if (guiErrors != null)
        {
            guiErrors.Add(new GuiError(key, subject));
        }
    }

    /// <summary>
    /// Only the first error is turned into text, and an empty list gives an empty string. The list
    /// itself must not be null, since Count is read directly.
    /// </summary>
    public static string FirstLocalizedMessage(List<GuiError> guiErrors, string suffix = null)
    {
        if (guiErrors.Count > 0)
        {
            return guiErrors[0].LocalizedMessage(suffix);
        }
        return string.Empty;
    }

    /// <summary>
    /// The suffix is appended before the "%" check, so key "NoGold" with suffix "Short" becomes
    /// "%NoGoldShort". The key plus suffix must not be empty, because its first character is read.
    /// </summary>
    public string LocalizedMessage(string suffix = null)
    {
        string localizationKey =Key;
        if (suffix != null)
        {
            localizationKey += suffix;
        }
        if (localizationKey[0] != '%')
        {
            localizationKey = "%" + localizationKey;
        }
        string localizedText = AgeLocalizer.Instance.LocalizeString(localizationKey);
        if (localizedText.Contains("{0}"))
        {
            return string.Format(localizedText, Subject);
        }
        return localizedText;
    }

    public int CompareTo(GuiError other)
    {
        if (Key != other.Key)
        {
            return Key.CompareTo(other.Key);
        }
        return Subject.CompareTo(other.Subject);
    }

    public int CompareTo(object obj)
    {
        return this.CompareTo((GuiError)obj);
    }

    public override string ToString()
    {
        return this.LocalizedMessage(null);
    }

    public string Key;

    public string Subject;
}
