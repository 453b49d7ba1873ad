/*
 * Singleton MonoBehaviour that owns the season, sketchbook and level progression, and runs the
 * loop of loading, resetting and finishing level segments. Star ratings, unlock flags, coins,
 * hints and the chosen pencil are kept in PlayerPrefs. Awake migrates old save keys, then
 * UpdateStarSystem derives unlock state and per-season entry points, then the entry level and
 * pencil lookup are set up. UpdateStarSystem must run before CurrentSeasonIndex is assigned,
 * because FindSeasonEntryPoint reads the array it fills. SegmentTransition handles death resets,
 * level completion and advancing after the end-of-round screen; its fader callbacks build the
 * level and re-enable drawing, and StartLevel then turns physics on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace DWTD4 {
	public class Game : MonoBehaviour {
		public SeasonDefinition[] seasonDefinitions;
		public int numPreviewLevels = 3;
		public float deathSceneRestartDelay = .5f;
		public float undrawableFlashes = 3f;
		public float undrawableFlashTime = 1f;
		public Color undrawableFlashColor = Color.red;

		[Header("Stars")]
		public float leadMultiplierFor2Stars = 2f;
		public float leadMultiplierFor3Stars = 3f;

		[Header("Coins")]
		public int[] coinsPerStar = new [] { 0, 50, 100, 200 };

		[SerializeField] Pencil[] pencils;

		public Color[] rarityColors;

		public Player playerPrefab;

		public float levelSpawnOffset;

		public float levelTransitionTime;
		public float countdownTime;

		[Header("Environments")]
		public CharacterArt[] characterArtAssignments;

		[Header("Hints")]
		public float hintPulseSpeed = 10f;
		public float hintDrawSpeed = 2f;
		public float hintReplayDelay = 1f;

		[Header("Fallbacks")]
		public Material spriteStencilMaterial;
		public Material defaultRopeMaterial;

		[Header("Hax")]
		public TimedDestroy cannonPfx;

		/// <summary>
		/// Static and shared; assign it through CurrentSeasonIndex so that CurrentSeasonStartLevel
		/// is recomputed.
		/// </summary>
		static int currentSeasonIndex;
		int currentSketchbookIndex;

		/// <summary>
		/// Lead budget for the current level. maxLead comes from CurrentLevelSegment.Init() in
		/// SegmentTransition.
		/// </summary>
		static float leadLeft;
		static float maxLead;

		/// <summary>
		/// Computed by UpdateStarSystem and read once in Awake to choose the starting season.
		/// </summary>
		int lowestUnfinishedSeason;

		/// <summary>
		/// Element count used by the PreallocList and List timing helpers below.
		/// </summary>
		int limit = 10000000;

		(int, int)[] lowestScoredLevelPerSeason;
		(int, int, int) lowestScoredLevelOverall;

		public static Game Inst { get; private set; }
		public static Player PlayerInstance { get; set; }
		/// <summary>
		/// The setter sums the level counts of every sketchbook in all earlier seasons. If season 0
		/// has sketchbooks of 10 and 12 levels, setting 1 gives a start level of 22. It reads Inst,
		/// so it only works after Awake has assigned Inst. It does not touch the sketchbook index
		/// or CurrentSketchbookStartLevel.
		/// </summary>
		public static int CurrentSeasonIndex {
			get => currentSeasonIndex;
			set {
				currentSeasonIndex = value;
				CurrentSeasonStartLevel = 0;

				for (int j = 0; j < currentSeasonIndex; j++)
					for (int k = 0; k < Inst.seasonDefinitions[j].sketchbookDefinitions.Count; k++)
						CurrentSeasonStartLevel += Inst.seasonDefinitions[j].sketchbookDefinitions[k].levelSegments.Count;
			}
		}
		public static int CurrentSeasonStartLevel { get; private set; }

		public SeasonDefinition CurrentSeason => seasonDefinitions[CurrentSeasonIndex];
		public List<SketchbookDefinition> CurrentSketchbookDefinitions => CurrentSeason.sketchbookDefinitions;
		/// <summary>
		/// The setter sums the level counts of the earlier sketchbooks in CurrentSeason, so set the
		/// season first. Sketchbooks of 10 and 12 levels give 22 for index 2.
		/// </summary>
		public int CurrentSketchbookIndex {
			get => currentSketchbookIndex;
			set {
				currentSketchbookIndex = value;
				CurrentSketchbookStartLevel = 0;

				for (int i = 0; i < currentSketchbookIndex; i++)
					CurrentSketchbookStartLevel += CurrentSeason.sketchbookDefinitions[i].levelSegments.Count;
			}
		}
		public int CurrentSketchbookStartLevel { get; private set; }
		public int CurrentLevelIndex { get; internal set; }
		/// <summary>
		/// Flattened index across all seasons. For example, 22 + 10 + 3 = 35.
		/// </summary>
		public int OverallLevelIndex => CurrentSeasonStartLevel + CurrentSketchbookStartLevel +CurrentLevelIndex;

		public int NextSegmentIndex { get; private set; }

		public SketchbookDefinition CurrentSketchbook => CurrentSeason.sketchbookDefinitions[CurrentSketchbookIndex];

		/// <summary>
		/// The prefab asset at the current indices. CurrentLevelSegment is the live instance made
		/// from it in SegmentTransition.
		/// </summary>
		public LevelSegment CurrentLevelSegmentPrefab => CurrentSketchbook.levelSegments[CurrentLevelIndex];
		public LevelSegment CurrentLevelSegment { get; private set; }

		public int CurrentStars => GetStarRating(CurrentSeasonIndex, CurrentSketchbookIndex, CurrentLevelIndex);

		public List<Pencil> Pencils { get; private set; }
		public static int TotalStars { get; private set; }
		public static int[] TotalStarsPerSeason { get; private set; }
		/// <summary>
		/// Both arrays are allocated in UpdateStarSystem and are indexed by season.
		/// </summary>
		public static int CurrentTotalStars => TotalStarsPerSeason[CurrentSeasonIndex];
		public static int[] TotalPossibleStars { get; set; }
		public static int CurrentTotalPossibleStars => TotalPossibleStars[CurrentSeasonIndex];

		public static int UnlockedSketchbooks { get; private set; }
		public static bool GameComplete { get; private set; }
		public static bool AllStarsCollected { get; private set; }

		public static bool LevelStarted { get; set; }

		/// <summary>
		/// The setter passes the remaining fraction to the HUD, so 30 left of 120 shows as 0.25.
		/// </summary>
		public static float LeadLeft {
			get => leadLeft;
			set {
				leadLeft = value;

				PNL_HUD.Inst?.UpdateLeadDisplay(leadLeft / maxLead);
			}
		}
		public static float LeadUsed => maxLead - leadLeft;

		public static DeathCutscene CurrentDeathScene { get; set; }

		public static Dictionary<LocIDs, Pencil> PencilLookup { get; private set; }
		/// <summary>
		/// PencilLookup is built in Awake. A stored id with no matching pencil makes the Dictionary
		/// indexer throw KeyNotFoundException.
		/// </summary>
		public Pencil CurrentPencilPrefab => PencilLookup[CurrentPencilId];
		public LocIDs CurrentPencilId {
			get {
				// -1 means nothing has been saved yet, and then Grey_Pencil is returned.
				int storedId = PlayerPrefs.GetInt("CurrentPencilId", -1);
				if (storedId == -1)
					return LocIDs.Grey_Pencil;
				return (LocIDs)storedId;
			}
			set {
				// Searches the sorted Pencils list. If no pencil matches, CurrentPencilIndex keeps
				// its old value, but the id is still saved.
				for (int i = 0; i < Pencils.Count; i++) {
					if (Pencils[i].nameId == value) {
						CurrentPencilIndex = i;
						break;
					}
				}
				PlayerPrefs.SetInt("CurrentPencilId", (int)value);
			}
		}
		public int CurrentPencilIndex { get; private set; }

		/// <summary>
		/// Every set writes PlayerPrefs and pushes the new value to the bound UI text.
		/// </summary>
		public static int TotalCoins {
			get => PlayerPrefs.GetInt("TotalCoins", 0);
			set {
				PlayerPrefs.SetInt("TotalCoins", value);
				UiHookup<IntField.DataField, Text, int>.UpdateUiElement(IntField.DataField.TotalCoins, value);
			}
		}

		public static int HintsAvailable {
			get => PlayerPrefs.GetInt("HintsAvailable", 0);
			set {
				PlayerPrefs.SetInt("HintsAvailable", value);
				UiHookup<IntField.DataField, Text, int>.UpdateUiElement(IntField.DataField.HintsAvailable, value);
			}
		}

		/// <summary>
		/// Counts completed levels since the last scratchie. SegmentTransition increments it on
		/// each completion and resets it to 0 when a loaded level gets a scratchie.
		/// </summary>
		public static int ScratchieProgress {
			get => PlayerPrefs.GetInt("ScratchieProgress", 1);
			set => PlayerPrefs.SetInt("ScratchieProgress", value);
		}

		public static bool ScratchieTicketCollected { get; internal set; }

		/// <summary>
		/// The key encodes season, sketchbook and level, for example StarRating_1_2_5. An unplayed
		/// level reads as 0.
		/// </summary>
		public int GetStarRating(int seasonIndex, int sketchbookIndex, int levelIndex) => PlayerPrefs.GetInt($"StarRating_{seasonIndex}_{sketchbookIndex}_{levelIndex}", 0);
		public void SetStarRating(int stars) => SetStarRating(CurrentSeasonIndex, currentSketchbookIndex, CurrentLevelIndex, stars);
		public void SetStarRating(int seasonIndex, int sketchbookIndex, int levelIndex, int stars) {
			// Only a higher rating is saved. Equal or lower results leave the save and the derived
			// star state untouched.
			if (stars > GetStarRating(seasonIndex, sketchbookIndex, levelIndex)) {
				PlayerPrefs.SetInt($"StarRating_{seasonIndex}_{sketchbookIndex}_{levelIndex}", stars);
				UpdateStarSystem();
			}
		}

		/// <summary>
		/// Manual flags are stored as 1. UpdateStarSystem ORs them into the unlock state it derives
		/// from stars.
		/// </summary>
		public bool GetSeasonManuallyUnlocked(int seasonIndex) => PlayerPrefs.GetInt($"SeasonUnlocked_{seasonIndex}", 0) == 1;
		public void ManuallyUnlockSeason(int seasonIndex) {
			PlayerPrefs.SetInt($"SeasonUnlocked_{seasonIndex}", 1);
			UpdateStarSystem();

            // The level list is only refreshed when that panel exists and is currently shown.
            if (PNL_LevelSelect.Inst && PNL_LevelSelect.Inst.isActiveAndEnabled)
                PNL_LevelSelect.Inst.UpdateLevels();
        }
		public void ManuallyUnlockCurrentSeason() => ManuallyUnlockSeason(CurrentSeasonIndex);

		public bool GetSketchbookManuallyUnlocked(int seasonIndex, int sketchbookIndex) => PlayerPrefs.GetInt($"SketchbookUnlocked_{seasonIndex}_{sketchbookIndex}", 0) == 1;
		public void ManuallyUnlockSketchbook(int seasonIndex, int sketchbookIndex) {
			PlayerPrefs.SetInt($"SketchbookUnlocked_{seasonIndex}_{sketchbookIndex}", 1);
			UpdateStarSystem();
		}
		public void ManuallyUnlockCurrentSketchbook() => ManuallyUnlockSketchbook(CurrentSeasonIndex, CurrentSketchbookIndex);

		/// <summary>
		/// The first sketchbook of each season always counts as already shown.
		/// </summary>
		public bool GetSketchbookUnlockShown(int seasonIndex, int sketchbookIndex) => sketchbookIndex == 0 || PlayerPrefs.GetInt($"SketchbookUnlockShown_{seasonIndex}_{sketchbookIndex}", 0) == 1;
		public void SetSketchbookUnlockShown(int seasonIndex, int sketchbookIndex) => PlayerPrefs.SetInt($"SketchbookUnlockShown_{seasonIndex}_{sketchbookIndex}", 1);

		void Awake() {
			// Inst is assigned before anything below, because the CurrentSeasonIndex setter and
			// other static helpers read it.
			Application.targetFrameRate = 60;
			Inst = this;

			// Old-format keys must be moved before UpdateStarSystem reads ratings and unlock
			// flags.
			CheckForSerialisationUpdates();
			UpdateStarSystem();

			CurrentSeasonIndex = lowestUnfinishedSeason;
			FindSeasonEntryPoint();

			PencilLookup = new Dictionary<LocIDs, Pencil>();
			for (int i = 0; i < pencils.Length; i++)
				PencilLookup.Add(pencils[i].nameId, pencils[i]);

			Pencils = new List<Pencil>(pencils);
			// Sort order: initially unlocked pencils first, then free ones (b is compared to a, so
			// true sorts first), then rising rarity, then rising coin cost.
			Pencils.Sort((Pencil a, Pencil b) => {
				int compare = b.initiallyUnlocked.CompareTo(a.initiallyUnlocked); if (compare != 0) return compare;
				compare = b.free.CompareTo(a.free); if (compare != 0) return compare;
				compare = a.rarity.CompareTo(b.rarity); if (compare != 0) return compare;
				return a.coinCost.CompareTo(b.coinCost);
			});

			// Finds the saved pencil's position in the sorted list, which is what
			// CurrentPencilIndex refers to.
			for (int i = 0; i < pencils.Length; i++) {
				if (Pencils[i].nameId == CurrentPencilId)
					CurrentPencilIndex = i;

				// Any pencil that is unlocked but was not unlocked from the start is treated as
				// bought.
				if (Pencils[i].Unlocked && !Pencils[i].initiallyUnlocked)
					Pencil.AtLeastOneBought = true;
			}
		}

		/// <summary>
		/// Converts keys saved without a season index into season 0 keys, for example
		/// StarRating_2_5 becomes StarRating_0_2_5. Each old key is copied and then deleted, so
		/// running this again on every launch finds nothing to move. Only the sketchbook and level
		/// counts of season 0 are scanned.
		/// </summary>
		void CheckForSerialisationUpdates() {
			for (int i = 0; i < seasonDefinitions[0].sketchbookDefinitions.Count; i++) {
				if (PlayerPrefs.HasKey($"SketchbookUnlocked_{i}")) {
					PlayerPrefs.SetInt($"SketchbookUnlocked_0_{i}", PlayerPrefs.GetInt($"SketchbookUnlocked_{i}", 0));
					PlayerPrefs.DeleteKey($"SketchbookUnlocked_{i}");
				}

				if (PlayerPrefs.HasKey($"SketchbookUnlockShown_{i}")) {
					PlayerPrefs.SetInt($"SketchbookUnlockShown_0_{i}", PlayerPrefs.GetInt($"SketchbookUnlockShown_{i}", 0));
					PlayerPrefs.DeleteKey($"SketchbookUnlockShown_{i}");
				}

				for (int j = 0; j < seasonDefinitions[0].sketchbookDefinitions[i].levelSegments.Count; j++) {
					if (PlayerPrefs.HasKey($"StarRating_{i}_{j}")) {
						PlayerPrefs.SetInt($"StarRating_0_{i}_{j}", PlayerPrefs.GetInt($"StarRating_{i}_{j}", 0));
						PlayerPrefs.DeleteKey($"StarRating_{i}_{j}");
					}
				}
			}
		}

		/// <summary>
		/// Uses the entry that UpdateStarSystem recorded for the current season. A season with no
		/// recorded entry yields (0, 0).
		/// </summary>
		public void FindSeasonEntryPoint() {
			(int sketchbookIndex, int levelIndex) = lowestScoredLevelPerSeason[CurrentSeasonIndex];
			CurrentSketchbookIndex = sketchbookIndex;
			CurrentLevelIndex = levelIndex;
		}

		/// <summary>
		/// Spawns the saved pencil and pushes the stored coin, hint and star values to the UI once
		/// at startup.
		/// </summary>
		void Start() {
			DrawingManager.Inst.SpawnPencil(CurrentPencilPrefab);

			UiHookup<IntField.DataField, Text, int>.UpdateUiElement(IntField.DataField.TotalCoins, TotalCoins);
			UiHookup<IntField.DataField, Text, int>.UpdateUiElement(IntField.DataField.HintsAvailable, HintsAvailable);
			UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.TotalStars, $"{CurrentTotalStars}/{CurrentTotalPossibleStars}");
		}

		/// <summary>
		/// Recomputes all derived star and unlock state in one pass over seasons, sketchbooks and
		/// levels, in order.
		/// </summary>
		public void UpdateStarSystem() {
			TotalStars = 0;
			TotalStarsPerSeason = new int[seasonDefinitions.Length];
			TotalPossibleStars = new int[seasonDefinitions.Length];
			UnlockedSketchbooks = 0;

			// This minimum is shared across seasons. A later season only gets an entry point when
			// one of its levels scores lower than every earlier candidate; otherwise its entry
			// stays (0, 0).
			int lowestStarRating = 3;
			lowestUnfinishedSeason = seasonDefinitions.Length - 1;
			lowestScoredLevelPerSeason = new (int, int)[seasonDefinitions.Length];

			GameComplete = true;
			AllStarsCollected = true;

			// Becomes false at the first unrated level and stays false. A season is therefore
			// unlocked automatically only if every level in all earlier seasons has at least one
			// star.
			bool lastUnlocked = true;
			for (int j = 0; j < seasonDefinitions.Length; j++) {
				bool lastStarPassed = true;
				seasonDefinitions[j].Unlocked = lastUnlocked || GetSeasonManuallyUnlocked(j);

				for (int i = 0; i < seasonDefinitions[j].sketchbookDefinitions.Count; i++) {
					bool sketchbookManuallyUnlocked = GetSketchbookManuallyUnlocked(j, i);
					// At this point TotalStarsPerSeason[j] only counts earlier sketchbooks. A
					// later sketchbook opens when every earlier level in the season is rated and
					// that total meets starsRequired, or when it was unlocked manually.
					seasonDefinitions[j].sketchbookDefinitions[i].Unlocked = (i == 0 
						|| lastStarPassed && TotalStarsPerSeason[j] >= seasonDefinitions[j].sketchbookDefinitions[i].starsRequired) 
						|| sketchbookManuallyUnlocked;
					seasonDefinitions[j].sketchbookDefinitions[i].StarsEarned = 0;

					for (int k = 0; k < seasonDefinitions[j].sketchbookDefinitions[i].levelSegments.Count; k++)
					{
						int starRating = GetStarRating(j, i, k);
						// lastStarPassed still reflects only the earlier levels here. This opens
						// the first numPreviewLevels levels, any rated level, and the next level
						// after an unbroken run of rated levels in an unlocked season.
						seasonDefinitions[j].sketchbookDefinitions[i].levelSegments[k].Unlocked = (k < numPreviewLevels || starRating > 0 || lastStarPassed && seasonDefinitions[j].Unlocked) 
							|| sketchbookManuallyUnlocked;

						if (starRating == 0) {
							GameComplete = false;
							lastUnlocked = false;
							lastStarPassed = false;
						}

						seasonDefinitions[j].sketchbookDefinitions[i].StarsEarned += starRating;
						TotalStars += starRating;
						TotalStarsPerSeason[j] += starRating;
						// Only levels in unlocked sketchbooks count. AllStarsCollected therefore
						// ends true only if all of those have 3 stars.
						if (starRating < lowestStarRating && seasonDefinitions[j].sketchbookDefinitions[i].Unlocked) {
							AllStarsCollected = false;
							lowestUnfinishedSeason = Mathf.Min(j, lowestUnfinishedSeason);
							lowestStarRating = starRating;
							lowestScoredLevelPerSeason[j] = (i, k);
						}
					}

					if (TotalStarsPerSeason[j] >= seasonDefinitions[j].sketchbookDefinitions[i].starsRequired)
						UnlockedSketchbooks = i;

					// Each level is worth 3 stars, so sketchbooks of 10 and 12 levels add 66.
					TotalPossibleStars[j] += (seasonDefinitions[j].sketchbookDefinitions[i].levelSegments.Count * 3);
				}
			}

			UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.TotalStars, $"{CurrentTotalStars}/{CurrentTotalPossibleStars}");
		}

		public void StartRound(int _levelIndex) {
			// The scratchie state is only cleared when switching to a different level; replaying
			// the same index keeps it.
			if (CurrentLevelIndex != _levelIndex) {
				ScratchieTicketCollected = false;
				PNL_HUD.Inst.scratchieDisplay.SetActive(false);
			}
			
			CurrentLevelIndex = _levelIndex;
			NextSegmentIndex = 0;

			// With no segment loaded, the progress flag takes the branch that clears the countdown
			// text, and the fader callback instantiates the prefab at the new index.
			SegmentTransition(true, false, false);
			levelDeaths = 0;
			PNL_HUD.Inst.SetHintNotification(false);
		}
		void ResetAudio() {
			if (AudioController.IsPlaying("Obstacle_Bee_Moving_Lp")) {
				AudioController.Stop("Obstacle_Bee_Moving_Lp");
			}

		}
		/// <summary>
		/// Flag combinations: neither flag resets after a death; _progress alone with a live
		/// segment records the result and opens the end-of-round screen; both flags advance to the
		/// next level; _eor alone reloads the same level after the end-of-round screen.
		/// _skipTransition keeps the drawn lines.
		/// </summary>
		public void SegmentTransition(bool _progress = false, bool _skipTransition = false, bool _eor = false) {
			CurrentLevelSegment?.StopAllCoroutines();
			ViewportBars.Inst.gameObject.SetActive(true);

			if (CurrentDeathScene) {
				Pooling.Recycle(CurrentDeathScene);
				CurrentDeathScene = null;
			}

			LevelStarted = false;
			// Drawing stays disabled until the second fader callback turns it back on.
			DrawingManager.Inst.FinishDrawing(false, false, true);
			DrawingManager.Inst.enabled = false;

			if (!PanelManager.Instance.IsScreenEnabled(PanelID.HUD))
				PanelManager.Instance.EnableScreenInstant(PanelID.HUD);

			PNL_HUD.Inst.BtnSetLocked(false);

			if (!_progress && !_eor) {
				CurrentLevelSegment?.SetPhysicsEnabled(false);
				AudioController.StopCategory("Looped_SFX", 0f);
		
			} else {
				if (CurrentLevelSegment && !_eor) {
					ScratchieProgress++;
					PanelManager.Instance.SwitchToScreen(PanelID.HUD, PanelID.EOR);
					levelDeaths = 0;

					int starRating = CurrentLevelSegment.CurrentStarsAwarded;
					// The coins are computed before SetStarRating overwrites the stored rating,
					// because the stored rating is the value subtracted.
					int coins = Mathf.Max(0, coinsPerStar[starRating] - coinsPerStar[GetStarRating(CurrentSeasonIndex, CurrentSketchbookIndex, CurrentLevelIndex)]);
					SetStarRating(starRating);

					PNL_EOR.Inst.PrepareEor(starRating, coins, true);

					// Returning here skips the fade. Loading continues only when the end-of-round
					// screen calls back with _eor set.
					return;
				} else if (CurrentLevelSegment) {
					levelDeaths = 0;

					CurrentLevelSegment.SetPhysicsEnabled(false);
					AudioController.StopCategory("Looped_SFX", 0f);
					AudioController.StopCategory("SFX_BoulderAudio", 0f);
					AudioController.SetCategoryVolume("SFX_BoulderAudio", 0.01f);

					AudioController.Stop(CurrentLevelSegment.audioAmbience);
					AudioController.Stop(CurrentLevelSegment.audioMusic);
					AudioController.Stop(CurrentLevelSegment.audioObstacleLoop);
					
				} else {
					PNL_HUD.Inst.countdownText.text = "";
				}
			}

			LevelSegment lastLevel = CurrentLevelSegment;

			lastLevel?.SetPhysicsEnabled(false);

			// Advances one step: the next level, then the first level of the next sketchbook, then
			// the first level of the next season. Past the final level of the final season, it
			// returns to season select.
			if (_progress && _eor) {
				// AFTER EOR (PROGRESS)
				if (CurrentLevelIndex < CurrentSketchbook.levelSegments.Count - 1) {
					CurrentLevelIndex++;
				} else if (CurrentSketchbookIndex < CurrentSeason.sketchbookDefinitions.Count - 1) {
					CurrentLevelIndex = 0;
					CurrentSketchbookIndex++;
				} else if (CurrentSeasonIndex < seasonDefinitions.Length - 1) {
					CurrentLevelIndex = 0;
					CurrentSketchbookIndex = 0;
					CurrentSeasonIndex++;
				} else {
					RemoveCurrentLevel();
					PanelManager.Instance.EnableScreen(PanelID.Nav);
					PanelManager.Instance.EnableScreen(PanelID.Currency);
					PNL_Currency.Inst.starDisplay.SetActive(false);
					PanelManager.Instance.SwitchToScreen(PanelID.HUD, PanelID.SeasonSelect);
					PNL_SeasonSelect.Inst.NextSeason();
					return;
				}
			
				// The indices have already moved. If the target sketchbook or level is locked, the
				// player is sent to the matching select screen instead of loading it.
				if (!CurrentSketchbook.Unlocked) {
					RemoveCurrentLevel();

					PanelManager.Instance.EnableScreen(PanelID.Nav);
					PanelManager.Instance.EnableScreen(PanelID.Currency);
					PNL_Currency.Inst.starDisplay.SetActive(true);
					PanelManager.Instance.SwitchToScreen(PanelID.HUD, PanelID.SketchbookSelect);
					return;
				} else if (!CurrentLevelSegmentPrefab.Unlocked) {
					RemoveCurrentLevel();

					PanelManager.Instance.EnableScreen(PanelID.Nav);
					PanelManager.Instance.EnableScreen(PanelID.Currency);
					PNL_Currency.Inst.starDisplay.SetActive(true);
					PanelManager.Instance.SwitchToScreen(PanelID.HUD, PanelID.LevelSelect);

					if (!CurrentSeason.Unlocked) {
						PanelManager.Instance.popupController.PopupOrQueue(PopupWindowContainer.PopupIDs.SeasonUnlock);
					}

					return;
				}
			}

			PNL_HUD.Inst.InitForLevel();

			// The first callback builds or resets the level; the second re-enables input.
			Fader.Inst.StartFade(levelTransitionTime, () => {
				// levelDeaths is checked when the callback runs. The completion and
				// post-end-of-round branches above set it to 0 beforehand.
				if (levelDeaths > 0)
				{
					ValvalioHub.ShowInterstitial("rGoJrgye", () => {
							AudioController.UnpauseAll();
						}
					);
				}
				if (_progress) {
					// User just finished a level, load the next level
					CurrentLevelSegment = Instantiate(CurrentLevelSegmentPrefab);
				
					// scratchie
					if (Game.ScratchieProgress >= RemoteSync.ScratchieLevelFrequency) {
						CurrentLevelSegment.EnableScratchie(true);
						Game.ScratchieProgress = 0;
					}
					else
						CurrentLevelSegment.EnableScratchie(false);
				
				} else if (CurrentLevelSegment) {
					// User just died, reset the level
					CurrentLevelSegment.gameObject.SetActive(true);
					CurrentLevelSegment.ResetRigidbodies();
				} else return;

				SpawnPlayer();

				// The prompt fires only when the count equals the threshold exactly, so it appears
				// once per run of deaths.
				if (levelDeaths == PlayerInstance.hintPromptDeaths)
					PNL_HUD.Inst.HintPrompt();
				if (_eor)
					Player.ClearAllBlood();

				// maxLead is assigned before LeadLeft, so the setter reports a full fraction of 1.
				LeadLeft = maxLead = CurrentLevelSegment.Init();
				MainCam.Inst.cam.backgroundColor = CurrentLevelSegment.BgColor;

				if (!_skipTransition)
					DrawingManager.Inst.DestroyLines();

				// The previous instance is destroyed only when a new one was created. On a reset,
				// lastLevel is the level still in use.
				if (lastLevel && _progress) {
					Player.ClearAllBlood();
					Destroy(lastLevel.gameObject);
				}

				ViewportBars.Inst.UpdateBarColors(CurrentLevelSegment.environment);
			}, () => {
				// In preview mode the countdown and drawing are left disabled.
				if (DrawingManager.InPreviewMode)
					return;

				PNL_HUD.Inst.countdownText.enabled = false;

				CurrentLevelSegment.FlashUndrawable();

				DrawingManager.Inst.enabled = true;

				if (CurrentLevelSegment.showTutorialHint && levelDeaths >= CurrentLevelSegment.numDeathsForHint) {
					CurrentLevelSegment.SetHintsEnabled(true);
				}
			});
		}

		/// <summary>
		/// SpawnPlayer parents the player to the segment, so it is detached here before its
		/// rigidbody starts simulating.
		/// </summary>
		public void StartLevel() {
			PNL_HUD.Inst.SetHintNotification(false);
			LevelStarted = true;
			PNL_HUD.Inst.countdownText.enabled = false;
			CurrentLevelSegment.SetPhysicsEnabled(true);
			CurrentLevelSegment.SetHintsEnabled(false);
			CurrentLevelSegment.StartTimers();
			PlayerInstance.transform.SetParent(null);
			PlayerInstance.rb.simulated = true;
			PlayerInstance.rb.constraints = RigidbodyConstraints2D.FreezeRotation;
			if(!CurrentLevelSegment.noDeathCountdown)
				PlayerInstance.StartBlockedCheck();
			if (!CurrentLevelSegment.staticLevel) {
				PlayerInstance.CurrentArt.Anim.Play("Walk", 0, 0f);
				
				AudioController.Play("Player_Move_Start");
			}
				
		}

		internal void ResetLead(float leadUsed) {
			// Before physics starts the lead refills completely; during play only the amount
			// passed in is refunded.
			if (!CurrentLevelSegment.PhysicsEnabled)
				LeadLeft = maxLead;
			else
				LeadLeft += leadUsed;

			PNL_HUD.Inst.ResetLeadDisplay();
		}

		void SpawnPlayer() {
			// A pooled player is reused and repositioned. Otherwise one is spawned as a child of
			// the segment at its spawn offset.
			if (PlayerInstance) {
				PlayerInstance.transform.parent = CurrentLevelSegment.transform;
				PlayerInstance.transform.position = CurrentLevelSegment.transform.position + CurrentLevelSegment.playerSpawnPos;
			}
			else PlayerInstance = Pooling.Spawn(playerPrefab.gameObject, CurrentLevelSegment.transform, CurrentLevelSegment.transform.position + CurrentLevelSegment.playerSpawnPos, Quaternion.identity) as Player;
			
			PlayerInstance.Restart(CurrentLevelSegmentPrefab);
		}
 
		/// <summary>
		/// Sets CurrentLevelSegment to null, which later SegmentTransition calls treat as "no level
		/// loaded".
		/// </summary>
		public void RemoveCurrentLevel() {
			DrawingManager.Inst?.DestroyLines();
			Player.ClearAllBlood();
			if (CurrentLevelSegment)
				Destroy(CurrentLevelSegment.gameObject);
			CurrentLevelSegment = null;
			MainCam.Inst.ResetBackGround();
		}

		/// <summary>
		/// Total wait is the argument plus deathSceneRestartDelay, for example 1 + 0.5 = 1.5
		/// seconds. Then a death reset runs that keeps the drawn lines.
		/// </summary>
		public void DelayedRestart(float _delay) => StartCoroutine(EdUtils.Delay(_delay + deathSceneRestartDelay, delegate { SegmentTransition(false, true); }));

		void Update() {
			// Escape is handled by the first match in priority order: popup, HUD, jackpot, end of
			// round, quit prompt, back button.
			if (Input.GetKeyDown(KeyCode.Escape)) {
				if (PanelManager.Instance.popupController.isActiveAndEnabled)
					PanelManager.Instance.popupController.PopupCancelled();
				else if (PNL_HUD.Inst && PNL_HUD.Inst.isActiveAndEnabled) {
					PNL_HUD.Inst.Restart();
				} else if (PNL_Jackpot.Inst && PNL_Jackpot.Inst.isActiveAndEnabled) {
					PNL_Jackpot.Inst.BtnClose();
				} else if (PNL_EOR.Inst && PNL_EOR.Inst.isActiveAndEnabled) {
					// Trigger EOR as failure
					PanelManager.Instance.SwitchToScreen(PanelID.EOR, PanelID.LevelSelect);
					PNL_EOR.Inst.RemoveCurrentLevel(true);
				} else if (PNL_SeasonSelect.Inst && PNL_SeasonSelect.Inst.isActiveAndEnabled && !PanelManager.Instance.panels[(int)PanelID.Settings].isActiveAndEnabled || PNL_MainMenu.Inst && PNL_MainMenu.Inst.isActiveAndEnabled)
					PanelManager.Instance.popupController.PopupOrQueue(PopupWindowContainer.PopupIDs.Quit);
				else if (PNL_Nav.Inst && PNL_Nav.Inst.backButton.activeInHierarchy) {
					PNL_Nav.Inst.BtnBack();
				}
			}
		}

		IEnumerator TestCr() {
			System.Diagnostics.Stopwatch stopWatch = new System.Diagnostics.Stopwatch();

			double msP = 0;
			double msL = 0;

			// The call order alternates on each iteration, and a random 0 to 9 frames pass between
			// runs. The log prints the ratio of the two totals.
			for (int i = 0; i < 100; i++) {
				if (i % 2 == 0) {
					msP += TestPrealloc(stopWatch);
					msL += TestList(stopWatch);
				} else {
					msL += TestList(stopWatch);
					msP += TestPrealloc(stopWatch);
				}

				int frames = Random.Range(0, 10);
				for (int j = 0; j < frames; j++) yield return null;
			}

			Debug.Log($"P/L: {(msP / msL)}");
		}

		/// <summary>
		/// current halves and then squares, so fills happen at sizes 10, 5, 25, 12, 144, 72, 5184
		/// and so on, until current is no longer below limit.
		/// </summary>
		double TestPrealloc(System.Diagnostics.Stopwatch stopWatch) {
			stopWatch.Restart();

			PreallocList<int> pL = new PreallocList<int>(limit);

			int current = 10;
			while (current < limit) {
				Fill();
				current /= 2;
				Fill();
				current *= current;
			}

			void Fill() {
				pL.SetCount(current);
				for (int c = 0; c < pL.Count; c++) {
					pL[c] = c;
				}
			}

			stopWatch.Stop();
			return stopWatch.Elapsed.TotalMilliseconds;
		}

		double TestList(System.Diagnostics.Stopwatch stopWatch) {
			stopWatch.Restart();

			// Same size sequence as TestPrealloc, but each fill clears the list and re-adds items
			// into capacity reserved up front.
			List<int> list = new List<int>(limit);

			int current = 10;
			while (current < limit) {
				Fill();
				current /= 2;
				Fill();
				current *= current;
			}

			void Fill() {
				list.Clear();
				for (int c = 0; c < current; c++) {
					list.Add(c);
				}
			}

			stopWatch.Stop();
			return stopWatch.Elapsed.TotalMilliseconds;
		}

		/// <summary>
		/// Static and shared across the class. It is reset in StartRound and on the completion and
		/// end-of-round paths, and compared with hintPromptDeaths and numDeathsForHint.
		/// </summary>
		public static int levelDeaths;
	}
}
