/*
 * Holds GDPR status entry points and the right-to-left support used when
 * GameUtils.app_localization is "ar". FlipArabianLocalization mirrors a UI hierarchy.
 * SplitArabianToLines word-wraps text by measured width and restores link tags through CreateLine
 * and SwitchTags. AnalizeArabian and GetLinks work as a pair: the first rewrites reversed link
 * markup into plain <a> tags and records each tag text with its URL in a LinkPair, and the second
 * later maps each tag in the final text back to its URL by exact text match.
 */
using System;
using System.Text;
using System.Linq;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

public static class GdprHelper
{
    /// <summary>
    /// Matches link markup written backwards, such as "&gt;a&lt;...&gt;a/&lt;", with the slash
    /// allowed on either side of the a and at most one line break inside.
    /// </summary>
    private const string HYPERLINK_REVERSE_TAG_PATTERN = ">/?a/?<.*?\n?.*?>/?a/?<";
    /// <summary>
    /// Matches one reversed tag so it can be stripped, leaving only the link text.
    /// </summary>
    private const string TAG_REVERSE_PATTERN = ">.*?<";

    public enum GdprType { None, OnePage, TwoPages, Accepted };

    public static void RequestGdprType(string unityObjectName, string methodName)
    {
    }

    public static void GetGdprStatus()
    {
    }

    public static bool IsGdprAccepted()
    {
        bool res = false;
        return res;
    }

    public static void AcceptGdpr()
    {
    }

    public static void FlipArabianLocalization(Transform transform, params Transform[] exclude)
    {
        // Any localization other than "ar" leaves the hierarchy untouched.
        if (GameUtils.app_localization != "ar")
            return;

        // Negating the x scale mirrors each direct child and its subtree around the parent.
        for (int i = 0; i < transform.childCount; ++i)
        {
            var child = transform.GetChild(i);
            var scale = child.localScale;
            scale.x *= -1;
            child.localScale = scale;
        }

        // Excluded transforms get one more flip, which undoes the mirroring for an excluded direct
        // child.
        if (exclude != null)
        {
            for (int i = 0; i < exclude.Length; ++i)
            {
                var excludeItem = exclude[i];
                var excludeScale = excludeItem.localScale;
                excludeScale.x *= -1;

                excludeItem.localScale = excludeScale;
            }
        }

        // Each Text, including inactive ones, gets its own flip, so under one mirrored parent its
        // net scale is positive and the glyphs stay readable. Left and right alignments swap, and
        // centred ones are left alone.
        var texts = transform.GetComponentsInChildren<Text>(true);
        foreach (var t in texts)
        {
            var scale = t.transform.localScale;
            scale.x *= -1;
            t.transform.localScale = scale;
            switch (t.alignment)
            {
                case TextAnchor.UpperLeft:
                    t.alignment = TextAnchor.UpperRight;
                    break;
                case TextAnchor.UpperRight:
                    t.alignment = TextAnchor.UpperLeft;
                    break;
                case TextAnchor.MiddleLeft:
                    t.alignment = TextAnchor.MiddleRight;
                    break;
                case TextAnchor.MiddleRight:
                    t.alignment = TextAnchor.MiddleLeft;
                    break;
                case TextAnchor.LowerLeft:
                    t.alignment = TextAnchor.LowerRight;
                    break;
                case TextAnchor.LowerRight:
                    t.alignment = TextAnchor.LowerLeft;
                    break;
            }
        }
    }

    public static List<LinkPair> AnalizeArabian(ref string inputString, string[] links)
    {
        var matches = Regex.Matches(inputString, HYPERLINK_REVERSE_TAG_PATTERN);
        string res = inputString;
        var pairs = new List<LinkPair>();

        for (int i = 0; i < matches.Count; ++i)
        {
            // Matches are taken from the end of the string while links are taken from the start,
            // so links[0] goes with the last match; links needs at least one entry per match.
            var match = matches[matches.Count - 1 - i];
            var link = links[i];

            // A multi-word link is split into one <a> tag per word, all paired with the same URL,
            // so line wrapping can break between its words: ">a<dlrow olleh>a/<" becomes
            // "<a>dlrow</a> <a>olleh</a>".
            if (match.Value.Contains(" "))
            {
                var withoutTags = Regex.Replace(match.Value, TAG_REVERSE_PATTERN, string.Empty);
                var reverseSplit = withoutTags.Split(' ');

                var builder = new StringBuilder();

                for (int j = 0; j < reverseSplit.Length; ++j)
                {
                    var newTag = string.Format("<a>{0}</a>", reverseSplit[j]);
                    if (j != 0)
                        builder.Append(" ");
                    builder.Append(newTag);
                    pairs.Add(new LinkPair(newTag, link));
                }

                // Replace swaps every occurrence of this exact match text, not only this one.
                res = res.Replace(match.Value, builder.ToString());   
            }
            else
            {
                var replaceString = Regex.Replace(match.Value, TAG_REVERSE_PATTERN, string.Empty);
                replaceString = string.Format("<a>{0}</a>", replaceString);
                res = res.Replace(match.Value, replaceString);
                pairs.Add(new LinkPair(replaceString, link));
            }
        }

        inputString = res;
        return pairs;
    }

