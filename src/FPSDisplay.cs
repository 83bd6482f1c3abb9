/*
 * Draws a smoothed frame rate and frame time in the top-left corner, and is kept across scene
 * loads.
 */
using UnityEngine;

public class FPSDisplay : MonoBehaviour
{
    private float deltaTime;

    private Color textColor;

    private void Awake()
    {
        Object.DontDestroyOnLoad(this.gameObject);
    }

    private void Update()
    {
        // Moves 10% toward the latest frame time: from 0.020 with a 0.030 frame, it becomes 0.021.
        this.deltaTime += (Time.deltaTime - this.deltaTime) * 0.1f;
    }

    private void OnGUI()
    {
        int width = Screen.width;
        int height = Screen.height;
        GUIStyle style = new GUIStyle();
        float milliseconds = this.deltaTime * 1000f;
        float fps = 1f / this.deltaTime;
        Rect position = new Rect(0f, 0f, width, height * 2 / 100);
        style.alignment = TextAnchor.UpperLeft;
        style.fontSize = height * 3 / 100;
        this.textColor = Color.green;
        // Below 30 fps the text is red, below 50 it is yellow, otherwise green.
        if (fps < 30f)
        {
            this.textColor = Color.red;
        }
        else if (fps < 50f)
        {
            this.textColor = Color.yellow;
        }
        style.normal.textColor = this.textColor;
        // A smoothed 0.02 s shows as "50 fps (20.0 ms)".
        string text = string.Format("{1:0.} fps ({0:0.0} ms)", milliseconds, fps);
        GUI.Label(position, text, style);
    }
}
