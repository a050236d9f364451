/*
 * Reads text files from a "cacheable" folder under Unity's persistent data path. When no cached
 * copy exists, it falls back to a bundled TextAsset loaded from Resources/TextFiles. New contents
 * are written into that same folder.
 */
using UnityEngine;
using System.IO;

public static class CacheableFileUtilities
{
  public static string CachedFilePath(string filename)
  {
    return string.Format("{0}/{1}/{2}", Application.persistentDataPath, "cacheable", filename);
  }

  public static string GetCachedFileContentsFromCache(string filename)
  {
    string path = CachedFilePath(filename);
    if (File.Exists(path))
    {
      return File.ReadAllText(path);
    }
    return null;
  }

  public static string GetCachedFileContentsDefault(string filename)
  {
    // Only the text before the first dot names the resource, so "rules.json" loads
    // TextFiles/rules, since Resources.Load takes names without extensions.
    string resourceName = filename.Split('.')[0];
    TextAsset textAsset = Resources.Load("TextFiles/" + resourceName) as TextAsset;
    if (textAsset != null)
    {
      return textAsset.text;
    }
    return null;
  }

  public static void SaveCacheableFileContents(string filename, string contents)
  {
    string path = CachedFilePath(filename);
    // WriteAllText replaces any existing copy, but the cacheable folder must already exist.
    File.WriteAllText(path, contents);
  }

  public static string GetCachedOrDefaultFileContents(string filename)
  {
    // A cached file wins even when it is empty; only a missing file triggers the fallback, and
    // null comes back when neither source exists.
    string contents = GetCachedFileContentsFromCache(filename);
    if (contents == null)
    {
      contents = GetCachedFileContentsDefault(filename);
    }
    return contents;
  }
}
