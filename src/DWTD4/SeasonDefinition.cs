/*
 * Serializable data for one season: purchase id, sketchbooks in order, background colours indexed
 * by Environment.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DWTD4 {
	[System.Serializable]
	public class SeasonDefinition {
		public string iapId;
		public List<SketchbookDefinition> sketchbookDefinitions = new List<SketchbookDefinition>();
		public Color[] backgroundColorAssignments;

		public bool Unlocked { get; set; }
	}
}
