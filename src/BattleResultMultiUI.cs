/*
 * Scene references for the level and experience bar view.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class BattleResultMultiUI
{
    public Text level;
    
    public Text levelExpSliderCount;    
    public Text levelExpSliderMax;
    public Slider expSlider;
    public float sliderSec;

    public Image banner;
}
