/*
 * Checks email and phone text against regular expressions and logs a line on each failure.
 */
using System.Text.RegularExpressions;
using UnityEngine;

public class RegexHelper
{
    public static bool IsValidEmail(string email)
    {
        Regex match = new Regex(@"^([\w-\.+]+)@(([[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([\w-]+\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(]?)$");    
        if (!match.IsMatch(email))
        {
            Debug.Log("NON-MATCH REGEX");
            return false;
        }
        return true;
    }

    public static bool IsValidPhone(string phone)
    {
        // The pattern is unanchored, so any matching substring passes; e.g. call (212) 555-1234
        // matches. The first two digit groups must each start with 2 to 9.
        Regex match = new Regex(@"(\([2-9]\d\d\)|[2-9]\d\d) ?[-.,]? ?[2-9]\d\d ?[-.,]? ?\d{4}");
        if (!match.IsMatch(phone))
        {
            Debug.Log("NON-MATCH REGEX");
            return false;
        }
        return true;
    }
}
