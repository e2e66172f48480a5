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

    public static string FirstLocalizedMessage(List<GuiError> guiErrors, string suffix = null)
    {
        if (guiErrors.Count > 0)
        {
            return guiErrors[0].LocalizedMessage(suffix);
        }
        return string.Empty;
    }

    public string LocalizedMessage(string suffix = null)
    {
        string text =Key;
        if (suffix != null)
        {
            text += suffix;
        }
        if (text[0] != '%')
        {
            text = "%" + text;
        }
        string text2 = AgeLocalizer.Instance.LocalizeString(text);
        if (text2.Contains("{0}"))
        {
            return string.Format(text2, Subject);
        }
        return text2;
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
