using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

[AddComponentMenu("Melvenex/UIHelper/InputHelper Validator")]
[RequireComponent(typeof(InputHelper))]
public class InputValidatorHelper : MonoBehaviour {
    public enum Validation {
        None,
        Email,
        Name,
        Username,
        Phone,
        BlockedUnicodeCategories,
        AllowedUnicodeCategories,
        Integer,
        Float,
    }
    public Validation logic = Validation.None;
    public UnicodeCategory[] blockedUnicodeCategories;
    public UnicodeCategory[] allowedUnicodeCategories;

    void Start() {
        // Replaces any validator already set on this InputHelper.
        GetComponent<InputHelper>().validator = Validate;

        // cache the allowed categories for the different Validations
        #region caching allowedUnicodeCategories
        UnicodeCategory[] aplhaNumTepyChars = {
            UnicodeCategory.DashPunctuation, UnicodeCategory.ConnectorPunctuation, UnicodeCategory.DecimalDigitNumber,
            UnicodeCategory.LowercaseLetter,  UnicodeCategory.UppercaseLetter,
            UnicodeCategory.TitlecaseLetter, UnicodeCategory.OtherLetter, UnicodeCategory.ModifierLetter
        };
        UnicodeCategory[] extendedPuncChars = {
            UnicodeCategory.MathSymbol, UnicodeCategory.OtherPunctuation
        };
        List<UnicodeCategory> nameUsernameCategories = new List<UnicodeCategory>(aplhaNumTepyChars);
        List<UnicodeCategory> emailCategories = new List<UnicodeCategory>(aplhaNumTepyChars);
        emailCategories.AddRange(extendedPuncChars);
        // Only Email, Name, Username and Phone overwrite allowedUnicodeCategories. The other
        // logics use the arrays as set in the inspector. Email adds math symbols and other
        // punctuation, so '@', '.' and '+' pass.
        if(logic == Validation.Email) {
            allowedUnicodeCategories = emailCategories.ToArray();
        } else if(logic == Validation.Name) {
            // Name and Username share the same category list.
            allowedUnicodeCategories = nameUsernameCategories.ToArray();
        } else if(logic == Validation.Username) {
            allowedUnicodeCategories = nameUsernameCategories.ToArray();
        } else if (logic == Validation.Phone) {
            UnicodeCategory[] phoneNumCategories = {
                UnicodeCategory.DecimalDigitNumber, UnicodeCategory.DashPunctuation,
                UnicodeCategory.OpenPunctuation, UnicodeCategory.ClosePunctuation
            };
            allowedUnicodeCategories = phoneNumCategories;
        }
        #endregion
    }

    // updates the input on every keypress (Input.inputString)
    char Validate(string text, char ch) {
        // if the logic is disabled, or doesn't has a logic associated with it return the character as is
        if(!enabled || logic == Validation.None) { return ch; }

        // checking for the different Validation logic
        #region Different Validation Logics
        if(logic == Validation.Integer) {
            if(ch >= '0' && ch <= '9') { return ch; }   // legit intger
            // A minus is accepted only as the first character, so "-12" passes but "1-2" loses its
            // minus.
            if(ch == '-' && text.Length == 0) { return ch; }    // the first character can be a minus to denote a negative number
        } else if(logic == Validation.Float) {
            if(ch >= '0' && ch <= '9') { return ch; }   // legit float
            if(ch == '-' && text.Length == 0) { return ch; }    // the first character can be a minus to denote a negative number
            // Only one decimal point is allowed, e.g. after "1.5" another '.' is rejected.
            if(ch == '.' && !text.Contains(".")) { return ch; }   // a decimal point and there isn't one in the text
        } else if(logic == Validation.BlockedUnicodeCategories) {
            // if passes the blocked categories
            if(!ch.IsOfCategory(blockedUnicodeCategories)) { return ch; }
        } else if(logic == Validation.AllowedUnicodeCategories) {
            // if passes the allowd categories
            if(ch.IsOfCategory(allowedUnicodeCategories)) { return ch; }
        } else if(logic == Validation.Email || logic == Validation.Name || logic == Validation.Username || logic == Validation.Phone) {
            // Depends on Start having filled allowedUnicodeCategories for these logics.
            if(ch.IsOfCategory(allowedUnicodeCategories)) { return ch; }
        }
        #endregion
        // if it isn't processed, return 0, which is blank in Unity.
        return (char)0;
    }
}
