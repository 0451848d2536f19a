/*
 * Shows a smoothed frames-per-second figure in a Text and tints it when frames are slow. The
 * average is an exponential moving average that moves 0.1 toward each new frame, and the strings
 * for its rounded values are cached in a shared dictionary. A slow frame sets a warning colour,
 * which returns to grey after more than popDisplayTime seconds of frames at or above 30 fps.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

[RequireComponent(typeof (Text))]
public class fpsDisplay : MonoBehaviour {
    private static class Statics {
        /// <summary>
        /// Static, so every instance shares it; it gains one entry for each distinct rounded value
        /// shown.
        /// </summary>
        public static readonly Dictionary<int, string> MemoizedFps = new Dictionary<int, string>();
    }
    
    private float runningAvg = 0;
    public float popDisplayTime = 0;
    private float popDisplayTimer = 0;

    private Color currentColor;
    public Color below10 = Color.red;
    public Color below20 = new Color(1f, 102f / 255f, 0f);
    public Color below30 = Color.yellow;

    public Color noSpikes = Color.grey;

    private Text textWidget;
    private string fpsText;

    void Start() {
        currentColor = noSpikes;
        textWidget = GetComponent<Text>();
    }
    
    void Update() {
        // A zero delta would make currentFps infinite and corrupt the average.
        if(Time.unscaledDeltaTime == 0.0f) return;
        
        float currentFps = 1.0f / Time.unscaledDeltaTime;
        int prevFpsInt = Mathf.RoundToInt(runningAvg);
        // For example, an average of 60 followed by a 30 fps frame gives 57.
        runningAvg = Mathf.Lerp(runningAvg, currentFps, .1f);
        int fpsInt = Mathf.RoundToInt(runningAvg);

        // When the rounded average is unchanged and no warning colour waits to clear, text and
        // colour both stay as they are.
        if(prevFpsInt == fpsInt && popDisplayTimer > popDisplayTime) return;
        
        if(!Statics.MemoizedFps.TryGetValue(fpsInt, out fpsText)) {
            fpsText = fpsInt.ToString();
            Statics.MemoizedFps.Add(fpsInt, fpsText);
        }

        

        // Frames over 0.1 s turn the text red, over 0.05 s orange, and over 0.0333 s yellow.
        // Faster frames keep the previous colour until the timer clears it.
        if (Time.unscaledDeltaTime > 0.100f) {
            currentColor = below10;
        } else if (Time.unscaledDeltaTime > 0.050f) {
            currentColor = below20;
        } else if (Time.unscaledDeltaTime > 0.0333f) {
            currentColor = below30;
        } 
        

        // With the default popDisplayTime of 0, a slow frame's colour shows for that frame, and
        // the next fast frame turns it grey again.
        if (Time.unscaledDeltaTime > 0.0333f) { // 30fps
            popDisplayTimer = 0;
        } else {
            popDisplayTimer += Time.unscaledDeltaTime;
        }

        if (popDisplayTimer > popDisplayTime) {
            currentColor = noSpikes;
        }

        textWidget.color = currentColor;
        textWidget.text = fpsText;
    }
}
