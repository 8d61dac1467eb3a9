/*
 * Runs the game's state machine, the shared static counters (score, level, lives, health), the
 * audio channels, the saved high-score table and the immediate-mode HUD. Each transition method
 * sets `state` and then broadcasts a named event to every enabled LevelAwareBehaviour; StartGame
 * is the exception and broadcasts while the state is still Title or GameOver. From Title or
 * GameOver, any key calls StartGame, which goes through NewLevel into LevelLoad. SpawnLife then
 * moves to Spawning or GameOver, StartLife moves to Playing, and SetHealth or LoseLife moves to
 * Dead. The static PlaySound and PlayMusic rely on `instance`, which is set in Awake.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Random = UnityEngine.Random;

public class GameManager : MonoBehaviour
{
    /// <summary>
    /// Takes the behaviour as its argument because it is bound as an open-instance delegate over a
    /// LevelAwareBehaviour method, so one delegate can be invoked on any registered object.
    /// </summary>
    private delegate void GameEventDelegate(LevelAwareBehaviour obj);
    /// <summary>
    /// Filled and emptied by LevelAwareBehaviour's OnEnable and OnDisable, so it holds the
    /// currently enabled listeners.
    /// </summary>
    public static List<LevelAwareBehaviour> behaviours = new List<LevelAwareBehaviour>();
    public static GameManager instance = null;
    public static int score = 0;
    public static int level = 0;
    public static int lives = 0;
    public static float health = 1;
    public static GameState state = GameState.Title;
    private static GameState storedState = GameState.Title;
    [HideInInspector]
    public List<AudioSource> audioSource = new List<AudioSource>();
    [HideInInspector]
    public AudioSource musicSource;
    public Texture2D titleImage;

    /// <summary>
    /// One entry per event name; DispatchEvent indexes this dictionary directly, so a name missing
    /// here throws KeyNotFoundException.
    /// </summary>
    private static Dictionary<string, GameEventDelegate> eventDelegates = new Dictionary<string, GameEventDelegate>()
    {
        { "OnGameStart", makeDelegate("OnGameStart") },
        { "OnLevelStart", makeDelegate("OnLevelStart") },
        { "OnPlayerSpawn", makeDelegate("OnPlayerSpawn") },
        { "OnLifeStart", makeDelegate("OnLifeStart") },
        { "OnPlayerHeal", makeDelegate("OnPlayerHeal") },
        { "OnPlayerDamage", makeDelegate("OnPlayerDamage") },
        { "OnPlayerDeath", makeDelegate("OnPlayerDeath") },
        { "OnGameOver", makeDelegate("OnGameOver") },
    };

    private int lastWidth, lastHeight;

    private static GameEventDelegate makeDelegate(string eventName)
    {
        // Passing a null target with an instance MethodInfo makes an open delegate whose first
        // argument becomes `this`, letting one delegate per event reach each subclass's override.
        return (GameEventDelegate)System.Delegate.CreateDelegate(typeof(GameEventDelegate), null, typeof(LevelAwareBehaviour).GetMethod(eventName));
    }


    void DispatchEvent(string eventName)
    {
        GameEventDelegate del = eventDelegates[eventName];
        // Iterates a copy because handlers may enable or disable behaviours, which edits
        // `behaviours`; a foreach over the live list would throw InvalidOperationException.
        foreach (LevelAwareBehaviour obj in new List<LevelAwareBehaviour>(behaviours))
        {
            if (obj.isActiveAndEnabled)
                del(obj);
        }
    }

    void Awake()
    {
        instance = this;

        state = GameState.Title;

        // Three sound-effect channels, indexed 0 to 2 by PlaySound's channel argument.
        for (var i = 0; i < 3; i++)
        {
            var channel = new GameObject();
            channel.transform.parent = gameObject.transform;
            audioSource.Add(channel.AddComponent<AudioSource>());
        }
        // A separate looping music channel keeps music from being cut off by PlayOneShot effects.
        var o = new GameObject();
        o.transform.parent = gameObject.transform;
        musicSource = o.AddComponent<AudioSource>();
        musicSource.loop = true;
        musicSource.volume = .4f;
    }

    /// <summary>
    /// True while a level is in progress, including the Dead interval. Title, GameOver and Paused
    /// are excluded, so Cancel can only pause from these states.
    /// </summary>
    public static bool IsRunning()
    {
        return state == GameState.LevelLoad ||
               state == GameState.Spawning ||
               state == GameState.Playing||
               state == GameState.Dead;
    }

    public void StartGame()
    {
        // Listeners run before the level is reset; MoveShip uses this event to restore lives,
        // score and ship HP.
        DispatchEvent("OnGameStart");

        level = 0;
        NewLevel();
    }
    public void NewLevel()
    {
        state = GameState.LevelLoad;
        // StartGame zeroes `level` first, so the first level is 1.
        level++;
        DispatchEvent("OnLevelStart");
    }
    public void SpawnLife()
    {
        // A life is spent only when respawning after a death; respawns from LevelLoad cost
        // nothing. With 3 lives, deaths take lives to 2, 1, 0 and then -1, so the fourth death
        // ends the game.
        if (state == GameState.Dead)
            lives--;
        if (lives < 0)
        {
            RankScore(score);
            lives = 0;
            // Level 0 runs the endless title tunnel behind the game-over screen, so no level end restarts play.
            level = 0;
            state = GameState.GameOver;
            DispatchEvent("OnGameOver");
        }
        else
        {
            state = GameState.Spawning;
            DispatchEvent("OnPlayerSpawn");
        }
    }
    public void StartLife()
    {
        state = GameState.Playing;
        DispatchEvent("OnLifeStart");
    }

    public void SetHealth(float value)
    {
        // Compares against the previous health, so a value equal to the current one counts as a
        // heal.
        var damaged = value < health;
        health = value;
        // Zero or below skips the damage and heal events and goes straight to LoseLife.
        if (value > 0)
        {
            DispatchEvent(damaged ? "OnPlayerDamage" : "OnPlayerHeal");
        }
        else
        {
            LoseLife();
        }
    }

    public void LoseLife()
    {
        health = 0;
        state = GameState.Dead;
        DispatchEvent("OnPlayerDeath");
    }

    /// <summary>
    /// Keeps a descending top-ten in PlayerPrefs keys "score 0" to "score 9", where -1 marks an
    /// empty slot.
    /// </summary>
    private void RankScore(int newScore)
    {
        var high = new int[10];
        for (var i = 0; i < 10; i++)
        {
            high[i] = PlayerPrefs.GetInt("score " + i, -1);
        }
        // A score of zero or less is not ranked, and nothing is written back.
        if (newScore > 0)
        {
            // The new score replaces the lowest slot only if it beats it. Because the rest of the
            // table is already sorted, one upward bubble pass places it. Example: [50, 30, -1 …]
            // with 40 puts 40 at index 9, which bubbles past the -1s and past 30, giving [50, 40,
            // 30, …].
            if (newScore > high[9])
                high[9] = newScore;
            for (var i = 8; i >= 0; i--)
            {
                if (high[i + 1] > high[i])
                {
                    var tmp = high[i];
                    high[i] = high[i + 1];
                    high[i + 1] = tmp;
                }
            }
            for (var i = 0; i < 10; i++)
            {
                PlayerPrefs.SetInt("score " + i, high[i]);
            }
        }
    }

    void Update()
    {
        if (state == GameState.Title ||
            state == GameState.GameOver)
        {
            if (Input.anyKeyDown)
                StartGame();
        }

        // Alt or Command plus Enter toggles fullscreen. Going fullscreen records the windowed size
        // and uses the last entry of Screen.resolutions; leaving fullscreen restores the recorded
        // size.
        if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
        {
            if (Input.GetKey(KeyCode.LeftAlt) ||
                Input.GetKey(KeyCode.RightAlt) ||
                Input.GetKey(KeyCode.LeftCommand) ||
                Input.GetKey(KeyCode.RightCommand))
            {
                if (!Screen.fullScreen)
                {
                    lastWidth = Screen.width;
                    lastHeight = Screen.height;
                    var resolutions = Screen.resolutions;
                    Screen.SetResolution(resolutions[resolutions.Length - 1].width, resolutions[resolutions.Length - 1].height, true);
                }
                else
                {
                    Screen.SetResolution(lastWidth, lastHeight, false);
                }
            }
        }

        // Cancel pauses and remembers the state to resume. Because this is an else-if chain, the
        // frame that pauses cannot also unpause; any later key press restores the stored state.
        if (IsRunning() && Input.GetButtonDown("Cancel"))
        {
            storedState = state; // cache the current state
            state = GameState.Paused;
        }
        else if (state == GameState.Paused && Input.anyKeyDown)
        {
            state = storedState;
        }

        // A time scale of 0 freezes deltaTime-driven movement while paused. This Update keeps
        // polling input because it does not depend on deltaTime.
        Time.timeScale = (state == GameState.Paused ? 0 : 1);
    }
  
    /// <summary>
    /// Position and size are fractions of the screen. For example, x = .3 on a 1920-pixel-wide
    /// screen gives 576 px.
    /// </summary>
    public static void DrawLabel(GUIStyle style, String text, float x, float y, float w, float h)
    {
        var area = new Rect(x * Screen.width, y * Screen.height, w * Screen.width, h * Screen.height);
        GUI.Label(area, text, style);
    }
    public static void DrawBox(GUIStyle style, String text, float x, float y, float w, float h)
    {
        var area = new Rect(x * Screen.width, y * Screen.height, w * Screen.width, h * Screen.height);
        GUI.Box(area, " ", style);
        GUI.Box(area, text, style);
    }
    public static void DrawTexture(Texture2D tex, float x, float y, float w, float h)
    {
        if (tex != null)
        {
            var area = new Rect(x * Screen.width, y * Screen.height, w * Screen.width, h * Screen.height);
            GUI.DrawTexture(area, tex, ScaleMode.ScaleToFit);
        }
    }

    void OnGUI()
    {
        // Styles are rebuilt every OnGUI call, with fonts scaled to screen height; at 1080 px the
        // box font is 54 and the text font 67.
        var box = new GUIStyle(GUI.skin.box);
        box.fontSize = Screen.height / 20;
        box.alignment = TextAnchor.MiddleRight;
        var text = new GUIStyle(GUI.skin.label);
        text.fontSize = Screen.height / 16;
        text.alignment = TextAnchor.MiddleCenter;
        var scoreText = new GUIStyle(text);
        scoreText.fontSize = box.fontSize;
        scoreText.alignment = TextAnchor.MiddleLeft;

        var small = new GUIStyle(GUI.skin.box);
        small.fontSize = Screen.height / 30;
        small.alignment = TextAnchor.MiddleRight;


        switch (state)
        {
            case GameState.Paused:
                DrawBox(box, " ", .3f, .3f, .4f, .4f);
                var timeNow = DateTime.Now;
                // Uses the wall clock rather than game time, so the text blinks (shown half of
                // each second) even while timeScale is 0.
                if (timeNow.Millisecond < 500)
                    DrawLabel(text, "PAUSED\n\nPress Any Key", .3f, .3f, .4f, .4f);
                break;
        }
 
        if (state == GameState.Title ||
            state == GameState.GameOver)
        {
            DrawBox(box, " ", .01f, .02f, .33f, .96f);
            DrawBox(box, " ", .37f, .02f, .59f, .10f);
            if (DateTime.Now.Millisecond < 500)
                DrawLabel(text, "Press Any Key to Start", .37f, .02f, .59f, .10f);
           
            // This change lasts only for the rest of this call, because `text` is recreated on the
            // next OnGUI.
            text.alignment = TextAnchor.UpperCenter;  
            DrawLabel(text, "HIGH SCORES", .01f, .02f, .33f, .96f);
            for (var i = 0; i < 10; i++)
            {
                var highScore = PlayerPrefs.GetInt("score " + i, -1);
                // Empty slots are skipped but keep their row, because each row's y is .02 + .085 ×
                // (rank); rank 1 sits at .105.
                if (highScore < 0) continue;

                DrawLabel(scoreText, ""+ (i + 1) + ":    " + highScore,
                    .02f,
                    .02f + .085f * (i + 1),
                    .31f,
                    .085f);
            }

            if (titleImage != null)
            {
                DrawTexture(titleImage, .37f, .14f, .59f, .84f);
            }
        }
        else
        {
            DrawBox(small, "Score: " + score, 0.004f, 0.002f, .2f, .05f);
            DrawBox(small, "Lives: " + lives, 0.208f, 0.002f, .2f, .05f);
            DrawBox(small, "Level: " + level, 0.412f, 0.002f, .2f, .05f);
            // The health meter needs a Menu component on the same GameObject; GetComponent
            // returning null here would throw.
            GUILayout.BeginArea(new Rect(Screen.width * .616f,
                                        Screen.height * .002f,
                                        Screen.width * .2f,
                                        Screen.height * .05f));
            GetComponent<Menu>().GetMeter(Screen.width * .2f, Screen.height * .05f,
                                        health, 
                                        new Color(0.5f, 0.5f, 0.5f, .5f),
                                        new Color(0f, 1f, 0f));
            GUILayout.EndArea();
        }
    }

    public static void PlaySound(AudioClip clip, int channel = 0, float volume = 1)
    {
        // Needs Awake to have run; channel must be 0 to 2, or the list index throws.
        instance.audioSource[channel].PlayOneShot(clip, volume);
    }

    /// <summary>
    /// Assigning a new clip and calling Play restarts the looping music source from the start.
    /// </summary>
    public static void PlayMusic(AudioClip clip)
    {
        instance.musicSource.clip = clip;
        instance.musicSource.Play();

    }
}
