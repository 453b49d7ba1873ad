// Stand-in for ClockStone Audio Toolkit's AudioController: plays no sound. It keeps which audio ids
// play, each id's category (a table the scene sets), category volumes and whether all is paused.
using System.Collections.Generic;
using System.Linq;

public static class AudioController
{
    /// <summary>Scene: the category of each audio id.</summary>
    public static Dictionary<string, string> Categories = new Dictionary<string, string>();
    public static Dictionary<string, float> CategoryVolumes = new Dictionary<string, float>();
    public static HashSet<string> Playing = new HashSet<string>();
    public static bool Paused { get; private set; }

    public static void Play(string audioId)
    {
        if (string.IsNullOrEmpty(audioId)) return;
        Playing.Add(audioId);
    }

    public static void Stop(string audioId) => Playing.Remove(audioId ?? "");
    public static bool IsPlaying(string audioId) => audioId != null && Playing.Contains(audioId);

    public static void StopCategory(string category, float fadeOut = 0) =>
        Playing.RemoveWhere(id => Categories.TryGetValue(id, out var c) && c == category);

    public static void SetCategoryVolume(string category, float volume) => CategoryVolumes[category] = volume;
    public static void PauseAll(float fadeOut = 0) => Paused = true;
    public static void UnpauseAll(float fadeIn = 0) => Paused = false;
}
