using UnityEngine;
using System;
using System.Text;

public static class StringByteArrayConverter {

    /// <summary>
    /// A null message is logged and returns null instead of throwing.
    /// </summary>
    public static byte[] StringToByteArray(string message, bool isBase64)
    {
        byte[] dataToSend;
        try
        {
            dataToSend = Encoding.UTF8.GetBytes(message);        // converts the string to byte array
            // With the Base64 flag set, the message itself is decoded from Base64 instead,
            // so the result is the decoded payload.
            if (isBase64)
            {
                // takes the message as a base 64 string
                string base64String = message;
                // converts the base 64 string to byte array
                dataToSend = Convert.FromBase64String(base64String);
            }
        }
        catch (ArgumentNullException)
        {
            Debug.LogError("Base 64 string is null!");
            dataToSend = null;
        }
        catch (FormatException)
        {
            Debug.LogError("Base64 string length is not 4 or is not an even multiple of 4!");
            dataToSend = null;
        }
        return dataToSend;
    }

    /// <summary>
    /// A null array returns an empty string. Invalid UTF-8 sequences become replacement chars
    /// rather than throwing.
    /// </summary>
    public static string ByteArrayToString(byte[] byteArray)
    {
        string convertedMessage = string.Empty;
        try
        {
            convertedMessage = Encoding.UTF8.GetString(byteArray);
        }
        catch (ArgumentNullException)
        {
            Debug.LogError("Binary data array is null!");
            convertedMessage = string.Empty;
        }
        return convertedMessage;

    }
}
