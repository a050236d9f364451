/*
 * Abstract base that maps a model's public fields to and from a Dictionary<string, object>, using
 * the Serializable attribute's alias as the key. SerializableFields builds the outgoing dictionary
 * and skips DownOnly fields. SetFields reads an incoming one, skips UpOnly fields and converts
 * each value to the field's type. The constructor calls the virtual SetFields, so a subclass
 * override runs during construction, before the subclass constructor body.
 * SetDateFromStringInDictionary and SetDateToString are helpers for date fields handled outside
 * the reflection pass.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Reflection;

public abstract class ModelBase
{
    public class BackendRequestInvalidArgumentsException : Exception
    {
        public BackendRequestInvalidArgumentsException() { }
    }

    //for serializing with a model
    [AttributeUsage(AttributeTargets.Field)]
    public class Serializable : System.Attribute
    {
        public enum Mode
        {
            /// <summary>
            /// Both is read and written, UpOnly is only written by SerializableFields, and DownOnly
            /// is only read by SetFields.
            /// </summary>
            Both,
            UpOnly,
            DownOnly
        }

        /// <summary>
        /// Compared exactly, and case-sensitively, with dictionary keys.
        /// </summary>
        public string Alias;

        public Mode SerializeMode;

        public Serializable(string alias, Mode mode = Mode.Both) : base()
        {
            this.Alias = alias;
            this.SerializeMode = mode;
        }
    }

    public ModelBase(Dictionary<string, object> dict)
    {
        // A virtual call: overrides such as Match.SetFields run here, before the derived
        // constructor body has executed.
        SetFields(dict);
    }

    //creates a dictionary wich match the keys to their values
    //based on serializeable attribute
    public Dictionary<string, object> SerializableFields()
    {
        Type type = this.GetType();
        // Only public fields are seen, so private backing fields such as Match._variant are never
        // serialized directly.
        FieldInfo[] fields = type.GetFields();

        Dictionary<string, object> dict = new Dictionary<string, object>();

        foreach (FieldInfo field in fields)
        {
            object[] atts = field.GetCustomAttributes(false);
            string key = string.Empty;
            bool canBeAdded = false;

            // The first Serializable attribute that isn't DownOnly supplies the key.
            foreach (object att in atts)
            {
                Serializable serializableAtt = att as Serializable;
                if (serializableAtt != null) {
                    if (serializableAtt.SerializeMode != Serializable.Mode.DownOnly) {
                        key = serializableAtt.Alias;
                        canBeAdded = true;
                        break;
                    }
                }
            }

            // Two fields with the same alias make dict.Add throw ArgumentException.
            if (canBeAdded == true) {
                if (field.FieldType.IsEnum == true) {
                    // Enums are sent as their int value, e.g. a value declared third goes out as
                    // 2.
                    int underlyingValue = Convert.ToInt32(field.GetValue(this));
                    dict.Add(key, underlyingValue);
                }
                else {
                    // Other values go in as is, so DateTime? and nested dictionaries are not
                    // turned into strings here.
                    dict.Add(key, field.GetValue(this));
                }
            }
        }

        return dict;
    }

    //sets the fields based beased on matching
    // serialized fields
    protected virtual void SetFields(Dictionary<string, object> dict)
    {

        // A null dictionary leaves every field untouched.
        if (dict == null)
        {
            return;
        }

        Type type = this.GetType();
        FieldInfo[] fields = type.GetFields();

        // Each entry goes to the first field whose alias matches and isn't UpOnly; keys with no
        // matching field are ignored. The work grows with keys times fields.
        foreach (KeyValuePair<string, object> pair in dict) // go through all the keys from the dictionary
        {
            foreach (FieldInfo field in fields) //go to all the fields
            {
                object[] atts = field.GetCustomAttributes(false); //get attributes
                bool canBeAdded = false;
                foreach (object att in atts) //go through all attributes
                {
                    Serializable serializableAtt = att as Serializable;
                    if (serializableAtt != null)
                    { //see if the attr is of type the Serializable att...
                        if (serializableAtt.SerializeMode != Serializable.Mode.UpOnly)
                        {
                            string key = serializableAtt.Alias; //get the alias
                            if (key == pair.Key)
                            { //see if the alias match the key...
                                canBeAdded = true;
                                break;
                            }
                        }
                    }
                }

                if (canBeAdded == true)
                { //if matched - see where to put the data...
                    try
                    {
                        Type fType = field.FieldType;

                        if (pair.Value == null)
                        {
                            // A null value is assigned directly, whatever the field's type.
                            field.SetValue(this, null);
                        }
                        else if (fType == typeof(bool))
                        {
                            if (pair.Value != null) { field.SetValue(this, Convert.ToBoolean(pair.Value)); }
                        }
                        else if (fType == typeof(int))
                        {
                            // Convert.ToInt32 rounds fractional numbers to even, so 2.5 becomes 2
                            // and 3.5 becomes 4.
                            if (pair.Value != null) { field.SetValue(this, Convert.ToInt32(pair.Value)); }
                        }
                        else if (fType.IsEnum == true)
                        {
                            // Enum fields are given the converted Int32 value.
                            if (pair.Value != null) { field.SetValue(this, Convert.ToInt32(pair.Value)); }
                        }
                        else if (fType == typeof(float))
                        {
                            if (pair.Value != null) { field.SetValue(this, Convert.ToSingle(pair.Value)); }
                        }
                        else if (fType == typeof(string))
                        {
                            field.SetValue(this, Convert.ToString(pair.Value));
                        }
                        else if (fType == typeof(DateTime) || fType == typeof(DateTime?))
                        {
                            if (pair.Value != null)
                            {
                                string dateStr = Convert.ToString(pair.Value);
                                DateTime result;
                                // An unparseable string leaves the field unchanged.
                                if (dateStr != null && DateTime.TryParse(dateStr, out result))
                                {
                                    // SpecifyKind relabels the parsed value as UTC without
                                    // shifting its hours.
                                    result = DateTime.SpecifyKind(result, DateTimeKind.Utc);
                                    field.SetValue(this, result);
                                }
                            }
                            else
                            {
                                field.SetValue(this, null);
                            }
                        }
                        else if (pair.Value.GetType() == fType)
                        {
                            field.SetValue(this, pair.Value);
                        }
                        else
                        {
                            UnityEngine.Debug.Log("MISMATCH FIELD TYPE: " + pair.Value.GetType() + " vs " + fType);
                        }
                    }
                    catch (Exception e)
                    {
                        UnityEngine.Debug.Log(e);
                    }

                    // Stops at the first matching field whether or not the assignment succeeded.
                    break;
                }
            }
        }
    }

    /// <summary>
    /// A missing key or unparseable string leaves value unchanged; unlike SetFields, the Kind is
    /// not set to UTC.
    /// </summary>
    protected void SetDateFromStringInDictionary(Dictionary<string, object> dict, string key, ref DateTime? value)
    {
        string dateStr = null;
        dict.GetValueIfExists<string>(key, ref dateStr);

        DateTime result;
        if (dateStr != null && DateTime.TryParse(dateStr, out result))
        {
            value = result;
        }
    }

    protected string SetDateToString(DateTime value)
    {
        // Precision is whole seconds with no offset. In a custom format ':' is the current
        // culture's time separator.
        return value.ToString("yyyy-MM-ddTHH:mm:ss");
    }
}
