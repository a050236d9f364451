/*
 * Pushes one alpha value to every UILabel and tk2dBaseSprite under this object; setting Alpha
 * stores it and applies it to the children cached in Awake.
 */
using UnityEngine;

public class HereditaryAlphaChanger : MonoBehaviour {

    private float _alpha;
    public float Alpha {
        get {
            return _alpha;
        }
        set {
            _alpha = value;
            ChangeAlphas();
        }
    }


    private UILabel[] _labels;
    private tk2dBaseSprite[] _sprites;

    public void Awake() {
        _labels = gameObject.GetComponentsInChildren<UILabel>();
        _sprites = gameObject.GetComponentsInChildren<tk2dBaseSprite>();
    }

    private void ChangeAlphas()
    {
        // Before Awake both arrays are null, so the value is only stored until the next set.
        if(_sprites != null) {
            foreach(tk2dBaseSprite sprite in _sprites){
                sprite.alpha = _alpha;
            }
        }

        if (_labels != null) {
            foreach (UILabel label in _labels) {
                label.alpha = _alpha;
            }
        }
    }


}
