namespace DWTD4 {
	/// <summary>
	/// Ids of the shipped strings file; UILocLabelText.SetCSVLineNo(n) shows the string of (LocIDs)n.
	/// </summary>
	public enum LocIDs {
		Grey_Pencil,
		Blue_Pencil,
		Red_Pencil,
		Gold_Pencil,
		Rainbow_Pencil,
		Level_Number = 137
	}

	public enum Rarity {
		Common,
		Rare,
		Epic,
		Legendary
	}

	/// <summary>
	/// Indexes Game.characterArtAssignments and SeasonDefinition.backgroundColorAssignments.
	/// </summary>
	public enum Environment {
		Park,
		Train,
		Space
	}

	/// <summary>
	/// Indexes PanelManager.panels.
	/// </summary>
	public enum PanelID {
		MainMenu,
		HUD,
		EOR,
		Settings,
		LevelSelect,
		SeasonSelect,
		SketchbookSelect,
		PencilSelect,
		Jackpot,
		Scratchie,
		Nav,
		Currency
	}
}
