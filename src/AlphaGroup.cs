/*
 * Applies one alpha factor to every Label and tk2d sprite under this GameObject, inactive ones
 * included. Awake records each child's own alpha, and every later Alpha value is multiplied by it,
 * so children keep their relative transparency.
 */
using UnityEngine;

public class AlphaGroup : MonoBehaviour
{
  private float _alpha;
  private AlphaItem[] _items;

  public float Alpha
  {
    get
    {
      return _alpha;
    }

    set
    {
      _alpha = value;
      ChangeAlphas();
    }
  }

  public void Awake()
  {
    Label[] labels = gameObject.GetComponentsInChildren<Label>(true);
    tk2dBaseSprite[] sprites = gameObject.GetComponentsInChildren<tk2dBaseSprite>(true);

    _items = new AlphaItem[labels.Length + sprites.Length];
    int i = 0;
    foreach (Label label in labels)
    {
      _items[i] = new AlphaItem(label);
      i++;
    }
    foreach (tk2dBaseSprite sprite in sprites)
    {
      _items[i] = new AlphaItem(sprite);
      i++;
    }
  }

  private void ChangeAlphas()
  {
    // Setting Alpha before Awake stores the value but changes no children.
    if (_items == null)
    {
      return;
    }
        
    foreach (AlphaItem item in _items)
    {
      item.Alpha = _alpha;
    } 
  }

  private class AlphaItem
  {
    public Label label;
    public tk2dBaseSprite sprite;

    private float _baseAlpha;  // Stores the original alpha to account for the possibility that alpha was not 0 to begin with.

    public AlphaItem(tk2dBaseSprite s)
    {
      sprite = s;
      _baseAlpha = sprite.alpha;
    }

    public AlphaItem(Label l)
    {
      label = l;
      _baseAlpha = label.Alpha;
    }

    public float Alpha
    {
      get
      {
        if (label != null) return label.Alpha;
        return sprite.alpha;
      }

      set
      {
        if (label != null)
        {
          // A label whose alpha was 0.5 at Awake gets 0.2 when the group's Alpha is set to 0.4.
          label.Alpha = value * _baseAlpha;
        }
        else
        {
          sprite.alpha = value * _baseAlpha;
        }
      }
    }
  }
}
