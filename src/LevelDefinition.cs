/*
 * Asset, created from the editor's asset menu, that groups a level's name, environment, character
 * art, segments and screenshot sprite.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Level_", menuName = "Level Definition", order = 1)]
public class LevelDefinition : ScriptableObject
{
    public string levelName;
    public DWTD4.Environment environment;
    [SerializeField]
    CharacterArt characterArt;
    public CharacterArt CharacterArt => characterArt;
    public LevelSegment[] levels;
    public LevelSegment level;

    public Sprite screenshotSprite;
}
