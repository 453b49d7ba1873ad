/*
 * Serializable data for one sketchbook: stars required, its level segments, plus runtime unlock
 * and star state.
 */
using System.Collections.Generic;

namespace DWTD4 {
	[System.Serializable]
	public class SketchbookDefinition {
		public int starsRequired;
		public List<LevelSegment> levelSegments = new List<LevelSegment>();

		public bool Unlocked { get; set; }
		public int StarsEarned { get; set; }
	}
}
