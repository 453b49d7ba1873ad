// Stand-in for ClockStone Audio Toolkit's AudioController: plays no sound. It keeps which audio ids
// play and each id's category (a table the scene sets); volumes and pausing change nothing.
using System.Collections.Generic;

public static class AudioController
{
    /// <summary>Scene: the category of each audio id.</summary>
    public static Dictionary<string, string> Categories = new Dictionary<string, string>();
    public static HashSet<string> Playing = new HashSet<string>();

    // Levels leave the audio ids they have no sound for empty.
    public static void Play(string audioId)
    {
        if (string.IsNullOrEmpty(audioId)) return;
        Playing.Add(audioId);
    }

    public static void Stop(string audioId) => Playing.Remove(audioId);
    public static bool IsPlaying(string audioId) => Playing.Contains(audioId);

    public static void StopCategory(string category, float fadeOut = 0) =>
        Playing.RemoveWhere(id => Categories.TryGetValue(id, out var c) && c == category);

    public static void SetCategoryVolume(string category, float volume) { }
    public static void PauseAll(float fadeOut = 0) { }
    public static void UnpauseAll(float fadeIn = 0) { }
}
