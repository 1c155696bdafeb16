using UnityEngine;

public class FPSCounter : MonoBehaviour
{
    float fps = 0f;
    float updateRate = 4f;
    float frameCount = 0f;
    float dt = 0f;
    private void Update()
    {
        frameCount++;
        dt += Time.deltaTime;
        if (dt > 1f / updateRate)
        {
            fps = frameCount / dt;
            frameCount = 0f;
            dt -= 1f / updateRate;
        }
    }

    void OnGUI()
    {
#if !UNITY_EDITOR
        GUI.color = Color.black;
        GUI.skin.label.fontStyle = FontStyle.Bold;
        GUI.Label(new Rect(10, 10, 100, 20), "FPS: " + fps);
#endif
    }
}
