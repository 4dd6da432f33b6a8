/*
 * ScriptableObject asset holding a readme icon, title, a loadedLayout flag and sections, each a
 * heading, text and link.
 */
using UnityEngine;

public class Readme : ScriptableObject
{
  public Texture2D icon;
  public string title;
  public Readme.Section[] sections;
  public bool loadedLayout;

  [System.Serializable]
  public class Section
  {
    public string heading;
    public string text;
    public string linkText;
    public string url;
  }
}
