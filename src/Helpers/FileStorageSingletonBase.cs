/*
 * Gives each derived type T one lazily created instance per process, loaded from a JSON file in
 * the user's application data folder and written back by Save. Instance first builds a default T,
 * then replaces it with the stored copy if the file exists and parses. Derived types pick the file
 * by overriding FileName.
 */
using System;
using System.IO;
using System.Windows;
using Newtonsoft.Json;

namespace AspectAlarmNotifier.Helpers
{
  internal class FileStorageSingletonBase<T> where T : FileStorageSingletonBase<T>, new()
  {
    private static T _instance = default(T);
    private static readonly object _singleInstanceLock = new object();

    public static T Instance
    {
      get
      {
        lock (_singleInstanceLock)
        {
          if (_instance == null)
          {
            // A fresh T is needed before Recall, because FilePath reads the derived type's
            // FileName override.
            _instance = new T();
            var o = _instance.Recall();
            if (o != null)
            {
              _instance = o;
            }
          }
          return _instance;
        }
      }
    }

    public void Save()
    {
      try
      {
        // Serializes the whole derived object. Write errors are swallowed, so a failed save leaves
        // the previous file in place, or no file at all.
        var text = JsonConvert.SerializeObject(this);
        File.WriteAllText(FilePath, text);
      }
      catch
      {
      }
    }


    private T Recall()
    {
      try
      {
        var path = FilePath;
        if (File.Exists(path))
        {
          return JsonConvert.DeserializeObject<T>(File.ReadAllText(path));
        }
      }
      catch (Exception)
      {
      }
      return default(T);
    }

    private string FilePath
    {
      get
      {
        var appSettings = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        var folder = Path.Combine(appSettings, _appSubDirectory);
        if (!Directory.Exists(folder))
        {
          try
          {
            Directory.CreateDirectory(folder);
          }
          catch (Exception)
          {
          }
        }
        return Path.Combine(folder, FileName);
      }
    }

    public virtual string FileName => "Unknown.json";

    private const string _appSubDirectory = @"AspectAlarmNotifier";
  }
}
