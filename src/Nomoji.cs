/*
 * Filters characters out of strings, either by Unicode category or by a fixed emoji test. Each
 * char is judged on its own, and the chars that are kept are rebuilt into a new string. The
 * extension methods forward to the static Nomoji methods.
 */
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;

/// <summary>
/// Extension method over a string; strings cannot change, so the filtered text is returned.
/// </summary>
public static class NomojiExtension
{
    public static string RemoveEmoji(this string s)
    {
        return Nomoji.CleanString(s);
    }

    public static bool IsOfCategory(this char c, UnicodeCategory[] categories)
    {
        return Nomoji.IsOfCategory(c, categories);
    }
}

public class Nomoji : MonoBehaviour
{
    public static string AllowOnlyCategories(string s, UnicodeCategory[] allowed)
    {
        // An empty allowed array keeps nothing and returns an empty string.
        var charsWithoutEmoji = s.ToCharArray().Where(c => IsOfCategory(c, allowed));
        return new string(charsWithoutEmoji.ToArray());
    }

    public static string CleanBlockedCategories(string s, UnicodeCategory[] blocked)
    {
        // An empty blocked array keeps every char and returns a new string equal to s.
        var charsWithoutEmoji = s.ToCharArray().Where(c => !IsOfCategory(c, blocked));
        return new string(charsWithoutEmoji.ToArray());
    }

    public static bool IsOfCategory(char c, UnicodeCategory[] categories)
    {
        UnicodeCategory category = char.GetUnicodeCategory(c);

        // This is a linear scan, so duplicates in categories are harmless, and an empty array
        // gives false.
        foreach (var category1 in categories)
        {
            if (category == category1)
                return true;
        }

        return false;
    }

    public static bool HasEmoji(string s)
    {
        // Counts every match rather than stopping at the first one; any count above zero gives
        // true.
        var emojiCount = s.ToCharArray().Where(c => IsEmoji(c)).Count();
        return emojiCount > 0 ? true : false;
    }


    public static string CleanString(string s)
    {
        var charsWithoutEmoji = s.ToCharArray().Where(c => !IsEmoji(c));

        //// Change the previous character back into a string.
        return new string(charsWithoutEmoji.ToArray());
    }

    public static string ReplaceString(string s)
    {

        string result = string.Empty;
        // Each emoji char becomes exactly one asterisk, so the result has the same length as s;
        // e.g. a©b becomes a*b.
        foreach (var c in s.ToCharArray())
        {
            if (IsEmoji(c))
            {
                result += "*";
            }
            else
            {
                result += c;
            }
        }

        return result;
    }

    public static bool IsEmoji(char c)
    {
        UnicodeCategory category = char.GetUnicodeCategory(c);

        // Enclosing and non-spacing marks count as emoji whatever their code value, so combining
        // accents are removed too.
        if (category == UnicodeCategory.EnclosingMark)
            return true;

        if (category == UnicodeCategory.NonSpacingMark)
            return true;

        bool emoji = false;
        // Bounds are inclusive and the tests run in order. The first matching range decides, and a
        // char that falls in none of them stays false.
        if (8448 <= c && c <= 10239)
        {
            emoji = true;
        }

        // http://unicode-table.com/en/blocks/miscellaneous-symbols-and-arrows/
        else if (11013 <= c && c <= 11015)
        {
            emoji = true;
        }

        // http://unicode-table.com/en/blocks/supplemental-arrows-b/
        else if (10548 <= c && c <= 10549)
        {
            emoji = true;
        }

        else if (12951 <= c && c <= 12953)
        {
            emoji = true;
        }

        else if (c == 169 ||    //copyright
                    c == 174 ||    //registered
                    c == 12349 ||
                    c == 12336 || //Wavy Dash
                    c == 11093 ||
                    c == 11036 ||
                    c == 11035 ||
                    c == 11088
            )
        {
            emoji = true;
        }


        return emoji;
    }

}
