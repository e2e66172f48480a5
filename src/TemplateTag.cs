using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;


[Serializable]
public class TemplateTag
{
    /// <summary>
    /// A control value such as "A|B" is satisfied if the template has A or B in the same category.
    /// </summary>
    public static readonly char TagValueSeparator = '|';
    
    public TemplateTagCategory Category;
    public string Value;

    public TemplateTag(TemplateTagCategory categoryPrefix, string tag)
    {
        this.Category = categoryPrefix;
        this.Value = tag;
    }

    public TemplateTag(string tag)
    {
        this.Category = TemplateTagCategory.Default;
        this.Value = tag;
    }    

    /// <summary>
    /// Validate or not the template slot candidates with specified tags on the template slot.
    /// </summary>
    /// <param name="tags">The tags of the template to compare.</param>
    /// <param name="controlTags">The tags to compare with.</param>
    public static bool CheckTags(TemplateTag[] tags, TemplateTag[] controlTags, bool strictCheck)
    {
        if (controlTags.Length < 1)
        {
            return true;
        }

        // In non-strict mode an empty template falls through; every category is then missing and
        // skipped, so the result is true.
        if ((controlTags.Length >= 1) && (tags.Length < 1) && (strictCheck == true))
        {
            //slot have some tags but the template don't so this template can't fit this slot
            return false;
        }
              
        // dictionary of list template tags declared to be compared with slots after
        Dictionary<TemplateTagCategory, List<string>> templateTagsDictionnaryByCategory = new Dictionary<TemplateTagCategory,List<string>>();
        // Only template tags are range-expanded. "Room[1-3]" becomes Room1, Room2 and Room3. When
        // min > max nothing is added, and leading zeros are lost, so "[01-02]" gives 1 and 2.
        Regex r = new Regex(@"^(?<start>[a-zA-Z]*)\[(?<min>[0-9]+)\-(?<max>[0-9]+)\](?<end>[a-zA-Z]*)$");
        Match m;
        int min;
        int max;
        string start;
        string end;
        foreach (TemplateTag templateTag in tags)
        {
            if (templateTagsDictionnaryByCategory.ContainsKey(templateTag.Category) == false)
            {
                templateTagsDictionnaryByCategory.Add(templateTag.Category, new List<string>());
            }

            m = r.Match(templateTag.Value);
            if (m.Success)
            {
                start = m.Groups["start"].Value;
                end = m.Groups["end"].Value;
                min = int.Parse(m.Groups["min"].Value);
                max = int.Parse(m.Groups["max"].Value);
                for (int i = min; i <= max; ++i)
                {
                    templateTagsDictionnaryByCategory[templateTag.Category].Add(start + i + end);
                }
            }
            else
            {
                templateTagsDictionnaryByCategory[templateTag.Category].Add(templateTag.Value);
            }
        }

        // dictionary of list candidate tags declared to be compared with templates after
        Dictionary<TemplateTagCategory, List<string>> candidateTagsDictionnaryByCategory = new Dictionary<TemplateTagCategory, List<string>>();
        foreach (TemplateTag candidateTag in controlTags)
        {
            if (candidateTagsDictionnaryByCategory.ContainsKey(candidateTag.Category) == false)
            {
                candidateTagsDictionnaryByCategory.Add(candidateTag.Category, new List<string>());
            }
            candidateTagsDictionnaryByCategory[candidateTag.Category].Add(candidateTag.Value);
        }
        
        // for each category, we iterate the list of candidate tags declared
        // we split them because they could be a list of join tags value like "TOTO|NTHG"
        Dictionary<TemplateTagCategory, List<string>>.KeyCollection dicKeys = candidateTagsDictionnaryByCategory.Keys;
        bool tagOK;
        string[] splittedValueTag = null;
        foreach (TemplateTagCategory key in dicKeys)
        {
            // In strict mode the template must have every control category; otherwise a missing
            // category is ignored.
            if (templateTagsDictionnaryByCategory.ContainsKey(key) == false)
            {
                // if we are in strict mode, stop now, else iterate to next category
                if (strictCheck)
                {
                    return false;
                }
                continue;
            }

            foreach (string valueTag in candidateTagsDictionnaryByCategory[key])
            {
                tagOK = false;
                splittedValueTag = valueTag.Split(TemplateTag.TagValueSeparator);

                foreach (string splitedTag in splittedValueTag)
                {
                    if (templateTagsDictionnaryByCategory[key].Contains(splitedTag))
                    {
                        tagOK = true;
                        break;
                    }
                }

                // A single unmet control value fails the whole check.
                if (tagOK == false)
                {
                    return false; 
                }
            }
        }
        return true;
    }
}