    public static string[] GetLinks(string inputString, List<LinkPair> pairs)
    {
        var links = Regex.Matches(inputString, "<.*?>.*?<.*?>");
        var outputLinks = new string[links.Count];
        for (int i = 0; i < links.Count; ++i)
        {
            // First throws if no recorded pair has exactly this tag text, so the input must be
            // text rewritten by AnalizeArabian.
            outputLinks[i] = pairs.First(x => x.Text == links[i].Value).Link;
        }
        return outputLinks;
    }

    public static string SplitArabianToLines(string inputString, Text textComp, float rectWidth)
    {
        if (GameUtils.app_localization != "ar")
            return inputString;

        // Words are reversed so lines fill from the end of the string, and CreateLine restores
        // word order inside each line. "A B C D" with room for two words gives "C D\nA B".
        var split = inputString.Split(' ');
        split = split.Reverse().ToArray();

        var generator = textComp.cachedTextGenerator;
        var settings = textComp.GetGenerationSettings(Vector2.zero);
        var lines = new List<string>();
        float currWidth = 0;

        var words = new List<string>();
        for (int i = 0; i < split.Length; ++i)
        {
            var split_item = split[i];

            var checkValue = split_item;
            // Width is measured without tags, plus a leading space for any word after the first on
            // a line.
            checkValue = Regex.Replace(checkValue, "<.*?>", string.Empty);
            if (words.Count != 0)
                checkValue += " ";
            
            float curW = generator.GetPreferredWidth(checkValue, settings);

            // A word wider than the whole rect still starts a line on its own rather than being
            // dropped.
            if (currWidth + curW <= rectWidth || words.Count == 0)
            {
                currWidth += curW;
                words.Add(split_item);
            }
            else
            {
                var line = CreateLine(words);
                words.Clear();
                lines.Add(line);
                words.Add(split_item);
                currWidth = curW;
            }
        }

        if (words.Count != 0)
        {
            var line = CreateLine(words);
            words.Clear();
            lines.Add(line);
        }

        int lastIndex = lines.Count - 1;
        var build = new StringBuilder();
        for (int i = 0; i < lines.Count; ++i)
        {
            build.Append(lines[i]);
            if (i != lastIndex)
                build.Append("\n");
        }
        return SwitchTags(build.ToString());
    }

    private static string SwitchTags(string inputString)
    {
        // Wrapping can leave a tag pair in swapped order, such as "</a>word<a>". Each pair is
        // rebuilt as "<a>word</a>", while text between matches is copied as it is.
        var matches = Regex.Matches(inputString, "</?a/?>.*?</?a/?>");
        StringBuilder build = new StringBuilder();

        int pos = 0;
        foreach (Match match in matches)
        {
            build.Append(inputString.Substring(pos, match.Index - pos));
            pos = match.Index + match.Length;
            string value = match.Value;
            value = Regex.Replace(value, "<.*?>", string.Empty);
            value = string.Format("<a>{0}</a>", value);
            build.Append(value);
        }

        string remainder = inputString.Substring(pos, inputString.Length - pos);
        build.Append(remainder);

        return build.ToString();
    }

    private static string CreateLine(List<string> words)
    {
        var builder = new StringBuilder();   
        int idx = words.Count - 1;
        for (int i = idx; i >= 0; --i)
        {
            if (i == idx)
                builder.Append(words[i]);
            else
            {
                builder.Append(' ');
                builder.Append(words[i]);
            }
        }

        return builder.ToString();
    }

    public class LinkPair
    {
        public string Text;
        public string Link;

        public LinkPair(string text, string link)
        {
            Text = text;
            Link = link;
        }
    }
}
