// Stand-in for the Screen Fader asset (Fader, IFader): its steps (fade in, pause, load a level, fade out)
// run in order over frames; LoadLevel loads the scene through SceneManager. Nothing is drawn.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public interface IFader
{
    IFader FadeIn(float time = 1.0f);
    IFader FadeOut(float time = 1.0f);
    IFader Pause(float time = 1.0f);
    IFader LoadLevel(string levelName);
    IFader SetColor(Color color);
}

public class Fader : MonoBehaviour, IFader
{
    static Fader _instance;
    readonly Queue<(string step, float time, string level)> _steps = new Queue<(string, float, string)>();
    float _elapsed;
    public Color color = Color.black;
    public float alpha;

    public static IFader Instance
    {
        get
        {
            if (_instance == null)
            {
                GameObject g = new GameObject("Fader");
                DontDestroyOnLoad(g);
                _instance = g.AddComponent<Fader>();
            }
            return _instance;
        }
    }

    public IFader FadeIn(float time = 1.0f) { _steps.Enqueue(("in", time, null)); return this; }
    public IFader FadeOut(float time = 1.0f) { _steps.Enqueue(("out", time, null)); return this; }
    public IFader Pause(float time = 1.0f) { _steps.Enqueue(("pause", time, null)); return this; }
    public IFader LoadLevel(string levelName) { _steps.Enqueue(("load", 0.0f, levelName)); return this; }
    public IFader SetColor(Color c) { color = c; return this; }

    void Update()
    {
        if (_steps.Count == 0)
            return;
        var s = _steps.Peek();
        _elapsed += Time.deltaTime;
        float ratio = s.time > 0.0f ? Mathf.Abs(_elapsed / s.time) : 1.0f;
        if (s.step == "in")
            alpha = ratio > 1.0f ? 1.0f : ratio;
        else if (s.step == "out")
            alpha = ratio > 1.0f ? 0.0f : 1.0f - ratio;
        if (_elapsed < s.time)
            return;
        _steps.Dequeue();
        _elapsed = 0.0f;
        if (s.step == "load")
            SceneManager.LoadScene(s.level);
    }
}
