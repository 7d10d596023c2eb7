/*
 * Shortens a GSUIText with a trailing "..." so it fits between two side panels on a screen 10.8
 * units wide. CutText runs every frame, one frame after each enable, and on UpdateText. Each
 * side's width is the sum of its layout objects' default widths and its text controls' measured
 * widths.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TextCutter : MonoBehaviour {

    [SerializeField] GSUIText _textToCut;
    const float _screenWidth = 10.8f;

    [SerializeField] List<GSUIText> _rightTextControls = new List<GSUIText>();
    [SerializeField] List<GSLayoutV2> _rightLayoutObjects = new List<GSLayoutV2>();

    [SerializeField] List<GSUIText> _leftTextControls = new List<GSUIText>();
    [SerializeField] List<GSLayoutV2> _leftLayoutObjects = new List<GSLayoutV2>();

    void OnEnable () {
        StartCoroutine (CoOnEnable ());
    }

    public void UpdateText () {
        CutText ();
    }

    IEnumerator CoOnEnable () {
        yield return null;
        CutText ();
    }
	
	void Update () {
        CutText();
    }

    void CutText() {
        if ( string.IsNullOrEmpty (_textToCut.text) ) {
            return;
        }
        float leftPanelWidth = 0;
        float rightPanelWidth = 0;
        for (int i = 0; i < _rightLayoutObjects.Count; i++) {
            rightPanelWidth += _rightLayoutObjects[i].dWidth.defaultValue;
        }
        for (int i = 0; i < _rightTextControls.Count; i++) {
            rightPanelWidth += _rightTextControls[i].textSize.x;
        }
        for (int i = 0; i < _leftLayoutObjects.Count; i++) {
            leftPanelWidth += _leftLayoutObjects[i].dWidth.defaultValue;
        }
        for (int i = 0; i < _leftTextControls.Count; i++) {
            leftPanelWidth += _leftTextControls[i].textSize.x;
        }

        float maxPanelWidth = leftPanelWidth > rightPanelWidth ? leftPanelWidth : rightPanelWidth;
        // The wider side is counted twice to keep the text centred, e.g. left 2.5 and right 3.0
        // leave 10.8 − 6.0 = 4.8.
        float maxTextControlWidth = _screenWidth - maxPanelWidth * 2;
        if (_textToCut.textSize.x > maxTextControlWidth) {
            // Drops one character per pass while the text is too wide, stopping at one character;
            // the check depends on textSize following each assignment.
            while (_textToCut.textSize.x > maxTextControlWidth) {
                if (_textToCut.text.Length - 1 < 1) {
                    break;
                }
                _textToCut.text = _textToCut.text.Substring (0, _textToCut.text.Length - 1);
            }
            //I need wipe 3 symbols -> '. . .'
            if (_textToCut.text.Length - 3 > 0) {
                _textToCut.text = _textToCut.text.Substring (0, _textToCut.text.Length - 3);
            }
            // A text of three characters or fewer keeps its remaining characters before "..." is
            // appended.
            _textToCut.text = _textToCut.text + "...";
        }
        
    }
}
