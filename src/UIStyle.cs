/*
 * Loads the prefab and sprite templates used to build UI elements from Resources under path, and
 * holds colors to apply to them. Both constructors call load(), which tries five assets and adds
 * one to state for each one not found. A state of 0 means every asset loaded, and 5 means none
 * did. The three-argument constructor replaces the button, text and sprite names before loading,
 * and a null argument keeps the default.
 */
using UnityEngine;

using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

public class UIStyle 
{
    // called by
    // UIStyle style  = new UIStyle("Outline","Text","Sprite1");
    //    or
    // UIStyle style = new UIStyle();

    public string path = "UI/UIElements/";
    public float cwidth = 800; // base width assumption
    public float cheight = 600; // base height assumption
    public Button button_;
    public Text text_;
    public Sprite sprite_;
    public Slider slider_;
    public InputField input_;
    public int state;
    public string btName = "Button";
    public string txtName = "Text";
    public string sprName = "SpriteWBTrans20";
    public string sliderName = "Slider";
    public string inputName = "InputField";
    /// <summary>
    /// Shared starting value of the five color fields below.
    /// </summary>
    public static Color noColor = new Color(0.00123f,0,0,0);
    public Color textColor = noColor;
    public Color buttonTextColor = noColor;
    public Color buttonImageColor = noColor;
    public Color spriteColor = noColor;
    public Color sliderColor = noColor;

    /////////////////////////////////////
    // Style constructors 

    public UIStyle(string bn, string tn, string sn)
    {
        if (bn != null)
            btName = bn;
        if (tn != null)
            txtName = tn;
        if (sn != null)
            sprName = sn;
        load();
    }

    public UIStyle()
    {
        load();
    }

    /// <summary>
    /// state is not reset here; each constructor runs load() once on a new object, so the count
    /// starts from 0.
    /// </summary>
    private int load()
    {
               
        button_ = Resources.Load<Button>(path + btName);
        if (button_ == null)
            state++;
        text_ = Resources.Load<Text>(path + txtName);
        if (text_ == null)
            state++;
        sprite_ = Resources.Load<Sprite>(path + sprName);
        if (sprite_ == null)
            state++;

        slider_ = Resources.Load<Slider>(path + sliderName);
          if (slider_ == null)
            state++;

        input_ = Resources.Load<InputField>(path + inputName);
        if (input_ == null)
            state++;

        return state;
       

    } // Load()

} // UIStyle
