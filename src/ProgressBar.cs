/*
 * Draws a value bar out of NGUI sprites and labels: a current bar, a delta bar behind it, and a
 * value/total label. Setting StartingValue or TotalValue redraws at once through
 * UpdateBarsImmediately. Setting CurrentValue clamps the value and stores it, with the direction
 * of the change, in fields. It then calls AnimateHPChange, which tweens both bars and counts the
 * label between the old and new values with iTween. LayoutBarUI mirrors the sprites for leftward
 * growth and sizes everything from Width and Height. It compares each of these against a cached
 * copy, so a part is only redone after its public field changes. Value-driven bar widths are
 * fractions of BackgroundBar's x scale.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ProgressBar : MonoBehaviour
{
    public enum DIRECTION : int
    {
        RIGHT,
            LEFT
    }

    public UISprite Background;
    public UISprite BackgroundBar;
    public UISprite DeltaBar;
    public UISprite CurrentBar;
    public TweenScale DeltaBarTweenScale;
    public TweenScale CurrentBarTweenScale;
    public TweenColor DeltaBarTweenColor;

    public UILabel ValueLabel;
    public UILabel BarLabel;
    public UITexture BarIcon;

    public float kLeadBarScaleTime = 1.0f;
    public float kFollowBarScaleTime = 0.2f;
    public bool kiloFormatValues = true;


    public DIRECTION BarExpandDirection = DIRECTION.RIGHT;
    /// <summary>
    /// Last direction applied by LayoutBarUI. It starts at the enum default RIGHT, so a first call
    /// with RIGHT skips the direction block.
    /// </summary>
    private DIRECTION _barExpandDirection;

    public int Width = 500;
    /// <summary>
    /// _width and _height start at 0, so the first LayoutBarUI call applies both sizes unless Width
    /// or Height is itself 0.
    /// </summary>
    private int _width = 0;
    public int Height = 40;
    private int _height = 0;

    [SerializeField]
    public float nameLabelPadding = 46;
    private float valueLabelPadding = 5;
    private float monsterIconPadding = 16;


    #region Value Get Set

    [SerializeField]
    private int _startingValue;
    [SerializeField]
    public int StartingValue {
        get
        { 
            return _startingValue;
        }
        set
        {
            // Clamps to TotalValue unless no total is set yet: with a total of 100, a value of 150
            // gives 100, while with a total of 0 it stays 150. The current value jumps to it with
            // no animation.
            _startingValue = Mathf.Min(value, (_totalValue == 0 ? value : _totalValue)) ;
            _currentValue = _startingValue;
            UpdateBarsImmediately();
        }
    }
    [SerializeField]
    private int _totalValue;
    [SerializeField]
    public int TotalValue {
        set {
            // Only redraws; the current value is not clamped again against the new total here.
            _totalValue = value;
            UpdateBarsImmediately();
        }
        get {
            return _totalValue;
        }
    }
    
    [SerializeField]
    private int _currentValue;
    [SerializeField]
    public int CurrentValue {
        get {
            return _currentValue;
        }
        set {
            // The target is staged in a field because AnimateHPChange reads it, together with
            // lastBarChangeWasNegative, instead of taking parameters.
            newValue = value;

            lastBarChangeWasNegative = newValue < _currentValue;

            // Clamps only on the side the value moves toward. With a total of 100, going from 80
            // to 120 becomes 100, and going from 80 to -5 becomes 0.
            newValue = lastBarChangeWasNegative ? Mathf.Max(newValue, 0) : Mathf.Min(newValue, _totalValue);

            // An unchanged value starts no tweens. Otherwise the value shown before the change is
            // saved as the label count's starting point.
            if (newValue != _currentValue){
                currentValueForCurrentLabelText = _currentValue;

                AnimateHPChange();

            }

        }
    }
    private int newValue;
    
    private bool lastBarChangeWasNegative;
    #endregion
    
    /// <summary>
    /// Start value for the label count, set to the value shown before the latest change.
    /// </summary>
    private int currentValueForCurrentLabelText;
    
    private void UpdateBarsImmediately(){
        if (_totalValue != 0){
            // Width is the value's fraction of BackgroundBar's x scale, truncated to a whole unit.
            // For example, 30 of 120 with a 498 bar gives 124.5, stored as 124. With TotalValue 0,
            // nothing is redrawn or relabelled.
            float w = (int)(((float)_currentValue / _totalValue) * BackgroundBar.transform.localScale.x);
            CurrentBar.transform.localScale = new Vector3(w, BackgroundBar.transform.localScale.y, BackgroundBar.transform.localScale.z);
            // The delta bar snaps to the same width, so no change segment shows after an immediate
            // update.
            DeltaBar.transform.localScale = new Vector3(w, BackgroundBar.transform.localScale.y, BackgroundBar.transform.localScale.z);
            
            
            currentValueForCurrentLabelText = _currentValue;
            UpdateBarCurrentValue(_currentValue);
        }
    }

    void Start()
    {
    }


    void Update() {
        
    }

    /// <summary>
    /// Also the iTween onupdate target, so it runs on every frame of the count with the tweened
    /// number. The parameter hides the field newValue, so the label shows the argument rather than
    /// the staged target.
    /// </summary>
    void UpdateBarCurrentValue(int newValue) {
        // With kiloFormatValues off, the text is plain integers, such as 35/120.
        ValueLabel.text = (kiloFormatValues ? newValue.KiloFormat() : "" + newValue) + "/" + (kiloFormatValues ? _totalValue.KiloFormat() : "" + _totalValue);
    }
    

    /// <summary>
    /// Expects the CurrentValue setter to have set newValue and lastBarChangeWasNegative first; a
    /// direct call uses whatever those fields hold.
    /// </summary>
    public void AnimateHPChange(){
        // Counts the label from the old value to the target over kLeadBarScaleTime, slowing toward
        // the end.
        iTween.ValueTo(this.gameObject, iTween.Hash("from", currentValueForCurrentLabelText, 
                                                    "to", newValue,
                                                    "time", kLeadBarScaleTime, 
                                                    "onupdatetarget", this.gameObject,
                                                    "onupdate", "UpdateBarCurrentValue",
                                                    "easetype", iTween.EaseType.easeOutQuad));

        // Uses the same width rule as UpdateBarsImmediately, applied to the target value.
        float w = (int)(((float)newValue / _totalValue) * BackgroundBar.transform.localScale.x);
        
        // Restarts the delta bar's colour tween on every change.
        DeltaBarTweenColor.Reset();
        DeltaBarTweenColor.enabled = true;
        
        // Tweens start from the present scale, so a change made during a running tween carries on
        // from where the bar is now.
        DeltaBarTweenScale.from = DeltaBar.transform.localScale;
        DeltaBarTweenScale.to = new Vector3(w, BackgroundBar.transform.localScale.y, DeltaBar.transform.localScale.z);
        
        // When the value falls, the current bar shrinks within kFollowBarScaleTime while the delta
        // bar trails over kLeadBarScaleTime, so the lost part stays visible for a moment. When it
        // rises, the times swap: the delta bar jumps ahead and the current bar fills in behind it.
        // With the defaults that is 0.2 s against 1.0 s.
        DeltaBarTweenScale.duration = lastBarChangeWasNegative ? kLeadBarScaleTime : kFollowBarScaleTime;
        
        // Reset comes before enabling so the tween plays from its from value again, even if it has
        // already run.
        DeltaBarTweenScale.Reset();
        
        DeltaBarTweenScale.enabled = true;
        
        
        
        CurrentBarTweenScale.from = CurrentBar.transform.localScale;
        CurrentBarTweenScale.to = new Vector3(w, BackgroundBar.transform.localScale.y, CurrentBar.transform.localScale.z);
        
        CurrentBarTweenScale.duration = lastBarChangeWasNegative ? kFollowBarScaleTime : kLeadBarScaleTime;
        
        CurrentBarTweenScale.Reset();

        CurrentBarTweenScale.enabled = true;
        
        // From here on, CurrentValue reports the target while the bars and label are still
        // animating.
        _currentValue = newValue;
    }

    #region LayoutFunctions
    
    
    /// <summary>
    /// Each block runs only when its public field differs from the cached copy, so calling this
    /// repeatedly redoes nothing that has not changed.
    /// </summary>
    void LayoutBarUI()
    {
        
        if (_barExpandDirection != BarExpandDirection)
        {
            switch (BarExpandDirection)
            {
                case DIRECTION.LEFT:
                    
                    // For leftward growth, labels anchor on their right edge and sit at negative
                    // offsets, mirroring the RIGHT case.
                    ValueLabel.pivot = UIWidget.Pivot.Right;
                    ValueLabel.transform.localPosition = new Vector3(-valueLabelPadding, -1 , 0);
                    BarLabel.pivot = UIWidget.Pivot.TopRight;
                    BarLabel.transform.localPosition = new Vector3(-nameLabelPadding, BarLabel.transform.localPosition.y, 0);
                    if (BarIcon != null) {
                        BarIcon.transform.localPosition = new Vector3(-monsterIconPadding, BarIcon.transform.localPosition.y , -1);
                        BarIcon.transform.localRotation = Quaternion.Euler(new Vector3(0, 180, 0));
                    }

                    // A 180 degree turn about Y flips the sprites so they grow leftward from their
                    // pivot.
                    Background.transform.localRotation = Quaternion.Euler(new Vector3(0, 180, 0));
                    BackgroundBar.transform.localRotation = Quaternion.Euler(new Vector3(0, 180, 0));
                    CurrentBar.transform.localRotation = Quaternion.Euler(new Vector3(0, 180, 0));
                    DeltaBar.transform.localRotation = Quaternion.Euler(new Vector3(0, 180, 0));
                    
                    
                    //this buffer should depend on the height, i think
                BackgroundBar.transform.localPosition = new Vector3(-1, BackgroundBar.transform.localPosition.y, 
                                                                        BackgroundBar.transform.localPosition.z);

                    // The bars sit 1 unit in from the background edge, at -1 here and +1 for
                    // RIGHT, matching the 2 units taken off their size.
                    CurrentBar.transform.localPosition = new Vector3(-1, CurrentBar.transform.localPosition.y, 
                                                                        CurrentBar.transform.localPosition.z);

                    DeltaBar.transform.localPosition = new Vector3(-1, DeltaBar.transform.localPosition.y, 
                                                                        DeltaBar.transform.localPosition.z);
                    break;
                    
                case DIRECTION.RIGHT:
                    ValueLabel.pivot = UIWidget.Pivot.Left; 
                    ValueLabel.transform.localPosition = new Vector3(valueLabelPadding, -1 , 0);
                        BarLabel.pivot = UIWidget.Pivot.TopLeft;
                        BarLabel.transform.localPosition = new Vector3(nameLabelPadding, BarLabel.transform.localPosition.y, 0);
                    if (BarIcon != null) {
                        BarIcon.transform.localPosition = new Vector3(monsterIconPadding, BarIcon.transform.localPosition.y , -1);
                        BarIcon.transform.localRotation = Quaternion.identity;
                    }
                    
                    Background.transform.localRotation = Quaternion.identity;
                    BackgroundBar.transform.localRotation = Quaternion.identity;
                    CurrentBar.transform.localRotation = Quaternion.identity;
                    DeltaBar.transform.localRotation = Quaternion.identity;
                    
                    
                    //this buffer should depend on the height, i think
                    BackgroundBar.transform.localPosition = new Vector3(1, BackgroundBar.transform.localPosition.y, 
                                                                       BackgroundBar.transform.localPosition.z);
                    
                    CurrentBar.transform.localPosition = new Vector3(1, CurrentBar.transform.localPosition.y, 
                                                                    CurrentBar.transform.localPosition.z);
                    
                    DeltaBar.transform.localPosition = new Vector3(1, DeltaBar.transform.localPosition.y, 
                                                                  DeltaBar.transform.localPosition.z);
                    break;
            }
            
            _barExpandDirection = BarExpandDirection;
        }
        
        
        if (_width != Width)
        {
            _width = Width;
        
            // With Width 500, the background is 500, the background bar 498, the delta bar 373 and
            // the current bar 248. BarLabel's line width becomes Width minus the label's distance
            // from the background along the growth direction, so a label 46 units right of the
            // background gets 454.
            Background.transform.localScale = new Vector3(Width, Background.transform.localScale.y, Background.transform.localScale.z);
            
            //Background buffer * 2 because the bars start with a static buffer
            BackgroundBar.transform.localScale = new Vector3(Width - 2, BackgroundBar.transform.localScale.y, 
                                                             BackgroundBar.transform.localScale.z);

            // The delta and current bars get fixed fractions of Width rather than the value ratio,
            // until the next value change redraws them.
            DeltaBar.transform.localScale = new Vector3((float)(Width * .75 - 2), BackgroundBar.transform.localScale.y, 
                                                        DeltaBar.transform.localScale.z);
            
            CurrentBar.transform.localScale = new Vector3((float)(Width * .50 - 2), BackgroundBar.transform.localScale.y, 
                                                          CurrentBar.transform.localScale.z);

            //Set the width of the text box to some fraction of the background
            //update the label size based on its original position so that it will grow/shrink either direction
            BarLabel.lineWidth = BarExpandDirection == DIRECTION.RIGHT ? 
                                    _width - (int)(BarLabel.transform.localPosition.x - Background.transform.localPosition.x) :
                                    _width - (int)(Background.transform.localPosition.x - BarLabel.transform.localPosition.x);
        }
        if (_height != Height)
        {
            _height = Height;
            
            // With Height 40, the background is 40 and every bar 38.
            Background.transform.localScale = new Vector3(Background.transform.localScale.x, Height, Background.transform.localScale.z);

            //Background buffer * 2 because the bars start with a static buffer
            BackgroundBar.transform.localScale = new Vector3(BackgroundBar.transform.localScale.x, Height - 2, 
                                                             BackgroundBar.transform.localScale.z);
            
            DeltaBar.transform.localScale = new Vector3(DeltaBar.transform.localScale.x, Height - 2, 
                                                        DeltaBar.transform.localScale.z);
            
            CurrentBar.transform.localScale = new Vector3(CurrentBar.transform.localScale.x, Height - 2, 
                                                          CurrentBar.transform.localScale.z);

            int lineNum = 1;
            foreach (char c in BarLabel.processedText)
            {
                if (c == '\n')
                    lineNum ++;
            }
            
            // Moves the name label down to -(Height / 2 + 2) using integer division, so heights of
            // 40 and 41 both give -22.
            BarLabel.transform.localPosition = new Vector3(BarLabel.transform.localPosition.x, 
                                                             -(Height / 2 + 2), BarLabel.transform.localPosition.z);
        }
    }
    #endregion
}
